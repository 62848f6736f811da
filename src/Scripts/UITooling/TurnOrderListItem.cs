/*
 * A menu list item that also carries a monster's combat recording data.
 */
using UnityEngine;

public class TurnOrderListItem : MenuListItem
{
    public CombatRecordingMonsterData MonsterData;
}
