/*
 * Holds the equipment list deserialized from a type-24 rule's JSON and answers two queries by
 * looking up each equip through EquipmentManager.
 */
using System.Linq;
using UnityEngine;

public class MissionRuleEquips
{
    public PlayerVs.RuleEquip[] equips; // 属性ルール装備

    public MissionRuleEquips() {}

    // フラッシュ補正を計算
    public int GetFlashCount()
    {
        return equips.Select(e => {
            EquipSkill skill = EquipmentManager.GetSkill(new PlayerVs.Equip(e));
            // Only FlashFix skills count, rounded; e.g. values 1.4 and 2.6 give 1 + 3 = 4.
            return skill != null && skill.GetType().target == SkillTarget.FlashFix ? Mathf.RoundToInt(skill.value) : 0;
        }).Sum();
    }

    // 図鑑が一つでもあればtrue
    public bool IsDictionary()
    {
        return equips.FirstOrDefault(e => EquipmentManager.GetInfo(e.eid).position == Equipment.Position.Dictionary) != null;
    }
}
