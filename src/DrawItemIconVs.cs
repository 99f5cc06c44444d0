/*
 * Draws and refreshes a reusable equipment icon. Draw finds or creates the icon under a parent,
 * and UpdateIcon first resets every child sprite and label, then fills in name, atlas, frame
 * colour, level or plus count, skill, status, lock, rarity, equip marker and NEW marker according
 * to DrawInfo. The component that has a prefab assigned becomes the shared Instance that holds the
 * atlases. It is also the single updater that advances one static blink timer, and every icon
 * showing NEW reads that timer so they blink in step. Draw and UpdateIcon dereference Instance, so
 * that component must have woken first.
 */
using UnityEngine;
using System.Collections.Generic;
using Master;

public class DrawItemIconVs : MonoBehaviour {

	/// <summary>
	/// Child name used both to create and to look up the icon, so a second Draw on the same parent
	/// reuses the existing object.
	/// </summary>
	const string iconName = "ItemIconVs";
	/// <summary>
	/// One full NEW blink cycle in seconds; IsDispByAnimTimer splits it into two halves of 0.75 s.
	/// </summary>
	const float blinkDuration = 1.5f;

	static DrawItemIconVs Instance;
	public GameObject itemIconVsPrefab;
	public UIAtlas iconAtlas;
	public UIAtlas iconAll2aAtlas;
	public UIAtlas iconAll2bAtlas;

	/// <summary>
	/// Indexed directly by (int)GetRarity(): entry 0 is empty and 1 to 5 follow N to UR, so rarity
	/// values must stay within 0 to 5.
	/// </summary>
	static readonly string[] ItemRarityIcon = {
		string.Empty,
		"123_ItemBox_Rare_N",			// N
		"123_ItemBox_Rare_NH",			// NH
		"123_ItemBox_Rare_R",			// R
		"123_ItemBox_Rare_SR",			// SR
		"123_ItemBox_Rare_UR",			// UR
	};

	/// <summary>
	/// Also indexed by rarity; entry 0 repeats the N base and doubles as the neutral base
	/// UpdateIcon sets before an item is known.
	/// </summary>
	static readonly string[] ItemBaseSprite = {
		"123_ItemBox_BaseRare_N",		// N
		"123_ItemBox_BaseRare_N",		// N
		"123_ItemBox_BaseRare_HN",		// NH
		"123_ItemBox_BaseRare_R",		// R
		"123_ItemBox_BaseRare_SR",		// SR
		"123_ItemBox_BaseRare_UR",		// UR
	};

	/// <summary>
	/// Cached by Awake on every icon instance.
	/// </summary>
	GameObject goIconBase;
	GameObject goNewIcon;
	GameObject goEquipIcon;
	GameObject goLockIcon;

	public enum Mode {
		normal,
		noName,    // アイコン（Lv）を表示し、文字（Name）を表示しない.
		iconAndFrame, // アイコン「名前」「Lv」の表示なし. .
	}

	[HideInInspector]
	public DrawInfo info;

	string prevName;
	/// <summary>
	/// Id of the last drawn equipment, read by UpdateLockStatus.
	/// </summary>
	int prevEquipId = 0;
	int prevRarity = 0;
	/// <summary>
	/// bDispNew drives needAnim; bLastDisp remembers the last blink phase applied so Update touches
	/// the marker only when the phase changes.
	/// </summary>
	bool bDispNew = false;
	bool bLastDisp = true;

	/// <summary>
	/// Only this instance advances the timer, so it moves once per frame rather than once per icon.
	/// </summary>
	static DrawItemIconVs updater = null;
	static float animTimer;

	// NEWアイコンの点滅に使用.
	static void ResetAnimTimer() {
		animTimer = 0;
	}
	static void UpdateAnimTimer(float t) {
		// Wraps into one cycle, e.g. 1.4 + 0.2 = 1.6, which becomes 0.1.
		animTimer = (animTimer + t) % blinkDuration;
	}
	static bool IsDispByAnimTimer() {
		return (animTimer < blinkDuration/2);
	}
	bool needAnim {
		get {
			return bDispNew;
		}
	}

	// 使い回し時にリセット
	void Reset() {
		this.info.mode = Mode.normal;
		prevName = string.Empty;
		prevEquipId = 0;
		prevRarity = 0;
		bDispNew = false;
		bLastDisp = true;
	}

	void Update() {
		if (this == updater) {
			UpdateAnimTimer(Time.deltaTime);
		}
		if (needAnim) {
			bool isDisp = IsDispByAnimTimer();
			// In the first half of the cycle Update passes 1, which hides the marker; in the
			// second half it passes 0, which shows it.
			if (bLastDisp != isDisp) {
				UpdateNewEquipRarityIcon(isDisp ? 1 : 0);
				bLastDisp = isDisp;
			}
		}
	}
	/// <summary>
	/// Does nothing in iconAndFrame mode. Without blinking the marker follows bDispNew; with
	/// blinking, 0 shows it and any other value, including the default -1, hides it. Alpha is
	/// copied from the base so the marker fades with the icon.
	/// </summary>
	void UpdateNewEquipRarityIcon(int disp = -1) {
		if (this.info.bDispIconAndName) {
			return;
		}
		if (! needAnim) {
			goNewIcon.SetActive(bDispNew);
		}
		else if (disp == 0) {
			goNewIcon.SetActive(bDispNew);
		}
		else {
			goNewIcon.SetActive(false);
		}
		float alpha = goIconBase.GetComponent<UIWidget>().alpha;
		goNewIcon.GetComponent<UIWidget>().alpha = alpha;
	}

	/// <summary>
	/// Public so callers can refresh after a lock change; relies on prevEquipId set by UpdateIcon
	/// and shows the lock only in normal mode.
	/// </summary>
	public void UpdateLockStatus() {
		if (this.info.bDispLockIcon) {
			goLockIcon.SetActive(EquipLock.IsLocked(prevEquipId));
		}
		else {
			goLockIcon.SetActive(false);
		}
	}

	/// <summary>
	/// Reset first because icon objects are reused; any child left untouched here would keep the
	/// previous item's values.
	/// </summary>
	public void UpdateIcon(DrawInfo info) {
		this.info = info;
		var go = this.gameObject;
		var equip = info.equip;
		// Level stays 0 for null or default items, which makes hasLevel false and hides both level
		// and plus markers.
		int level = 0;
		int maxLevel = 0;
		if (equip != null) {
			if (! equip.IsDefaultItem()) {
				level = equip.GetLevel();
				maxLevel = equip.GetMaxLevel();
			}
		}

		go.SetSprite("IconBase", ItemBaseSprite[0]);
		go.SetSprite("IconImage", (string) null);
		go.SetSprite("IconFrame", "123_ItemBox_frame_Silver");

		go.FindChild("NameBase").SetActive(false);
		go.SetLabel("NameText", string.Empty);
		go.FindChild("NameText").transform.localScale = Vector3.one;

		go.SetSprite("Rarity", (string) null);

		go.FindChild("LevelIcon").SetActive(false);
		go.FindChild("LevelMaxIcon").SetActive(false);
		go.SetLabel("LevelText", string.Empty);

		go.FindChild("PlusIcon").SetActive(false);
		go.SetLabel("PlusText", string.Empty);

		go.SetSprite("SkillCategory", (string) null);
		go.SetLabel("SkillValue", string.Empty);
		go.FindChild("SkillBase").SetActive(false);

		goEquipIcon.SetActive(false);

		SetLabelAndActive(go.FindChild("Status/AttackValue"), string.Empty, false);
		SetLabelAndActive(go.FindChild("Status/AttackValueShadow"), string.Empty, false);
		SetLabelAndActive(go.FindChild("Status/HpValue"), string.Empty, false);
		SetLabelAndActive(go.FindChild("Status/HpValueShadow"), string.Empty, false);
		DispStatus(go, false);

		goNewIcon.SetActive(false);

		// With no equipment only the placeholder name is shown and everything else stays blank.
		if (equip == null) {
			go.SetLabel("NameText", "装備なし");
			return;
		}

		bool hasLevel = (level>0);

		// ---

		var iconImage = go.GetComponent<UISprite>("IconImage");
		// Head and Body sprites come from the 2a atlas; Accessory, Dictionary and BG come from 2b;
		// any other position uses the main atlas.
		switch (equip.GetPosition()) {
			case Equipment.Position.Head:
			case Equipment.Position.Body:
				iconImage.atlas = Instance.iconAll2aAtlas;
				break;
			case Equipment.Position.Accessory:
			case Equipment.Position.Dictionary:
			case Equipment.Position.BG:
				iconImage.atlas = Instance.iconAll2bAtlas;
				break;
			default:
				iconImage.atlas = Instance.iconAtlas;
				break;
		}
		iconImage.spriteName = equip.GetSprite();

		// ----

		if (info.bDispName) {
			go.FindChild("NameBase").SetActive(true);
			go.SetLabel("NameText", equip.GetName(), true, 12);
		}

		int sex = equip.GetSex();
		switch (sex) {
			case (int)Tables.SexList.Male:
				go.SetSprite("IconFrame", "123_ItemBox_frame_Blue");
				break;
			case (int)Tables.SexList.Female:
				go.SetSprite("IconFrame", "123_ItemBox_frame_Pink");
				break;
			case (int)Tables.SexList.None:
			default:
				go.SetSprite("IconFrame", "123_ItemBox_frame_Silver");
				break;
		}

		if (! info.bDispIconAndName) {

			// Non-Customize items show the number below max level and the MAX icon at or above it;
			// Customize items show level minus one, e.g. level 3 shows 2, and nothing at level 1.
			if (hasLevel) {
				if (equip.GetType() != Equipment.Type.Customize)
				{
					if (level < maxLevel) {
						go.FindChild("LevelIcon").SetActive(true);
						go.SetLabel("LevelText", level.ToString());
					}
					else {
						go.FindChild("LevelMaxIcon").SetActive(true);
					}
				}
				else {
					if (level > 1) {
						go.FindChild("PlusIcon").SetActive(true);
						go.SetLabel("PlusText", (level-1).ToString());
					}
				}
			}

		}

		// ------

		if (info.bDispSkill) {
			// Costume and Dictionary show their skill; Customize clears it through
			// UpdateSkill(false); other types keep the cleared state from the reset.
			switch (equip.GetType()) {
				//----------
				case Equipment.Type.Costume:		// コスチューム.
				case Equipment.Type.Dictionary:		// 辞書.
					UpdateSkill();
					break;
				//----------
				case Equipment.Type.Customize:		// カスタマイズ武器.
					UpdateSkill(false);
					break;
			}
		}

		// ---

		if (
			( equip.GetType() != Equipment.Type.Customize ) &&
			( ! equip.IsDefaultItem() )
		) {
			// UpdateStatus repeats the same guard. The Status group becomes visible only when
			// bDispStatus is set.
			UpdateStatus();
			DispStatus(go, info.bDispStatus);
		}

		// Must be set before UpdateLockStatus, which reads it.
		this.prevEquipId = equip.id;

		// ------

		UpdateLockStatus();
		if (! info.bDispIconAndName) {
			// レアリティ表示.
			go.SetSprite("Rarity", ItemRarityIcon[(int)equip.GetRarity()]);
			goEquipIcon.SetActive(info.bEquip);
			bDispNew = info.isNew;
			// Restarting the shared timer restarts the blink for all icons; the call with no
			// argument hides a NEW marker until the second half of the cycle.
			ResetAnimTimer();
			UpdateNewEquipRarityIcon();
		}

		// Halftone runs last so the sprites set above receive the tint.
		go.SetSprite("IconBase", ItemBaseSprite[(int)equip.GetRarity()]);
		SetHalftone(go, info.bHalfTone);

	} // UpdateIcon

	void SetLabelAndActive(GameObject go, string label = "", bool disp = true) {
		go.SetLabel(label);
		go.SetActive(disp);
	}

	/// <summary>
	/// Children tinted by SetHalftone; name and status labels are not listed and keep their colour.
	/// </summary>
	static readonly string[] halftoneImageSpriteList = {
		"IconBase",
		"IconFrame",
		"IconImage",
	};
	static readonly string[] halftoneFrameSpriteList = {
		"LevelIcon",
		"LevelMaxIcon",
		"LockIcon",
		"NewIcon",
		"PlusIcon",
		"Rarity",
		"SkillBase",
		"SkillCategory",
	};
	static readonly string[] halftoneLabelList = {
		"LevelText",
		"PlusText",
	};
	/// <summary>
	/// Halftone darkens image sprites to 0.45 grey and frame sprites and labels to 0.55; false
	/// restores white.
	/// </summary>
	public void SetHalftone(bool halfTone) {

		var go = this.gameObject;

		Color color_imgsprite	= halfTone
									? new Color(0.45f, 0.45f, 0.45f, 1f)
									: Color.white;
		Color color_frmsprite	= halfTone
									? new Color(0.55f, 0.55f, 0.55f, 1f)
									: Color.white;

		Color color_lblColor	= halfTone
									? new Color(0.55f, 0.55f, 0.55f, 1f)
									: Color.white;

		foreach (var name in halftoneImageSpriteList) {
			go.SetSpriteColor(name, color_imgsprite);
		}
		foreach (var name in halftoneFrameSpriteList) {
			go.SetSpriteColor(name, color_frmsprite);
		}
		foreach (var name in halftoneLabelList) {
			go.SetLabelColor(name, color_lblColor);
		}
	}

	public static UIAtlas GetIconAtlas() {
		return Instance.iconAtlas;
	}

	/// <summary>
	/// Null arguments keep the current atlas, so callers can replace one atlas alone.
	/// </summary>
	public static void UpdateIconAtlas(UIAtlas icon = null, UIAtlas iconAll2a = null, UIAtlas iconAll2b = null) {
		if (icon != null) {
			Instance.iconAtlas = icon;
		}
		if (iconAll2a != null) {
			Instance.iconAll2aAtlas = iconAll2a;
		}
		if (iconAll2b != null) {
			Instance.iconAll2bAtlas = iconAll2b;
		}
	}

	public static GameObject GetIconObject(GameObject parentGo) {
		return (parentGo != null) ? parentGo.FindChild(iconName) : null;
	}

	/// <summary>
	/// Only the component with a prefab becomes Instance and updater and seeds the pool; if several
	/// have one, the last to wake wins.
	/// </summary>
	void Awake() {
		if (itemIconVsPrefab != null) {
			Instance = this;
			updater = this;
			VsItemSelectList.InitPool(itemIconVsPrefab);
		}
		goIconBase = this.gameObject.FindChild("IconBase");
		goNewIcon = this.gameObject.FindChild("NewIcon");
		goEquipIcon = this.gameObject.FindChild("Equip");
		goLockIcon = this.gameObject.FindChild("LockIcon");
	}

	public static GameObject Draw(GameObject parentGo, DrawInfo info) {
		var go = GetIconObject(parentGo);
		if (go == null) {
			go = DrawUtil.CreateGameObject(Instance.itemIconVsPrefab, iconName, parentGo, info.pool);
			if (info.pool != null) {
				go.GetComponent<DrawItemIconVs>().Reset();
			}
		}
		else {
			go.SetActive(true);
		}
		go.GetComponent<DrawItemIconVs>().UpdateIcon(info);
		return go;
	}

	public struct DrawInfo {
		public PlayerVs.Equip equip;
		public Mode mode;
		public bool isNew;
		public bool bEquip;
		public bool bHalfTone;
		public bool bDispStatus;
		public bool bHideSkill;
		public bool bSubEquip;
		/// <summary>
		/// Always the Main part, whatever bSubEquip holds.
		/// </summary>
		public PlayerVs.Equip.Parts dispItemEquipPart {
			get {
				return PlayerVs.Equip.Parts.Main;
			}
		}

		// ---

		public bool bDispIconAndName {
			get {
				return (mode == Mode.iconAndFrame);
			}
		}
		/// <summary>
		/// bDispName and bDispLockIcon are true only in normal mode.
		/// </summary>
		public bool bDispName {
			get {
				return ((mode != Mode.iconAndFrame) && (mode != Mode.noName));
			}
		}
		public bool bDispLockIcon {
			get {
				return ((mode != Mode.iconAndFrame) && (mode != Mode.noName));
			}
		}
		/// <summary>
		/// Skill shows in normal and noName modes unless bHideSkill is set.
		/// </summary>
		public bool bDispSkill {
			get {
				return ((mode != Mode.iconAndFrame) && (! bHideSkill));
			}
		}

		/// <summary>
		/// When null, Draw creates the icon without the pool and skips Reset.
		/// </summary>
		public GameObjectPool pool;
	}

	public static void SetHalftone(GameObject go, bool halfTone) {
		go.GetComponent<DrawItemIconVs>().SetHalftone(halfTone);
	}

	/// <summary>
	/// Overwrites the colour of every child widget, including the halftone tint and the black skill
	/// text.
	/// </summary>
	public void SetBrightness(float brightness) {
		var go = this.gameObject;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		Color color = new Color(brightness, brightness, brightness, 1);
		foreach (var widget in widgets) {
			widget.color = color;
		}
	}

	public static void SetBrightness(GameObject go, float brightness) {
		go.GetComponent<DrawItemIconVs>().SetBrightness(brightness);
	}

	public void DispStatus(bool disp) {
		var go = this.gameObject;
		go.FindChild("Status").SetActive(disp);
	}

	public static void DispStatus(GameObject go, bool disp) {
		go.GetComponent<DrawItemIconVs>().DispStatus(disp);
	}

	/// <summary>
	/// Fills both the plain and shadow HP and attack labels from the Main part; Customize and
	/// default items leave the labels as they are.
	/// </summary>
	public void UpdateStatus() {
		if (
			( info.equip.GetType() == Equipment.Type.Customize ) ||
			( info.equip.IsDefaultItem() )
		) {
			return;
		}
		var go = this.gameObject;
		
		int hitPoint = 0;
		int attackPwr = 0;
		if (info.equip != null && ! info.equip.IsDefaultItem()) {
			var part = info.dispItemEquipPart;

			hitPoint  = info.equip.GetHitPoint(part);
			attackPwr = info.equip.GetStrength(part);
		}

		SetLabelAndActive(go.FindChild("Status/HpValue"), hitPoint.ToString(), true);
		SetLabelAndActive(go.FindChild("Status/HpValueShadow"), hitPoint.ToString(), true);
		SetLabelAndActive(go.FindChild("Status/AttackValue"), attackPwr.ToString(), true);
		SetLabelAndActive(go.FindChild("Status/AttackValueShadow"), attackPwr.ToString(), true);
	}

	/// <summary>
	/// A skill whose target is None stays hidden even when disp is true; hiding also clears the
	/// category sprite and value text.
	/// </summary>
	public void UpdateSkill(bool disp = true) {
		var go = this.gameObject;
		var skill = info.equip.GetSkill(info.dispItemEquipPart);
		var skillType = skill.GetType();
		if (skillType.target == SkillTarget.None) {
			disp = false;
		}

		go.FindChild("SkillBase").SetActive(disp);
		if (disp) {
			var label = go.GetComponent<UILabel>("SkillValue");
			go.SetSprite("SkillBase", "123_ItemBox_Textbox");
			label.color = Color.black;
			go.SetSprite("SkillCategory", GetSkillIconName(skillType));
			label.SetText(DrawUtil.GetSkillValue(skill), true, 6);
		}
		else {
			go.SetSprite("SkillCategory", (string) null);
			go.SetLabel("SkillValue", string.Empty);
		}
	}

	public static string GetSkillIconName(PlayerVs.Equip equip) {
		if (equip == null) {
			return string.Empty;
		}
		return GetSkillIconName(equip.GetSkillType());
	}

	/// <summary>
	/// Builds the name from a category prefix plus a two-digit target code, e.g. Defense with Kanji
	/// gives B_06 and then 123_ItemBox_Skill_B_06. An unknown category returns empty; a known
	/// category with an unlisted target yields the prefix alone.
	/// </summary>
	public static string GetSkillIconName(EquipSkillType skillType) {
		string sprite = string.Empty;
		if (skillType == null) {
			return sprite;
		}

		switch (skillType.category) {
			case SkillCategory.Attack:			sprite += "H_";	break;
			case SkillCategory.Defense:			sprite += "B_";	break;
			case SkillCategory.Special:			sprite += "S_";	break;
		}
		// Damage and plain targets share an icon; among specials, ExMax and ExDelta, Over and
		// Under, and CopyCompanion with CompanionWordBookEx share numbers.
		switch (skillType.category) {
			case SkillCategory.Attack:
			case SkillCategory.Defense:
				switch (skillType.target) {
					case SkillTarget.ShortWord:
					case SkillTarget.ShortWordDmg:		sprite += "01";	break;
					case SkillTarget.MiddleWord:
					case SkillTarget.MiddleWordDmg:		sprite += "02";	break;
					case SkillTarget.LongWord:
					case SkillTarget.LongWordDmg:		sprite += "03";	break;
					case SkillTarget.Hiragana:			sprite += "04";	break;
					case SkillTarget.Katakana:			sprite += "05";	break;
					case SkillTarget.Kanji:				sprite += "06";	break;
					case SkillTarget.Symbol:			sprite += "07";	break;
					case SkillTarget.Chain:
					case SkillTarget.ChainDmg:			sprite += "08";	break;
					case SkillTarget.EvenWord:
					case SkillTarget.EvenWordDmg:		sprite += "09";	break;
					case SkillTarget.OddWord:
					case SkillTarget.OddWordDmg:		sprite += "10";	break;
					case SkillTarget.WordDmg4:
					case SkillTarget.Word4:				sprite += "12";	break;
					case SkillTarget.WordDmg5:
					case SkillTarget.Word5:				sprite += "13";	break;
					case SkillTarget.WordDmg6:
					case SkillTarget.Word6:				sprite += "14";	break;
					case SkillTarget.WordDmg7:
					case SkillTarget.Word7:				sprite += "15";	break;
					case SkillTarget.WordDmg8:
					case SkillTarget.Word8:				sprite += "16";	break;
					case SkillTarget.WordDmg9:
					case SkillTarget.Word9:				sprite += "17";	break;
					case SkillTarget.WordDmg10:
					case SkillTarget.Word10:			sprite += "18";	break;
					case SkillTarget.MyWordBook:
					case SkillTarget.MyWordBookDmg:		sprite += "19";	break;
					case SkillTarget.EquipWordBook:
					case SkillTarget.EquipWordBookDmg:	sprite += "20";	break;
					case SkillTarget.CompanionWordBook:
					case SkillTarget.CompanionWordBookDmg:	sprite += "21"; break;
				}
				break;
			case SkillCategory.Special:
				switch (skillType.target) {
					case SkillTarget.Chain:				sprite += "01";	break;
					case SkillTarget.Reset:				sprite += "02";	break;
					case SkillTarget.Speed:				sprite += "03";	break;
					case SkillTarget.Reflect:			sprite += "04";	break;
					case SkillTarget.N:					sprite += "05";	break;
					case SkillTarget.Button:			sprite += "06";	break;
					case SkillTarget.Freeze:			sprite += "07";	break;
					case SkillTarget.ExMax:				sprite += "08";	break;
					case SkillTarget.ExDelta:			sprite += "08";	break;
					case SkillTarget.Time:				sprite += "09";	break;
					case SkillTarget.FlashReset:		sprite += "10";	break;
					case SkillTarget.FlashFix:			sprite += "11";	break;
					case SkillTarget.HistoryBook:		sprite += "12";	break;
					case SkillTarget.MyWordBookEx:		sprite += "13";	break;
					case SkillTarget.EquipWordBookEx:	sprite += "14";	break;
					case SkillTarget.CompanionWordBookEx:	sprite += "15";	break;
					case SkillTarget.Over     :			sprite += "16";	break;
					case SkillTarget.Under    :			sprite += "16";	break;
					case SkillTarget.CopyCompanion:     sprite += "15"; break;
				}
				break;
		}

		if (sprite != string.Empty) {
			sprite = "123_ItemBox_Skill_" + sprite;
		}

		return sprite;
	}
}
