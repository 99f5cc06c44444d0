/*
 * Shows a player's photo panel under a parent object. Draw finds or creates the "CharaPhotoVs"
 * child from the prefab kept by Awake, then DrawUpdate asks VsRenderManager to render the player's
 * avatar and sets the frame, friend icon and bonus label. The finished render arrives later in
 * callbackRequestRender, which puts it on "RenderPhoto" and hides "Photo". ResetPhotoRender clears
 * that texture and hands it back to the friends cache. Awake must run before Draw, because
 * prefabTemp is static and is set only there.
 */
using UnityEngine;

public class DrawCharaPhotoVs : MonoBehaviour 
{
	// Structure -------------------------------------------
	// CharaPhotoVs
	//	mask
	//	mound
	//	Text (Bonus)
	//		HonusValue
	//	Text (FriendIcon)

	// Constants -------------------------------------------

	private const string rootName = "CharaPhotoVs";

	// Inspector -------------------------------------------

	public GameObject prefab;

	// Internal --------------------------------------------

	private const int renderTextureWidth = 128;
	private const int renderTextureHeight = 128;
	private const int renderTextureDepth  = 24;
	/// <summary>
	/// Static and shared by every instance, so the last Awake to run decides which prefab Draw
	/// creates.
	/// </summary>
	protected static GameObject prefabTemp;
	/// <summary>
	/// Holds the camera whose original size was recorded, so repeated Awake calls scale from that
	/// size instead of compounding.
	/// </summary>
	private static Camera baseSizeCamera;
	private static float baseOrthographicSize;

	// Methods ---------------------------------------------

	void Awake()
	{
		prefabTemp = this.prefab;
		Camera cam = DrawUtil.photoCamera;
		float height = DrawUtil.rootActiveHeight;
		if (baseSizeCamera != cam)
		{
			baseSizeCamera = cam;
			baseOrthographicSize = cam.orthographicSize;
		}
		// Scales the camera so the photo keeps its size against the active root height: a height
		// of 960 gives rate 1, and 480 gives 2, which doubles the orthographic size.
		float sizeRate = 320f * 3f / height;
		cam.orthographicSize = baseOrthographicSize * sizeRate;
	}

	static void SetCameraActive(bool set)
	{
		DrawUtil.photoCamera.gameObject.SetActive(set);
	}

	public static GameObject Draw( GameObject parentGo, DrawInfo info )
	{
		/*
		 * ・プレイヤーの写真を表示する領域
		 * ・表示レイヤは最背面
		 * ・写真領域のサイズ　表示領域のサイズで変化させる
		 * ・表示・非表示可能
		 */

		GameObject go = parentGo.FindChild( rootName );
		// An existing child is reused and reactivated, since it may have been hidden earlier.
		if( go==null )
		{
			go = DrawUtil.CreateGameObject( prefabTemp, rootName, parentGo );
		}
		else
		{
			go.SetActive(true);
		}

		// Draw
		DrawUpdate(go, info);
		return go;
	}
	
	public static void DrawUpdate(GameObject go, DrawInfo info )
	{
		//既にレンダーされている場合は再レンダーしない(レリック一括合成で、一気に使った全素材表示で重くなるのを軽減)
		var alreadyRendered = (go.GetComponent<UITexture>("RenderPhoto").mainTexture != null);
		// No render is requested when bLateRender is set or a texture is already shown. Calling
		// Draw again therefore keeps the old photo until ResetPhotoRender clears it.
		if (!info.bLateRender && !alreadyRendered)
		{
			
			ResetPhotoRender(go);
			// The texture comes back asynchronously through callbackRequestRender, not by the time
			// this call returns.
			VsRenderManager.RequestRender(go, renderTextureHeight, DrawUtil.photoCamera, false, info.playerVs, null, false,
				ModelManager.GetTmpPlayer(info.playerVs.avatar.Sex), "avatarForFriendList", info.bSetCache, VsRenderManager.cacheFriendsDic, null, 
				callbackRequestRender, info.renderRequestMode);
		}

		// フレーム
		go.SetSprite( "Frame", info.isFriend ? "149_CharaWindow_FrendFrame" : "149_CharaWindow_Frame");

		// フレンドアイコン
		go.FindChild( "FriendIcon" ).SetActive(info.isFriend);
		
		GameObject BonusGo = go.FindChild( "Bonus" );
		// A zero or negative bonus hides the bonus label.
		if (info.bonusValue > 0)
		{
			BonusGo.SetActive(true);
			DrawUtil.SetLabel(BonusGo, "Value", info.bonusValue.ToString());
		}
		else
		{
			BonusGo.SetActive(false);
		}
	}

	static void callbackRequestRender(GameObject go, RenderTexture rt)
	{
		// Any exception here is discarded, so a callback that arrives after the panel has changed
		// cannot throw.
		try
		{
			go.GetComponent<UITexture>("RenderPhoto").SetTexture(rt);
			
			var photo = go.GetComponent<UISprite>("Photo");
			var renderPhoto = go.GetComponent<UITexture>("RenderPhoto");
			photo.gameObject.SetActive(false);
			renderPhoto.gameObject.SetActive(true);
		}
		catch
		{
			//教室復帰時にエラー
		}
	}

	/// <summary>
	/// 使っていたレンダーを解除
	/// </summary>
	/// <param name="go"></param>
    public static void ResetPhotoRender(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        // Accepts either the photo root itself or its parent; in the second case the lookup steps
        // down one level to rootName.
        GameObject renderPhotoGo = go.FindChild("RenderPhoto");	//type1
        if (renderPhotoGo == null)
        {
        	go = go.FindChild(rootName);	//type2
        	if (go == null)
            {
                return;
            }

            renderPhotoGo = go.FindChild("RenderPhoto");
            if (renderPhotoGo == null)
            {
                return;
            }
        }

        UITexture renderPhoto = renderPhotoGo.GetComponent<UITexture>();
        // Only a texture that is present is released, and ReleaseTextureIfNotCached leaves cached
        // textures alone.
        if (renderPhoto.mainTexture != null)
        {
			var tex = renderPhoto.mainTexture;
            renderPhoto.SetTexture(null);

			VsRenderManager.cacheFriendsDic.ReleaseTextureIfNotCached(tex);
        }
        renderPhoto.gameObject.SetActive(false);
        //他の場所から設定された画像を消さない
        go.GetComponent<UISprite>("Photo").gameObject.SetActive(false);
    }

	// Structs -------------------------------------------

	public struct DrawInfo
	{
		public int		bonusValue;
		public bool		isFriend;
		public PlayerVs	playerVs;
		public bool		bLateRender;//フラグをonにすると、表示をしない
		public bool bSetCache;//キャッシュに登録するかどうかのフラグ
		/// <summary>
		/// Passed unchanged to VsRenderManager.RequestRender.
		/// </summary>
		public VsRenderManager.RequestMode renderRequestMode;
	}
}
