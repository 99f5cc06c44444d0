public partial class InputTextVs
{
	/// <summary>
	/// Marks the panel letters that spell the hint word; an empty hint clears the marks.
	/// </summary>
	private void UpdateFavWordHintEffect(string hint)
	{
		if (string.IsNullOrEmpty(hint)) {
			InitInputPanelVs.HideFavWordHints();
		}
		else {
			InitInputPanelVs.ShowFavWordHints(Chars.Unchange(hint));
		}
	}
}
