/*
 * Keeps a static table of item records keyed by id, filled by Load from item data read through
 * GameManager. It answers lookups of a record, name, icon sprite and sort-ordered ids, and also
 * maps type codes to ids and ids to counter words. Load must run first, because lookups that read
 * the table throw while it is null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemManager
{
	private static Dictionary<int, Item> items;

	public ItemManager()
	{
	}
	public static void Init()
	{
	}
	public static void Load(AssetBundle assetBundle = null)
	{
		// Each call replaces the whole table, and a row whose first column repeats an earlier id
		// overwrites that entry.
		items = new Dictionary<int, Item>();

		GameManager.InitFromAssetBundleOrResources
		(
			assetBundle,
			"アイテム",
			cols =>
			{
				items[int.Parse(cols.First())] = new Item(cols.ToArray());
			}
		);
	}
	public static Item GetItemInfo(int id)
	{
		return items.ContainsKey(id) ? items[id] : null;
	}
	public static string GetItemName(int id)
	{
		return items.ContainsKey(id) ? GetItemInfo(id).name : null;
	}
	public static string GetItemIconSpriteName(int id)
	{
		return items.ContainsKey(id) ? GetItemInfo(id).sprite : null;
	}
	/// <summary>
	/// The three type codes for AP recovery, stone and coin map to their item ids, and any other
	/// value is returned unchanged as an item id.
	/// </summary>
	public static int GetItemIdFromTypeOrItemId(int typeOrItemId)
	{
		switch (typeOrItemId)
		{
		case Const.ItemType.AP_RECOVER:
			return Const.ItemId.AP_RECOVER;

		case Const.ItemType.STONE:
			return Const.ItemId.STONE;

		case Const.ItemType.COIN:
			return Const.ItemId.COIN;
		}
		return typeOrItemId;
	}
	public static string GetItemUnit(int id)
	{
		switch (id)
		{
		case (Const.ItemId.STONE):
		case (Const.ItemId.AP_RECOVER):
		case (Const.ItemId.SEAL_DROP_RATE_UP):
		case (Const.ItemId.SEAL_EXP_UP):
			return "個";
		}
		return "枚";
	}
	public static IEnumerable<int> GetAllItemIds()
	{
		return items.Values.OrderBy(i => i.sortOrder).Select(i => i.id);
	}
}
