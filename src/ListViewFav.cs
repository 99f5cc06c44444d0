/*
 * Lets the selected item be favourited or unfavourited, and tests whether any special item matches
 * a predicate.
 */
using System.Linq;
using UnityEngine;

public class ListViewFav<TItem> : ListViewDouble<TItem>
	where TItem : ListViewItemBase, IListViewItemFav
{
	public void Fav()
	{
		Selected.Fav();
	}

	public void UnFav()
	{
		Selected.UnFav();
	}

	public bool IsFav(System.Func<TItem, bool> predicate)
	{
		return specialItems.Any(predicate);
	}
}
