/*
 * Holds one friend-list row: its index, its instantiated object, and the settings for drawing the
 * player card in that row.
 */
using UnityEngine;

// フレンド一覧
public class VsFriendListItemInfo
{
    public int index; //! 一覧でのインデックス
    public GameObject go; //! prefab こっぽー
    public DrawVsPlayerCard.DrawInfo drawInfo = new DrawVsPlayerCard.DrawInfo(); //! 描画必要なプレイヤーカード

	/// <summary>
	/// isFriend is read from playerVs.IsFriend() once, at construction, so playerVs must be
	/// non-null and a later change is not reflected.
	/// </summary>
	public VsFriendListItemInfo(int index, GameObject go, int bonusValue, PlayerVs playerVs, bool bSetCache, DrawVsPlayerCard.DrawMode mode, VsRenderManager.RequestMode renderRequestMode )
    {
        this.index = index;
        this.go = go;
        this.drawInfo.charaInfo.bonusValue = bonusValue;
        this.drawInfo.charaInfo.isFriend = playerVs.IsFriend();
        this.drawInfo.charaInfo.playerVs = playerVs;
        this.drawInfo.charaInfo.bSetCache = bSetCache;
        this.drawInfo.charaInfo.renderRequestMode = renderRequestMode;
        this.drawInfo.mode = mode;
    }
    public GameObject goPanel
    {
        // Searches for the ListItem child on every access.
        get { return this.go.FindChild( "ListItem" ); }
    }
    public PlayerVs playerVs
    {
        get { return this.drawInfo.charaInfo.playerVs; }
    }
    public override string ToString()
    {
		// Serializes this object to JSON through NetworkManager.ToJson.
		return NetworkManager.ToJson<VsFriendListItemInfo>( this );
    }
}
