/*
 * List with two data sets switched by mode. Normal mode behaves like the base class. Special mode
 * binds specialItems to the first rows, fills rows up to getMaxSpecial() with disabled blank
 * placeholders, and hides the rest of the pool. Each row's content must have "ListItem/Normal" and
 * "ListItem/Blank" children. ClearItems and Sort act on both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ListViewDouble<TItem> : ListView<TItem> where TItem : ListViewItemBase
{
    public enum Mode
    {
        Normal,
        Special,
    }

    protected List<TItem> specialItems = new List<TItem>();
    /// <summary>
    /// Slot count for special mode. Only the seven-argument Initialize sets it.
    /// </summary>
    protected System.Func<int> getMaxSpecial;
    public Mode mode;

    public bool IsNormalMode()
    {
        return mode == Mode.Normal;
    }

    /// <summary>
    /// Flips the mode and returns the new one without redrawing, so the caller has to run Update.
    /// </summary>
    public Mode ToggleMode()
    {
        mode = mode == Mode.Normal ? Mode.Special : Mode.Normal;
        return mode;
    }

    public void Initialize(int itemSize, Func<int, GameObject> itemInitializer, float itemWidth, float itemHeight, float itemOffset, string tweenTagetPath, Func<int> getMaxSpecial)
    {
        Initialize(itemSize, itemInitializer, itemWidth, itemHeight, itemOffset, tweenTagetPath);
        this.getMaxSpecial = getMaxSpecial;
    }

    public List<TItem> GetSpecialItems()
    {
        return specialItems;
    }

    public void AddSpecialItem(TItem item)
    {
        specialItems.Add(item);
    }

    public override void ClearItems()
    {
        base.ClearItems();
        specialItems.Clear();
    }

    public override void Sort(Comparison<TItem> comparison)
    {
        base.Sort(comparison);
        specialItems.Sort(comparison);
    }

    public override int GetCurrentCount()
    {
        // For example, special mode with getMaxSpecial returning 5 gives 5, however many special
        // items exist.
        return mode == Mode.Normal ? normalItems.Count : getMaxSpecial();
    }

    /// <summary>
    /// Re-enables the button and retargets its tween at Normal. This undoes SetBlank on a reused
    /// row.
    /// </summary>
    protected override GameObject PreUpdateItem(GameObject go)
    {
        var goNormal = go.transform.FindChild("ListItem/Normal").gameObject;
        var goBlank = go.transform.FindChild("ListItem/Blank").gameObject;

        go.SetActive(true);
        goNormal.SetActive(true);
        goBlank.SetActive(false);

        go.GetComponent<UIButton>().tweenTarget = goNormal;
        go.GetComponent<UIButton>().enabled = true;

        return goNormal;
    }

    /// <summary>
    /// For example, 3 special items, a maximum of 5 and a pool of 8 bind rows 0–2, blank rows 3–4
    /// and hide rows 5–7.
    /// </summary>
    protected override void UpdateItems()
    {
        var cnt = GetCurrentCount();

        if (IsNormalMode())
        {
            base.UpdateItems();
        }
        else
        {
            for (int i = 0; i < specialItems.Count; i++)
            {
                specialItems[i].Update(i, PreUpdateItem(listItems[i]));
            }

            for (int i = specialItems.Count; i < cnt; i++)
            {
                SetBlank(listItems[i]);
            }

            for (int i = cnt; i < itemSize; i++)
            {
                listItems[i].SetActive(false);
            }
        }
    }

    protected override TItem GetSelected()
    {
        // Blank rows have disabled buttons, so a click always comes from a row bound to the
        // current mode's list.
        var openedIdx = int.Parse(UIButton.current.name.Replace(ItemNamePrefix, string.Empty));
        return (mode == Mode.Normal ? normalItems : specialItems).First(i => i.idx == openedIdx);
    }

    protected override GameObject CreateListItem(int count, GameObject item, float itemWidth, float itemHeight, string tweenTagetPath)
    {
        var listItem = base.CreateListItem(count, item, itemWidth, itemHeight, tweenTagetPath);
        // Blank rows are numbered from 1 with two digits, so row 0 shows "01".
        listItem.SetLabel("ListItem/Blank/Label", (count + 1).ToString("00"));
        listItem.SetActive(false);
        return listItem;
    }

    private static void SetBlank(GameObject go)
    {
        var goNormal = go.transform.FindChild("ListItem/Normal").gameObject;
        var goBlank = go.transform.FindChild("ListItem/Blank").gameObject;

        go.SetActive(true);
        goNormal.SetActive(false);
        goBlank.SetActive(true);

        go.GetComponent<UIButton>().tweenTarget = goBlank;
        go.GetComponent<UIButton>().enabled = false;
    }
}
