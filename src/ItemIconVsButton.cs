/*
 * Wraps a drawn item icon in a button. Create reuses or builds a child object with a collider,
 * button and drag-scroll component, and UpdateButton redraws the icon and rewires the click
 * handler. A press starts a long-tap coroutine that opens the item info dialog after LongTapTime
 * and suppresses the click. Releasing earlier fires onClick, while dragging past
 * CancelDragDistance or dragging out cancels the press. The button is usable only when neither
 * info.bDisable nor bOFF is set, and unusable icons are halftoned.
 */
using UnityEngine;
using System.Collections;
using System;

public class ItemIconVsButton : MonoBehaviour
{
    /// <summary>
    /// onClick here is copied into the event by UpdateButton.
    /// </summary>
    public struct DrawInfo
    {
        public DrawItemIconVs.DrawInfo iconVsInfo;
        public int userId;
        public bool bDisable;
        public DelegateOnClick onClick;
    }

    /// <summary>
    /// Receives the name of the UIButton and this button.
    /// </summary>
    public delegate void DelegateOnClick(string buttonName, ItemIconVsButton itemButton);

    private const float LongTapTime = 0.25f;
    private const float CancelDragDistance = 10f;
    private const string ShowCoroutineName = "ShowItemInfo";

    [HideInInspector]
    public DrawInfo info = default(DrawInfo);
    [HideInInspector]
    public GameObject goItemIconVs = null;
    [HideInInspector]
    public DrawItemIconVs itemIconVs = null;
    private bool bOFF = false;
    [HideInInspector]
    public BoxCollider buttonCollider = null;
    [HideInInspector]
    public UIButton uiButton = null;
    [HideInInspector]
    public UIDragScrollView dragScrollView = null;

    private bool isCanceled = false;
    private Action onFinished = null;
    private Vector2 dragDelta = Vector2.zero;
    [field: HideInInspector]
    public event DelegateOnClick onClick;

    static readonly string Name = "ItemIconVsButton";
    /// <summary>
    /// An existing child with this name is reused, so repeated calls update one button instead of
    /// adding more. Setup runs only on a new child, before UpdateButton needs its components.
    /// </summary>
    public static ItemIconVsButton Create(GameObject parentGo, DrawInfo info)
    {
        GameObject go = parentGo.FindChild(Name);
        if(go == null)
        {
            go = new GameObject(Name);
            go.transform.parent = parentGo.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.AddComponent<ItemIconVsButton>().Setup();
        }

        var itemButton = go.GetComponent<ItemIconVsButton>();
        itemButton.UpdateButton(info);
        return itemButton;
    }

    void Awake()
    {
    }

    bool IsEnable
    {
        get
        {
            return !info.bDisable && !bOFF;
        }
    }

    // スロットの開閉で呼んだらOFFる
    public void EnableButton(bool enable = true, bool forceEnable = false)
    {
        // forceEnable can keep the collider on while the UIButton stays off, because the UIButton
        // still follows enable and IsEnable.
        buttonCollider.enabled = forceEnable || (enable && IsEnable);
        uiButton.enabled = enable && IsEnable;
    }

    public void SetupButtonColor()
    {
        var w = uiButton.tweenTarget.GetComponent<UIWidget>();
        var c = (w != null) ? w.color : Color.white;
        // Every state colour is set to the target widget's colour, or white without one, so
        // pressing or disabling changes no tint.
        uiButton.defaultColor = uiButton.disabledColor = uiButton.hover = uiButton.pressed = c;
    }

    private void UpdateIconHalftone()
    {
        // 使用不可は減光
        if(itemIconVs != null)
        {
            itemIconVs.SetHalftone(!IsEnable);
            SetupButtonColor();
        }
    }

    //ボタンを押せないようにする
    public void SetOFF(bool off)
    {
        // Only a real change re-applies the enabled state and the halftone.
        if(bOFF != off)
        {
            bOFF = off;
            EnableButton(); // ボタンを有効状態をチェックし操作可能かを設定
            UpdateIconHalftone();
        }
    }

    // ボタンを選択出来るようにする
    public void SetDisableSelection(bool disable = false, bool initial = false)
    {
        // initial forces the refresh even when the value has not changed.
        if(initial || info.bDisable != disable)
        {
            info.bDisable = disable;
            EnableButton();
            UpdateIconHalftone();
        }
    }

    void OnEnable()
    {
        // Re-applies the stored state once the icon exists.
        if(goItemIconVs != null)
        {
            SetDisableSelection(info.bDisable, true);
        }

    }
    void OnDisable()
    {
        // Stops a pending long tap and runs any onFinished callback.
        CancelCoroutine();
    }

    IEnumerator ShowItemInfo()
    {
        yield return new WaitForSeconds(LongTapTime);
        // Marks the press as cancelled, so the later release does not also click.
        isCanceled = true;
        OnFinished();
        ItemInfoDialogVs.Open(info.iconVsInfo.equip, null, ItemInfoDialogVs.Mode.Preview, true, gameObject);
    }
    public void OnPressFromList(bool isDown, Action onFinished)
    {
        // Stores the callback for this press; OnFinished runs it once and then clears it.
        this.onFinished = onFinished;
        OnPress(isDown);
    }
    void OnPress(bool isDown)
    {
        if(isDown)
        {
            isCanceled = false;
            dragDelta = Vector2.zero;
            // Only an icon with equipment can open the info dialog on a long tap.
            if(info.iconVsInfo.equip != null)
            {
                StartCoroutine(ShowCoroutineName);
            }
        }
        else
        {
            CancelCoroutine();
            if(!isCanceled)
            {
                OnClickButton();
            }
        }
    }
    public void OnDrag(Vector2 delta)
    {
        // The drag is converted to screen-scaled units. A total of more than 10 on either axis
        // cancels the tap.
        dragDelta += delta * DrawUtil.screenInvScale;

        if(Mathf.Abs(dragDelta.x) > CancelDragDistance || Mathf.Abs(dragDelta.y) > CancelDragDistance)
        {
            isCanceled = true;
            CancelCoroutine();
        }
    }
    public void OnDragOut()
    {
        isCanceled = true;
        CancelCoroutine();
    }

    private void CancelCoroutine()
    {
        // Stopped by name, to match the string form of StartCoroutine used in OnPress.
        StopCoroutine(ShowCoroutineName);
        OnFinished();
    }
    private void OnFinished()
    {
        if(onFinished != null)
        {
            onFinished();
            onFinished = null;
        }
    }
    public void OnClickButton()
    {
        // onFinished runs only after a handled click.
        if(IsEnable && onClick != null)
        {
            onClick(uiButton.name, this);
            OnFinished();
        }
    }

    public void Setup()
    {
        buttonCollider = gameObject.AddComponent<BoxCollider>();
        uiButton = gameObject.AddComponent<UIButton>();
        dragScrollView = gameObject.AddComponent<UIDragScrollView>();
        buttonCollider.center = new Vector3(0f, -6f, 0f);
        buttonCollider.size = new Vector3(140f, 150f, 1f);
    }

    public void UpdateButton(DrawInfo info_)
    {
        // Clearing the event first leaves only the handler from the new info.
        onClick = null;
        info = info_;
        if(info.onClick != null && onClick == null)
        {
            onClick += info.onClick;    // ボタンにイベントを登録
        }
        // The icon is halftoned whenever the button is disabled.
        info.iconVsInfo.bHalfTone = info.bDisable;

        if(itemIconVs == null)
        {
            // The first call draws the icon and sets its IconBase child as the tween target; later
            // calls only update the drawn icon.
            this.goItemIconVs = DrawItemIconVs.Draw(this.gameObject, this.info.iconVsInfo);
            this.itemIconVs = this.goItemIconVs.GetComponent<DrawItemIconVs>();
            uiButton.tweenTarget = this.goItemIconVs.FindChild("IconBase");
        }
        else
        {
            itemIconVs.UpdateIcon(info.iconVsInfo);
        }

        this.SetupButtonColor();
        this.EnableButton();
    }
}
