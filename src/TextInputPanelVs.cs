/*
 * Drives the versus text input panel. Awake builds a 5 by 5 grid of input buttons from
 * inputButtonVsPrefab and caches labels, sprites and effect objects in static fields. OnEnable
 * resets the score, gauges and skill display for a new round and shows whichever mission-battle
 * covers the current rule asks for. SetTextInputEffect plays the flash, tap, point and sound
 * feedback for each accepted word. The running total lives in the static totalScore and is copied
 * to BattleVs.totalScore after every word. The static fields point at the objects of the last
 * panel that ran Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TextInputPanelVs : MonoBehaviour
{
	public GameObject inputButtonVsPrefab;
	
	/// <summary>
	/// 入力パネルのタッチエフェクト関連
	/// </summary>
	static GameObject flashEffect;
	static GameObject pointEffect;
	static GameObject extendTimeEffect;
	static GameObject tapEffect;

	
	/// <summary>
	/// スコア関連
	/// </summary>
	static UILabel pointLabel;
	static UILabel pointLabelBg;
	static UILabel extendTimeLabel;
	static UILabel extendTimeLabelBg;
	static UISprite tenSprite;
	static UISprite byouSprite;
	static UILabel totalScoreLabel;

	// 技表示に関する オブジェクト
	public static GameObject funcButton2FavWordHintEffect;	// この演出自体を消したい場合に消す対象
	public static GameObject funcButton3FavWordHintEffect;	// この演出自体を消したい場合に消す対象

	/// <summary>
	/// 技表示に関して
	/// </summary>
	// 「技：」のテキスト表示
	static GameObject skillLabel;
	// 技リスト 以下（0）～（2）
	static GameObject[] goSkills;
	// フラッシュ矯正数個数表示（３つ以上ストックを持つ場合はそれを表示）
	static GameObject flashFixStatus;

	// ミッションバトルで使用可能ボタンを制限した場合に表示するカバー
	static GameObject goInputButtonCoversRoot;
	static GameObject goInputButtonCover_ResetButton;

	static GameObject goInputButtonCover_KeyPadLine;
	static GameObject goInputButtonCover_AllFuncButtons;

	static GameObject goInputButtonCover_FuncButton_01;
	static GameObject goInputButtonCover_FuncButton_02;
	static GameObject goInputButtonCover_FuncButton_03;
	
	/// <summary>
	/// 現在のスコア合計
	/// </summary>
	private static int totalScore = 0;

	static UISprite exGauge;
	static UILabel exLabel;
	static UILabel gemsNum;

	GameObject rootPanel;
	GameObject textInputPanelVs;

	// 打った文字の数に対応した色
	private readonly static string[] Sprites = {
		"", "",
		"002_InputPanel_TapEffect_White" , //2文字：ＯＫ！
		"002_InputPanel_TapEffect_Blue"  , //3文字：ＰＥＲＦＥＣＴ！
		"002_InputPanel_TapEffect_Blue"  , //4文字：ＧＲＥＡＴ！
		"002_InputPanel_TapEffect_Yellow", //5文字：ＴＲＩＣＫＹ！
		"002_InputPanel_TapEffect_Yellow", //6文字：ＧＯＯＤ！
		"002_InputPanel_TapEffect_Yellow", //7文字：ＧＯＯＤ！
		"002_InputPanel_TapEffect_Red"   , //8文字：ＡＷＥＳＯＭＥ！
		"002_InputPanel_TapEffect_Red"   , //9文字：ＡＷＥＳＯＭＥ！
		"002_InputPanel_TapEffect_Rainbow", //10文字：ＥＸＣＥＬＬＥＮＴ！
	};

	// 打った文字の数に対応した色
	private readonly static Color[] Colors = {
		Color.white, Color.white,
		Color.white,                               //2文字：ＯＫ！
		new Color(0.5f, 0.5f, 1.0f),	//3文字：ＰＥＲＦＥＣＴ！
		new Color(0.5f, 0.5f, 1.0f),	//4文字：ＧＲＥＡＴ！
		Color.yellow,	//5文字：ＴＲＩＣＫＹ！
		Color.yellow,	//6文字：ＧＯＯＤ！
		Color.yellow,	//7文字：ＧＯＯＤ！
		new Color(1.0f, 0.3f, 0.3f),	//8文字：ＡＷＥＳＯＭＥ！
		new Color(1.0f, 0.3f, 0.3f),	//9文字：ＡＷＥＳＯＭＥ！
		new Color(1.0f, 0.3f, 0.3f),	//10文字：ＥＸＣＥＬＬＥＮＴ！
	};

	// 打った文字の数に対応した音
	private readonly static string[] InputButtonSfxs = {
		"", "",
		"se_shiritori_ok_lv01",					//2文字：ＯＫ！
		"se_shiritori_ok_lv02",	//3文字：ＰＥＲＦＥＣＴ！
		"se_shiritori_ok_lv02",	//4文字：ＧＲＥＡＴ！
		"se_shiritori_ok_lv03",	//5文字：ＴＲＩＣＫＹ！
		"se_shiritori_ok_lv03",	//6文字：ＧＯＯＤ！
		"se_shiritori_ok_lv03",	//7文字：ＧＯＯＤ！
		"se_shiritori_ok_lv04",	//8文字：ＡＷＥＳＯＭＥ！
		"se_shiritori_ok_lv04",	//9文字：ＡＷＥＳＯＭＥ！
		"se_shiritori_ok_lv04",	//10文字：ＥＸＣＥＬＬＥＮＴ！
	};

	// 打った文字の数に対応した音声
	private readonly static string[] InputVoiceSfxs = {
		"", "",
		"Kengo_006",
		"Kengo_007",
		"Kengo_008",
		"Kengo_009",
		"Kengo_010",
		"Kengo_011",
		"Kengo_012",
		"Kengo_013",
		"Kengo_015",
		"", "",
		"Kengo_016",
		"Kengo_017",
		"Kengo_018",
		"Kengo_019",
		"Kengo_020",
		"Kengo_021",
		"Kengo_022",
		"Kengo_023",
		"Kengo_015",
	};
	
	public static void UpdateGemStatus()
	{
		// The gem count comes from GameManager.player, not from playerVs.
		gemsNum.text = GameManager.player.GetGems().ToString();
	}
	
	public void SetTextInputEffect(int score, int textLength)
	{
		// The flash sprite is made opaque and its frame animation restarted for each word.
		flashEffect.GetComponent<UISprite>().alpha = 1;
		flashEffect.GetComponent<UISpriteAnimation>().Reset();
		// OnEnable leaves the tap tween disabled, so it is switched on when a word arrives and
		// then rewound to play from the start.
		if (!tapEffect.GetComponent<TweenColor>().enabled) {
			tapEffect.GetComponent<TweenColor>().enabled = true;
		}
		tapEffect.GetComponent<TweenColor>().ResetToBeginning();
		
		// Sprites, Colors and InputButtonSfxs each have 11 entries, so textLength must be 0 to 10.
		// A score of 0 always uses the white tap sprite.
		string sprite =  Sprites[textLength];
		if(score == 0){
			sprite = "002_InputPanel_TapEffect_White";
		}
		tapEffect.GetComponent<UISprite>().spriteName = sprite;
		Color color = Colors[textLength];
		if(!pointEffect.activeSelf) pointEffect.SetActive(true);
		
		pointLabel.text = score.ToString();
		pointLabel.color = color;
		pointLabelBg.text = score.ToString();
		tenSprite.color = color;
		
		// PointAnim fades the point display in and then out; pointEffect is reactivated above if
		// an earlier run has already hidden it.
		StartCoroutine("PointAnim");
		
		// スコアを足す
		totalScore += score;
		// The counter animation lasts longer for bigger single scores: under 1000 gives 0.6 s,
		// 3000 gives 1.0 s, 7000 gives 1.4 s, and 10000 or more gives 1.8 s.
		float animTime = 0.6f;
		if (score < 1000) {
			animTime = 0.6f;
		}
		if (1000 <= score && score < 5000) {
			animTime = 1.0f;
		}
		if (5000 <= score && score < 10000) {
			animTime = 1.4f;
		}
		if (10000 <= score) {
			animTime = 1.8f;
		}
		
		DrawUtil.AnimCounterBegin(totalScoreLabel.gameObject, totalScore, true, animTime);

		// Kept in step so that the battle sees the same total as the label.
		BattleVs.totalScore = totalScore;
		
		if (score == 0) {
			GameManager.PlaySFX("se_shiritori_ok_lv00");
		} else {
			GameManager.PlaySFX(InputButtonSfxs[textLength]);
		}
		// About half the time, the voice comes from the second block of InputVoiceSfxs, which
		// starts 11 entries later. For example, textLength 4 plays entry 4 or entry 15.
		if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5) {
			textLength += 11;
		}
		GameManager.PlaySFX(InputVoiceSfxs[textLength]);
		
		UpdateExGauge();
	}
	
	/// <summary>
	/// 点数絵文字のアニメーション
	/// </summary>
	/// <returns>The anim.</returns>
	private System.Collections.IEnumerator PointAnim()
	{
		//表示し
		DrawUtil.FadeInWithChildren(pointEffect, 1.2f, 0.1f, 0f, UITweener.Method.Linear);
		
		// After the 0.1 s fade-in, the display holds until 0.6 s; the 0.2 s fade-out then finishes
		// within the 0.3 s wait before the object is deactivated.
		yield return new WaitForSeconds(0.6f);

		//隠す
		DrawUtil.FadeOutWithChildren(pointEffect, 1.0f, 0.2f, 0f, UITweener.Method.Linear);

		yield return new WaitForSeconds(0.3f);

		pointEffect.SetActive(false);
	}

	/// <summary>
	/// EXポイントゲージ更新
	/// </summary>
	void UpdateExGauge ()
	{
		// fillAmount takes the ratio directly, so the ratio is expected in 0..1; the label shows
		// the separate percent value.
		float ratio = GameManager.playerVs.GetExPointRatio();
		exGauge.fillAmount = ratio;
		exLabel.text = GameManager.playerVs.GetExPointPercent().ToString() + "％";
	}
	
	/// <summary>
	/// 技表示を更新、自分の技はここで反映されます
	/// コンボ中とかアイテム発動中は適宜切り替わります
	/// </summary>
	/// <param name="avatarVs">Avatar vs.</param>
	/// <param name="rightAlign">Right align.</param>
	void UpdateSkills (PlayerVs.AvatarVs avatarVs, bool rightAlign)
	{
		// 2016/07/15 変更
		// 技か、フラッシュ矯正しかストックしないように変更
		// 仕様変更のため以下の処理を加える
		
		// 見た目リセット
		for (int i = 0; i < 3; i++) {
			// Every slot, the flash count and the label are hidden first, so that only what this
			// call decides is visible afterwards.
			goSkills[i].SetActive(false);
		}
		flashFixStatus.SetActive(false);
		skillLabel.SetActive(false);
		
		// フラッシュ矯正ストックしてたら・・・
		if ( GameManager.playerVs.GetFlashFixCnt() > 0 ) {
			flashFixStatus.SetActive(true);
			SetFlashFixCount(GameManager.playerVs.GetFlashFixCnt());
		} else {
			List<string> skillNames = new List<string>();
			{
				// スロット順番で３個積んで表示する(処理はそのまま
				// （もし、積むのはヘッドスロットフォントとかだとしても一応さいしょのスロットから順に並べるから問題ないと思う）
				string skillName;
				skillName = DrawItemIconVs.GetSkillIconName(avatarVs.Head);
				if (!string.IsNullOrEmpty(skillName)) {
					skillNames.Add(skillName);
				}
				skillName = DrawItemIconVs.GetSkillIconName(avatarVs.Body);
				if (!string.IsNullOrEmpty(skillName)) {
					skillNames.Add(skillName);
				}
				skillName = DrawItemIconVs.GetSkillIconName(avatarVs.Accessory);
				if (!string.IsNullOrEmpty(skillName)) {
					skillNames.Add(skillName);
				}
			}
			// 技つんでたら「技：」テキスト表示を表示する
			// 矢印を右寄せにする技・・・数が少ないほうから表示されるので、１個目が２個目に、２個目が３個目に移動するように右寄せをつくる
			int count = skillNames.Count;
			// Right alignment fills the slots from the end. With 1 skill the offset is 2 and the
			// icon goes into slot 2; with 3 skills the offset is 0.
			int rightAlignOffset = rightAlign ? 3 - count : 0;
			
			for (int i = 0; i < count; ++i) {	// 個数はもちろん昔と同じ並び順で
				goSkills[rightAlignOffset+i].SetSprite("Icon", skillNames[i]);	// 名前取ったアイコンを設定する
				goSkills[rightAlignOffset+i].SetActive(true);
			}
			// In this branch the label is shown even when no slot gave a skill name.
			skillLabel.SetActive(true);
		}
	}

	/// <summary>
	/// フラッシュ矯正の残り数を表示する
	/// </summary>
	/// <param name="count"></param>
	public static void SetFlashFixCount(int count)
	{
		flashFixStatus.SetLabel("Count", count.ToString());
	}

	void Awake()
	{
		// rootPanel is searched from this object, while the effect objects below are found by
		// scene-wide path with GameObject.Find.
		rootPanel = gameObject.FindChild("Camera/Anchor/Panel");
		textInputPanelVs = rootPanel.FindChild("TextInputPanel");

		flashEffect = GameObject.Find("FlashEffect/Effect");
		tapEffect = GameObject.Find("TextInputButton/TapEffect");
		pointEffect = GameObject.Find("PointEffect");
		pointLabel = GameObject.Find("PointEffect/Point").GetComponent<UILabel>();
		pointLabelBg = GameObject.Find("PointEffect/PointBg").GetComponent<UILabel>();
		tenSprite = GameObject.Find("PointEffect/Ten").GetComponent<UISprite>();

		extendTimeEffect = GameObject.Find("ExtendTimeEffect");
		extendTimeLabel = GameObject.Find("ExtendTimeEffect/ExtendTime").GetComponent<UILabel>();
		extendTimeLabelBg = GameObject.Find("ExtendTimeEffect/ExtendTimeBg").GetComponent<UILabel>();
		byouSprite = GameObject.Find("ExtendTimeEffect/Byou").GetComponent<UISprite>();

		exGauge = rootPanel.GetComponent<UISprite>("Status/ExGauge/Gauge");
		exLabel = rootPanel.GetComponent<UILabel>("Status/ExGauge/Label");
		gemsNum = rootPanel.GetComponent<UILabel>("Status/Base/GemsNum");

		totalScoreLabel = rootPanel.GetComponent<UILabel>("Info/Score/Value");
		goSkills = new GameObject[3];
		goSkills[0] = rootPanel.FindChild("Info/Skills/Skill01");
		goSkills[1] = rootPanel.FindChild("Info/Skills/Skill02");
		goSkills[2] = rootPanel.FindChild("Info/Skills/Skill03");
		skillLabel = rootPanel.FindChild("Info/Skills/SkillLabel");
		flashFixStatus = rootPanel.FindChild("Info/Skills/FlashFix");
		
		// Rows and columns both run from 1 to 5, naming the buttons InputButton11 to
		// InputButton55. x = c*120-360 gives -240 to 240, and y = -100r+180 gives 80 down to -320.
		for (int r=1; r<6; r++) {
			for (int c=1; c<6; c++) {
				GameObject inputButton = Instantiate(inputButtonVsPrefab, textInputPanelVs.transform.position, textInputPanelVs.transform.rotation) as GameObject;
				inputButton.name = string.Format("InputButton{0}{1}", r, c);
				inputButton.transform.parent = textInputPanelVs.transform;
				inputButton.transform.localScale = Vector3.one;
				inputButton.transform.localPosition = new Vector3(c*120-360, r*(-100)+180, 0);
			}
		}

		funcButton2FavWordHintEffect = GameObject.Find("FuncButton02/FavWordHint");
		funcButton3FavWordHintEffect = GameObject.Find("FuncButton03/FavWordHint");
		
		
		goInputButtonCoversRoot = textInputPanelVs.FindChild("InputButtonCovers");
		goInputButtonCover_ResetButton = goInputButtonCoversRoot.FindChild("ResetButton");
		goInputButtonCover_KeyPadLine = goInputButtonCoversRoot.FindChild("KeyPadLine");
		goInputButtonCover_AllFuncButtons = goInputButtonCoversRoot.FindChild("AllFuncButtons");
		goInputButtonCover_FuncButton_01 = goInputButtonCoversRoot.FindChild("FuncButton_01");
		goInputButtonCover_FuncButton_02 = goInputButtonCoversRoot.FindChild("FuncButton_02");
		goInputButtonCover_FuncButton_03 = goInputButtonCoversRoot.FindChild("FuncButton_03");
		// The covers stay hidden until OnEnable finds a mission battle.
		goInputButtonCoversRoot.SetActive(false);
	}

	void OnEnable()
	{
		// データのリセット
		UpdateExGauge();
		UpdateGemStatus();

		// The flash is made invisible, the tap tween is parked at black and disabled, and the
		// point and time-extension popups stay hidden until the next word.
		flashEffect.GetComponent<UISprite>().alpha = 0f;
		tapEffect.GetComponent<TweenColor>().value = Color.black;
		tapEffect.GetComponent<TweenColor>().enabled = false;
		pointEffect.SetActive(false);
		extendTimeEffect.SetActive(false);
		
		// The total restarts at 0 on each enable, and the label is set directly instead of being
		// animated.
		totalScore = 0;
		totalScoreLabel.text = totalScore.ToString();
		
		// フラッシュ矯正プレイヤー①＝自分へのアイテム使用状態の反映
		UpdateSkills(GameManager.playerVs.avatar, false);
		
		
		if(VersusManager.IsMissionBattle())
		{
			goInputButtonCoversRoot.SetActive(true);
			goInputButtonCover_ResetButton.SetActive(VersusManager.Rule.DisableReset);

			// もし入力不可ラインが１以上存在する場合はカバーを表示する（ライン 0 は見えない，ライン 1は見える， ライン 2 は見え斉）
			if(VersusManager.Rule.DisablePanelLine > 0)
			{
				goInputButtonCover_KeyPadLine.SetActive(true);
				
				// 親オブジェクトであるincoversルートの位置は０位置をしている
				// （childCount は親オブジェクトが追加されると下の子供が増えるので計算が大変になる・・・）
				goInputButtonCover_KeyPadLine.transform.localPosition = new Vector3(0 , 80 + -100 * (VersusManager.Rule.DisablePanelLine-1), 0);
			}
			else
				goInputButtonCover_KeyPadLine.SetActive(false);
			
			// Each function-button cover is switched directly from its own rule flag.
			goInputButtonCover_AllFuncButtons.SetActive(VersusManager.Rule.DisableAllFuncButtons);
			goInputButtonCover_FuncButton_01.SetActive(VersusManager.Rule.DisableFunc01Button);
			goInputButtonCover_FuncButton_02.SetActive(VersusManager.Rule.DisableFunc02Button);
			goInputButtonCover_FuncButton_03.SetActive(VersusManager.Rule.DisableFunc03Button);
		}
		else
		{
			goInputButtonCoversRoot.SetActive(false);
		}
	}
    
	void Update()
    {
		// Runs every frame while the panel is active.
		GameManager.SetFont(this);
    }
}
