/*
 * List entry carrying a payload. Update records the row index, then delegates drawing to onUpdate,
 * which must be set first.
 */
using UnityEngine;
using System;

public class ListViewItem<TListViewItem> : ListViewItemBase
{
    public TListViewItem item;

    internal Action<ListViewItem<TListViewItem>, GameObject> onUpdate;

    public override void Update(int idx, GameObject go)
    {
        base.Update(idx, go);
        onUpdate(this, go);
    }
}
