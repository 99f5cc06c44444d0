using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// UI helpers over the NGUI widgets and the game's master data. Visibility is the widgets' alpha:
/// Show and Hide set it at once, the fades tween it (and the scale) over time.
/// </summary>
public static class DrawUtil
{
	public enum ItemIconShowType
	{
		itemList,	// count shown under the icon
		itemInfo,	// the caller shows name and count itself
	}

	public delegate void OnVisibleListItem(int index, bool visible);

	public struct ListItemPosInfo
	{
		public float top;
		public float height;
	}

	/// <summary>
	/// Tabs of which one is selected; the selected tab's button is disabled, the others enabled.
	/// </summary>
	public class TabGroup
	{
		readonly GameObject[] tabs;

		public TabGroup(GameObject[] tabs, int index = 0)
		{
			this.tabs = tabs;
			SetTab(index);
		}

		public void SetTab(int index)
		{
			for (int i = 0; i < tabs.Length; i++)
			{
				var button = tabs[i] != null ? tabs[i].GetComponent<UIButton>() : null;
				if (button != null)
				{
					button.isEnabled = (i != index);
				}
			}
		}
	}

	// Highlight colour of the game's texts, used for the grade and the trend words.
	const string HighlightColor = "dd4827";
	// Design height of the screens, used when there is no UIRoot.
	const float DesignHeight = 1136f;

	#region Labels

	public static UILabel GetLabel(string path)
	{
		var go = GameObject.Find(path);
		return go != null ? go.GetComponent<UILabel>() : null;
	}

	public static UILabel GetLabel(GameObject go, string path)
	{
		return go != null ? go.GetComponent<UILabel>(path) : null;
	}

	// The setters quietly skip a missing label.
	public static void SetLabel(string path, string text)
	{
		SetText(GetLabel(path), text);
	}

	public static void SetLabel(GameObject go, string path, string text)
	{
		SetText(GetLabel(go, path), text);
	}

	public static void SetLabel(Transform t, string path, string text)
	{
		SetText(GetLabel(t.gameObject, path), text);
	}

	static void SetText(UILabel label, string text)
	{
		if (label != null)
		{
			label.SetText(text ?? string.Empty);
		}
	}

	public static void SetSprite(Transform t, string path, string spriteName)
	{
		t.gameObject.SetSprite(path, spriteName);
	}

	/// <summary>
	/// Gives the label the game's current font (GameManager.font), once that is loaded.
	/// </summary>
	public static void SetLabelFont(UILabel label)
	{
		if (label != null && GameManager.font != null)
		{
			label.trueTypeFont = GameManager.font;
		}
	}

	public static void SetLabelFont(string path)
	{
		SetLabelFont(GetLabel(path));
	}

	public static void SetLabelFont(GameObject go, string path)
	{
		SetLabelFont(GetLabel(go, path));
	}

	#endregion

	#region Show, hide and fades

	public static void Show(GameObject go)
	{
		SetVisible(go, true, false);
	}

	public static void Hide(GameObject go)
	{
		SetVisible(go, false, false);
	}

	public static void ShowWithChildren(this GameObject go)
	{
		SetVisible(go, true, true);
	}

	public static void HideWithChildren(this GameObject go)
	{
		SetVisible(go, false, true);
	}

	/// <summary>
	/// target_alpha is the scale the object grows from (to 1), delay the length of the tween and
	/// duration the wait before it starts (the names are the callers'). The alpha goes 0 to 1.
	/// </summary>
	public static void FadeIn(this GameObject go, float target_alpha, float delay = 0.2f, float duration = 0f, UITweener.Method method = UITweener.Method.Linear)
	{
		Fade(go, true, false, target_alpha, delay, duration, method);
	}

	public static void FadeIn(GameObject go)
	{
		FadeIn(go, 1f);
	}

	public static void FadeIn(this GameObject go, string path, float target_alpha, float delay, float duration, UITweener.Method method)
	{
		FadeIn(go.FindChild(path), target_alpha, delay, duration, method);
	}

	/// <summary>
	/// Shrinks to target_alpha while the alpha goes to 0; the hidden object then gets scale 1 back.
	/// </summary>
	public static void FadeOut(this GameObject go, float target_alpha, float delay = 0.2f, float duration = 0f, UITweener.Method method = UITweener.Method.Linear)
	{
		Fade(go, false, false, target_alpha, delay, duration, method);
	}

	public static void FadeOut(GameObject go)
	{
		FadeOut(go, 1f);
	}

	public static void FadeInWithChildren(this GameObject go, float target_alpha = 1f, float delay = 0.2f, float duration = 0f, UITweener.Method method = UITweener.Method.Linear)
	{
		Fade(go, true, true, target_alpha, delay, duration, method);
	}

	public static void FadeOutWithChildren(this GameObject go, float target_alpha = 1f, float delay = 0.2f, float duration = 0f, UITweener.Method method = UITweener.Method.Linear)
	{
		Fade(go, false, true, target_alpha, delay, duration, method);
	}

	public static void StopTweenWithChildren(GameObject go)
	{
		foreach (var tween in go.GetComponentsInChildren<UITweener>())
		{
			tween.enabled = false;
		}
	}

	static void Fade(GameObject go, bool fadeIn, bool withChildren, float scale, float time, float wait, UITweener.Method method)
	{
		if (go == null)
		{
			return;
		}
		if (time <= 0f)
		{
			if (wait > 0f)
			{
				Util.DelayAction(wait, () => SetVisible(go, fadeIn, withChildren));
			}
			else
			{
				SetVisible(go, fadeIn, withChildren);
			}
			return;
		}
		if (fadeIn)
		{
			go.SetActive(true);
			go.transform.localScale = new Vector3(scale, scale, 1f);
		}
		foreach (var target in AlphaTargets(go, withChildren))
		{
			if (fadeIn)
			{
				SetAlpha(target, 0f);
			}
			var ta = TweenAlpha.Begin(target, time, fadeIn ? 1f : 0f);
			ta.method = method;
			ta.delay = wait;
		}
		var ts = TweenScale.Begin(go, time, fadeIn ? Vector3.one : new Vector3(scale, scale, 1f));
		ts.method = method;
		ts.delay = wait;
		// Replaces what an earlier fade of this object left in the list.
		EventDelegate.Set(ts.onFinished, () =>
		{
			if (!fadeIn)
			{
				go.transform.localScale = Vector3.one;
			}
		});
	}

	static void SetVisible(GameObject go, bool visible, bool withChildren)
	{
		if (go == null)
		{
			return;
		}
		if (visible)
		{
			go.SetActive(true);
		}
		var ts = go.GetComponent<TweenScale>();
		if (ts != null)
		{
			ts.enabled = false;
		}
		go.transform.localScale = Vector3.one;
		foreach (var target in AlphaTargets(go, withChildren))
		{
			SetAlpha(target, visible ? 1f : 0f);
		}
	}

	static IEnumerable<GameObject> AlphaTargets(GameObject go, bool withChildren)
	{
		var targets = new List<GameObject> { go };
		if (withChildren)
		{
			targets.AddRange(go.GetComponentsInChildren<UIWidget>().Select(w => w.gameObject).Where(g => g != go));
		}
		return targets;
	}

	// Like TweenAlpha, takes the object's own widget or panel, else the first one below it.
	static void SetAlpha(GameObject go, float alpha)
	{
		var tween = go.GetComponent<TweenAlpha>();
		if (tween != null)
		{
			tween.enabled = false;
		}
		var rect = go.GetComponent<UIRect>() ?? go.GetComponentInChildren<UIRect>();
		if (rect != null)
		{
			rect.alpha = alpha;
		}
	}

	public static void ShakePanel(GameObject go)
	{
		iTween.ShakePosition(go, iTween.Hash("amount", new Vector3(9.6f, 9.6f, 0f), "time", 0.3f, "islocal", true));
	}

	public static IEnumerator AutoErase(GameObject go, float time)
	{
		yield return new WaitForSeconds(time);
		if (go != null)
		{
			UnityEngine.Object.Destroy(go);
		}
	}

	public static void DelayAction(float delay, Action action)
	{
		Util.DelayAction(delay, action);
	}

	#endregion

	#region Screen, cameras and the screen mask

	static Camera photoCameraCache;
	static GameObject blackMask;

	/// <summary>
	/// The camera that renders avatar photos ("common/CameraPhoto"); made when the scene has none.
	/// </summary>
	public static Camera photoCamera
	{
		get
		{
			if (photoCameraCache == null)
			{
				var go = GameObject.Find("common/CameraPhoto") ?? new GameObject("CameraPhoto");
				photoCameraCache = go.GetComponent<Camera>() ?? go.AddComponent<Camera>();
			}
			return photoCameraCache;
		}
	}

	/// <summary>
	/// The UI camera of "common", else the main camera.
	/// </summary>
	public static Camera mainCamera
	{
		get
		{
			var go = GameObject.Find("common/Camera");
			var cam = go != null ? go.GetComponent<Camera>() : null;
			return cam != null ? cam : Camera.main;
		}
	}

	public static float rootActiveHeight
	{
		get
		{
			var go = GameObject.Find("common");
			var root = go != null ? go.GetComponent<UIRoot>() : null;
			return root != null && root.activeHeight > 0 ? root.activeHeight : DesignHeight;
		}
	}

	// Screen pixels per UI unit.
	public static float screenScale
	{
		get { return Screen.height > 0 ? Screen.height / rootActiveHeight : 1f; }
	}

	public static float screenInvScale
	{
		get { return 1f / screenScale; }
	}

	// Full-screen scenes hide the black mask that frames the normal screens.
	public static void SetScreenMaskFull()
	{
		SetBlackMask(false);
	}

	public static void SetScreenMaskNormal()
	{
		SetBlackMask(true);
	}

	static void SetBlackMask(bool active)
	{
		// Kept once found, since Find does not see it while it is inactive.
		if (blackMask == null)
		{
			blackMask = GameObject.Find("blackMask");
		}
		if (blackMask != null)
		{
			blackMask.SetActive(active);
		}
	}

	#endregion

	#region Objects and nodes

	/// <summary>
	/// Takes an object from the pool or instantiates the prefab, names it and puts it under parent
	/// at the parent's origin.
	/// </summary>
	public static GameObject CreateGameObject(GameObject prefab, string name, GameObject parent, GameObjectPool pool = null)
	{
		GameObject go = pool != null ? pool.GetNewObject()
			: prefab != null ? UnityEngine.Object.Instantiate(prefab) as GameObject : new GameObject();
		go.name = name;
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// The nodes under go (go included) whose names contain the text, depth first.
	/// </summary>
	public static GameObject[] SearchNodes(GameObject go, string text)
	{
		return go.GetComponentsInChildren<Transform>().Where(t => t.name.Contains(text)).Select(t => t.gameObject).ToArray();
	}

	// A node of exactly that name wins over one that only contains it.
	public static GameObject SearchNode(GameObject go, string name)
	{
		var nodes = SearchNodes(go, name);
		return nodes.FirstOrDefault(n => n.name == name) ?? nodes.FirstOrDefault();
	}

	#endregion

	#region Lists

	public static void SetListItemsVisibility(GameObject[] listItems, int itemSize, bool isActive)
	{
		if (listItems == null)
		{
			return;
		}
		for (int i = 0; i < Mathf.Min(itemSize, listItems.Length); i++)
		{
			if (listItems[i] != null)
			{
				listItems[i].SetActive(isActive);
			}
		}
	}

	/// <summary>
	/// Item i lies from top (posInfos[i].top, or itemOffset * i) downwards over its height. It is
	/// visible while it is within limitY of the part of the list the scroll view shows; items are
	/// switched on or off, and onVisible is told.
	/// </summary>
	public static void UpdateListItemsVisibility(UIScrollView scrollView, int count, float itemHeight, float itemOffset, float limitY, GameObject[] items = null, ListItemPosInfo[] posInfos = null, OnVisibleListItem onVisible = null)
	{
		// How far the list is scrolled down: the clip region moves down as the content goes up.
		float scrolled = scrollView != null && scrollView.panel != null ? -scrollView.panel.clipOffset.y : 0f;
		for (int i = 0; i < count; i++)
		{
			float top = posInfos != null ? posInfos[i].top : itemOffset * i;
			float height = posInfos != null ? posInfos[i].height : itemHeight;
			bool visible = top + height > scrolled - limitY && top < scrolled + limitY;
			if (items != null && i < items.Length && items[i] != null)
			{
				items[i].SetActive(visible);
			}
			if (onVisible != null)
			{
				onVisible(i, visible);
			}
		}
	}

	#endregion

	#region Counters

	static float counterSeEndTime;
	static bool counterSeRunning;

	static AnimCounter GetCounter(GameObject go)
	{
		var counter = go.GetComponent<AnimCounter>();
		return counter != null ? counter : go.AddComponent<AnimCounter>();
	}

	public static void AnimCounterInit(GameObject go, string format, int value)
	{
		GetCounter(go).Init(value, format);
	}

	/// <summary>
	/// Counts the label up (or down) to target; playSe sounds the register while it runs.
	/// </summary>
	public static void AnimCounterBegin(GameObject go, int target, bool playSe = false, float duration = 0.6f, string format = "{0}", int current = 0)
	{
		var counter = GetCounter(go);
		counter.Begin(target, playSe, duration, format, current);
		if (playSe && counter.IsActive())
		{
			GameManager.PlayCounterSfx();
			if (!counterSeRunning)
			{
				GameManager.StartCoroutine(StopCounterSe());
			}
		}
	}

	public static void AnimCounterAddTarget(GameObject go, int value)
	{
		var counter = GetCounter(go);
		counter.SetTarget(counter.GetTarget() + value);
	}

	// Runs the counter on to the target raised by AnimCounterAddTarget.
	public static void AnimCounterContinue(GameObject go, bool playSe = false)
	{
		AnimCounterBegin(go, GetCounter(go).GetTarget(), playSe);
	}

	public static void AnimCounterEnd(GameObject go)
	{
		GetCounter(go).Finish();
	}

	public static bool IsAnimCounterActive(GameObject go)
	{
		var counter = go.GetComponent<AnimCounter>();
		return counter != null && counter.IsActive();
	}

	// Each started counter keeps the register sound on at least as long as it counts.
	public static void SetCounterSeDuration(float duration)
	{
		counterSeEndTime = Mathf.Max(counterSeEndTime, Time.time + duration);
	}

	static IEnumerator StopCounterSe()
	{
		counterSeRunning = true;
		while (Time.time < counterSeEndTime)
		{
			yield return null;
		}
		counterSeRunning = false;
		GameManager.StopCounterSfx();
	}

	#endregion

	#region Item icons

	/// <summary>
	/// Draws the item in go's "Icon" sprite (or go's own) and its count in the "Num" label. A type
	/// code (coins, stones, recovery) is taken as its item.
	/// </summary>
	public static void UpdateIcon(GameObject go, int itemId, int itemNum, ItemIconShowType showType)
	{
		int id = ItemManager.GetItemIdFromTypeOrItemId(itemId);
		var icon = go.FindChild("Icon") ?? go;
		icon.SetSprite(ItemManager.GetItemIconSpriteName(id));
		var numLabel = GetLabel(icon, "Num") ?? GetLabel(go, "Num");
		if (numLabel != null)
		{
			numLabel.text = showType == ItemIconShowType.itemList && itemNum > 0 ? itemNum + ItemManager.GetItemUnit(id) : string.Empty;
		}
	}

	/// <summary>
	/// Shows the item as the "Icon" child of parent (made if missing) in place of an equipment icon.
	/// </summary>
	public static GameObject CreateIcon(GameObject parent, ItemIconShowType showType, int itemTypeId, int itemNum)
	{
		var icon = parent.FindChild("Icon");
		if (icon == null)
		{
			icon = new GameObject("Icon");
			icon.AddComponent<UISprite>();
			icon.transform.parent = parent.transform;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localScale = Vector3.one;
		}
		icon.SetActive(true);
		var equipIcon = parent.FindChild("ItemIconVs");
		if (equipIcon != null)
		{
			equipIcon.SetActive(false);
		}
		UpdateIcon(parent, itemTypeId, itemNum, showType);
		return icon;
	}

	public static void SetIconBrightness(GameObject go, float brightness)
	{
		foreach (var widget in go.GetComponentsInChildren<UIWidget>())
		{
			widget.color = new Color(brightness, brightness, brightness, widget.alpha);
		}
	}

	/// <summary>
	/// Coins (buttons) are full at the holding limit of the coin item.
	/// </summary>
	public static bool IsCoinFull()
	{
		var coin = ItemManager.GetItemInfo(Const.ItemId.COIN);
		return coin != null && coin.consumption > 0 && GameManager.player.status.coins >= coin.consumption;
	}

	#endregion

	#region Equipment, skills and word books

	public static string GetSkillName(EquipSkillType type)
	{
		return type != null ? type.type : string.Empty;
	}

	public static string GetSkillName(PlayerVs.Equip equip)
	{
		return GetSkillName(equip != null ? equip.GetSkillType() : null);
	}

	/// <summary>
	/// Part None takes the equip's own part.
	/// </summary>
	public static string GetSkillValue(PlayerVs.Equip equip, bool isShort = true, float ratio = 1f, int decimals = 0, PlayerVs.Equip.Parts part = PlayerVs.Equip.Parts.None)
	{
		if (equip == null)
		{
			return string.Empty;
		}
		return GetSkillValue(part == PlayerVs.Equip.Parts.None ? equip.GetSkill() : equip.GetSkill(part), isShort, ratio, decimals);
	}

	/// <summary>
	/// The value times ratio, signed. Attack and defence rates below 100 are percentages (0.3 is
	/// "+30%"), the damage types are points; the long form adds the unit of a special skill.
	/// </summary>
	public static string GetSkillValue(EquipSkill skill, bool isShort = true, float ratio = 1f, int decimals = 0)
	{
		if (skill == null)
		{
			return string.Empty;
		}
		float value = skill.value * ratio;
		EquipSkillType type = skill.GetType();
		bool percent = type != null
			&& (type.category == SkillCategory.Attack || type.category == SkillCategory.Defense)
			&& !type.target.ToString().Contains("Dmg") && Mathf.Abs(value) < 100f;
		string text = (value < 0f ? "-" : "+") + Mathf.Abs(percent ? value * 100f : value).ToString("F" + decimals);
		if (percent)
		{
			return text + "%";
		}
		if (isShort || type == null)
		{
			return text;
		}
		switch (type.target)
		{
		case SkillTarget.Time:
		case SkillTarget.Speed:
			return text + "秒";
		case SkillTarget.Reset:
		case SkillTarget.FlashReset:
		case SkillTarget.FlashFix:
		case SkillTarget.HistoryBook:
			return text + "回";
		case SkillTarget.Over:
		case SkillTarget.Under:
			return text + "文字";
		}
		return text;
	}

	// The names of the item list screen.
	public static string GetTypeName(PlayerVs.Equip equip)
	{
		switch (equip.GetPosition())
		{
		case Equipment.Position.Head: return "ヘッド装備品";
		case Equipment.Position.Body: return "ボディ装備品";
		case Equipment.Position.Accessory: return "アクセ装備品";
		case Equipment.Position.Dictionary: return "単語帳";
		case Equipment.Position.Title: return "通り名";
		case Equipment.Position.BG: return "背景";
		case Equipment.Position.Greeting: return "挨拶";
		case Equipment.Position.CutIn: return "カットイン";
		case Equipment.Position.Victory: return "勝利セリフ";
		}
		return string.Empty;
	}

	/// <summary>
	/// Names the script and the word length a word book has most of, from its six trends.
	/// </summary>
	public static string GetDicTrendText(WordBook book, bool isColored)
	{
		int[] trends = book != null ? book.GetTrends() : null;
		if (trends == null || trends.Length < 6)
		{
			return string.Empty;
		}
		string[] names = { "ひらがな", "カタカナ", "漢字", "短い単語", "中くらいの単語", "長い単語" };
		int script = Enumerable.Range(0, 3).OrderByDescending(i => trends[i]).First();
		int length = Enumerable.Range(3, 3).OrderByDescending(i => trends[i]).First();
		string color = isColored ? HighlightColor : null;
		return string.Format("傾向：{0}・{1}が多め", Util.String.ColoredText(color, names[script]), Util.String.ColoredText(color, names[length]));
	}

	public static string GetWordBookIconSprite(int index)
	{
		return "120_StatusIcon_MyTango_" + (1 + index).ToString("00");
	}

	// An untitled book is called by its number.
	public static string GetWordBookTitle(PlayerVs playerVs, int index)
	{
		var book = playerVs.GetWordBook(index);
		return book != null && !string.IsNullOrEmpty(book.Title) ? book.Title : "マイ単語帳" + (1 + index);
	}

	/// <summary>
	/// Shows the word book of the avatar in that slot (-1: the current one) in the "Icon" sprite
	/// and "Text" label of go.
	/// </summary>
	public static void SetWordBookIconAndTitle(this GameObject go, PlayerVs playerVs, int avatarIndex = -1)
	{
		var avatar = avatarIndex < 0 ? playerVs.avatar : playerVs.GetAvatar(avatarIndex);
		int index = avatar.WordBook;
		go.SetSprite("Icon", GetWordBookIconSprite(index));
		SetLabel(go, "Text", GetWordBookTitle(playerVs, index));
	}

	#endregion

	#region Class and grade

	/// <summary>
	/// The grade's league name, highlighted when isColored; major puts the class name before it
	/// when that differs.
	/// </summary>
	public static string GetClassGradeTextCommon(VersusManager.Grade grade, bool major = true, bool isColored = true)
	{
		if (grade == null || grade.league == null)
		{
			return string.Empty;
		}
		string name = grade.league.name;
		string text = isColored ? Util.String.ColoredText(HighlightColor, name) : name;
		string className = major ? VersusManager.GetClassName(grade.classId) : name;
		return className == name ? text : className + " " + text;
	}

	public static string GetClassGradeTextCommon(PlayerVs playerVs, bool major = true, bool isColored = true)
	{
		return playerVs != null ? GetClassGradeTextCommon(playerVs.Grade, major, isColored) : string.Empty;
	}

	public static string GetCurrentClassGradeText(bool major = true, bool isColored = true)
	{
		return GetClassGradeTextCommon(GameManager.playerVs, major, isColored);
	}

	// An opponent without a grade (a CPU) shows its league.
	public static string GetCurrentClassGradeTextForEnemy(PlayerVs playerVs, bool major = true, bool isColored = true)
	{
		if (playerVs.Grade != null)
		{
			return GetClassGradeTextCommon(playerVs.Grade, major, isColored);
		}
		return playerVs.League != null ? playerVs.League.name : string.Empty;
	}

	/// <summary>
	/// Class icon "111_Class_NN" of the given class (-1: the player's); hidden without a class.
	/// </summary>
	public static void DrawClassGradeIcon(GameObject go, int classId = -1, int gradeId = -1)
	{
		if (go == null)
		{
			return;
		}
		if (classId < 0)
		{
			classId = GameManager.playerVs.ClassId;
		}
		go.SetActive(classId > 0);
		go.SetSprite("111_Class_" + classId.ToString("00"));
	}

	#endregion

	#region Textures and atlases

	static readonly Dictionary<string, UIAtlas> bundledAtlases = new Dictionary<string, UIAtlas>();
	static readonly Dictionary<string, ReffedObject> bundledAtlasRefs = new Dictionary<string, ReffedObject>();

	/// <summary>
	/// Loads the texture left out of the build ("covered") and sets it on the material of that
	/// name. Each load holds one reference until UnloadCoveredTexture.
	/// </summary>
	public static void LoadCoveredTexture(string name)
	{
		ResourceManager.LoadResourceAsync(name, typeof(Texture2D), ro =>
		{
			var material = Resources.Load(name, typeof(Material)) as Material;
			if (material != null && ro != null)
			{
				material.mainTexture = ro.obj as Texture;
			}
		});
	}

	public static void LoadCoveredTexture(UITexture tex, string name)
	{
		if (tex == null)
		{
			return;
		}
		ResourceManager.LoadResourceAsync(name, typeof(Texture2D), ro =>
		{
			if (tex != null && ro != null)
			{
				tex.SetTexture(ro.obj as Texture);
			}
		});
	}

	public static void UnloadCoveredTexture(string name)
	{
		ResourceManager.UnloadResource(name);
	}

	public static void UnloadCoveredTexture(this UITexture tex)
	{
		ResourceManager.UnloadResourceByUITexture(tex);
	}

	/// <summary>
	/// Loads the atlas of that name from its asset bundle (or Resources); to be waited on.
	/// </summary>
	public static Coroutine LoadAssetBundledAtlas(string name, Action<UIAtlas> onFinish = null)
	{
		return ResourceManager.LoadResourceAsync(name, null, ro =>
		{
			bundledAtlasRefs[name] = ro;
			if (GetAssetBundledAtlas(name) == null && ro != null)
			{
				var go = ro.obj as GameObject;
				bundledAtlases[name] = go != null ? go.GetComponent<UIAtlas>() : ro.obj as UIAtlas;
			}
			if (onFinish != null)
			{
				onFinish(GetAssetBundledAtlas(name));
			}
		}, ab =>
		{
			if (ab != null)
			{
				bundledAtlases[name] = ab.Load(name, typeof(UIAtlas)) as UIAtlas;
			}
		});
	}

	public static UIAtlas GetAssetBundledAtlas(string name)
	{
		UIAtlas atlas;
		return bundledAtlases.TryGetValue(name, out atlas) ? atlas : null;
	}

	// The atlas lets go of its material and texture when its last user unloads it.
	public static void UnloadAssetBundledAtlas(string name)
	{
		ReffedObject ro;
		if (!bundledAtlasRefs.TryGetValue(name, out ro))
		{
			return;
		}
		ResourceManager.UnloadResource(ro);
		if (ro.refCount <= 0)
		{
			var atlas = GetAssetBundledAtlas(name);
			if (atlas != null)
			{
				atlas.UnlinkMaterialAndTexture();
			}
			bundledAtlases.Remove(name);
			bundledAtlasRefs.Remove(name);
		}
	}

	#endregion
}
