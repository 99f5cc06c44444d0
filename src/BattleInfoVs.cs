/*
 * Holds one side's battle data as settable properties with no logic, so each string, list and
 * PlayerVs object stays null until a caller assigns it, and each int starts at zero.
 */
using System.Collections.Generic;

public class BattleInfoVs{
	public string name{get;set;}
	public int league{get;set;}
	public int rank{get;set;}
	public int ticks{get;set;}
	public PlayerVs.AvatarParam avatar{get;set;}
	public List<PlayerVs.Equip> equips{get;set;}
	public PlayerVs.AvatarEquip avatarEquip{get;set;}
	/// <summary>
	/// Uses uint, unlike the int lists beside it, so no entry here can be negative.
	/// </summary>
	public List<uint> words{get;set;}
	public List<int> wTimes{get;set;}
	public List<int> fWords{get;set;}
	public List<int> items{get;set;}
	public List<int> iTimes{get;set;}
	public string companionName{get;set;}
	public string companionId{get;set;}
	public PlayerVs.AvatarParam companionAvatar{get;set;}
	public List<PlayerVs.Equip> companionEquips{get;set;}
	public PlayerVs.AvatarEquip companionAvatarEquip{get;set;}
	public int companionWords{get;set;}
	public List<int> trends{get;set;}
	public int AP{get;set;}
	public int TP{get;set;}
	public int HP{get;set;}
	public int result{get;set;}
}
