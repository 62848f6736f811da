/*
 * Lets a monster swap one of its perks for an offered one. The monster, the perk to remove and the
 * replacing perk are read in that order from the previous selections, then the event ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class NectarDialogueEventManager : SmallEventDialogueEventManager
{
    [SerializeField] private List<PerkInfos> offeredPerks;

    /// <summary>
    /// Returns a copy so callers can't alter the serialized offer list.
    /// </summary>
    public List<PerkInfos> GetOfferedPerks() { return new List<PerkInfos>(offeredPerks); }

    public void UseNectarEvent()
    {
        Monster monster = (Monster)CurrentInteraction.PreviousSelection[0];
        PerkInstance perkToReplace = (PerkInstance)CurrentInteraction.PreviousSelection[1];
        PerkInstance replacingPerk = (PerkInstance)CurrentInteraction.PreviousSelection[2];

        monster.Stats.RemovePerk(perkToReplace);
        monster.Stats.AddPerk(replacingPerk.Perk, replacingPerk.Multiplier);

        EndEvent();
    }
}
