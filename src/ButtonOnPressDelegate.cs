/*
 * Routes press, drag and drag-out events on a list row to the icon button found under the pointer
 * at press time; on release it passes that button the row's finish callback and then forgets it.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonOnPressDelegate : MonoBehaviour
{
	public VsItemListItemInfo info;

	private ItemIconVsButton button;

	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			if (info != null)
			{
				button = info.OnPress(isDown);
			}
		}
		else 
		{
			if (button != null)
			{
				// Clearing the button afterwards makes later drag events do nothing until the next
				// press finds a button again.
				button.OnPressFromList(isDown, info.OnButtonFinished);

				button = null;
			}
		}
	}
	private void OnDrag(Vector2 delta)
	{
		if (button) { button.OnDrag(delta); }
	}
	private void OnDragOut()
	{
		if (button) { button.OnDragOut(); }
	}

}
