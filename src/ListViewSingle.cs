/*
 * Single-list version of the list. The count is normalItems.Count, a clicked row is resolved by
 * the index parsed from its name, and every new row starts inactive until UpdateItems binds it.
 */
using System;
using System.Linq;
using UnityEngine;

public class ListViewSingle<TItem> : ListView<TItem> where TItem : ListViewItemBase
{
    public virtual void Initialize(int itemSize, Func<int, GameObject> itemInitializer, float itemWidth, float itemHeight, float itemOffset, string tweenTagetPath)
    {
        base.Initialize(itemSize, itemInitializer, itemWidth, itemHeight, itemOffset, tweenTagetPath);
    }

    public override int GetCurrentCount()
    {
        return normalItems.Count;
    }

    protected override TItem GetSelected()
    {
        // For example, a row named "ItemIdx4" gives 4. First throws if no entry holds that idx.
        var openedIdx = int.Parse(UIButton.current.name.Replace(ItemNamePrefix, string.Empty));
        return normalItems.First(i => i.idx == openedIdx);
    }

    protected override GameObject CreateListItem(int count, GameObject item, float itemWidth, float itemHeight, string tweenTagetPath)
    {
        var listItem = base.CreateListItem(count, item, itemWidth, itemHeight, tweenTagetPath);
        // Stays hidden until UpdateItems binds it to an entry.
        listItem.SetActive(false);
        return listItem;
    }
}
