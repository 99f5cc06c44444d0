using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class EquipmentTests
{
	// As VsCharacterEdit.OnFinishEdit: the edited look goes on the current avatar, then a new
	// character is registered (Create) or the current one saved (Customize).
	static void Edit(ModelManager.PlayerModel.Param look, bool create)
	{
		PlayerVs.AvatarVs avatar = GameManager.playerVs.avatar;
		if (avatar.GetAsParam() == null) {
			avatar.SetAsParam(new PlayerVs.AvatarParam());
		}
		avatar.Sex = look.sex;
		avatar.Face = look.face;
		avatar.Hair = look.hair;
		avatar.EyeColor = look.eyeColor;
		avatar.HairColor = look.hairColor;
		if (create) {
			GameRun.Call(done => NetworkManager.Expand(NetworkManager.ExpandType.Avatar, done));
		} else {
			GameRun.Call(done => NetworkManager.SetAvatar(done));
		}
	}

	static int[] Look(ModelManager.PlayerModel.Param p)
	{
		return new[] { p.sex, p.face, p.hair, p.hairColor, p.eyeColor };
	}

	static PlayerVs.Equip[] Draw(int n)
	{
		GameRun.Call(done => NetworkManager.GachaInfoVs(done));
		int slot = NetworkManager.GetGachaInfos().First(i => i.expenseType == 0).id;
		return Enumerable.Range(0, n).Select(i => {
			GameRun.Call(done => NetworkManager.GachaVs(slot, done));
			return NetworkManager.GetGachaEquips().Single();
		}).ToArray();
	}

	// Job 17: a new character keeps the chosen sex, face, hair and colours after a restart; a
	// makeover costs the gems the menu shows.
	[Fact]
	public void CharacterLookIsSavedAndMakeoverCostsGems()
	{
		string uid = GameRun.NewAccount("アバター", 1);
		ModelManager.Load(); // as after the asset download, from Resources
		var look = ModelManager.PlayerModel.Param.DefaultParam(1);
		look.face = ModelManager.GetUserSelectableFaceAndHairList(1, ModelManager.FaceAndHairInfo.Kind.Face).Last().id;
		look.hair = ModelManager.GetUserSelectableFaceAndHairList(1, ModelManager.FaceAndHairInfo.Kind.Hair).Last().id;
		look.hairColor = ModelManager.GetUserSelectableColorList(ModelManager.ColorInfo.Kind.Hair).Last().id;
		look.eyeColor = ModelManager.GetUserSelectableColorList(ModelManager.ColorInfo.Kind.Eye).Last().id;
		Edit(look, true);

		GameRun.Relogin(uid);
		Assert.Equal(1, GameManager.playerVs.GetAvatarSlotNum());
		Assert.Equal(Look(look), Look(ModelManager.PlayerModel.Param.ParamFromAvatarVs(GameManager.playerVs.avatar)));

		int gems = GameManager.playerVs.GetGems();
		look.hair = ModelManager.GetUserSelectableFaceAndHairList(1, ModelManager.FaceAndHairInfo.Kind.Hair).First().id;
		Edit(look, false);
		Assert.Equal(gems - VsMenu.needGemsForChangeAvatar, GameManager.playerVs.GetGems());
		GameRun.Relogin(uid);
		Assert.Equal(look.hair, GameManager.playerVs.avatar.Hair);
	}

	// Job 16: equipment put on the character is saved; strengthening gives the base the experience
	// the screen estimates, for the coins it shows, and uses the material up; a sale pays what the
	// sale dialog shows and the recycle points buy a reward sent to the mail box; a sold item's lock
	// is dropped while the other stays locked out of the sale list.
	[Fact]
	public void EquipStrengthenSellRecycleAndLocks()
	{
		string uid = GameRun.NewAccount("装備", 1);
		ModelManager.Load();
		Edit(ModelManager.PlayerModel.Param.DefaultParam(1), true);
		PlayerVs.Equip[] got = Draw(3);
		PlayerVs.Equip worn = got[0], kept = got[1], bas = got[2];

		GameManager.playerVs.avatar.Set(worn, worn.GetPosition());
		VsMenu.bChangedAvatar = true;
		GameRun.Call(done => VsMenu.PostUpdateAvatar(done));
		GameRun.Relogin(uid);
		Assert.Equal(worn.id, GameManager.playerVs.avatar.GetEquip(worn.GetPosition()).id);

		// As ItemStrengthen.DoStrengthen, one material at a time until the base has been strengthened
		// once at level 2 or more.
		int exp = 0;
		do {
			bas = GameManager.playerVs.GetEquip(bas.id);
			PlayerVs.Equip material = Draw(1)[0];
			int coins = (int)GameManager.player.status.coins;
			exp += Mathf.FloorToInt(material.GetSynthExp() * material.GetLevel() * (bas.GetPosition() == material.GetPosition() ? 1.5f : 1f));
			GameRun.Call(done => NetworkManager.EnhanceEquip(bas.id, new[] { material.id }, done));
			Assert.Equal(exp, GameManager.playerVs.GetEquip(bas.id).exp);
			Assert.Equal(coins - 100 * bas.GetLevel(), (int)GameManager.player.status.coins);
			Assert.False(GameManager.playerVs.HasEquip(material.id));
		} while (bas.GetLevel() < 2);

		PlayerVs.Equip strengthened = GameManager.playerVs.GetEquip(bas.id);
		EquipLock.UpdateStatus(strengthened.id, true);
		EquipLock.UpdateStatus(kept.id, true);
		int before = (int)GameManager.player.status.coins, rp = GameManager.playerVs.RecyclePoint;
		GameRun.Call(done => NetworkManager.SellEquip(new[] { strengthened.id }, done));
		Assert.Equal(before + strengthened.GetPrice() + 50 * strengthened.GetLevel(), (int)GameManager.player.status.coins);
		Assert.Equal(rp + strengthened.GetRecylePoint(), GameManager.playerVs.RecyclePoint);
		EquipLock.Init();
		Assert.Equal(new[] { kept.id }, EquipLock.GetAllLockedEquips().Select(e => e.id));

		GameRun.Call(done => NetworkManager.GetRecycleList(done));
		NetworkManager.RecycleItem reward = NetworkManager.GetRecycleItems().First(r => r.price <= GameManager.playerVs.RecyclePoint);
		rp = GameManager.playerVs.RecyclePoint;
		GameRun.Call(done => NetworkManager.Recycle(reward.id, done));
		Assert.Equal(rp - reward.price, GameManager.playerVs.RecyclePoint);
		GameRun.Call(done => NetworkManager.Inbox(done));
		Assert.Contains(NetworkManager.GetInboxInformations(), m => m.items.Keys.SequenceEqual(reward.items.Keys));
	}

	// Job 16 rule: skill values read alike on a device whose locale writes a decimal comma.
	[Fact]
	public void SkillValuesReadAlikeOnEveryLocale()
	{
		GameRun.Start();
		var culture = Thread.CurrentThread.CurrentCulture;
		try {
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			EquipmentManager.InitEquipmentInfo();
			Assert.Equal(0.1f, EquipmentManager.GetEquipSkill(11).value);
			Assert.Equal(0.15f, EquipmentManager.GetEquipSkill(31).value);
		} finally {
			Thread.CurrentThread.CurrentCulture = culture;
			EquipmentManager.InitEquipmentInfo();
		}
	}

	// Job 16 rule: the level of an equipment follows the experience table of its rarity, up to the
	// last row; rarity 0 stays at level 1.
	[Fact]
	public void LevelFollowsExperienceTable()
	{
		GameRun.Start();
		Assert.Equal(1, EquipmentManager.GetLevel(1, 99));
		Assert.Equal(2, EquipmentManager.GetLevel(1, 100));
		Assert.Equal(4, EquipmentManager.GetLevel(3, 2999));
		Assert.Equal(5, EquipmentManager.GetLevel(1, 100000));
		Assert.Equal(EquipmentManager.GetMaxLevel(1), EquipmentManager.GetLevel(1, 1000));
		Assert.Equal(200, EquipmentManager.GetExpToNextLevel(1, 100));
		Assert.Equal(1, new PlayerVs.Equip(1, 1, 5000).GetLevel());
	}
}
