/*
 * Runs a click-driven tutorial screen. StartTutorial checks a prefs key, stores the requested
 * TutorialType in a static field and transits to the tutorial scene. There OnEnable loads the
 * character atlas, builds that type's message list and shows the first step. Each click runs
 * DoStateUpdate, which sets the text, fades panels in, swaps the background screenshot through
 * ChangeTexture and SetTexture, highlights a named SelectFrame child and moves the Fukidashi root.
 * After the last message a dialog offers a restart or Exit; Exit runs onFinish, which writes the
 * visited key, and transits to a scene chosen by the type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Tutorial : MonoBehaviour {

	/// <summary>
	/// One step. The message goes into the label and pos picks the root's target height.
	/// selectFrame names a child of SelectFrame to highlight: "del" only clears the current
	/// highlight, and an empty string leaves it unchanged. image picks the background screenshot,
	/// and maskAlpha is the alpha the dim mask fades to during this step.
	/// </summary>
	private struct TutorialMessage {
		public string message;
		public MessagePos pos;
		public TutorialImage image;
		public string selectFrame;
		public float maskAlpha;

		/// <summary>
		/// With the defaults, a step sits at mid, keeps the current highlight and image, and ends
		/// with the mask faded to 0. Passing 1f as maskAlpha dims the whole screen behind the text.
		/// </summary>
		public TutorialMessage(string _message, MessagePos _pos = MessagePos.mid, string _selectFrame = "", TutorialImage _image = TutorialImage.noChange, float _maskAlpha = 0) {
			message = _message;
			pos = _pos;
			image = _image;
			selectFrame = _selectFrame;
			maskAlpha = _maskAlpha;
		}
	}

	/// <summary>
	/// SetTexture gives both textures the same Texture2D, and ReleaseTexture clears both.
	/// </summary>
	struct BgImage {
		public UITexture BackImage;
		public UITexture MainImage;
	}

	/// <summary>
	/// Handles found by path in Awake. root is moved on each step, and icon and iconVs are toggled
	/// per type in DoOnEnable. textLabel sits on the same object as text.
	/// </summary>
	struct Fukidashi {
		public GameObject root;
		public GameObject fukidashi;
		public GameObject icon;
		public GameObject iconVs;
		public GameObject text;
		public UILabel textLabel;
	}

	/// <summary>
	/// Static so DoStartTutorial can set it before the scene transit, and OnEnable and Exit read it
	/// afterwards. Until it is set it is myRoom.
	/// </summary>
	public static TutorialType tutorialType = TutorialType.myRoom;

	/// <summary>
	/// DoStateUpdate maps these to y offsets of the root: up 400, top 340, midVs 120, mid 0, bottom
	/// -80, bottomVs -300. The enum order is therefore not the on-screen order.
	/// </summary>
	public enum MessagePos {
		up,
		top,
		mid,
		midVs,
		bottom,
		bottomVs,
	}

	/// <summary>
	/// Each member with a case in DoStateUpdate maps to one texture name under "Tutorial/". Members
	/// without a case, such as vsItemEquip, vsPlayerStatus, vsPlayerStatus2 and vsCharaChange,
	/// leave the image unchanged, just like noChange.
	/// </summary>
	public enum TutorialImage {
		noChange,
		textInput,
		textInput2,
		textInputRecoverReset,
		textInputFavWordHint,
		textInputItemColor,
		wordHistory,
		itemEquip,
		itemSelect,
		myRoom,
		itemStore,
		vsTextInput,
		vsTextInput2,
		vsTextInput3,
		vsTextInput4,
		vsTextInput5,
		vsMenu,
		vsMenuEquipWordBook,
		vsMenuWordBookList,
		vsMenuVsSub,
		vsItemList,
		vsItemEquip,
		vsItemStatus,
		vsItemStatusTango,
		vsPlayerStatus,
		vsPlayerStatus2,
		vsPowerUpSet,
		vsPowerUp,
		vsPowerUpResult,
		vsItemStore,
		vsCharaChange,
		vsLeagueList,
		vsGradeList,
		vsWorldBattle,
		vsEventBattle,
		vsWordHistory,
		vsFriendAttack,
		vsPlayerStatusUp,
		vsMissionMain,
		vsMissionDialog,
		vsMissionBoss,
	}

	/// <summary>
	/// Each base type has a Help twin. The twins share a message list and icon, but Exit sends Help
	/// variants to "VGoToHelp" and base types to their own screens. The prefs key uses the member
	/// name, so a twin has its own key.
	/// </summary>
	public enum TutorialType {
		textInput,
		itemEquip,
		wordHistory,
		myRoom,
		itemStore,
		textInputHelp,
		itemEquipHelp,
		wordHistoryHelp,
		myRoomHelp,
		itemStoreHelp,
		vsTextInput,
		vsMenu,
		vsWorldBattle,
		vsItemStore,
		vsWordHistory,
		vsMission,
		vsTextInputHelp,
		vsMenuHelp,
		vsWorldBattleHelp,
		vsItemStoreHelp,
		vsWordHistoryHelp,
		vsMissionHelp
	}


	/// <summary>
	/// Static and null until the first InitMessage. Each OnEnable replaces it with the list for the
	/// current type, and OnClick, StateUpdate and DoStateUpdate all index it by state.
	/// </summary>
	static TutorialMessage[] tutorialMessages = null;
	/// <summary>
	/// Picks the list by matching either the base type or its Help twin. Every member of
	/// TutorialType falls into one branch, so the field is always assigned. The five non-vs types
	/// share the same single step: vsMenu image, "del" highlight and full mask.
	/// </summary>
	void InitMessage(TutorialType type) {
		if (type == TutorialType.textInput || type == TutorialType.textInputHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("（ストーリー版のチュートリアル）", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
			};
		} else 	if (type == TutorialType.itemEquip || type == TutorialType.itemEquipHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("（ストーリー版のチュートリアル）", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
			};
		} else 	if (type == TutorialType.itemStore || type == TutorialType.itemStoreHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("（ストーリー版のチュートリアル）", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
			};
		} else 	if (type == TutorialType.myRoom || type == TutorialType.myRoomHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("（ストーリー版のチュートリアル）", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
			};
		} else 	if (type == TutorialType.wordHistory || type == TutorialType.wordHistoryHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("（ストーリー版のチュートリアル）", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
			};
		} else if (type == TutorialType.vsTextInput || type == TutorialType.vsTextInputHelp) {
			// Steps that name a SelectFrame child keep the default maskAlpha 0, so the mask clears
			// and the highlighted region of the screenshot stays visible. Steps with "del" and 1f
			// dim everything behind the text.
			tutorialMessages = new TutorialMessage[]{
				new TutorialMessage("[dd4827]しりとり勝負[-]が始まるわよ！　先生が\n説明したげるから、よく聞いとけ♪", MessagePos.midVs, "del", TutorialImage.vsTextInput, 1f),
				new TutorialMessage("[dd4827]制限時間はきっかり60秒！[-]　時間内に\nより多くの単語で[dd4827]1人しりとり[-]するのよ", MessagePos.midVs, "del", TutorialImage.vsTextInput, 1f),
				new TutorialMessage("で、[dd4827]その時使った単語[-]で相手と闘うの！文字数の多い単語の方が強いわ☆", MessagePos.midVs, "del", TutorialImage.vsTextInput, 1f),
				new TutorialMessage("これがしりとり画面ね！\nウィンドウに出る[dd4827]頭文字[-]に続く単語を…", MessagePos.top, "SfTextInputHeadChar", TutorialImage.noChange),
				new TutorialMessage("ここに並んでいる文字で作るの！\nあ、50音全部は揃ってないから注意よ！", MessagePos.top, "SfTextInputCharButtons", TutorialImage.noChange),
				new TutorialMessage("でもこの[dd4827]文字入れ替え[-]をタップすれば、並んでいる文字を入れ替えられるわ", MessagePos.midVs, "SfTextInputResetButton", TutorialImage.noChange),
				new TutorialMessage("「[dd4827]濁点/小文字等に変換[-]」「[dd4827]ん[-]」「[dd4827]ー[-]」\n　は、いつでもココにあるからね", MessagePos.bottom, "SfTextInputFuncButtons", TutorialImage.noChange),
				new TutorialMessage("　　入力を間違えても、慌てない！\n　　[dd4827]削除ボタン[-]で消せますよっと", MessagePos.bottom, "SfTextInputBSButton", TutorialImage.noChange),
				new TutorialMessage("単語が出来て入力可能になると[dd4827]入力ランプ[-]が点くから、ウィンドウをタップ！", MessagePos.bottom, "SfTextInputInputButton", TutorialImage.vsTextInput2),
				new TutorialMessage("　そしたらこの場合、次は「り」で\n　始まる言葉を作っていく、ってワケ☆", MessagePos.top, "SfTextInputHeadChar", TutorialImage.vsTextInput3),
				new TutorialMessage("この[dd4827]1人しりとり[-]で、できるだけ多くの\n強い単語を入力していくのよ！", MessagePos.midVs, "del", TutorialImage.vsTextInput, 1f),
				new TutorialMessage("とりあえず、これだけわかってれば\nイケる！はず！　じゃ、がんばってね☆", MessagePos.midVs, "del", TutorialImage.noChange, 1f)
			};
		} else 	if (type == TutorialType.vsMenu || type == TutorialType.vsMenuHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("この画面についても説明するわね！\n白学ランから聞き出しといてあげたぞ☆", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("　今の状態はここでわかるわ☆\n　[dd4827]対戦メダル1個で1回対戦できる[-]わよ♪", MessagePos.midVs, "SfVsMenuLeagueStatus", TutorialImage.vsMenu),
				new TutorialMessage("　[dd4827]対戦[-]は各種対戦モードへの入り口、\n　[dd4827]購買部[-]は買い物したりするところよ", MessagePos.up, "SfVsMenuButtonList", TutorialImage.vsMenu),
				new TutorialMessage("対戦の基本は[dd4827]全国対戦[-]！　全国の猛者を相手に自分のクラスを上げていくの！", MessagePos.up, "SfVsMenuVsSubRanking", TutorialImage.vsMenuVsSub),
				new TutorialMessage("　こっちは[dd4827]イベント戦[-]ね！　いろんな\n　やつらが突発的にやってくるみたい", MessagePos.up, "SfVsMenuVsSubEvent", TutorialImage.vsMenuVsSub),
				new TutorialMessage("[dd4827]ミッション[-]はいろんなルールに挑戦するモードよ！　クリア報酬もあるんだって", MessagePos.up, "SfVsMenuVsSubMission", TutorialImage.vsMenuVsSub),
				new TutorialMessage("　[dd4827]決闘[-]は友達と対戦できるモードね！\n　ルームを作ってタイマンできるのよ☆", MessagePos.up, "SfVsMenuVsSubDuel", TutorialImage.vsMenuVsSub),
				new TutorialMessage("こっちの[dd4827]お知らせ[-]とか[dd4827]受信箱[-]も重要ね…\nあとで片っぱしから行ってみなさい！", MessagePos.midVs, "SfVsMenuSubButtonList", TutorialImage.vsMenu),
				new TutorialMessage("　でも、何より大事なのはここね！\n　[dd4827]装備中の装備品が表示される[-]のよ", MessagePos.bottom, "SfVsMenuEquipPanel", TutorialImage.vsMenu),
				new TutorialMessage("　まずは身に纏うもの、[dd4827]ヘッド装備品[-]、\n　[dd4827]ボディ装備品[-]、それと[dd4827]アクセサリ[-]ね", MessagePos.bottom, "SfVsMenuBodyEquipPanel", TutorialImage.vsMenu),
				new TutorialMessage("　アイコンをタップすると\n　リストが出てきて装備変更できるわ", MessagePos.bottom, "SfVsMenuEquipStatusButton", TutorialImage.vsMenu),
				new TutorialMessage("自分が装備できるものが表示されるの♪\n女子なら[dd4827]赤い枠の女子用装備品[-]だけね", MessagePos.bottom, "del", TutorialImage.vsItemList),
				new TutorialMessage("　　あ、アイコンを長押しすると、\n　　装備品の詳細がみられるわよ！", MessagePos.midVs, "del", TutorialImage.vsItemStatus),
				new TutorialMessage("　で、おしゃれするのもいいんだけど", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("　　[dd4827]なにを装備するかで、\n　　能力も変わってくる[-]のよ☆", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("　ここに表示されている体力と攻撃力、\n　これが装備品をつけると…", MessagePos.bottom, "SfVsMenuStatus", TutorialImage.vsMenu),
				new TutorialMessage("ほら、ステータスが上がるでしょ？\n[dd4827]能力UPには装備品が欠かせない[-]のよ！", MessagePos.up, "del", TutorialImage.vsPlayerStatusUp),
				new TutorialMessage("攻撃力を上げれば、[dd4827]同じ単語でも相手に与えるダメージが大きくなる[-]わ☆", MessagePos.up, "del", TutorialImage.vsPlayerStatusUp),
				new TutorialMessage("あ、ステータスが上がるだけじゃなく、\n[dd4827]特殊なスキルが付いてる装備品[-]もあるの", MessagePos.up, "SfVsMenuItemEquipSkill", TutorialImage.vsPlayerStatusUp),
				new TutorialMessage("　それと、装備品は[dd4827]\n　レベルが高いほど能力も強くなる[-]わ", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("[dd4827]装備品をレベルアップさせて自分をより\n強くする[-]…勝つための重要ポイントよ！", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("あとは[dd4827]単語帳[-]ね！ 右側が[dd4827]自分で作るMy単語帳[-]、左側が[dd4827]追加で持てる単語帳[-]よ！", MessagePos.bottom, "SfVsMenuEquipWordBook", TutorialImage.vsMenuEquipWordBook),
				new TutorialMessage("単語の傾向に装備品のスキルを合わせる\nと、勝負が有利になるわよ！", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("単語帳については[dd4827]My単語帳のところ[-]で\nくわしく！説明してあげるからね☆", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
			};
		} else if (type == TutorialType.vsItemStore || type == TutorialType.vsItemStoreHelp) {
			tutorialMessages = new TutorialMessage[]{
				new TutorialMessage("まいどでーす！　[dd4827]能力UPに欠かせない\n装備品まわりは購買部[-]におまかせですぅ", MessagePos.midVs, "del", TutorialImage.vsItemStore, 1f),
				new TutorialMessage("各種装備品を新たにゲットしたい方は\n[dd4827]パンチングスロット[-]をどうぞ～", MessagePos.bottom, "SfVsGachaSlot", TutorialImage.vsItemStore),
				new TutorialMessage("あ、[dd4827]レアな装備品をゲットしたいなら、\nダイヤスロット[-]がオススメですぅ！", MessagePos.bottom, "del", TutorialImage.noChange),
				new TutorialMessage("で、お手持ちの[dd4827]装備品は、\nここで強化[-]ができちゃうんですけどぉ", MessagePos.up, "SfVsItemPowerUpButton", TutorialImage.noChange),
				new TutorialMessage("　はいはい、強化ね、合成ね…\n　例のアレね…　とか思ったあなた！", MessagePos.midVs, "del", TutorialImage.vsPowerUpSet, 1f),
				new TutorialMessage("　　そうで〜す、正解で〜す\n　　例のアレで〜す　", MessagePos.midVs, "del", TutorialImage.noChange,1f),
				new TutorialMessage("　[dd4827]強化したい装備品[-]を選んだらぁ〜", MessagePos.up, "SfVsPowerUpItem", TutorialImage.noChange),
				new TutorialMessage("　　[dd4827]素材にする装備品[-]を選んでぇ…\n　　強化実行ですぅ", MessagePos.bottom, "SfVsPowerUpSozai", TutorialImage.noChange),
				new TutorialMessage("　　成功おめでとうございま～す", MessagePos.bottomVs, "del", TutorialImage.vsPowerUp),
				new TutorialMessage("ほら、レベルが上がった♪　あ、[dd4827]素材にした装備品はなくなる[-]から注意で～す", MessagePos.bottom, "SfVsItemResult", TutorialImage.vsPowerUpResult),
				new TutorialMessage("　装備品は素材にするだけじゃなくて\n　売ってボタンにも変えられますぅ", MessagePos.top, "SfVsItemSellButton", TutorialImage.vsItemStore),
				new TutorialMessage("　[dd4827]合成する時はボタンも必要[-]なので\n　ボタン不足の時とかにど～ぞ", MessagePos.top, "del", TutorialImage.vsItemStore),
				new TutorialMessage("[dd4827]レア以上の装備品を売却や合成すると\n貰える、ペロマーク[-]のご利用はこちら！", MessagePos.midVs, "SfVsItemRecycleButton", TutorialImage.noChange),
				new TutorialMessage("　貴重な装備品などなど、いろいろ\n　掘り出しモノをご用意してますよぉ♪", MessagePos.midVs, "del", TutorialImage.noChange),
				new TutorialMessage("　装備品の所持枠が足りなくなったら\n　ダイヤにて拡張、うけたまわり〜", MessagePos.midVs, "SfVsEquipSpacePlus", TutorialImage.vsItemStore),
				new TutorialMessage("　フレンド枠も拡張OK！　仲間は多い\n　方がいろいろ有利かと思われ〜", MessagePos.midVs, "SfVsFriendPlus", TutorialImage.vsItemStore),
				new TutorialMessage("　お役に立ちます、購買部！\n　いつでもお立ち寄りくださいね～♪", MessagePos.midVs, "del", TutorialImage.noChange, 1f)
			};


		} else if (type == TutorialType.vsWorldBattle || type == TutorialType.vsWorldBattleHelp) {
			// Several steps pass only message, pos and frame. Their image is therefore noChange
			// and the previously requested screenshot stays up; for example, steps 2 and 3 keep
			// vsLeagueList.
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("[dd4827]全国対戦の仕組み[-]も、先生が説明する\nわね☆　あ、お礼は賞金でいいから♪", MessagePos.midVs, "del", TutorialImage.vsLeagueList, 1f),
				new TutorialMessage("あたしたちの目指すテッペンはズバリ！\nクチサキファイトクラブの[dd4827]上位クラス[-]よ", MessagePos.midVs, "del"),
				new TutorialMessage("　[dd4827]勝負にたくさん勝利[-]して、クラス昇格\n　して、上へ上へと登り詰めるのよ！", MessagePos.midVs, "del"),
				new TutorialMessage("で、その「全国の不良たち相手にテッペ\nン争いする」のが、この[dd4827]全国対戦[-]ね！", MessagePos.bottom, "SfLeagueButton", TutorialImage.vsWorldBattle),
				new TutorialMessage("白学ランも言ってたとおり、あなたは今\n[dd4827]初めのクラスの燃巣帰途[-]に所属してるわ", MessagePos.bottom, "SfLeagueStatus"),
				new TutorialMessage("　で、クラスはさらにいくつかの\n　[dd4827]グレード[-]に分かれてるの", MessagePos.bottom, "SfLeagueGrade"),
				new TutorialMessage("一番上のグレードまで昇格したら[dd4827]次のクラスへの昇格戦[-]にチャレンジできるわ！", MessagePos.top, "del", TutorialImage.vsGradeList),
				new TutorialMessage("あと、勝負すると[dd4827]ボーナスポイント[-]が貰えるわ！ポイントの全国順位によって…", MessagePos.top, "SfLeaguePoint", TutorialImage.vsWorldBattle),
				new TutorialMessage("賞品がもらえるの！　あ、ポイントは\n[dd4827]1週間毎にリセット[-]されるから注意よ！", MessagePos.top, "SfLeagueTerm"),
				new TutorialMessage("ハイスコアはここでチェックできるわ\nこれも1週間毎にリセットね", MessagePos.midVs, "SfLeagueHighScore", TutorialImage.noChange),
				new TutorialMessage("　　準備OK？\n　　そんじゃ、張り切ってこ～！", MessagePos.midVs, "del", TutorialImage.noChange,1f),
			};
		} else if (type == TutorialType.vsWordHistory || type == TutorialType.vsWordHistoryHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("勝負を有利に進めるのに必須なのが[dd4827]単語帳[-]よ！　超重要だからよーく聞いとけ！", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("単語帳には[dd4827]My単語帳[-]、[dd4827]装備品の単語帳[-]、[dd4827]助っ人の単語帳[-]、の3種類があるわ", MessagePos.midVs, "del", TutorialImage.noChange, 1f),
				new TutorialMessage("　My単語帳は唯一、[dd4827]自分で自由に\n　カスタマイズできる単語帳[-]よ！", MessagePos.up, "SfVsMenuButtonTangocho", TutorialImage.vsMenu),
				new TutorialMessage("[dd4827]ダイヤで最大3冊まで増やせる[-]の☆ 装備に合わせて編集&切り替えすると便利ね", MessagePos.up, "del", TutorialImage.vsMenuWordBookList),
				new TutorialMessage("[dd4827]　名前も自分の好きに変えられる[-]から、\n　増やしてもわかりやすそう～♪", MessagePos.up, "SfVsMenuWordBookListRename", TutorialImage.vsMenuWordBookList),
				new TutorialMessage("次は[dd4827]単語帳の編集の仕方[-]と、その[dd4827]効果[-]について教えるわ♪　重要ポイントよ！", MessagePos.up, "SfVsMenuWordBookListEdit", TutorialImage.vsMenuWordBookList),
				new TutorialMessage("　しりとりで使った単語の中から、\n　[dd4827]好きな単語を選んで登録[-]しておくと…", MessagePos.up, "SfWordHistoryList", TutorialImage.vsWordHistory),
				new TutorialMessage("　その単語が入力できる時には、\n　こんなふうに光って教えてくれるの！", MessagePos.up, "del", TutorialImage.vsTextInput4),
				new TutorialMessage("つまり[dd4827]登録した単語が自分の得意技に[-]…必殺技になるってことね♪", MessagePos.up, "del", TutorialImage.noChange),
				new TutorialMessage("でも[dd4827]上限は1冊30単語まで[-]だから、\nよく考えて作りこんでいくといいわね", MessagePos.up, "del", TutorialImage.vsWordHistory),
				new TutorialMessage("　　次は[dd4827]装備品の単語帳[-]ね！", MessagePos.midVs, "del", TutorialImage.noChange, 1f),
				new TutorialMessage("編集はできないけど、My単語帳とは別に[dd4827]追加で装備できる単語帳[-]なの", MessagePos.midVs, "SfVsMenuButtonEquipWordBook", TutorialImage.vsMenuEquipWordBook),
				new TutorialMessage("　光るチャンスが増えるんだから、\n　絶対装備しておきたいところよね☆", MessagePos.bottomVs, "del", TutorialImage.vsItemStatusTango),
				new TutorialMessage("　　最後は[dd4827]助っ人の単語帳[-]よ！", MessagePos.midVs, "del", TutorialImage.noChange, 1f),
				new TutorialMessage("　勝負に連れて行く[dd4827]助っ人の単語帳[-]に\n　入ってる単語も、同じように光るの！", MessagePos.up, "del", TutorialImage.vsTextInput5),
				new TutorialMessage("　これが入力できると、こんな感じで\n　一言キメてくれるわ！　頼もし～い♪", MessagePos.up, "del", TutorialImage.vsFriendAttack),
				new TutorialMessage("[dd4827]My単語帳[-]、[dd4827]装備品の単語帳[-]、[dd4827]助っ人の\n単語帳[-]を、レッツ☆フル活用だぞ！", MessagePos.midVs, "del", TutorialImage.noChange, 1f),
			};
		} else  if (type == TutorialType.vsMission || type == TutorialType.vsMissionHelp) {
			tutorialMessages = new TutorialMessage[] {
				new TutorialMessage("　しりとりの腕を磨くのにうってつけ\n　なのが、この[dd4827]ミッション[-]よ！", MessagePos.midVs, "del", TutorialImage.vsMenu, 1f),
				new TutorialMessage("[dd4827]ミッションカード1枚[-]に[dd4827]9つのミッション[-]があって、どれからでも始められるわ", MessagePos.up, "del", TutorialImage.vsMissionMain),
				new TutorialMessage("　ミッションのルールをよく見て、\n　条件をクリアするのよ", MessagePos.up, "del", TutorialImage.vsMissionDialog),
				new TutorialMessage("　9つのミッションを全部クリアすると\n　[dd4827]ボスミッション[-]が出現！", MessagePos.up, "SfMissionBoss", TutorialImage.vsMissionBoss),
				new TutorialMessage("　ボスミッションをクリアできれば、\n　新しいカードが現れるわ☆", MessagePos.midVs, "del", TutorialImage.noChange, 1f),
			};
		}
	}

	/// <summary>
	/// Gates OnClick. OnClick clears it when the end dialog opens, and RestartTutorial and
	/// DoOnEnable set it again.
	/// </summary>
	private bool isActive = false;
	/// <summary>
	/// Static, set in Awake. Each step fades it to that step's maskAlpha, and OnClick makes it
	/// fully opaque when the dialog opens.
	/// </summary>
	private static GameObject mask;
	/// <summary>
	/// Index of the next message to show. DoStateUpdate increments it after applying a step, so
	/// with 12 messages it reaches 12 (the Length) after the last one, and the next click opens the
	/// dialog.
	/// </summary>
	private static int state = 0;
	/// <summary>
	/// Run once by Exit and then cleared. DoStartTutorial sets it to store the visited key.
	/// </summary>
	public static System.Action onFinish = null;

	/// <summary>
	/// The highlighted frame and its Mask child. They stay referenced until a later step names
	/// another frame, which fades these out first.
	/// </summary>
	private GameObject currentSelectFrame;
	private GameObject currentSelectFrameMask;

	private static BgImage bgImage = new BgImage();
	private static Fukidashi fukidashi = new Fukidashi();

	/// <summary>
	/// True while a DoStateUpdate coroutine is running. A click during that time sets
	/// reqStateUpdate instead of starting a second coroutine, and several such clicks collapse into
	/// one pending step.
	/// </summary>
	private bool bActiveStateUpdate = false;
	private bool reqStateUpdate = false;

	/// <summary>
	/// Needs the "vsScenarioChara" atlas, which DoOnEnable loads before it calls this.
	/// </summary>
	private void SetSprite(GameObject go, string name) {
		UISprite sprite = go.GetComponent<UISprite>();
		sprite.atlas = DrawUtil.GetAssetBundledAtlas("vsScenarioChara");
		sprite.spriteName = name;
	}

	/// <summary>
	/// GameObject.Find only returns active objects, so all these paths must exist and be active
	/// when Awake runs. Everything below relies on the handles being set.
	/// </summary>
	void Awake() {
		bgImage.BackImage = GameObject.Find("Bg/BackImage").GetComponent<UITexture>();
		bgImage.MainImage = GameObject.Find("Bg/MainImage").GetComponent<UITexture>();

		mask = GameObject.Find("BgMask/Base");

		fukidashi.root = GameObject.Find("Fukidashi/Root");
		fukidashi.fukidashi = GameObject.Find("Fukidashi/Root/Fukidashi");
		fukidashi.icon = GameObject.Find("Fukidashi/Root/Icon");
		fukidashi.iconVs = GameObject.Find("Fukidashi/Root/IconVs");
		fukidashi.text = GameObject.Find("Fukidashi/Root/Text");
		// The same object as fukidashi.text, looked up a second time to get its label.
		fukidashi.textLabel = GameObject.Find("Fukidashi/Root/Text").GetComponent<UILabel>();
	}

	/// <summary>
	/// Releases the atlas and covered texture loaded in DoOnEnable, plus the current screenshot.
	/// </summary>
	void OnDisable() {
		DrawUtil.UnloadCoveredTexture("vsCpuIntro");
		DrawUtil.UnloadAssetBundledAtlas("vsScenarioChara");
		ReleaseTexture();
	}
	void OnEnable() {
		StartCoroutine(DoOnEnable());
	}
	/// <summary>
	/// The atlas wait comes first because SetSprite at the end of this coroutine uses that atlas.
	/// IsPauseTransit is raised only around this wait.
	/// </summary>
	System.Collections.IEnumerator DoOnEnable() {
		SceneManager.IsPauseTransit = true;
		yield return DrawUtil.LoadAssetBundledAtlas("vsScenarioChara", null);
		SceneManager.IsPauseTransit = false;

		DrawUtil.LoadCoveredTexture("vsCpuIntro");

		MenuHeader.HideHeader();
		MenuHeader.HidePlayerStatus();

		// Must run before StateUpdate, which reads tutorialMessages.
		InitMessage(tutorialType);

		// Every highlight frame starts invisible. Each step later brings up only the one it names.
		UITexture[] texs = GameObject.Find("SelectFrame").GetComponentsInChildren<UITexture>();
		UISprite[] sprites = GameObject.Find("SelectFrame").GetComponentsInChildren<UISprite>();
		foreach (UITexture t in texs) t.alpha = 0f;
		foreach (UISprite s in sprites) s.alpha = 0f;

		isActive = true;

		fukidashi.icon.SetActive(true);
		fukidashi.iconVs.SetActive(true);

		// Resetting state makes every enable start from the first message, even though state is
		// static.
		state = 0;
		StateUpdate();

		MusicPlayer.Play(MusicPlayer.Musics.Scenario);

		// Non-vs types use icon and vs types use iconVs. Types not listed here (textInput,
		// itemEquip, myRoom and their Help twins) fall into the final else.
		if (tutorialType == TutorialType.itemStore || tutorialType == TutorialType.itemStoreHelp) {
			fukidashi.icon.SetActive(true);
			fukidashi.iconVs.SetActive(false);
			SetSprite(fukidashi.icon, "025_EventBNC_Urico");
		} else if (tutorialType == TutorialType.wordHistory || tutorialType == TutorialType.wordHistoryHelp) {
			fukidashi.icon.SetActive(true);
			fukidashi.iconVs.SetActive(false);
			SetSprite(fukidashi.icon, "025_EventBNC_Zako_B");
		} else if (tutorialType == TutorialType.vsTextInput || tutorialType == TutorialType.vsTextInputHelp ||
				   tutorialType == TutorialType.vsMenu || tutorialType == TutorialType.vsMenuHelp ||
				   tutorialType == TutorialType.vsWordHistory || tutorialType == TutorialType.vsWordHistoryHelp ||
				   tutorialType == TutorialType.vsWorldBattle || tutorialType == TutorialType.vsWorldBattleHelp ||
				   tutorialType == TutorialType.vsMission || tutorialType == TutorialType.vsMissionHelp) {
			fukidashi.icon.SetActive(false);
			fukidashi.iconVs.SetActive(true);
			SetSprite(fukidashi.iconVs, "125_EventBNC_NaviChara_01");
		} else if (tutorialType == TutorialType.vsItemStore || tutorialType == TutorialType.vsItemStoreHelp) {
			fukidashi.icon.SetActive(false);
			fukidashi.iconVs.SetActive(true);
			SetSprite(fukidashi.iconVs, "025_EventBNC_UricoVs");
		}

		else {
			fukidashi.icon.SetActive(true);
			fukidashi.iconVs.SetActive(false);
			SetSprite(fukidashi.icon, "025_EventBNC_Zako_A");
		}
	}

	/// <summary>
	/// While messages remain, a click advances one step and plays a sound. Once state has passed
	/// the last message, it snaps the mask to opaque (duration 0), opens the dialog with
	/// RestartTutorial and Exit as callbacks, and ignores further clicks until a restart.
	/// </summary>
	void OnClick () {
		if (isActive) {
			if (state < tutorialMessages.Length) {
				StateUpdate();
				GameManager.PlaySFX("se_sys_fukidasi");
			} else {
				TweenAlpha.Begin(mask, 0f, 1f);
				MessageDialog.Open ("dlgTutorial", RestartTutorial, Exit, null, false);
				isActive = false;
			}
		}
	}

	/// <summary>
	/// Starts the step coroutine, or queues one if a step is still animating. The queued request is
	/// picked up at the end of DoStateUpdate.
	/// </summary>
	private void StateUpdate() {
		if (state >= tutorialMessages.Length) return;

		if (!bActiveStateUpdate) StartCoroutine(DoStateUpdate());
		else reqStateUpdate = true;
	}

	/// <summary>
	/// The order of work is: text and fade-in, early mask fade, texture request, wait for loading,
	/// frame highlight, final mask fade, root move, then state++. The highlight and the move
	/// therefore start only after ResourceManager reports no load in progress.
	/// </summary>
	private IEnumerator DoStateUpdate() {
		if (state >= tutorialMessages.Length) yield break;

		bActiveStateUpdate = true;
		
		fukidashi.textLabel.text = tutorialMessages[state].message;

		// The panel and text are reset to 0 alpha and fade to 1 over 0.2 s after a 0.3 s delay, so
		// each step appears about 0.5 s after the click.
		fukidashi.fukidashi.GetComponent<UISprite>().alpha = 0f;
		fukidashi.text.GetComponent<UILabel>().alpha = 0f;
		TweenAlpha.Begin(fukidashi.fukidashi, 0.2f, 1f).delay = 0.3f;
		TweenAlpha.Begin(fukidashi.text, 0.2f, 1f).delay = 0.3f;

		// Only steps with a positive maskAlpha dim early and wait 0.1 s. The mask is set to the
		// same value again further down.
		if (tutorialMessages[state].maskAlpha > 0f) {
			TweenAlpha.Begin(mask, 0.1f, tutorialMessages[state].maskAlpha);
			yield return new WaitForSeconds (0.1f);
		}

		// ChangeTexture only starts an async load; SetTexture applies the result later through the
		// callback.
		switch (tutorialMessages[state].image) {
		case TutorialImage.noChange:
			break;
		case TutorialImage.textInput:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Shiritori_01"));
			break;
		case TutorialImage.textInput2:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Shiritori_02"));
			break;
		case TutorialImage.textInputRecoverReset:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Shiritori_03"));
			break;
		case TutorialImage.textInputFavWordHint:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Shiritori_04"));
			break;
		case TutorialImage.textInputItemColor:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Shiritori_05"));
			break;
		case TutorialImage.wordHistory:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Tangocho_01"));
			break;
		case TutorialImage.itemEquip:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Prepare_01"));
			break;
		case TutorialImage.itemSelect:
			StartCoroutine(ChangeTexture("999_Tuto_SS_ItemSelect_01"));
			break;
		case TutorialImage.itemStore:
			StartCoroutine(ChangeTexture("999_Tuto_SS_SchStore_01"));
			break;
		case TutorialImage.myRoom:
			StartCoroutine(ChangeTexture("999_Tuto_SS_BanRoom_01"));
			break;
		case TutorialImage.vsTextInput:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsTextInput_01"));
			break;
		case TutorialImage.vsTextInput2:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsTextInput_02"));
			break;
		case TutorialImage.vsTextInput3:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsTextInput_03"));
			break;
		case TutorialImage.vsTextInput4:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsTextInput_04"));
			break;
		case TutorialImage.vsTextInput5:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsTextInput_05"));
			break;
		case TutorialImage.vsMenu:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsMenu_01_v230"));
			break;
		case TutorialImage.vsMenuEquipWordBook:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsMenu_02_v230"));
			break;
		case TutorialImage.vsMenuWordBookList:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsMenu_03_v200"));
			break;
		case TutorialImage.vsMenuVsSub:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsMenu_04_v230"));
			break;
		case TutorialImage.vsItemList:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemSelect_01_v200"));
			break;
		case TutorialImage.vsItemStatus:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemStatus_01_v190"));
			break;
		case TutorialImage.vsItemStatusTango:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemStatus_02_v200"));
			break;
		case TutorialImage.vsPlayerStatusUp:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemStatusUp_01_v190"));
			break;
		case TutorialImage.vsPowerUpSet:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemPowerUp_01_v200"));
			break;
		case TutorialImage.vsPowerUp:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemSuccess_01_v190"));
			break;
		case TutorialImage.vsPowerUpResult:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsItemPowerUpResult_01_v200"));
			break;
		case TutorialImage.vsItemStore:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsShop_01_v200"));
			break;
		case TutorialImage.vsLeagueList:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsLeagueList_01_v200"));
			break;
		case TutorialImage.vsGradeList:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsGradeList_01_v200"));
			break;
		case TutorialImage.vsWorldBattle:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsRankingBattleMenu_01_v230"));
			break;
		case TutorialImage.vsEventBattle:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsEventMenu_01_v200"));
			break;
		case TutorialImage.vsWordHistory:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsWordHistory_01_v200"));
			break;
		case TutorialImage.vsFriendAttack:
			StartCoroutine(ChangeTexture("999_Tuto_SS_VsFriendAttack_01"));
			break;
		case TutorialImage.vsMissionMain:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Mission_01_v230"));
			break;
		case TutorialImage.vsMissionDialog:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Mission_02_v230"));
			break;
		case TutorialImage.vsMissionBoss:
			StartCoroutine(ChangeTexture("999_Tuto_SS_Mission_03_v230"));
			break;
		}

		while (ResourceManager.IsLoading()) yield return null;

		// For a named frame, the previous frame fades to clear and its Mask hides at once. The new
		// frame is found under SelectFrame, scaled from 1.2 to 1 over 0.2 s, and tinted white
		// before a ping-pong toward grey 0.5 every 0.8 s. Its Mask child shows at 0.6.
		if ((tutorialMessages[state].selectFrame != string.Empty) &&
			(tutorialMessages[state].selectFrame != "del")) {
			if (currentSelectFrame != null) {
				TweenColor.Begin (currentSelectFrame, 0.2f, Color.clear).style = UITweener.Style.Once;

				TweenAlpha.Begin(currentSelectFrameMask, 0f, 0f).style = UITweener.Style.Once;
			}

			currentSelectFrame = GameObject.Find("SelectFrame/" + tutorialMessages[state].selectFrame);
			currentSelectFrameMask = GameObject.Find("SelectFrame/" + tutorialMessages[state].selectFrame + "/Mask");

			currentSelectFrame.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			TweenScale.Begin(currentSelectFrame, 0.2f, Vector3.one).method = UITweener.Method.EaseIn;

			currentSelectFrame.GetComponent<UISprite>().color = Color.white;
			TweenColor.Begin(currentSelectFrame, 0.8f, new Color(0.5f, 0.5f, 0.5f)).style = UITweener.Style.PingPong;

			TweenAlpha.Begin(currentSelectFrameMask, 0f, 0.6f).style = UITweener.Style.Once;
		}

		// "del" fades the highlight out but keeps currentSelectFrame referenced, so the next named
		// frame fades it again.
		if (tutorialMessages[state].selectFrame == "del") {
			if (currentSelectFrame != null) {
				TweenColor.Begin(currentSelectFrame, 0.2f, Color.clear).style = UITweener.Style.Once;

				TweenAlpha.Begin(currentSelectFrameMask, 0f, 0f).style = UITweener.Style.Once;
			}
		}

		// Applies the step's maskAlpha over 0.1 s. For the default 0 this clears any dimming left
		// from an earlier step.
		if (state == 0) {
			TweenAlpha.Begin(mask, 0.1f, tutorialMessages[state].maskAlpha);
		} else {
			TweenAlpha.Begin(mask, 0.1f, tutorialMessages[state].maskAlpha);
		}

		// Eases the root over 0.3 s to the height of this step's pos. The x and z stay 0.
		switch (tutorialMessages[state].pos) {
		case MessagePos.up:
			TweenPosition.Begin(fukidashi.root, 0.3f, new Vector3(0f, 400f, 0f)).method = UITweener.Method.EaseOut;
			break;
		case MessagePos.top:
			TweenPosition.Begin(fukidashi.root, 0.3f, new Vector3(0f, 340f, 0f)).method = UITweener.Method.EaseOut;
			break;
		case MessagePos.mid:
			TweenPosition.Begin(fukidashi.root, 0.3f, Vector3.zero).method = UITweener.Method.EaseOut;
			break;
		case MessagePos.midVs:
			TweenPosition.Begin(fukidashi.root, 0.3f, new Vector3(0f, 120f, 0f)).method = UITweener.Method.EaseOut;
			break;
		case MessagePos.bottom:
			TweenPosition.Begin(fukidashi.root, 0.3f, new Vector3(0f, -80f, 0f)).method = UITweener.Method.EaseOut;
			break;
		case MessagePos.bottomVs:
			TweenPosition.Begin(fukidashi.root, 0.3f, new Vector3(0f, -300f, 0f)).method = UITweener.Method.EaseOut;
			break;
		}

		// Incremented only after the step is fully applied, so OnClick sees the end of the list
		// only once the last step has run.
		state++;

		// The flag is cleared before the queued step starts, so that step can set it again. The
		// Length check stops the queue at the end of the list.
		bActiveStateUpdate = false;
		if (reqStateUpdate) {
			reqStateUpdate = false;
			if (state < tutorialMessages.Length) StartCoroutine(DoStateUpdate());
		}
	}

	/// <summary>
	/// The dialog's restart callback. It keeps the current message array and replays it from step
	/// 0, starting from the opaque mask OnClick left behind.
	/// </summary>
	private void RestartTutorial() {
		isActive = true;
		state = 0;
		StateUpdate();
	}
	
	/// <summary>
	/// The dialog's exit callback. onFinish runs before the transit and is cleared so it fires only
	/// once. Every TutorialType has a case, so transitName is never left empty.
	/// </summary>
	private void Exit() {
		if (onFinish != null) {
			onFinish();
			onFinish = null;
		}

		string transitName = string.Empty;

		switch (tutorialType) {
		case TutorialType.textInput:
			transitName = "VGoToQuest";
			break;
		case TutorialType.itemEquip:
			transitName = "VGoToVsCpuItemSetting";
			break;
		case TutorialType.wordHistory:
			transitName = "VGoToWordHistory";
			break;
		case TutorialType.myRoom:
			transitName = "VGoToMyRoom";
			break;
		case TutorialType.itemStore:
			transitName = "VGoToItemStore";
			break;
		case TutorialType.vsTextInput:
			// Sets the battle's state before transiting into it.
			BattleVs.state = BattleVs.State.battleStart;
			transitName = "VGoToBattleVs";
			break;
		case TutorialType.vsMenu:
			transitName = "VGoToTopMenu";
			break;
		case TutorialType.vsWorldBattle:
			transitName = "VGoToLeagueMenu";
			break;
		case TutorialType.vsItemStore:
			transitName = "VGoToItemStoreVs";
			break;
		case TutorialType.vsWordHistory:
			// Tells VsMenu to open its word-book panel when the top menu is enabled.
			VsMenu.openWordBookPanelOnEnable = true;
			transitName = "VGoToTopMenu";
			break;
		case TutorialType.vsMission:
			transitName = "VGoToMissionMenu";
			break;
		case TutorialType.textInputHelp:
		case TutorialType.itemEquipHelp:
		case TutorialType.wordHistoryHelp:
		case TutorialType.myRoomHelp:
		case TutorialType.itemStoreHelp:
		case TutorialType.vsTextInputHelp:
		case TutorialType.vsMenuHelp:
		case TutorialType.vsWorldBattleHelp:
		case TutorialType.vsItemStoreHelp:
		case TutorialType.vsWordHistoryHelp:
		case TutorialType.vsMissionHelp:
			transitName = "VGoToHelp";
			break;
		}

		SceneManager.Transit (transitName, false, null, null, null);
		// Called right after the transit request.
		InputCanceler.SetActiveInTransit();
	}

	/// <summary>
	/// Clears both UI textures before unloading the referenced resource. It also resets
	/// nameImageTex, so any later ChangeTexture call reloads even a name it loaded before.
	/// </summary>
	private void ReleaseTexture()
	{
		bgImage.MainImage.SetTexture(null);
		bgImage.BackImage.SetTexture(null);

		if (roImageTex != null) {
			ResourceManager.UnloadResource(roImageTex, false);
			roImageTex = null;
		}

		nameImageTex = null;
	}

	/// <summary>
	/// Static handle and name of the current screenshot. ChangeTexture sets the name when the load
	/// is requested, and SetTexture sets the handle when the load completes.
	/// </summary>
	private static ReffedObject roImageTex = null;
	private static string nameImageTex = null;
	/// <summary>
	/// Returns at once if the same name was requested last. Otherwise it requests "Tutorial/" plus
	/// the name asynchronously with SetTexture as the callback; for example, vsMenu requests
	/// "Tutorial/999_Tuto_SS_VsMenu_01_v230". The coroutine ends immediately and does not wait for
	/// the load.
	/// </summary>
	private IEnumerator ChangeTexture(string textureName)
	{
		if (nameImageTex == textureName) yield break;

		string path = "Tutorial/" + textureName;
		System.Action<ReffedObject> nextFunc = ((ReffedObject ro) => {
			SetTexture(ro);
		});
		
		ResourceManager.LoadResourceAsync(path, null, nextFunc, null, true);

		nameImageTex = textureName;
		yield break;
	}

	/// <summary>
	/// Load callback. The previous texture is released before the new one is shown and kept, so
	/// only one screenshot handle is held at a time. Because ReleaseTexture runs here, nameImageTex
	/// is null after this call.
	/// </summary>
	private void SetTexture(ReffedObject ro)
	{
		Texture2D tex2D = ro.obj as Texture2D;
		
		ReleaseTexture();

		bgImage.MainImage.SetTexture(tex2D);
		bgImage.BackImage.SetTexture(tex2D);
		roImageTex = ro;
	}

	/// <summary>
	/// Fixed keys that don't follow the "Visited_" plus type-name pattern. DeleteTutorialPref
	/// removes them together with the pattern keys.
	/// </summary>
	private static string[] tutorialPrefKeyList =
	{
		"VisitedWordHistory",
		"VisitedMyRoom",
		"VisitedItemStore",
	};

	/// <summary>
	/// Removes the three fixed keys and one "Visited_" key for each of the 22 TutorialType members,
	/// such as "Visited_vsMenu", which is 25 keys in all. Afterwards WillStartTutorial returns true
	/// for every type.
	/// </summary>
	public static void DeleteTutorialPref()
	{
		List<string> deleteList = new List<string>();
		//既存のチュートリアル
		deleteList.AddRange(tutorialPrefKeyList);

		//追加したチュートリアル
		foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
		{
			deleteList.Add("Visited_" + type);
		}

		GameManager.PrefsDeleteKey(deleteList.ToArray());
	}

	/// <summary>
	/// For example, vsMenuHelp gives "Visited_vsMenuHelp". The key follows the enum member's name,
	/// so renaming a member changes its key.
	/// </summary>
	private static string GetKeyFromType(TutorialType type) {
		return "Visited_" + type.ToString();
	}
	
	/// <summary>
	/// Only whether the key exists matters; its value is never read here.
	/// </summary>
	public static bool WillStartTutorial(TutorialType type)
	{
		string prefKey = GetKeyFromType(type);
		return !(GameManager.PrefsHasKey(prefKey));
	}

	/// <summary>
	/// Returns at once; the coroutine runs on GameManager. Within this class the key is written
	/// only by onFinish when Exit runs, so this keeps returning true for the type until the
	/// tutorial is left through Exit.
	/// </summary>
	public static bool StartTutorial(TutorialType type)
	{
		if (WillStartTutorial(type))
		{
			string prefKey = GetKeyFromType(type);
			GameManager.StartCoroutine(Tutorial.DoStartTutorial(type, prefKey, true));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Locks input and waits 1 s before setting tutorialType, which OnEnable in the tutorial scene
	/// reads. It then installs onFinish, capturing prefKey, to write the visited key. StartTutorial
	/// passes true for bNetworkSync.
	/// </summary>
	static IEnumerator DoStartTutorial(TutorialType type, string prefKey, bool bNetworkSync = false)
	{
		InputCanceler.SetActive(true);
		InputCanceler.isLock = true;
		yield return new WaitForSeconds(1f);

		tutorialType = type;

		Tutorial.onFinish = () => {
			GameManager.PrefsSet(prefKey, true);
		};

		System.Action nextFunc = () => {
			InputCanceler.isLock = false;
			InputCanceler.SetActive(false);
		};
		// nextFunc is passed as the transit's last callback and releases the input lock taken at
		// the start.
		SceneManager.Transit("VGoToTutorial", bNetworkSync, null, null, nextFunc);
	}
}
