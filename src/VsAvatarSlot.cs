/*
 * Drives a panel of up to three avatar equipment slots: a row of slot buttons plus a scrolling set
 * of equip groups. GUIInfo looks up the child objects once in Awake. UpdateAllSlots then shows or
 * hides buttons and groups from the player's avatar count and current avatar, and fills each
 * group's four item icons, word book entry and optional sub-skill panel. Slot buttons, the arrow
 * buttons and the scroll view settling on a group all lead to SetSlot, which raises onChangeSlot
 * and refreshes the buttons. The current avatar is read from GameManager.playerVs, not stored
 * here.
 */
using System;
using UnityEngine;
using VsMenuInternal;
using VLib;

public class VsAvatarSlot : MonoBehaviour
{
	public class GUIInfo
	{
		public const string NameMyDic = "MyDic";

		public GameObject root;

		public GameObject goItemSetSelectPanel;

		/// <summary>
		/// Sized by the outer maxSlotCount, so index i matches the Slot{i+1} button and
		/// EquipGroup{i+1}.
		/// </summary>
		public GameObject[]	slots = new GameObject[maxSlotCount];

        public GUIEquipInfo[] equips = new GUIEquipInfo[maxSlotCount];

        public class GUIEquipInfo
        {
	        public GameObject go;
            public GameObject addCharaButton;
            public GameObject myDic;
            public SubSkillPanel subSkill;

            public class SubSkillPanel
            {
	            public GameObject go;
	            /// <summary>
	            /// One entry per equipment position in the order head, body, accessory, dictionary,
	            /// bound to the Skill1 to Skill4 children.
	            /// </summary>
	            public SubSkillInfo[] skills = new SubSkillInfo[4];

	            public class SubSkillInfo
	            {
		            public GameObject go;

		            /// <summary>
		            /// Shows the icon and value label only when the equip has a skill whose type
		            /// has a target other than None; otherwise it shows the NoSkill marker. Calling
		            /// it with no argument always gives the NoSkill state. The label text is passed
		            /// a limit of 6 characters.
		            /// </summary>
		            public void Setup(PlayerVs.Equip equip = null)
		            {
			            const int maxCharCount = 6;
			            EquipSkill skillData = equip != null ? equip.GetSkill() : null;
					    var skillType = skillData != null ? skillData.GetType() : null;
					    var noSkill = go.FindChild("NoSkill");
					    var icon = go.FindChild("Icon");
					    var label = go.GetComponent<UILabel>("Value");

			            bool unlocked = skillData != null && skillType != null && skillType.target != SkillTarget.None;
			            if (unlocked)
			            {
						    icon.SetSprite(DrawItemIconVs.GetSkillIconName(skillType));
						    label.SetText(DrawUtil.GetSkillValue(skillData, true, 1f, 0), true, maxCharCount);
                            noSkill.SetActive(false);
                            icon.SetActive(true);
				            label.gameObject.SetActive(true);
			            }
			            else
			            {
				            noSkill.SetActive(true);
							icon.SetActive(false);
							label.gameObject.SetActive(false);
			            }
		            }
	            }

	            /// <summary>
	            /// Needs go to be assigned first, because it looks the Skill children up under it;
	            /// the panel then starts hidden.
	            /// </summary>
	            public void Init()
	            {
		            for (int i = 0; i < 4; ++i)
		            {
			            skills[i] = new SubSkillInfo();
						skills[i].go = go.FindChild("Skill" + (1 + i));
		            }
		            go.SetActive(false);
	            }

	            public void Disp(bool disp)
	            {
		            go.SetActive(disp);
	            }
            }
		};

		public GUIInfo(GameObject root)
        {
	        this.root = root;

            // Searches the whole scene by name rather than under root, so the equip groups need
            // not be children of this object.
            goItemSetSelectPanel = GameObject.Find("ItemSetSelectPanel");

            for (int i = 0; i < maxSlotCount; ++i)
            {
                slots[i] = root.FindChild(string.Format("SlotButtons/Slot{0}", 1 + i));

                equips[i] = new GUIEquipInfo();
                equips[i].go = goItemSetSelectPanel.FindChild(string.Format("Root/EquipGroup{0}", 1 + i));
                equips[i].addCharaButton = equips[i].go.FindChild("AddCharaButton");
                equips[i].myDic = equips[i].go.FindChild(NameMyDic);
                // Renames each MyDic to MyDic1 to MyDic3 so every button has a unique name;
                // OnClickDicButton parses that number back into a zero-based index.
                equips[i].myDic.name = NameMyDic + (i + 1).ToString();
                equips[i].subSkill = new GUIEquipInfo.SubSkillPanel();
                equips[i].subSkill.go = equips[i].go.FindChild("SubSkill");
                equips[i].subSkill.Init();
            }
        }
	}

	public const int maxSlotCount = 3;

	[HideInInspector]
	public GUIInfo guis;

	private UIScrollView scrollView;

	private UICenterOnChild uicoc;

	private bool forceCenterOn;

	[HideInInspector]
	public Equipment.Position selectingItemPos;

	public static Action<int> onClickDicButton;

	/// <summary>
	/// Static, so every instance shares it; it is set only through UpdatePanel.
	/// </summary>
	public static bool bWithoutLocked = false;

	[HideInInspector]
	public event Action<int> onChangeSlot;
	[HideInInspector]
	public event Action<int> onClickAddSlotButton;
	[HideInInspector]
	public event Action<Equipment.Position, ItemIconVsButton> onSelectItem;

	/// <summary>
	/// Adds one extra slot for adding an avatar unless bWithoutLocked is set, capped at
	/// maxSlotCount. With 1 avatar this gives 2; with 3 avatars it gives min(4, 3) = 3.
	/// </summary>
	public static int slotCount {
		get { return VsAvatarSlot.bWithoutLocked ? VsAvatarSlot.avatarCount : Mathf.Min(VsAvatarSlot.avatarCount + 1, maxSlotCount); }
	}
	public static int avatarCount {
		get { return GameManager.playerVs.GetAvatarSlotNum(); }
	}
	public static int slotIndex {
		get { return GameManager.playerVs.currentAvatar; }
		set { GameManager.playerVs.SelectAvatar(value); }
	}

	void Awake()
	{
		guis = new GUIInfo(gameObject);

		scrollView = guis.goItemSetSelectPanel.GetComponent<UIScrollView>();
		scrollView.clippingByBoxCollider = true;
		scrollView.UpdateAndSetDisableCalculateBounds(true);
	}

	public void UpdatePanel(bool bWithoutLocked = false)
	{
		VsAvatarSlot.bWithoutLocked = bWithoutLocked;
		UpdateAllSlots();
	}

	/// <summary>
	/// forceCenterOn stays true until a slot is picked, so while it is set OnScrollStop snaps back
	/// to the current avatar. The delayed spring uses the group's negated x because moving the
	/// panel opposite to the child's offset brings that child to the centre.
	/// </summary>
	void OnEnable()
	{
		uicoc = guis.goItemSetSelectPanel.GetComponent<UICenterOnChild>("Root");
        updater = null;

		UpdatePanel();
		forceCenterOn = true;

		DrawUtil.DelayAction(0.0f, () =>
		                     {
				         Vector3 pos = guis.equips[slotIndex].go.transform.localPosition;
				         pos.x = -pos.x;
				         SpringPanel.Begin(scrollView.gameObject, pos, 1000.0f);
                     });
        updater = OnScrollStop;
	}

	void OnDisable()
	{
        updater = null;
	}

	/// <summary>
	/// userId was set to the item index in SetItem, so 0 to 3 map to the four positions and any
	/// other value falls back to Head. With no listener, selectingItemPos is left unchanged.
	/// </summary>
	void OnClickItemButton(string buttonName, ItemIconVsButton itemButton)
	{
		if (onSelectItem == null)
			return;

		switch (itemButton.info.userId)
		{
			case 0:
			default:
				selectingItemPos = Equipment.Position.Head;
				break;
			case 1:
				selectingItemPos = Equipment.Position.Body;
				break;
			case 2:
				selectingItemPos = Equipment.Position.Accessory;
				break;
			case 3:
				selectingItemPos = Equipment.Position.Dictionary;
				break;
		}

		onSelectItem(selectingItemPos, itemButton);
	}

	/// <summary>
	/// For an existing avatar the icon is shown even when the equip is null, so an empty position
	/// can still be clicked. Beyond the avatar count the icon is shown only if an equip is passed.
	/// </summary>
	void SetItem(int slot, int itemIndex, PlayerVs.Equip equip = null)
	{
		var item = guis.equips[slot].go.FindChild("Item" + (1 + itemIndex));
        if (equip != null || slot < avatarCount)
        {
            item.SetActive(true);

            ItemIconVsButton.Create(item, new ItemIconVsButton.DrawInfo()
                                    {
                                    userId = itemIndex,
                                    iconVsInfo = new DrawItemIconVs.DrawInfo()
                                    {
                                        equip = equip,
                                    },
                                    onClick = OnClickItemButton,
                                    });
        }
        else
        {
            item.SetActive(false);
        }
	}

	void DispSubSkill(int slot, bool disp)
	{
		guis.equips[slot].subSkill.Disp(disp);
	}

	/// <summary>
	/// A locked sub-skill passes null, which shows the NoSkill marker.
	/// </summary>
	void SetSubSkill(int slot, int itemIndex, PlayerVs.Equip equip, bool unlocked)
	{
		guis.equips[slot].subSkill.skills[itemIndex].Setup(unlocked ? equip : null);
	}

	/// <summary>
	/// The default of -1 hides the word book entry.
	/// </summary>
	void SetMyDic(int slot, int dicIndex = -1)
	{
		var refGo = guis.equips[slot].myDic;
		if (dicIndex >= 0 && slot < avatarCount)
		{
			refGo.SetActive(true);
			refGo.SetWordBookIconAndTitle(GameManager.playerVs, slot);
		}
		else
		{
			refGo.SetActive(false);
		}
	}

	/// <summary>
	/// -1 means the current avatar. The avatar's WordBook value is used as the index, so a negative
	/// value hides the entry.
	/// </summary>
	public void UpdateMyDic(int slot = -1)
	{
		if (slot == -1)
			slot = GameManager.playerVs.currentAvatar;

		var avatarVS = GameManager.playerVs.GetAvatar(slot);
		SetMyDic(slot, avatarVS.WordBook);
	}

	/// <summary>
	/// Slots without an avatar, or with disp false, get blank hidden items, no word book and no
	/// sub-skills.
	/// </summary>
	void UpdateSlot(int slot, bool disp = true)
	{
		if (disp && slot < avatarCount)
		{
            var player = GameManager.playerVs;
			var avatarVS  = player.GetAvatar(slot);

			SetItem(slot, 0, avatarVS.Head);
			SetItem(slot, 1, avatarVS.Body);
			SetItem(slot, 2, avatarVS.Accessory);
			SetItem(slot, 3, avatarVS.Dictionary);
			UpdateMyDic(slot);

			if (VsMenu.IsDispSubSkill())
			{
				DispSubSkill(slot, true);
				SetSubSkill(slot, 0, avatarVS.HeadSub, player.CanUseHeadSub());
				SetSubSkill(slot, 1, avatarVS.BodySub, player.CanUseBodySub());
				SetSubSkill(slot, 2, avatarVS.AccessorySub, player.CanUseAccessorySub());
				SetSubSkill(slot, 3, avatarVS.DictionarySub, player.CanUseDictionarySub());
			}
			else
			{
				DispSubSkill(slot, false);
			}
		}
		else
		{
			SetItem(slot, 0);
			SetItem(slot, 1);
			SetItem(slot, 2);
			SetItem(slot, 3);
			SetMyDic(slot);
			DispSubSkill(slot, false);
		}
	}

	public void DispSubSkillPanels(bool disp)
	{
		for (int i = 0; i < maxSlotCount; ++i)
		{
			DispSubSkill(i, disp);
		}
	}

	/// <summary>
	/// With setup false only the slot buttons and add-button variants are refreshed, not the equip
	/// groups.
	/// </summary>
	void UpdateAllSlots(bool setup = true)
	{
		for (int i = 0; i < VsAvatarSlot.maxSlotCount; ++i)
		{
			if (i < VsAvatarSlot.slotCount)
			{
				guis.slots[i].SetActive(true);

				bool selected = (i == VsAvatarSlot.slotIndex);
				guis.slots[i].SetSprite(selected ? "123_ButtonRC1_Base" : "123_ButtonRC1_Base_OFF");
			}
			else
			{
				guis.slots[i].SetActive(false);
			}
		}

		// With at most one avatar, the second group acts as the add slot; TypeA or TypeB is shown
		// depending on whether the second character can be expanded for free.
		if (VsAvatarSlot.avatarCount <= 1)
		{
			bool bTypeA = !VersusManager.CanFreeExpandChara2();
			guis.equips[1].addCharaButton.FindChild("TypeA").SetActive(bTypeA);
			guis.equips[1].addCharaButton.FindChild("TypeB").SetActive(!bTypeA);
		}

		if (setup)
		{
			for (int i = 0; i < maxSlotCount; ++i)
			{
				if (i < VsAvatarSlot.slotCount)
				{
					// A slot inside slotCount but past the avatar count is the add slot: blank
					// items and a visible add button.
					bool exists = i < VsAvatarSlot.avatarCount;
					guis.equips[i].go.SetActive(true);
					UpdateSlot(i, exists);
					if (guis.equips[i].addCharaButton != null)
						guis.equips[i].addCharaButton.SetActive(!exists);
				}
				else
				{
					guis.equips[i].go.SetActive(false);
					if (guis.equips[i].addCharaButton != null)
						guis.equips[i].addCharaButton.SetActive(false);
				}
			}
		}
	}

	void SetSlot(int slot, bool centerOn = true, bool sfx = true)
	{
		// Once any slot is chosen explicitly, OnScrollStop follows the centred group instead of
		// snapping back.
		forceCenterOn = false;

		if (sfx)
			GameManager.PlaySFX("se_sys_kettei02");

		// The unsigned cast rejects negatives too, since -1 becomes a very large uint. With
		// slotCount 2, slot 2 clamps to 1 and -1 clamps to 0.
		if (unchecked((uint)slot) >= (uint)VsAvatarSlot.slotCount)
		{
			Debug.LogError("VsMenu: Invalid slot id: " + slot);
			slot = Mathf.Clamp(slot, 0, VsAvatarSlot.slotCount - 1);
		}

		if (onChangeSlot != null)
        {
            onChangeSlot(slot);
        }

		UpdateAllSlots(false);

		if (centerOn)
		{
			uicoc.CenterOn(guis.equips[slot].go.transform);
			InputCanceler.SetActive(0.5f);
		}
	}

	public void OnClickDicButton()
	{
		string name = UIButton.current.name;
		// A button named MyDic2 yields index 1.
		int index = int.Parse(name.Substring("MyDic".Length)) - 1;

		if (onClickDicButton != null)
			onClickDicButton(index);
	}

	public void OnClickSlotButton()
	{
		string name = UIButton.current.name;
		// A button named Slot2 yields slot 1. Clicking the slot that is already current does
		// nothing, not even the sound.
		int slot = int.Parse(name.Substring("Slot".Length)) - 1;
		if (VsAvatarSlot.slotIndex == slot)
			return;
		SetSlot(slot);
	}

	public void OnClickLeftButton()
	{
		if (VsAvatarSlot.slotIndex > 0)
		{
			SetSlot(VsAvatarSlot.slotIndex - 1);
		}
	}

	void OnClickRightButton()
    {
		// The bound is slotCount rather than avatarCount, so the arrow can move onto the add slot.
		if (VsAvatarSlot.slotIndex < VsAvatarSlot.slotCount - 1)
		{
			SetSlot(VsAvatarSlot.slotIndex + 1);
		}
	}

	public void OnClickAddSlotButton2()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		if (onClickAddSlotButton != null)
			onClickAddSlotButton(2);
	}

	public void OnClickAddSlotButton3()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		if (onClickAddSlotButton != null)
			onClickAddSlotButton(3);
	}

	void OnScrollStop()
	{
		var go = uicoc.centeredObject;
		// A centred group named EquipGroup3 gives slot 2.
		var slot = int.Parse(go.name.Replace("EquipGroup", string.Empty)) - 1;
		if (slot != VsAvatarSlot.slotIndex)
		{
			if (forceCenterOn)
			{
				SetSlot(VsAvatarSlot.slotIndex, true, false);
			}
			else
			{
				SetSlot(slot, false, false);
			}
		}
	}

    /// <summary>
    /// Static and shared by all instances; OnEnable sets it and OnDisable clears it.
    /// </summary>
    static Action updater;

    /// <summary>
    /// Runs OnScrollStop every frame while it is set, not only when scrolling ends; it acts only
    /// when the centred group differs from the current avatar.
    /// </summary>
    void Update()
    {
	    if (updater != null)
        {
            updater();
        }
    }
}
