using UnityEngine;
using System.Globalization;

/*==============================================================================
	アイテムクラス
==============================================================================*/
public class Item {

	// 変数
	public int			id;				// ID
	public string 		name;			// アイテム名
	public string 		description;	// 説明文
	public string 		descriptionLong;// 詳細説明文
	public string		sprite;			// アイコン画像
	public string		attribute;		// 属性
	public int			rarity;			// レアリティ
	public string		type;			// 種類
	public int			consumption;	// 所持数制限
	public int			limitation;		// 購入回数制限
	public int			price;			// 価格
	public int			sortOrder;		// 並び順
	public string		whose;			// 販売元
	public string		where;			// 販売場所
	public int			order;			// 表示順
	public float		value;			// パラメータ.
	public int			slotType;		// コスチュームのスロットタイプ.
	public GameObject	go = null;		// GameObject

	// プロパティ
	public string unit { get { return ItemManager.GetItemUnit( id ); } }

	/*------------------------------------------------------------------------
		ステータス初期化	: データベースを読み込んだ時に呼び出される

		string[] cols				: CSV 配列
	------------------------------------------------------------------------*/
	public Item( string[] cols ) {

		id					= int.Parse( cols[0] );
		name				= cols[1];
		description			= cols[2];
		// Column 3 is the attribute and column 4 is the sprite, so the file order differs from the
		// field declaration order.
		attribute			= cols[3];
		sprite				= cols[4];
		rarity				= int.Parse( cols[5] );
		descriptionLong		= cols[6];
		type				= cols[7];
		consumption			= int.Parse( cols[8] );
		limitation			= int.Parse( cols[9] );
		price				= int.Parse( cols[10] );
		sortOrder			= int.Parse( cols[11] );
		whose				= cols[12];
		where				= cols[13];
		order				= int.Parse( cols[14] );
		// The data's decimal point is read the same on every device.
		value				= float.Parse( cols[15], CultureInfo.InvariantCulture );
		slotType			= int.Parse( cols[16] );

		go					= null;
	}
}
