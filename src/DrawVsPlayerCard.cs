/*
 * Draws or refreshes a versus player card under a parent object, reusing an existing child card
 * when there is one. Draw builds new cards from the prefab that a DrawVsPlayerCard instance stored
 * in the static prefabTemp during Awake. DrawUpdate then fills the status labels, the word book
 * icon and title, the character photo and the new badge. The DrawMode picks which fourth status
 * row is visible and whether the badge can show.
 */
using UnityEngine;

public class DrawVsPlayerCard : MonoBehaviour
{
	public enum DrawMode
	{
		friendList,
		friendAsking,
		leagueRanking,
		selectFriend,
		none
	}

	public struct DrawInfo
	{
		public DrawMode mode;

		public DrawCharaPhotoVs.DrawInfo charaInfo;
	}

	private const string rootName = "VsPlayerCard";

	public GameObject prefab;

	protected static GameObject prefabTemp;

	private void Awake()
	{
		// Static, so Draw works without an instance reference. It stays null until some instance
		// has awakened, and the last one to awaken sets it.
		prefabTemp = prefab;
	}

	public static GameObject Draw(GameObject parentGo, DrawInfo info)
	{
		GameObject card = (!(parentGo != null)) ? null : parentGo.FindChild("VsPlayerCard");
		if (card == null)
		{
			card = DrawUtil.CreateGameObject(prefabTemp, "VsPlayerCard", parentGo);
		}
		else
		{
			card.SetActive(true);
		}
		// With DrawMode.none the card is only created or reactivated, and it keeps whatever it
		// showed before.
		if (info.mode != DrawMode.none)
		{
			DrawUpdate(card, info);
		}
		return card;
	}

	public static void DrawUpdate(GameObject go, DrawInfo info)
	{
		if (go == null || info.charaInfo.playerVs == null || info.mode == DrawMode.none)
		{
			return;
		}
		PlayerVs playerVs = info.charaInfo.playerVs;
		UpdateStatus(go, playerVs, info.mode);
		int wordBook = playerVs.GetAvatar(playerVs.currentAvatar).WordBook;
		DrawUtil.SetWordBookIconAndTitle(go.FindChild("MyDic").gameObject, playerVs);
		DrawCharaPhotoVs.Draw(go.FindChild("Chara"), info.charaInfo);
		switch (info.mode)
		{
		case DrawMode.friendList:
			go.FindChild("New").SetActive(FriendManager.IsNewFriend(info.charaInfo.playerVs));
			break;
		case DrawMode.friendAsking:
			go.FindChild("New").SetActive(FriendManager.IsNewAsking(info.charaInfo.playerVs));
			break;
		default:
			go.FindChild("New").SetActive(false);
			break;
		}
	}

	public static void UpdateStatus(GameObject go, PlayerVs playerVs, DrawMode mode)
	{
		go.SetLabel("Status/Degree/Title", playerVs.GetTitle());
		go.SetLabel("Status/Degree/Line1/Name", playerVs.GetName());
		go.SetLabel("Status/Degree/Line2/League", DrawUtil.GetClassGradeTextCommon(playerVs));
		go.SetLabel("Status/Degree/Line3a/Value", playerVs.MaxHitPoint.ToString());
		go.SetLabel("Status/Degree/Line3b/Value", playerVs.GetStrength().ToString());
		// Each handled mode turns on exactly one of rows 4a, 4b and 4c. DrawMode.none matches no
		// case and leaves the rows as they were.
		switch (mode)
		{
		case DrawMode.friendList:
		case DrawMode.friendAsking:
			go.FindChild("Status/Degree/Line4a").SetActive(false);
			go.FindChild("Status/Degree/Line4b").SetActive(true);
			go.FindChild("Status/Degree/Line4c").SetActive(false);
			// A missing or empty last access time is shown as three dashes.
			if (playerVs.LastAccess != null && playerVs.LastAccess != string.Empty)
			{
				go.SetLabel("Status/Degree/Line4b/Time", playerVs.LastAccess);
			}
			else
			{
				go.SetLabel("Status/Degree/Line4b/Time", "---");
			}
			break;
		case DrawMode.selectFriend:
			go.FindChild("Status/Degree/Line4a").SetActive(true);
			go.FindChild("Status/Degree/Line4b").SetActive(false);
			go.FindChild("Status/Degree/Line4c").SetActive(false);
			SetSkill(go.FindChild("Status/Degree/Line4a").gameObject, playerVs.GetAvatar(playerVs.currentAvatar).Head);
			break;
		case DrawMode.leagueRanking:
			go.FindChild("Status/Degree/Line4a").SetActive(false);
			go.FindChild("Status/Degree/Line4b").SetActive(false);
			go.FindChild("Status/Degree/Line4c").SetActive(true);
			// For example, a battlePoint of 1200 is shown as 1200pts.
			go.SetLabel("Status/Degree/Line4c/Value", playerVs.battlePoint + "pts");
			break;
		}
	}

	private static void SetSkill(GameObject parentGo, PlayerVs.Equip equip)
	{
		UISprite icon = parentGo.GetComponent<UISprite>("Icon");
		// With no equipment in the head slot, this shows the no-skill text, clears the value and
		// uses the gray skill sprite.
		if (equip == null)
		{
			parentGo.SetLabel("Name", "スキルなし");
			parentGo.SetLabel("Value", string.Empty);
			icon.spriteName = "123_ItemBox_Skill_H_Gray";
			return;
		}
		EquipSkill skill = equip.GetSkill();
		EquipSkillType type = skill.GetType();
		// The skill name may be squeezed horizontally once its weighted length passes 15.
		parentGo.SetLabel("Name", DrawUtil.GetSkillName(type), true, 15);
		parentGo.SetLabel("Value", DrawUtil.GetSkillValue(equip));
		if (!equip.IsDictionary())
		{
			string skillIconName = DrawItemIconVs.GetSkillIconName(type);
			// An empty icon name for this skill type falls back to the gray sprite.
			icon.spriteName = ((!string.IsNullOrEmpty(skillIconName)) ? skillIconName : "123_ItemBox_Skill_H_Gray");
			icon.gameObject.SetActive(true);
		}
		else
		{
			// Dictionary equipment keeps whatever sprite the icon already had; only its visibility
			// is set.
			icon.gameObject.SetActive(true);
		}
	}

	public static void ResetPhotoRender(GameObject go)
	{
		if (null != go)
		{
			DrawCharaPhotoVs.ResetPhotoRender(go.FindChild("Chara"));
		}
	}
}
