/*
 * List entry with a favorite flag. Update stores the index and delegates drawing to onUpdate. Fav
 * and UnFav set isFav before passing the payload to their callback.
 */
using UnityEngine;
using System;

public class ListViewItemFav<TListViewItem> : ListViewItemBase, IListViewItemFav
{
    public TListViewItem item;
    public bool isFav;
    public Action<TListViewItem> onFav;
    public Action<TListViewItem> onUnFav;
    public Action<ListViewItemFav<TListViewItem>, GameObject> onUpdate;

    public override void Update(int idx, GameObject go)
    {
        base.Update(idx, go);
        onUpdate(this, go);
    }

    public void Fav()
    {
        // Set first so the callback sees the new state.
        isFav = true;
        onFav(item);
    }

    public void UnFav()
    {
        isFav = false;
        onUnFav(item);
    }
}
