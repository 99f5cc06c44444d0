/// <summary>
/// A list item that can be marked as a favourite.
/// </summary>
public interface IListViewItemFav
{
	void Fav();
	void UnFav();
}
