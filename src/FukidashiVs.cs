/*
 * Shows speech balloons in the versus battle, each with vertical text, reading (ruby) text and an
 * optional damage score, drawn from a shared pool of balloon objects. Show starts the DoShow
 * coroutine, which takes a pooled object, places and sizes it by text length, fills in the labels,
 * animates the base and skill damages and updates the HP gauge. It then fades the balloon out and
 * returns it to the pool. Pool, root, reference labels and draw depth are static, so every
 * instance shares them. Awake must run before any Show.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class FukidashiVs : MonoBehaviour
{
	public enum FukidashiType
	{
		normal	,
		chain	,
		overkill,
		finish	,
		__no_use,	// FukidashiType.balloonChoice という列挙子が存在していましたが、使われていないようなので「__no_use」に上書きしました
		winMessage,
		helloMessage
	};

	/// <summary>
	/// Indexed by the capped text length from DoShow, 0 to 15, so each of the three size tables
	/// needs 16 entries.
	/// </summary>
	private static readonly string[] BaseSprite =
	{
		"efx_baloon_lv01",
		"efx_baloon_lv01",
		"efx_baloon_lv01",
		"efx_baloon_lv01",
		"efx_baloon_lv02",
		"efx_baloon_lv02",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
		"efx_baloon_lv03",
	};
	private static readonly float[] HeightScale =
	{
		1.0f,
		1.0f,
		0.8f,
		1.0f,
		0.85f,
		1.0f,
		0.90f,
		1.0f,
		1.0f,
		1.0f,
		1.0f,
		1.0f,
		1.0f,
		1.0f,
		1.0f,
		1.1f,
	};
	private static readonly float[] FontScale =
	{
		1.5f,
		1.5f,
		1.5f,
		1.5f,
		1.5f,
		1.5f,
		1.5f,
		1.5f,
		1.35f,
		1.20f,
		1.05f,
		1.05f,
		0.90f,
		0.90f,
		0.75f,
		0.75f,
	};

	public GameObject _fukidashiPrefab;
	private static GameObject fukidashiPrefab;
	private static GameObjectPool fukidashiPool;
	private static GameObject lastFukidashi;

	/// <summary>
	/// Turns horizontal text into vertical text: dash-like characters become a vertical bar and the
	/// ellipsis becomes a colon-like mark. Then a newline is put between every character, so "あいう"
	/// becomes "あ\nい\nう". Null or empty input comes back unchanged.
	/// </summary>
	public static string YokoToTate(string text)
	{
		if( !string.IsNullOrEmpty( text ) )
		{
			text = text.Replace( "ー", "丨" );
			text = text.Replace( "～", "丨" );
			text = text.Replace( "－", "丨" );
			text = text.Replace( "-", "丨" );
			text = text.Replace( "…", "：" );
			text = string.Join( "\n", text.Select( (c) => c.ToString() ).ToArray() );
		}
		return text;
	}

	private static readonly Color ScoreBaseColor = new Color32( 156, 220, 16, 255 );

	/// <summary>
	/// Base display time per balloon type, indexed by (int)type, so its order and count must match
	/// the seven FukidashiType members.
	/// </summary>
	private static readonly float[] Durations =
	{
		1.1f,
		0.7f,
		0.7f,
		1.5f,
		0.5f,
		1.5f,
		1.5f,
	};
	/// <summary>
	/// The side comes from the sign of the attacker's balloon position: positive means the player
	/// side. The global playerVs or enemyVs is then passed on instead of the given attacker and
	/// defender. No battle sequence is passed.
	/// </summary>
	public void Show( string text, string ruby, FukidashiType type, PlayerVs attacker, PlayerVs defender, int damage = -1, float duration = 0.0f )
	{
		var isPlayer = attacker.avatar.GetFukidashiPos() > 0.0f;
		var attackerVs = isPlayer ? GameManager.playerVs : GameManager.enemyVs;
		var defenderVs = isPlayer ? GameManager.enemyVs : GameManager.playerVs;
		StartCoroutine( DoShow( null, isPlayer, text, ruby, type, attackerVs, defenderVs, damage, duration ) );
	}
	public void Show( BattleSequence bs, bool isPlayer, string text, string ruby, FukidashiType type, PlayerVs attackerVs, PlayerVs defenderVs, int damage = -1, float duration = 0.0f )
	{
		StartCoroutine( DoShow( bs, isPlayer, text, ruby, type, attackerVs, defenderVs, damage, duration ) );
	}

	/// <summary>
	/// Set true when DoShow starts and set false again on each path once the damage animation or
	/// the HP gauge has settled.
	/// </summary>
	public static bool mustWaitFukidashiAction = false;	// フキダシの演出でSEを流す処理を停止させたい時に使う

	private IEnumerator DoShow( BattleSequence bs, bool isPlayer, string text, string ruby, FukidashiType type, PlayerVs attackerVs, PlayerVs defenderVs, int damage, float duration )
	{
		mustWaitFukidashiAction = true;
		GameObject go = fukidashiPool.GetNewObject();
		lastFukidashi = go;
		go.transform.position = root.transform.position;
		go.transform.rotation = root.transform.rotation;
		go.transform.parent = root.transform;
		go.transform.localScale = Vector3.one;
		GameObject goFukidashi = go.FindChild( "Fukidashi" );
		GameObject fukidashiBase = goFukidashi.FindChild( "Base" );
		UILabel labelText = goFukidashi.GetLabel( "Text" );
		UILabel labelRuby = goFukidashi.GetLabel( "Ruby" );
		
		GameObject goScoreRoot = go.FindChild( "ScoreRoot" );
		GameObject goScoreLabel = goScoreRoot.FindChild( "Score/Label" );
		UILabel labelScoreLabel = goScoreRoot.GetLabel( "Score/Label" );
		UILabel labelScoreLabelBg = goScoreRoot.GetLabel( "Score/LabelBg" );
		
		// Horizontal position comes from the avatar of the side that is speaking.
		var posx = (isPlayer ? GameManager.playerVs : GameManager.enemyVs).avatar.GetFukidashiPos();
		switch( type )
		{
		case FukidashiType.helloMessage:
			// Greeting balloons sit 250 units off centre, below for a negative x and above for a
			// positive x.
			go.transform.localPosition = new Vector3( posx, posx < 0.0f ? -250.0f : 250.0f, 0.0f );
			break;
		case FukidashiType.winMessage:
			go.transform.localPosition = new Vector3( posx, 0, 0 );
			break;
		case FukidashiType.overkill:
			go.transform.localPosition = new Vector3( Random.Range( -100.0f, 300.0f ), Random.Range( -300.0f, 300.0f ), 0.0f );
			break;
		default:
			go.transform.localPosition = new Vector3( posx, Random.Range( 0.0f, 250.0f ), 0.0f );
			break;
		}
		// Length is the larger of the text length and half the ruby length, capped at 15 to stay
		// inside the tables. Ruby must not be null when text is non-empty. Example: text "ねこ",
		// ruby "ねこ" gives max(2,1)=2, so height scale 0.8, sprite lv01, height 512 and font scale
		// 1.5.
		var textLength = string.IsNullOrEmpty( text ) ? 0 :
							Mathf.Min( 15, Mathf.Max( text.Length, ruby.Length / 2 ) );
		fukidashiBase.transform.localScale = new Vector3( 1.0f, HeightScale[ textLength ], 1.0f );
		fukidashiBase.SetSprite( BaseSprite[ textLength ] );
		fukidashiBase.GetComponent<UISprite>().height = textLength < 4 ? 512 : 1024;
		labelText.gameObject.transform.localScale = new Vector3( FontScale[ textLength ], FontScale[ textLength ], 1.0f );

		if( type == FukidashiType.chain )
		{
			fukidashiBase.GetComponent<UISprite>().alpha = 0.7f;
			labelRuby.alpha = 0.7f;
			labelText.alpha = 0.7f;
		}
		else
		{
			fukidashiBase.GetComponent<UISprite>().alpha = 1.0f;
			labelRuby.alpha = 1.0f;
			labelText.alpha = 1.0f;
		}
		
		// 縦書きにしたメニューに対応できるようにアトラスフォントを変更する
		go.SetLabelFont( "Fukidashi/Text" );

		if( type == FukidashiType.normal )
		{
			// Only normal balloons are read aloud, using the ruby before it is made vertical.
			GameManager.ReadText( ruby, isPlayer );
		}

		text = YokoToTate( text );
		ruby = YokoToTate( ruby );
		
		// [撲滅戦][ほんき戦]末尾に「ん」がつくと相手の不利になるアイテムがある場合に、
		// 自分が「ん」で終わるカードを持っている場合「ん」の色を変える
		if( attackerVs.CanEndWithN() == false && ruby.EndsWith( "ん" ) )
		{
			ruby = ruby.Insert( ruby.Length - 1, "[FF0000]" );
		}
		
		labelRuby.text = ruby;
		labelText.text = text;
		
		// The shared counter only grows until OnEnable resets it, so each new balloon draws above
		// earlier ones. Text and ruby share one depth.
		fukidashiBase.GetComponent<UISprite>().depth = ++lastDepth;
		labelText.depth = ++lastDepth;
		labelRuby.depth = lastDepth;
		labelScoreLabelBg.depth = ++lastDepth;
		labelScoreLabel.depth = ++lastDepth;

		// Chain skill damage from both sides is moved out of the base figure and into the skill
		// figure, so the two add up to the full damage. Example: base 100, chain 20, chain skill
		// 10, additional 0, attack skill 30, defence skill 5 gives basic 110, skill 35 and a total
		// of 145.
		int chainSkillDamage = attackerVs.ChainSkillDamage + defenderVs.ChainSkillDamage;
		int basicDamage = attackerVs.BaseDamage + attackerVs.ChainDamage - chainSkillDamage + attackerVs.AdditionalDamage;
		int skillDamage = attackerVs.AttackSkillDamage - attackerVs.DefenseSkillDamage + chainSkillDamage;

		// The damage argument only switches the score on or off. The default of -1 hides it, and
		// so does overkill.
		if( type == FukidashiType.overkill || damage <= -1 )
		{
			goScoreRoot.SetActive( false );
		}
		else
		{
			goScoreRoot.SetActive( true );
			// Puts the score below the text column. Example: length 4 gives 42*4/2*1.5+52 = 178.
			float yPos = (42.0f) * textLength / 2.0f * FontScale[ textLength ] + 32 + 20;
			goScoreRoot.transform.localPosition = new Vector3( 0, -yPos, 0 );

			labelScoreLabelBg.text = labelScoreLabel.text = basicDamage.ToString();
			labelScoreLabel.color = ScoreBaseColor;
			labelScoreLabelBg.color = Color.white;

			if( isPlayer )
			{
				// Before any skill bonus, the gauge shows the defender's HP minus the basic
				// damage, floored at 0. Which slot gets the value depends on which side attacked.
				DrawHPVs.UpdateGauge( -1, Mathf.Max( 0, defenderVs.HitPointBeforeAttack - basicDamage ), 0.3f, false );
			}
			else
			{
				DrawHPVs.UpdateGauge( Mathf.Max( 0, defenderVs.HitPointBeforeAttack - basicDamage ), -1, 0.3f, false );
			}
			
			goScoreRoot.FindChild( "SkillScore" ).SetActive( false );
			goScoreRoot.FindChild( "CriticalRoot" ).SetActive( false );
		}
		
		// Pop-in effect: the balloon starts at 1.1 and shrinks to normal size over 0.05 seconds.
		go.transform.localScale = new Vector3( 1.1f, 1.1f, 1.0f );
		TweenScale ts = TweenScale.Begin( go, 0.05f, new Vector3( 1, 1, 1 ));
		ts.method = UITweener.Method.EaseIn;
		
		Vector3 pos = goScoreRoot.transform.localPosition;
		// The score starts 300 units off toward the attacker's side and slides back to its place.
		goScoreRoot.transform.localPosition = pos + new Vector3( isPlayer ? -300 : 300, 0 ,0 );
		TweenPosition tp = TweenPosition.Begin( goScoreRoot, 0.1f, pos );
		tp.method = UITweener.Method.EaseOutBack;
		
		yield return new WaitForSeconds(0.1f);

		// Finishing balloons add the line effect, stop the music and wait for the whole KO effect
		// before going on.
		if( type == FukidashiType.finish )
		{
			ShowLineEffect( true );

			// KO演出
			MusicPlayer.Stop( true );
			GameManager.PlaySFX( "se_battle_teki" );	// KO SE
			yield return StartCoroutine( BattleVs.DoKOEffect() );
		}
		
		// 強化ダメージがついていたら計算する
		bool isSkillDamage = goScoreRoot.activeSelf && ( attackerVs.IsAnySkillDamage() || defenderVs.IsAnySkillDamage() );
		if( isSkillDamage && !BattleVs.IsBattleAnimSkip() )	// 演出を飛ばすならこの演出も必要ない
		{
			// 技のスコアは少し待ってから表示
			if( !BattleVs.IsBattleAnimSkip() )	// 演出を飛ばすならこの演出も必要ない
			{
				yield return new WaitForSeconds( 0.25f );
			}
			
			// スキルスコアのベース
			GameObject goSkillScoreRoot = goScoreRoot.FindChild( "SkillScore" );
			goSkillScoreRoot.SetActive( true );
			
			// Nonzero damages fill the six slots Position0 onward in order, attacker's head, body
			// and accessory first. Each call with zero hides the slot at idx without advancing it.
			// Example: attacker head +10 and defender body -5 fill slots 0 and 1, and the loop
			// then hides slots 2 to 5.
			int idx = 0;
			int sdepth = lastDepth;
			var dmgs = attackerVs.skillDamages;
			AddSkillDamage( true, dmgs[ 0 ].TotalDamage, ref idx, goScoreRoot, sdepth, attackerVs.avatar.Head );
			AddSkillDamage( true, dmgs[ 1 ].TotalDamage, ref idx, goScoreRoot, sdepth, attackerVs.avatar.Body );
			AddSkillDamage( true, dmgs[ 2 ].TotalDamage, ref idx, goScoreRoot, sdepth, attackerVs.avatar.Accessory );
			dmgs = defenderVs.skillDamages;
			AddSkillDamage( false, dmgs[ 0 ].TotalDamage, ref idx, goScoreRoot, sdepth, defenderVs.avatar.Head );
			AddSkillDamage( false, dmgs[ 1 ].TotalDamage, ref idx, goScoreRoot, sdepth, defenderVs.avatar.Body );
			AddSkillDamage( false, dmgs[ 2 ].TotalDamage, ref idx, goScoreRoot, sdepth, defenderVs.avatar.Accessory );
			while( idx < 6 )
			{
				AddSkillDamage( false, 0, ref idx, goScoreRoot, sdepth, null );
				idx++;
			}
			++lastDepth;
			
			if( !BattleVs.IsBattleAnimSkip() )	// 演出を飛ばすならこの演出も必要ない
			{
				// ベースを表示すると動き始めてしまうので待つ
				yield return new WaitForSeconds( 0.1f );
			}
			
			// 強化で変化したダメージがあるならここで演出する
			if( skillDamage != 0 && !BattleVs.IsBattleAnimSkip() )	// デバッグで演出をスキップした場合は処理から省きたいので
			{
				float durationForSkillDamage = 0.5f;
				
				int totalDamage = basicDamage + skillDamage;
				
				Vector3 spos = go.transform.localPosition;
				if (skillDamage > 0)
				{
					spos += new Vector3( isPlayer ? 60 : -60, 90 );

					// 左端、右端に行き過ぎた場合の補正
					if( spos.x < -188 )
					{
						spos.x = -188;
					}
					else if( spos.x > 188 )
					{
						spos.x = 188;
					}

					float scale = 1.2f;
					float durationPosition = 0.1f;
					
					TweenPosition.Begin( go, durationPosition, spos ).method = UITweener.Method.EaseInOut;
					TweenScale.Begin( goFukidashi, durationPosition, new Vector3( scale, scale, scale ) ).method = UITweener.Method.EaseInOut;
					TweenColor.Begin( goScoreLabel, durationForSkillDamage, new Color32( 255, 83, 54, 255 ) );
					
					BattleVs.SetLastAttackMotion();
					if( type != FukidashiType.finish )
					{
						BattleVs.SetLastDefenseMotion(bs);
					}
				}
				else
				{
					spos += new Vector3( isPlayer ? -80 : 80, -120 );
					float scale = 0.8f;
					TweenPosition.Begin( go, durationForSkillDamage, spos ).method = UITweener.Method.EaseInOut;
					TweenScale.Begin( goFukidashi, durationForSkillDamage, new Vector3( scale, scale, scale ) ).method = UITweener.Method.EaseInOut;
					TweenColor.Begin( goScoreLabel, durationForSkillDamage, new Color32( 9, 153, 255, 255 ) );
					if( type != FukidashiType.finish )
					{
						defenderVs.SetCharaMotion( "nonsense01", 0.2f );
					}
				}
				
				if( !BattleVs.IsBattleAnimSkip() )	// デバッグで演出をスキップした場合は処理から省きたいので
				{
					// Counts both score labels up or down from the basic damage to the total,
					// floored at 0.
					DrawUtil.AnimCounterBegin ( labelScoreLabel.gameObject,
						Mathf.Max( totalDamage, 0 ),
						true, durationForSkillDamage, "{0}", basicDamage );
					DrawUtil.AnimCounterBegin ( labelScoreLabelBg.gameObject,
						Mathf.Max( totalDamage, 0 ),
						true, durationForSkillDamage, "{0}", basicDamage );
				}
				
				// HPゲージを更新する
				if( !BattleVs.IsBattleAnimSkip() )	// デバッグで演出をスキップした場合は処理から省きたいので
				{
					DrawHPVs.UpdateGauge( !isPlayer, 0.3f, false );
				}
				else
				{
					DrawHPVs.SetGauge( GameManager.playerVs.HitPoint, GameManager.enemyVs.HitPoint );
				}
				
				// デバッグで演出をスキップした場合は待たなくていい
				if( BattleVs.IsBattleAnimSkip() )
				{
					while( DrawHPVs.IsGaugeActive() )
					{
						yield return null;
					}
					
					mustWaitFukidashiAction = false;
				}
				else
				{
					// Waits until the gauge stops before clearing the flag, then holds for half a
					// second.
					yield return new WaitForSeconds( durationForSkillDamage - 0.5f );

					// DrawHPVsが動き終わるまでちょっとだけうっかり防止で止めとく
					while( DrawHPVs.IsGaugeActive() )
					{
						yield return null;
					}
					
					mustWaitFukidashiAction = false;

					yield return new WaitForSeconds( 0.5f );
				}
				
				// 効果抜群の表示
				GameObject goCriticalRoot = goScoreRoot.FindChild( "CriticalRoot" );
				GameObject goCritical = goCriticalRoot.FindChild( "Critical" );
				// The critical marker appears only when the attacker dealt weak-point damage. It
				// slides in from -300 and takes the current depth. Otherwise it is hidden and its
				// position is reset.
				if( attackerVs.TotalWeakDamage > 0 )
				{
					goCriticalRoot.SetActive( true );
					Vector3 cpos = goCritical.transform.localPosition;
					goCritical.transform.localPosition = new Vector3( -300, 0, 0 );
					goCritical.GetComponent<UISprite>().depth = lastDepth;
					TweenPosition.Begin( goCritical, 0.10f, cpos ).method = UITweener.Method.EaseOutBack;
					
					++lastDepth;
				}
				else
				{
					goCriticalRoot.SetActive( false );
					goCritical.transform.localPosition = Vector3.zero;
				}
			}
			else
			{
				// 演出をスキップしたらフラグ戻す
				mustWaitFukidashiAction = false;
			}
		}
		else
		{
			// 演出をスキップしたらフラグ戻す
			mustWaitFukidashiAction = false;
		}
		
		// 表示時間待ち
		float durationForDisp = duration != 0.0f ? duration : Durations[ (int)type ] - 0.25f;
		yield return new WaitForSeconds( durationForDisp );
		
		// フェードアウト
		float durationForFade = 0.3f;
		TweenAlpha.Begin( go, durationForFade, 0f );
		// Waits for the 0.3 second fade plus 0.5 seconds more before the object is released.
		yield return new WaitForSeconds( durationForFade + 0.5f );
		
		// Kill
		go.GetComponent<UIWidget>().alpha = 1;
		goFukidashi.transform.localScale = Vector3.one;
		labelScoreLabel.color = Color.white;
		go.SetActive( false );
		fukidashiPool.DestroyObject( go );
	}
	
	// 強化ダメージを表示させる
	private bool AddSkillDamage( bool bAttack, int d, ref int idx, GameObject rootGo, int sdepth, PlayerVs.Equip equip )
	{
		GameObject go = rootGo.FindChild ( "SkillScore/Position" + idx ) ;
		if( d != 0 )
		{
			EquipSkillType type = equip.GetSkillType();
			
			go.SetActive( true );
			
			GameObject goItem = go.FindChild( "Score" );
			UISprite sprite = goItem.GetComponent<UISprite>( "Icon" );
			sprite.spriteName = DrawItemIconVs.GetSkillIconName( type );
			sprite.depth = sdepth;
			
			UILabel label = goItem.GetComponent<UILabel>( "Score" );
			label.text = ( d >= 0 ? "+" : string.Empty ) + d;
			label.bitmapFont = bAttack ? refAttackScoreLabel.bitmapFont : refDefenseScoreLabel.bitmapFont;
			label.depth = sdepth;
			
			Vector3 p = goItem.transform.localPosition;
			// The item starts 300 units off toward its own side and slides back.
			goItem.transform.localPosition += new Vector3( bAttack ? -300 : 300, 0 ,0 );
			TweenPosition tp = TweenPosition.Begin( goItem, 0.10f, p );
			tp.method = UITweener.Method.EaseOutBack;
			
			++idx;
			
			return true;
		}
		
		go.SetActive( false );
		return false;
	}
	
	/// <summary>
	/// Hidden reference labels that only supply the attack and defence bitmap fonts.
	/// </summary>
	private static UILabel refAttackScoreLabel;
	private static UILabel refDefenseScoreLabel;

	private static GameObject root;
	private static GameObject lineEffect;
	/// <summary>
	/// Shared by every balloon to order draw depth. OnEnable sets it back to 0.
	/// </summary>
	private static int lastDepth = 0;
	private static bool didSetFont = false;
	
	/// <summary>
	/// Caches the root, line effect and reference labels into the statics, then builds a pool of 15
	/// balloons under the root.
	/// </summary>
	private void Awake()
	{
		root = gameObject.FindChild( "Root" );
		lineEffect = root.FindChild( "LineEffect" );
		lineEffect.SetActive( false );
		
		fukidashiPrefab = _fukidashiPrefab;
		
		refAttackScoreLabel = root.GetComponent<UILabel>( "refAttackScore" );
		refDefenseScoreLabel = root.GetComponent<UILabel>( "refDefenseScore" );
		
		fukidashiPool = GameObjectPool.Create( 15, fukidashiPrefab, root );
		
		didSetFont = false;
	}
	
	private void OnDestroy()
	{
		GameObjectPool.Release( ref fukidashiPool );
	}
	
	/// <summary>
	/// Resets draw depth on each enable, and sets the vertical-text font on every pooled object
	/// only once after each Awake.
	/// </summary>
	private void OnEnable()
	{
		lastDepth = 0;
		
		if( didSetFont == false )
		{
			// 縦書きにしたメニューに対応できるようにアトラスフォントを変更する
			fukidashiPool.pool.ForEach( ( go ) =>
			{
				go.SetLabelFont( "Fukidashi/Text" );
			});
			
			didSetFont = true;
		}
	}
	
	/// <summary>
	/// Does nothing when the effect is already in the requested state.
	/// </summary>
	public void ShowLineEffect( bool disp = true )
	{
		if( lineEffect.activeSelf == disp )
			return;
		StartCoroutine( LineEffectAction( disp ) );
	}
	/// <summary>
	/// Showing takes effect at once: the effect is placed near the last balloon and clamped to ±180
	/// by ±200, grows slowly and fades in. Hiding waits 1.3 seconds, fades over 0.2 seconds and
	/// then turns the effect off.
	/// </summary>
	private IEnumerator LineEffectAction( bool disp )
	{
		if ( disp )
		{
			lineEffect.SetActive( true );
			
			// 最後に出したフキダシの近くからエフェクトを出す
			Vector3 pos = lastFukidashi ? lastFukidashi.transform.localPosition : Vector3.zero;
			
			
			// 画面外になるなら修正
			pos.x = Mathf.Clamp( pos.x, -180.0f, 180.0f );
			pos.y = Mathf.Clamp( pos.y, -200.0f, 200.0f );
			
			lineEffect.transform.localPosition = pos;
			lineEffect.transform.localScale = Vector3.one;

			TweenScale.Begin( lineEffect, 1.5f, new Vector3( 1.05f, 1.05f, 1f ) );
			lineEffect.BeginTweenAlpha( "LineEffect", 0.1f, 1f );

		}
		else
		{
			yield return new WaitForSeconds( 1.3f );

			lineEffect.BeginTweenAlpha( "LineEffect", 0.2f, 0f );
			yield return new WaitForSeconds( 0.3f );
			lineEffect.SetActive( false );
		}
	}
}
