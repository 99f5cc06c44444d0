/*
 * Base for a pooled scrolling list. Initialize builds a fixed set of itemSize row GameObjects
 * under listRoot, each with a collider, a button and a drag handler, while the data entries
 * (TItem) live in normalItems. Load clears the data and raises OnLoad so callers can refill it.
 * Update binds the first GetCurrentCount rows to entries, hides the rest, reattaches the scroll
 * clip handler and runs a visibility pass one frame later. Clicking a row resolves its entry
 * through GetSelected and raises OnOpen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ListView<TItem> where TItem : ListViewItemBase
{
    public delegate void LoadDelegate();
    public event LoadDelegate OnLoad;

    public delegate void UpdateDelegate();
    public event UpdateDelegate OnUpdate;

    public delegate void PostUpdateDelegate();
    /// <summary>
    /// Raised after rows are bound and before the optional scroll reset.
    /// </summary>
    public event UpdateDelegate OnPostUpdate;

    public delegate void OpenDelegate(TItem selected);
    public event OpenDelegate OnOpen;

    public TItem Selected { get; private set; }

    public UIScrollView scrollView;
    public GameObject listRoot;
    public GameObject[] listItems;
    /// <summary>
    /// When set, visibility passes call this for each item instead of toggling listItems directly.
    /// </summary>
    public DrawUtil.OnVisibleListItem OnVisible;

    /// <summary>
    /// Size of the row pool. Rows at or past the current data count are hidden.
    /// </summary>
    protected int itemSize;
    private float itemHeight;
    private float itemOffset;

    /// <summary>
    /// Copied onto the scroll view in Initialize and ResetScrollView.
    /// </summary>
    public bool clippingByBoxCollider = true;
    protected List<TItem> normalItems = new List<TItem>();

    /// <summary>
    /// Rows are named with this prefix plus their index (for example "ItemIdx3"), and subclasses
    /// parse the index back in GetSelected.
    /// </summary>
    protected const string ItemNamePrefix = "ItemIdx";

    public List<TItem> GetNormalItems()
    {
        return normalItems;
    }

    public void AddNormalItem(TItem item)
    {
        normalItems.Add(item);
    }

    public virtual void ClearItems()
    {
        normalItems.Clear();
    }

    public virtual void Sort(Comparison<TItem> comparison)
    {
        normalItems.Sort(comparison);
    }

    public void Load()
    {
        // Clearing first means OnLoad handlers fill an empty list.
        ClearItems();

        if (OnLoad != null)
        {
            OnLoad();
        }
    }

    public void OnClick()
    {
        // Selected is set before OnOpen fires, so handlers can read it as well.
        Selected = GetSelected();

        if (OnOpen != null)
        {
            OnOpen(Selected);
        }
    }

    /// <summary>
    /// Runs in order: detach the clip handler and reset visibility, raise OnUpdate, bind rows,
    /// raise OnPostUpdate, optionally reset the scroll position, then reattach through
    /// SetupScrollView.
    /// </summary>
    public void Update(bool resetScroll = true, bool isActive = false)
    {
        ResetScrollView(isActive);

        if (OnUpdate != null)
        {
            OnUpdate();
        }

        UpdateItems();

        if (OnPostUpdate != null)
        {
            OnPostUpdate();
        }

        if (resetScroll)
        {
            scrollView.ResetPosition();
        }

        SetupScrollView();
    }

    public void ResetScrollView(bool isActive = false)
    {
        if (scrollView != null)
        {
            // Detaching the clip handler stops OnListScrolled from firing while rows are rebound.
            // Nothing happens when scrollView is null.
            scrollView.panel.onClipMove = null;
            DrawUtil.SetListItemsVisibility(listItems, itemSize, isActive);
            scrollView.clippingByBoxCollider = clippingByBoxCollider;
            scrollView.UpdateAndSetDisableCalculateBounds(false);
        }
    }

    /// <summary>
    /// Needs count ≤ itemSize and ≤ normalItems.Count, or indexing throws. Entry i is bound to row
    /// i and stores i as its idx. For example, 3 entries in a pool of 10 bind rows 0–2 and hide
    /// rows 3–9.
    /// </summary>
    protected virtual void UpdateItems()
    {
        var cnt = GetCurrentCount();

        for (int i = 0; i < cnt; i++)
        {
            normalItems[i].Update(i, PreUpdateItem(listItems[i]));
        }

        for (int i = cnt; i < itemSize; i++)
        {
            listItems[i].SetActive(false);
        }
    }

    /// <summary>
    /// Hook that picks the object handed to an entry. The base hands over the row itself.
    /// </summary>
    protected virtual GameObject PreUpdateItem(GameObject go)
    {
        return go;
    }

    public abstract int GetCurrentCount();
    protected abstract TItem GetSelected();

    /// <summary>
    /// Clears the data. updateList rebinds the rows against the emptied data unless resetItems is
    /// set, in which case the row pool is destroyed instead.
    /// </summary>
    public virtual void ResetList(bool updateList = false, bool resetItems = false)
    {
        ClearItems();

        if (updateList && !resetItems)
        {
            UpdateItems();
        }

        if (resetItems)
        {
            ResetListItems();
        }
    }

    /// <summary>
    /// Destroys the pool and drops every subscriber, so Initialize must run again before the list
    /// is reused.
    /// </summary>
    public virtual void Reset()
    {
        ResetList(resetItems: true);
        OnUpdate = null;
        OnPostUpdate = null;
        OnLoad = null;
        OnOpen = null;
        OnVisible = null;
    }

    /// <summary>
    /// Any earlier pool is destroyed first. itemInitializer(i) supplies the content object for row
    /// i.
    /// </summary>
    protected virtual void Initialize(int itemSize, Func<int, GameObject> itemInitializer, float itemWidth, float itemHeight, float itemOffset, string tweenTagetPath)
    {
        ResetListItems();

        this.itemSize = itemSize;
        listItems = new GameObject[itemSize];
        this.itemHeight = itemHeight;
        this.itemOffset = itemOffset;

        if (scrollView != null)
        {
            scrollView.clippingByBoxCollider = clippingByBoxCollider;
        }

        for (int i = 0; i < listItems.Length; i++)
        {
            listItems[i] = CreateListItem(i, itemInitializer(i), itemWidth, itemHeight, tweenTagetPath);
        }
    }

    /// <summary>
    /// Destroys every row and clears the array. Does nothing to rows when listItems is null.
    /// </summary>
    private void ResetListItems()
    {
        if (listItems != null)
        {
            for (int i = 0; i < listItems.Length; i++)
            {
                UnityEngine.Object.Destroy(listItems[i]);
                listItems[i] = null;
            }
        }

        listItems = null;
    }

    /// <summary>
    /// Wraps the content in a new row placed itemOffset below the previous one (row 2 with offset
    /// 100 sits at y = -200). Clicks go to OnClick and drags go to scrollView.
    /// </summary>
    protected virtual GameObject CreateListItem(int count, GameObject item, float itemWidth, float itemHeight, string tweenTagetPath)
    {
        var listItem = new GameObject();
        listItem.transform.parent = listRoot.transform;
        listItem.transform.localScale = Vector3.one;
        listItem.transform.localPosition = new Vector3(0, -itemOffset * count, 0);
        listItem.name = string.Format("{0}{1}", ItemNamePrefix, count);

        var boxCollider = listItem.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(itemWidth, itemHeight, 0.0f);

        var uiButton = listItem.AddComponent<UIButton>();
        EventDelegate.Add(uiButton.onClick, OnClick);

        var uiDragScrollView = listItem.AddComponent<UIDragScrollView>();
        uiDragScrollView.scrollView = scrollView;

        item.transform.parent = listItem.transform;
        item.transform.position = listItem.transform.position;
        item.transform.rotation = listItem.transform.rotation;
        item.transform.localScale = Vector3.one;
        item.name = "ListItem";

        uiButton.enabled = true;
        // tweenTagetPath must name a child of the content, or FindChild returns null and reading
        // gameObject throws.
        uiButton.tweenTarget = item.transform.FindChild(tweenTagetPath).gameObject;
        uiButton.defaultColor = uiButton.hover = Color.white;
        uiButton.disabledColor = Color.clear;

        return listItem;
    }

    /// <summary>
    /// Turns bound recalculation off again after layout and defers the visibility pass by one frame
    /// through a coroutine.
    /// </summary>
    private void SetupScrollView()
    {
        scrollView.UpdateAndSetDisableCalculateBounds(true);
        scrollView.panel.onClipMove = OnListScrolled;
        GameManager.StartCoroutine(LateUpdateVisibility());
    }

    IEnumerator LateUpdateVisibility()
    {
        yield return null;

        OnListScrolled(scrollView.panel);
    }

    /// <summary>
    /// Either calls OnVisible for each item or lets DrawUtil toggle the listItems rows itself.
    /// </summary>
    void OnListScrolled(UIPanel panel)
    {
        if (OnVisible != null)
        {
            var onVisible = OnVisible;
            DrawUtil.UpdateListItemsVisibility(scrollView, GetCurrentCount(), itemHeight, itemOffset, 1136f, onVisible: onVisible);
        }
        else
        {
            DrawUtil.UpdateListItemsVisibility(scrollView, GetCurrentCount(), itemHeight, itemOffset, 1136f, listItems);
        }
    }
}
