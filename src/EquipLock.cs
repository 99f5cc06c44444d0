/*
 * Remembers which equipment ids the player has locked, in a static set mirrored to prefs as a list
 * of records that are all marked locked. Init loads the list, keeping only ids the player still
 * holds, and every UpdateStatus rewrites the whole list.
 */
using System.Collections.Generic;
using System.Linq;

public class EquipLockStatus
{
	public int id;

	public bool isLocked;

	public EquipLockStatus(int _id, bool _isLocked)
	{
		id = _id;
		isLocked = _isLocked;
	}

	public EquipLockStatus()
	{
	}
}

public class EquipLock
{
	private const string PrefsKeyName = "EquipLockStatusList";

	private static readonly HashSet<int> LockedIds = new HashSet<int>();

	public static void Init()
	{
		LoadStatus();
	}

	public static List<PlayerVs.Equip> GetAllLockedEquips()
	{
		return (from e in GameManager.playerVs.GetEquipsAll()
		where LockedIds.Contains(e.id)
		select e).ToList();
	}

	public static bool IsLocked(int id)
	{
		return LockedIds.Contains(id);
	}

	public static void UpdateStatus(int id, bool isLock)
	{
		if (isLock)
		{
			LockedIds.Add(id);
		}
		else
		{
			LockedIds.Remove(id);
		}
		SaveStatus();
	}

	private static void LoadStatus()
	{
		LockedIds.Clear();
		// Ids of equipment no longer owned are dropped on load and vanish from prefs at the next
		// save.
		foreach (EquipLockStatus item in GameManager.PrefsTryGet<List<EquipLockStatus>>("EquipLockStatusList").Where((EquipLockStatus s) => GameManager.playerVs.HasEquip(s.id)))
		{
			LockedIds.Add(item.id);
		}
	}

	private static void SaveStatus()
	{
		GameManager.PrefsSet("EquipLockStatusList", new List<EquipLockStatus>(LockedIds.Select((int id) => new EquipLockStatus(id, _isLocked: true))));
	}

	/// <summary>
	/// Deletes only the stored list; the in-memory set is left as it is.
	/// </summary>
	public static void ClearAllStatus()
	{
		GameManager.PrefsDeleteKey("EquipLockStatusList");
	}
}
