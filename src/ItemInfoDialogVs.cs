/*
 * Shows a detail dialog for one player equipment piece, with an optional avatar preview rendered
 * to a texture, a rarity reveal panel, up to three sub buttons and a lock toggle. All state is
 * static and is filled by Awake from the scene object "ItemInfoDialogVsPanel", so Awake must have
 * run before Open is called. Open starts DoOpen, which records the equip and mode and calls
 * UpdateInfo; UpdateInfo stages text in uiInfos and lays out the panel, and DrawInfo then copies
 * that text to the labels. UpdateOnlyExp and UpdateOnLevelUp rewrite subsets of the same entries.
 * Close runs DoClose, which saves a changed lock state, fades out, calls the close action and
 * releases textures.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ItemInfoDialogVs : MonoBehaviour {
	/// <summary>
	/// Used only to pick the avatar's sex for equipment whose own sex value is 2 or more; when
	/// null, GameManager.playerVs is used instead.
	/// </summary>
	public static PlayerVs refPlayerVs = null;
	
	/// <summary>
	/// Dialog shows the panel over a background mask, Preview draws the avatar wearing the item,
	/// and NewGet also plays the rarity reveal panel.
	/// </summary>
	public enum Mode {
		Dialog = 0,
		Preview = 1,
		NewGet = 2,
	}
	
	/// <summary>
	/// Called by the instance OnClickSubButton methods. SetupSubButton replaces a handler only when
	/// it enables that button, so a hidden button keeps its previous handler.
	/// </summary>
	private static System.Action onCenterButton;
	private static System.Action onLeftButton;
	private static System.Action onRightButton;
	
	private static GameObject goRoot = null;
	private static GameObject goBgMask = null;
	private static GameObject goPreview = null;
	private static GameObject goEffect = null;
	private static GameObject goDialog = null;
	private static GameObject goRarityPanel = null;
	private static UITexture texAvatarImage = null;
	private static UITexture texAvatarImage2 = null;
	private static GameObject goDialogBase = null;
	private static GameObject goCloseButton = null;
	private static GameObject goLockButton = null;
	private static GameObject goSubButtonCenter = null;
	private static GameObject goSubButtonLeft = null;
	private static GameObject goSubButtonRight = null;

	/// <summary>
	/// Base layout captured once in Awake; UpdateInfo always offsets from these values, so repeated
	/// opens do not add offsets on top of each other.
	/// </summary>
	private static int dialogBaseHeight = 0;
	private static Vector3 dialogPos;
	private static Vector3 closeButtonPos;
	private static Vector3 subButtonCenterPos;
	private static Vector3 subButtonLeftPos;
	private static Vector3 subButtonRightPos;

	private static System.Action actionClose = null;
	
	/// <summary>
	/// Equipment currently shown; read later by OpenWordList, PreviewVoice, DoClose and
	/// DoReopenAsPreview.
	/// </summary>
	private static PlayerVs.Equip currentEquip = null;
	
	private static int voiceIndex = 0;
	
	/// <summary>
	/// Render target handed back by VsRenderManager; destroyed before each new request and again in
	/// DoClose.
	/// </summary>
	private static RenderTexture dummyRenderTexture = null;
	private static Texture2D rerityBgTex = null;
	
	/// <summary>
	/// Text staged for the labels. ClearInfo re-adds every key, so the indexer reads in the Draw
	/// methods always find them; ExpRestPercentage must hold text that float.Parse accepts.
	/// </summary>
	private static Dictionary<string, string> uiInfos = new Dictionary<string, string>( );
	
	private static Mode openMode = Mode.Dialog;
	/// <summary>
	/// True in Dialog mode or for Customize equipment. It chooses the sub-button set and the
	/// vertical offset, and it decides whether the avatar preview is built.
	/// </summary>
	private static bool openAsDialog = false;
	private static bool showRarityPanel = false;
	/// <summary>
	/// Set only by UpdateInfoFromItemStrengthen and cleared by DoOpen; while set, the background
	/// texture load and the rarity panel are skipped and the preview stays hidden.
	/// </summary>
	private static bool updateFromItemstrengthen = false;
	
	/// <summary>
	/// Stays as set by EnableLockButton across opens, starting as true.
	/// </summary>
	private static bool bShowLockButton = true;
	private static System.Action<int> lockActionOnClose = null;
	private static System.Action unLockActionOnClose = null;
	
	/// <summary>
	/// Pending lock state, toggled by the lock button and written to EquipLock only in DoClose.
	/// </summary>
	private static bool lockStatus = false;
	/// <summary>
	/// Icon object whose lock mark DoClose refreshes after the lock state changes.
	/// </summary>
	private static GameObject iconGo = null;

	/// <summary>
	/// Installs the default sub-button handlers, then caches the panel's child objects and their
	/// starting layout so later opens can position them relative to it.
	/// </summary>
	private void Awake() {
		onCenterButton = ReopenAsPreview;
		onLeftButton = ReopenAsPreview;
		onRightButton = OpenWordList;

		goRoot = GameObject.Find("ItemInfoDialogVsPanel");

		goBgMask = goRoot.FindChild("BgMask");
		goPreview = goRoot.FindChild("Preview");
		goEffect = goRoot.FindChild("Effect");
		goDialog = goRoot.FindChild("Dialog");
		goRarityPanel = goRoot.FindChild("RarityPanel");

		goRoot.SetActive(false);

		goDialogBase = goDialog.FindChild("Base");
		goCloseButton = goDialog.FindChild("CloseButton");
		goLockButton = goDialog.FindChild("CloseButton/LockButton");

		goSubButtonCenter = goDialog.FindChild("SubButtonCenter");
		goSubButtonLeft = goDialog.FindChild("SubButtonRight");
		goSubButtonRight = goDialog.FindChild("SubButtonLeft");

		// Stored so UpdateInfo can shrink the base by the vertical offset and restore it on the
		// next open.
		dialogBaseHeight = goDialogBase.GetComponent<UIWidget>().height;

		dialogPos = goDialog.transform.localPosition;
		closeButtonPos = goCloseButton.transform.localPosition;
		subButtonCenterPos = goSubButtonCenter.transform.localPosition;
		subButtonLeftPos = goSubButtonLeft.transform.localPosition;
		subButtonRightPos = goSubButtonRight.transform.localPosition;

		texAvatarImage = goPreview.GetComponent<UITexture>( "avatarImage" );
		texAvatarImage2 = goPreview.GetComponent<UITexture>( "avatarImage2" );
		iconGo = new GameObject();
	}
	
	/// <summary>
	/// DoOpen reads no icon object; iconGo is only used later, by DoClose.
	/// </summary>
	public static void Open( PlayerVs.Equip equip, System.Action closeAction = null, Mode mode = Mode.Dialog, bool setupButtons = true, GameObject srcIconGo = null ) {
		GameManager.StartCoroutine( DoOpen( equip, closeAction, mode, setupButtons ) );
		iconGo = srcIconGo;
	}
	
	private static IEnumerator DoOpen( PlayerVs.Equip equip, System.Action closeAction = null, Mode mode = Mode.Dialog, bool setupButtons = true ) {
		// Cleared again at the end of DoClose.
		MessageDialog.menuDialogActive = true;
		
		actionClose = closeAction;
		
		openMode = mode;
		currentEquip = equip;
		voiceIndex = 0;
		
		// Example: Preview mode with a Costume gives false, so the avatar is drawn; Preview mode
		// with a Customize item gives true, so it is shown as a plain dialog.
		openAsDialog = openMode == Mode.Dialog || ( equip != null && equip.GetType( ) == Equipment.Type.Customize );
		updateFromItemstrengthen = false;
		showRarityPanel = openMode == Mode.NewGet;

		// Seeds the pending lock state from the saved state; equip is dereferenced here, so
		// callers must pass a non-null equip.
		lockStatus = EquipLock.IsLocked( equip.id );

		UnloadRerityBgTex();
		
		UpdateInfo( goDialog, equip, setupButtons );
		
		// Waits until ResourceManager reports no loading in progress, which includes the
		// background texture requested by UpdateInfo, before the root is shown.
		while ( ResourceManager.IsLoading( ) ) {
			yield return null;
		}
		
		goRoot.SetActive( true );
		
		float duration = 0.1f;
		
		goBgMask.SetActive( openAsDialog );
		DrawUtil.FadeIn( goDialog, 0.95f, duration, 0.0f );
		// Called with the same 0.1 second duration as the fade.
		InputCanceler.SetActive( duration );
		
		// In NewGet mode the preview is shown only after the delay below; otherwise it is faded in
		// right away at full scale.
		goPreview.Hide( );
		
		if( showRarityPanel ) {
			goEffect.GetComponent<UIWidget>( "Panel" ).color = Color.white;
			DrawUtil.FadeIn( goEffect, 1.0f, duration, 0.0f );
		
			goRarityPanel.SetActive( true );
			
			goRarityPanel.GetComponent<Animation>( "Root" ).Play( );
		}
		else {
			goEffect.Hide( );
			
			goPreview.transform.localScale = Vector3.one;
			DrawUtil.FadeIn( goPreview, 1.0f, duration * 1.25f, 0.0f );
		}
		
		GameManager.PlaySFX( "se_sys_kettei02" );
		
		// The flag is checked again after the wait because it is static and a later Open can
		// change it in the meantime.
		if( showRarityPanel ) {
			yield return new WaitForSeconds( duration );
			
			if( showRarityPanel ) {
				goPreview.Show( );
				DrawUtil.FadeOut( goEffect, 1.0f, 0.5f );
			}
		}
	}
	
	/// <summary>
	/// Resets every staged entry to empty, except the gauge value, which is "0" because DrawExp
	/// parses it as a number.
	/// </summary>
	private static void ClearInfo( ) {
		uiInfos.Clear( );
		
		uiInfos.Add( "ItemName", string.Empty );
		uiInfos.Add( "ItemDescription", string.Empty );
		uiInfos.Add( "ItemRarity", string.Empty );
		
		uiInfos.Add( "Mid0Label", string.Empty );
		uiInfos.Add( "Mid0Value", string.Empty );
		uiInfos.Add( "Mid1Label", string.Empty );
		uiInfos.Add( "Mid1Value", string.Empty );
		uiInfos.Add( "Mid2Label", string.Empty );
		uiInfos.Add( "Mid2Value", string.Empty );
		uiInfos.Add( "ExpValue", string.Empty );
		uiInfos.Add( "ExpRestValue", string.Empty );
		uiInfos.Add( "ExpRestPercentage", "0" );
		
		uiInfos.Add( "BottomLabel", string.Empty );
		uiInfos.Add( "BottomValue", string.Empty );
	}
	
	/// <summary>
	/// Forces the dialog layout and marks the update, so UpdateInfo neither reloads the rarity
	/// background nor shows the preview or rarity panel.
	/// </summary>
	public static void UpdateInfoFromItemStrengthen( GameObject go, PlayerVs.Equip equip, bool setupButtons = true ) {
		openAsDialog = true;
		updateFromItemstrengthen = true;
		
		UpdateInfo( go, equip, setupButtons );
	}
	
	/// <summary>
	/// Refreshes only the experience text and gauge. Unlike UpdateInfo, it does not replace the
	/// values with "-" for rarity 0.
	/// </summary>
	public static void UpdateOnlyExp( GameObject go, PlayerVs.Equip equip ) {
		uiInfos["ExpValue"] = equip.exp.ToString();
		uiInfos["ExpRestValue"] = equip.GetExpToNextLevel( ).ToString( );
		uiInfos["ExpRestPercentage"] = equip.GetExpPercentageToNextLevel( ).ToString( );
		
		DrawExp( go );
	}
	
	/// <summary>
	/// Mid0Value uses the same format as UpdateInfo, e.g. level 3 with maximum 10 gives "3(最大10)",
	/// or "-" when rarity is 0.
	/// </summary>
	public static void UpdateOnLevelUp( GameObject go, PlayerVs.Equip equip ) {
		UpdateOnlyExp( go, equip );
		
		uiInfos["Mid0Value"] = equip.GetRarity( ) > 0 ? equip.GetLevel( ).ToString( ) + "(最大" + equip.GetMaxLevel( ).ToString( ) + ")" : "-";
		uiInfos["Mid1Value"] = "+" + equip.GetHitPoint( ).ToString( );
		uiInfos["Mid2Value"] = "+" + equip.GetStrength( ).ToString( );
		
		DrawMidStatus( go );

		DrawItemIconVs.Draw( go.FindChild( "Top/ItemIconRoot" ), new DrawItemIconVs.DrawInfo { equip = equip, mode = DrawItemIconVs.Mode.noName } );
	}
	
	/// <summary>
	/// Rebuilds the whole panel for one equip. It clears the staged text and picks buttons and a
	/// vertical offset by equipment type, moves every element from its base position, and fills the
	/// text. It then starts the background load, draws, sets up the rarity panel and avatar render,
	/// and refreshes the lock button.
	/// </summary>
	private static void UpdateInfo( GameObject go, PlayerVs.Equip equip, bool setupButtons = true ) {
		currentEquip = equip;
		
		ClearInfo( );
		
		go.FindChild( "Mid" ).SetActive( false );
		go.FindChild( "Bottom" ).SetActive( false );

		// ItemGetDialogVsからのダイアログポジションオフセット.
		float offsetDialogPos = 0.0f;
		
		if( equip != null ){
			// ダイアログのYポジションオフセット用.
			offsetDialogPos = 0.0f;

			// True when the equipment has a non-empty first voice; this decides whether Customize
			// items get a voice button.
			bool hasVoice = (equip != null) && !string.IsNullOrEmpty(equip.GetVoice(0));
		
			switch( equip.GetType( ) ) {
				case Equipment.Type.Dictionary:
					go.FindChild( "Mid" ).SetActive( true );
					go.FindChild( "Bottom" ).SetActive( true );
				
					// As a dialog, the left button reopens as a preview and the right shows the
					// word list; as a preview, only the center word-list button is shown.
					if( setupButtons ) {
						SetupSubButton( go, 0, !openAsDialog, "単語リスト", OpenWordList );
						SetupSubButton( go, -1, openAsDialog, "プレビュー", ReopenAsPreview );
						SetupSubButton( go, 1, openAsDialog, "単語リスト", OpenWordList );
					}
				
					offsetDialogPos = 0.0f;
				break;
				
				case Equipment.Type.Costume:
					go.FindChild( "Mid" ).SetActive( true );
					go.FindChild( "Bottom" ).SetActive( true );
				
					if( setupButtons ) {
						SetupSubButton( go, 0, openAsDialog, "プレビュー", ReopenAsPreview );
						SetupSubButton( go, -1, false, string.Empty );
						SetupSubButton( go, 1, false, string.Empty );
					}
				
					// A Costume previewed outside a dialog moves up by 65.
					offsetDialogPos = openAsDialog ? 0.0f : 65.0f;
				break;

				case Equipment.Type.Customize:
					go.FindChild( "Mid" ).SetActive( false );
					go.FindChild( "Bottom" ).SetActive( false );
				
					if( setupButtons ) {
						SetupSubButton( go, 0, hasVoice, "ボイス再生", PreviewVoice );
						SetupSubButton( go, -1, false, string.Empty );
						SetupSubButton( go, 1, false, string.Empty );
					}
				
					// Customize items use 192 with a voice (200 - 8) or 265 without one (200 +
					// 65).
					offsetDialogPos = 200.0f + (hasVoice ? -8.0f : 65.0f );
				break;
				
				default:
					//なにもしない.
				break;
			}
		
			// The close button and all three sub buttons rise by the same offset from their Awake
			// positions.
			goCloseButton.transform.localPosition = closeButtonPos + new Vector3( 0.0f, offsetDialogPos, 0.0f );
			
			goSubButtonCenter.transform.localPosition = subButtonCenterPos + new Vector3( 0.0f, offsetDialogPos, 0.0f );
			goSubButtonLeft.transform.localPosition = subButtonLeftPos + new Vector3( 0.0f, offsetDialogPos, 0.0f );
			goSubButtonRight.transform.localPosition = subButtonRightPos + new Vector3( 0.0f, offsetDialogPos, 0.0f );

			// Example: an offset of 192 makes the base 192 units shorter than its Awake height.
			goDialogBase.GetComponent<UIWidget>().height = dialogBaseHeight - Mathf.FloorToInt( offsetDialogPos );

			// As a dialog, the panel moves down by half the offset, e.g. 96 for 192. Otherwise it
			// moves down by 120 plus the full offset, e.g. 185 for a previewed Costume.
			if( openAsDialog ) {
				goDialog.transform.localPosition = dialogPos + new Vector3( 0.0f, -offsetDialogPos * 0.5f, 0.0f );
			}
			else {
				// ItemGetDialogVsからプレビューしている場合はオフセットを追加する処理.
				goDialog.transform.localPosition = dialogPos + new Vector3( 0.0f, -(120.0f + offsetDialogPos), 0.0f );
			}
		
		
			DrawItemIconVs.Draw( go.FindChild( "Top/ItemIconRoot" ), new DrawItemIconVs.DrawInfo { equip = equip, mode = DrawItemIconVs.Mode.noName } );
		
			uiInfos[ "ItemName" ] = equip.GetName( );
			// Dictionary items with rarity above 0 get the word book's trend text and a newline
			// before the description.
			uiInfos[ "ItemDescription" ] = ( equip.GetType( ) == Equipment.Type.Dictionary && equip.GetRarity( ) > 0 ? DrawUtil.GetDicTrendText( EquipmentManager.GetWordBook( equip.eid ), true ) + "\n" : string.Empty )+ equip.GetDescription( );
	
			// Rarity 1 and any value outside 2 to 5 use the N sprite.
			switch( equip.GetRarity( ) ) {
				case 1:
				default:
					uiInfos[ "ItemRarity" ] = "123_ItemDialog_Rare_N";
				break;
			
				case 2:
					uiInfos[ "ItemRarity" ] = "123_ItemDialog_Rare_HN";
				break;
			
				case 3:
					uiInfos[ "ItemRarity" ] = "123_ItemDialog_Rare_R";
				break;
			
				case 4:
					uiInfos[ "ItemRarity" ] = "123_ItemDialog_Rare_SR";
				break;
			
				case 5:
					uiInfos[ "ItemRarity" ] = "123_ItemDialog_Rare_UR";
				break;
			}
			
			if( !updateFromItemstrengthen ) {
				string rarityBgTex;
				
				switch( equip.GetRarity( ) ) {
					case 1:
					default:
						rarityBgTex = "155_RarityBG_N";
					break;
				
					case 2:
						rarityBgTex = "155_RarityBG_HN";
					break;
				
					case 3:
						rarityBgTex = "155_RarityBG_R";
					break;
				
					case 4:
						rarityBgTex = "155_RarityBG_SR";
					break;
				
					case 5:
						rarityBgTex = "155_RarityBG_UR";
					break;
				}
			
				UnloadRerityBgTex( );
				
				// Keeps the loaded texture so UnloadRerityBgTex can release it, and puts it on the
				// preview background.
				Action<ReffedObject> action = ( ReffedObject ro ) => {
					rerityBgTex = ro.obj as Texture2D;
					goPreview.GetComponent<UITexture>( "BG" ).SetTexture( rerityBgTex );
				};
				ResourceManager.LoadResourceAsync( "ItemInfoDialog/" + rarityBgTex, null, action, null, true );
			}

			switch( equip.GetType( ) ) {
				case Equipment.Type.Costume:
				case Equipment.Type.Dictionary:
					uiInfos[ "Mid0Label" ] = "レベル";
					uiInfos[ "Mid1Label" ] = "体力";
					uiInfos[ "Mid2Label" ] = "攻撃力";
					if( equip != null ) {
						uiInfos[ "Mid0Value" ] = equip.GetRarity( ) > 0 ? equip.GetLevel( ).ToString( ) + "(最大" + equip.GetMaxLevel( ).ToString( ) + ")" : "-";
						uiInfos[ "Mid1Value" ] = "+" + equip.GetHitPoint( ).ToString( );
						uiInfos[ "Mid2Value" ] = "+" + equip.GetStrength( ).ToString( );
	
						// With rarity 0 the experience fields show "-" and the gauge value is "0".
						uiInfos[ "ExpValue" ] = equip.GetRarity( ) > 0 ? equip.exp.ToString() : "-";
						uiInfos[ "ExpRestValue" ] = equip.GetRarity( ) > 0 ? equip.GetExpToNextLevel( ).ToString( ) : "-";
						uiInfos[ "ExpRestPercentage" ] = equip.GetRarity( ) > 0 ? equip.GetExpPercentageToNextLevel( ).ToString( ) : "0";
					}
					else {
						uiInfos[ "Mid0Value" ] = "-";
						uiInfos[ "Mid1Value" ] = "-";
						uiInfos[ "Mid2Value" ] = "-";
						uiInfos[ "ExpValue" ] = "-";
						uiInfos[ "ExpRestValue" ] = "-";
					}


					uiInfos[ "BottomLabel" ] = "スキル";
					// Skill name followed by its value text.
					uiInfos[ "BottomValue" ] = DrawUtil.GetSkillName( equip.GetSkill( ).GetType( ) ) + " " + DrawUtil.GetSkillValue( equip, false, 1.0f, 0, PlayerVs.Equip.Parts.None );
				break;

				case Equipment.Type.Customize:
					//上記2つ以外は、なにもしない
				break;
			}
			
		}
		
		// Also runs when equip is null, which draws the cleared values.
		DrawInfo( go );
		
		if( showRarityPanel && !updateFromItemstrengthen ) {
			// Each index drives one child at the paths set below; e.g. rarity 4 turns on
			// Grade/Super and Rarity/Rare. A rarity outside 1 to 5 shows no parts and plays no
			// voice.
			bool[] showRarityParts = new bool[7];
			int rare;
		
			rare = equip.GetRarity( );
		
			switch( rare ) {
				case 1:
					//N
					showRarityParts[5] = true;
				break;
			
				case 2:
					//HN
					showRarityParts[0] = true;
					showRarityParts[3] = true;
				break;
			
				case 3:
					//R
					showRarityParts[6] = true;
				break;
			
				case 4:
					//SR
					showRarityParts[1] = true;
					showRarityParts[4] = true;
				break;
			
				case 5:
					//UR
					showRarityParts[2] = true;
					showRarityParts[4] = true;
				break;
			}
		
			goRarityPanel.SetActive( true );
			goRarityPanel.FindChild( "Root/Grade/High" ).SetActive( showRarityParts[0] );
			goRarityPanel.FindChild( "Root/Grade/Super" ).SetActive( showRarityParts[1] );
			goRarityPanel.FindChild( "Root/Grade/Ultimate" ).SetActive( showRarityParts[2] );
			goRarityPanel.FindChild( "Root/Rarity/Normal" ).SetActive( showRarityParts[3] );
			goRarityPanel.FindChild( "Root/Rarity/Rare" ).SetActive( showRarityParts[4] );
			goRarityPanel.FindChild( "Root/RarityCenter/Normal" ).SetActive( showRarityParts[5] );
			goRarityPanel.FindChild( "Root/RarityCenter/Rare" ).SetActive( showRarityParts[6] );
		
			string sfxName = string.Empty;
			switch( rare ) {
				case 1:
					sfxName = "Sys_Women01_025";
				break;
			
				case 2:
					sfxName = "Sys_Women01_026";
				break;
			
				case 3:
					sfxName = "Sys_Women01_027";
				break;
			
				case 4:
					sfxName = "Sys_Women01_028";
				break;
			
				case 5:
					sfxName = "Sys_Women01_029";
				break;
			}
			if( !string.IsNullOrEmpty( sfxName ) ) {
				// Plays the rarity voice 0.25 seconds after the panel appears.
				DrawUtil.DelayAction( 0.25f, ( ) => GameManager.PlaySFX( sfxName ) );
			}
		}
		else {
			goRarityPanel.SetActive( false );
		}
		
		// The avatar preview is built only outside dialog presentation and outside strengthening
		// updates.
		if( openAsDialog || updateFromItemstrengthen ) {
			goPreview.SetActive( false );
		}
		else {
			goPreview.SetActive( true );
			goPreview.FindChild( "Light" ).SetActive( showRarityPanel );
			
			PlayerVs pvs = refPlayerVs ?? GameManager.playerVs;
			// A sex value below 2 comes from the equipment; otherwise the player's avatar sex is
			// used.
			int sex = equip.GetSex( ) < 2 ? equip.GetSex( ) : pvs.avatar.Sex;
			ModelManager.PlayerModel model = ModelManager.GetTmpPlayerForItemDialog( sex );
			

			ModelManager.PlayerModel.Param param = ModelManager.PlayerModel.Param.DefaultParam( sex, false );
			// Model setup can finish later; its callback then poses the model in front of the
			// photo camera.
			model.SetupAsDummyModel( param, equip, ( ) => {
				model.ShowAndDefaultPose( DrawUtil.photoCamera.gameObject, "avatarForItemDialog" );
			} );
			
			// Releases the previous render before requesting a new one.
			if( dummyRenderTexture != null ) {
				Destroy( dummyRenderTexture );
			}
			
			// Requests a 1024 render of the model. The callback stores the result so DoClose can
			// destroy it, and it shows the render on both avatar textures.
			VsRenderManager.RequestRender( texAvatarImage.gameObject, 1024, DrawUtil.photoCamera, false, null, null, false, null, string.Empty, false, null,
				( ) => model,
				( GameObject o, RenderTexture rt ) => {
					dummyRenderTexture = rt;
					texAvatarImage.SetTexture( rt );
					texAvatarImage2.SetTexture( rt );
				},
				VsRenderManager.RequestMode.Interupt
			);
		}
		
		// Draws the lock button from the pending lockStatus and the visibility flag.
		UpdateLockButton();
	}
	
	/// <summary>
	/// button 0 is the center, a negative value the left and a positive value the right. The label
	/// and click handler are set only when the button is enabled.
	/// </summary>
	private static void SetupSubButton( GameObject go, int button, bool enable, string label = "", System.Action onClick = null ) {
		string name = button == 0 ? "SubButtonCenter" : button < 0 ? "SubButtonLeft" : "SubButtonRight";
		GameObject buttonGo = go.FindChild( name ); 
		buttonGo.SetActive( enable );
		if( enable ) {
			DrawUtil.SetLabel( buttonGo, "Label", label );
			
			if( button == 0 ) {
				onCenterButton = onClick;
			}
			else if( button < 0 ) {
				onLeftButton = onClick;
			}
			else {
				onRightButton = onClick;
			}
		}
	}
	
	/// <summary>
	/// Copies the staged text to the labels; the rarity icon is hidden when its sprite name is
	/// empty.
	/// </summary>
	private static void DrawInfo( GameObject go ) {
		DrawUtil.SetLabel( go, "Top/ItemName", uiInfos["ItemName"] );
		DrawUtil.SetLabel( go, "Top/ItemText", uiInfos["ItemDescription"] );
		UISprite rarityIcon = go.GetComponent<UISprite>( "Top/ItemRarity" );
		if( string.IsNullOrEmpty( uiInfos[ "ItemRarity" ] ) ) {
			rarityIcon.gameObject.SetActive( false );
		}
		else {
			rarityIcon.gameObject.SetActive( true );
			rarityIcon.spriteName = uiInfos[ "ItemRarity" ];
		}
		
		DrawUtil.SetLabel( go, "Mid/0_Label", uiInfos["Mid0Label"] );
		DrawUtil.SetLabel( go, "Mid/1_Label", uiInfos["Mid1Label"] );
		DrawUtil.SetLabel( go, "Mid/2_Label", uiInfos["Mid2Label"] );
		
		DrawMidStatus( go );
		
		DrawExp( go );
		
		DrawUtil.SetLabel( go, "Bottom/Label", uiInfos["BottomLabel"] );
		DrawUtil.SetLabel( go, "Bottom/Value", uiInfos["BottomValue"] );
	}

	/// <summary>
	/// The gauge fill is parsed from the staged percentage text.
	/// </summary>
	private static void DrawExp( GameObject go ) {
		DrawUtil.SetLabel( go, "Mid/Exp_Value", uiInfos["ExpValue"] );
		DrawUtil.SetLabel( go, "Mid/Exp_Rest_Value", uiInfos["ExpRestValue"] );
		go.GetComponent<UISprite>( "Mid/Exp_Gauge_Bar" ).fillAmount = float.Parse( uiInfos["ExpRestPercentage"] );
	}
	
	private static void DrawMidStatus( GameObject go ) {
		DrawUtil.SetLabel( go, "Mid/0_Value", uiInfos["Mid0Value"] );
		DrawUtil.SetLabel( go, "Mid/1_Value", uiInfos["Mid1Value"] );
		DrawUtil.SetLabel( go, "Mid/2_Value", uiInfos["Mid2Value"] );
	}

	/// <summary>
	/// Called by DoClose with the equip id, only when the saved state changed and the equip ended
	/// up locked.
	/// </summary>
	public static void SetLockActionOnClose( System.Action<int> action ) {
		lockActionOnClose = action;
	}

	/// <summary>
	/// Called by DoClose only when the saved state changed and the equip ended up unlocked.
	/// </summary>
	public static void SetUnLockActionOnClose( System.Action action ) {
		unLockActionOnClose = action;
	}

	/// <summary>
	/// Takes effect on the next UpdateLockButton, which runs at the end of UpdateInfo.
	/// </summary>
	public static void EnableLockButton( bool isEnable ) {
		bShowLockButton = isEnable;
	}

	private static void UpdateLockButton() {
		if( bShowLockButton ) {
			goLockButton.SetActive( true );
			goLockButton.SetSprite( lockStatus ? "123_ItemBox_LockButton_ON" : "123_ItemBox_LockButton_OFF" );
		} else {
			goLockButton.SetActive( false );
		}
	}

	public void OnClickSubButtonLeft() {
		onLeftButton();
	}

	public void OnClickSubButtonCenter() {
		onCenterButton();
	}

	public void OnClickSubButtonRight() {
		onRightButton();
	}

	/// <summary>
	/// isChange ignores taps during the 0.3 second animation.
	/// </summary>
	public void OnClickLockButton() {
		if( !isChange ) {
			StartCoroutine( ChangeLockButton() );
		}
	}
	
	private bool isChange=false;
	/// <summary>
	/// Flips only the pending state and redraws the button; EquipLock itself is updated when the
	/// dialog closes.
	/// </summary>
	private IEnumerator ChangeLockButton() {
		lockStatus = !lockStatus;
		isChange = true;
		GameManager.PlaySFX( "se_sys_kettei02" );

		UpdateLockButton();

		// タップ時の演出のためにScaleを 1.4倍にして元に戻す
		goLockButton.transform.localScale = new Vector3( 1.4f, 1.4f, 1 );
		TweenScale.Begin( goLockButton, 0.3f, Vector3.one );
		yield return new WaitForSeconds( 0.3f );
		isChange = false;

	}
	
	/// <summary>
	/// Only for equipment in the Dictionary position; builds lines like "1: word" from the word
	/// book and shows them in a one-button dialog.
	/// </summary>
	private static void OpenWordList( ) {
		if( currentEquip.GetPosition( ) != Equipment.Position.Dictionary ) {
			return;
		}
		
		WordBook wordBook = EquipmentManager.GetWordBook( currentEquip.eid );
		
		IEnumerable<string> words = wordBook.ToArray( );
		
		string wordListText = string.Empty;
		int n = 1;
		
		foreach( string word in words ) {
			wordListText += string.Format( "{0}: {1}\n", n++, word );
		}
		
		MessageDialog.OneButtonLong( "登録単語", wordListText, "閉じる", null, false, null );
	}
	
	public void Close( ) {
		GameManager.StartCoroutine( DoClose( ) );
		GameManager.PlaySFX( "se_sys_back" );
	}
	
	/// <summary>
	/// Saves a changed lock state and runs its callbacks, fades out and waits, calls the close
	/// action, releases the preview and background textures, then deactivates the root.
	/// </summary>
	private static IEnumerator DoClose( ) {
		InputCanceler.SetActive( 0.25f );
		
		if( showRarityPanel ) {
			goRarityPanel.SetActive( false );
		}

		// 鍵の状態が変わった場合だけ処理する
		if( EquipLock.IsLocked( currentEquip.id ) != lockStatus ) {
			// 装備のロック状態更新
			EquipLock.UpdateStatus( currentEquip.id, lockStatus );
	
			// コールバック更新
			if( iconGo != null ) {
				iconGo.FindChild( "ItemIconVs" ).GetComponent<DrawItemIconVs>( ).UpdateLockStatus( );
			}
			if( EquipLock.IsLocked( currentEquip.id ) && lockActionOnClose != null ) {
				lockActionOnClose( currentEquip.id );
			}
			if( (!EquipLock.IsLocked( currentEquip.id )) && unLockActionOnClose != null ) {
				unLockActionOnClose( );
			}
		}

		// PopUpの隠蔽.
		float duration = 0.2f;
		
		goBgMask.SetActive( false );
		DrawUtil.FadeOut( goDialog, 0.9f, duration, 0.0f );
		DrawUtil.FadeOut( goPreview, 1.0f, duration * 0.5f, 0.0f );
		InputCanceler.SetActive( duration );
		yield return new WaitForSeconds( duration );
		
		//Closeアクションコール.
		if( actionClose != null ) {
			actionClose.Invoke( );
		}
		
		// The background texture is released inside this branch, so only when a preview render
		// exists.
		if( dummyRenderTexture != null ) {
			texAvatarImage.SetTexture( null );
			texAvatarImage2.SetTexture( null );
			Destroy( dummyRenderTexture );
			dummyRenderTexture = null;
			
			UnloadRerityBgTex( );
		}
		
		goRoot.SetActive( false );
		MessageDialog.menuDialogActive = false;
	}
	
	private static void UnloadRerityBgTex( ) {
		if( rerityBgTex != null ) {
			goPreview.GetComponent<UITexture>( "BG" ).SetTexture( null );
			ResourceManager.UnloadResourceByObject( rerityBgTex );
			rerityBgTex = null;
		}
	}
	
	/// <summary>
	/// Closes fully, then opens the same equip in Preview mode with the same close action; that
	/// action is also called once by the DoClose in between.
	/// </summary>
	private static void ReopenAsPreview() {
		GameManager.StartCoroutine( DoReopenAsPreview( ) );
	}
	
	private static IEnumerator DoReopenAsPreview( ) {
		yield return GameManager.StartCoroutine( DoClose( ) );
		Open( currentEquip, actionClose, Mode.Preview, true, null );
	}
	
	/// <summary>
	/// Stops other sound effects and plays the current voice. For CutIn equipment the index cycles
	/// 0, 1, 2, 0; for other positions it stays 0.
	/// </summary>
	private static void PreviewVoice( ) {
		if( currentEquip == null ) {
			return;
		}
		
		GameManager.StopAllSFX( );
		
		currentEquip.PlayVoice( voiceIndex );
		
		if( currentEquip.GetPosition( ) == Equipment.Position.CutIn ) {
			voiceIndex = ( voiceIndex += 1 ) % 3;
		}
	}
}
