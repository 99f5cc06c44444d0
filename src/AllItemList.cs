/*
 * Shows a menu of nine buttons, one per equipment position, each opening VsItemSelectList in Zukan
 * mode filtered to that position; picking an item opens a preview dialog, and closing the list
 * restores the header. The static Menus array pairs each button label, which ends in a bracketed
 * count of equipments at that position, with its click action. Awake builds the buttons from Menus
 * once, OnEnable sets up the header, background and music, and the back button leaves for either
 * the debug settings or the top menu depending on isDebug.
 */
using System.Linq;
using UnityEngine;

public class AllItemList : MonoBehaviour
{

	/// <summary>
	/// Chooses the back button's destination; BackButtonClick clears it after use, so only the next
	/// back press goes to the debug settings.
	/// </summary>
	public static bool isDebug = false;
    public GameObject buttonPrefab;
    /// <summary>
    /// Holds the created buttons by menu index, sized from Menus so each entry has exactly one
    /// slot.
    /// </summary>
    readonly GameObject[] gos = new GameObject[Menus.Length];

    /// <summary>
    /// Labels are built while the static array is initialized, so each count reflects the equipment
    /// list at that moment, not when a button is pressed. The string argument each action receives
    /// is ignored.
    /// </summary>
    static readonly System.Collections.Generic.KeyValuePair<string, System.Action<string>>[] Menus = new[] {
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("ヘッド装備品" + CountEquips(Equipment.Position.Head), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Head)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("ボディ装備品" + CountEquips(Equipment.Position.Body), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Body)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("アクセ装備品" + CountEquips(Equipment.Position.Accessory), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Accessory)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("単語帳" + CountEquips(Equipment.Position.Dictionary), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Dictionary)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("通り名" + CountEquips(Equipment.Position.Title), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Title)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("背景" + CountEquips(Equipment.Position.BG), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.BG)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("挨拶" + CountEquips(Equipment.Position.Greeting), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Greeting)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("カットイン" + CountEquips(Equipment.Position.CutIn), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.CutIn)),
        new System.Collections.Generic.KeyValuePair<string, System.Action<string>>("勝利セリフ" + CountEquips(Equipment.Position.Victory), n =>
            VsItemSelectList.Show(VsItemSelectList.Mode.Zukan, OnCloseItemList, OnSelectItemList, position:Equipment.Position.Victory))
    };

    /// <summary>
    /// Returns the count in brackets, for example "(3)" when three equipments have position pos; a
    /// null list gives "(0)".
    /// </summary>
    static string CountEquips(Equipment.Position pos)
    {
        var equipments = EquipmentManager.GetAllEquipments();
        if (equipments == null) return "(0)";

        return string.Format("({0})",
            EquipmentManager.GetAllEquipments()
                .Where(e => e.position == pos)
                .Count());
    }

    void BuildButtons()
    {
        var typeButtonsPanel = GameObject.Find("TypeButtonsPanel");
        for (var i = 0; i < Menus.Length; i++)
        {
            var go = Instantiate(buttonPrefab, typeButtonsPanel.transform.localPosition, typeButtonsPanel.transform.localRotation) as GameObject;
            // Setting the parent keeps the world transform, so the local position and scale are
            // set after it.
            go.transform.parent = typeButtonsPanel.transform;
            // Stacks buttons downward 100 units apart from y=160: the first sits at 160, the ninth
            // at -640.
            go.transform.localPosition = new Vector3(0, 160 + -100 * i, 0);
            go.transform.localScale = Vector3.one;
            (go.GetComponentInChildren<UILabel>()).text = Menus[i].Key;
            go.AddComponent("SettingsButton");
            // Looked up after AddComponent, so onClick is set on the component just added.
            go.GetComponent<SettingsButton>().onClick = Menus[i].Value;
            gos[i] = go;
        }
    }

    static void OnSelectItemList(PlayerVs.Equip[] equips)
    {
        // Only the first equip is previewed, so the array must hold at least one.
        ItemInfoDialogVs.Open(equips[0], mode: ItemInfoDialogVs.Mode.Preview, setupButtons: true);
    }

    static void OnCloseItemList()
    {
        VsItemSelectList.Hide();
        // Runs after the list is hidden, restoring the title and the back button delegate.
        SetupHeader();
    }

    
    void Awake()
    {
        BuildButtons();
    }

    void OnEnable()
    {
        MenuHeader.headerIsEnable = false;
        MenuHeader.ShowPlayerStatus();
        SetupHeader();

		BgManager.SetBg(BgManager.CommonBg.fire);
		MusicPlayer.Play(MusicPlayer.Musics.TopMenu);
    }

    static void SetupHeader() {
        MenuHeader.ShowHeader(true, true);
        MenuHeader.SetHeader("017_MenuLabel_ETC", string.Empty);
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
    }

    static void BackButtonClick()
    {
        if (isDebug)
        {
            SceneManager.Transit("VGoToDebugSettings");
            isDebug = false;
        }
        else
        {
            SceneManager.Transit("VGoToTopMenu");
        }
        
        // Both branches then run these steps.
        InputCanceler.SetActiveInTransit();
        MenuHeader.headerIsEnable = false;
    }
}
