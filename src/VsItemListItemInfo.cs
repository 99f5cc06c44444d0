/*
 * Holds one row of an item list: its index, a delay value and up to
 * VsItemSelectList.itemCountInLine icon buttons. On a press it enables the buttons, casts a ray
 * from the pointer into each button's collider and passes the press to the first one hit, then
 * returns it. If nothing is hit, or when a button finishes, it disables all of them.
 */
using UnityEngine;

public class VsItemListItemInfo
{
	public int index;
	public int delay;
	public ItemIconVsButton[] buttons;

	public VsItemListItemInfo(int index, int count, int delay = 0)
	{
		this.index = index;
		this.delay = delay;
        this.buttons = new ItemIconVsButton[VsItemSelectList.itemCountInLine];
	}
	
	public void OnButtonFinished()
	{
		SetButtonEnable(false);
	}
	private void SetButtonEnable(bool enable)
	{
		for (int i = 0; i < VsItemSelectList.itemCountInLine; ++i)
		{
			if (buttons[i] == null) { continue; }

			buttons[i].EnableButton(enable, enable);
		}
	}

	public ItemIconVsButton OnPress(bool isDown)
	{
		Ray inputRay = DrawUtil.mainCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		SetButtonEnable(true);
		
		for (int i = 0; i < VsItemSelectList.itemCountInLine; ++i)
		{
			var button = buttons[i];
			if (button == null) { continue; }

            bool isTouch = button.buttonCollider.Raycast(inputRay, out hit, 100f);
			if (isTouch)
			{

				button.OnPressFromList(isDown, OnButtonFinished);
				return button;
			}
		}

		SetButtonEnable(false);

		return null;
	}

	public override string ToString()
	{
		return NetworkManager.ToJson(this);
	}
}
