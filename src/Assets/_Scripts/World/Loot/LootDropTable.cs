/*
 * Picks a loot option for a requested rarity from inspector-filled lists. SelectLoot tries pity
 * drops first, then falls back to a weighted random pick by Probability. Every successful path
 * stores the result in selectedOption, which GetSelectedLoot returns, and reports it to
 * ExplorationController.LootDropDetermined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LootDropTable : MonoBehaviour
{
    [Serializable]
    public class LootDropOption
    {
        public ERarity Rarity;
        public List<LootReward> LootRewards = new List<LootReward>();
        public int Probability = 1;
        public int PityCounter = 1;
    }

    [Serializable]
    public class PityOption
    {
        public Reward RewardType;
        public int Amount;
        public ERarity Rarity;
        public int Probability = 1;
        public int PityCounter = 1;
    }

    [Serializable]
    public class LootReward
    {
        public Reward RewardType;
        public int Amount;
    }

    public enum Reward
    {
        Equipment,
        MonsterSoul,
        Gold,
        SkillReroll,
        AetherCrystals,
        ExtraEXP,
        Artifact,
        BlankMemento
    }

    public List<LootDropOption> CommonDrops;
    public List<LootDropOption> RareDrops;
    public List<LootDropOption> EpicDrops;
    public List<PityOption> PityDrops;

    public LootDropOption selectedOption;

    public LootDropOption GetSelectedLoot()
    {
        return selectedOption;
    }

    public LootDropOption SelectLoot(ERarity rarity, bool excludeMonsterSouls = false)
    {
        // Unknown rarities fall through to EpicDrops. A null list logs a message and returns null
        // without touching selectedOption.
        List<LootDropOption> lootDropOptions = GetLootDropsByRarity(rarity);
        if (lootDropOptions == null)
        {
            Debug.Log($"Issue picking loot due to missing options");
            return null;
        }

        if(excludeMonsterSouls)
        {
            // Filters a copy, so the serialized list keeps its monster-soul options for later
            // calls. Any option with at least one MonsterSoul reward is removed.
            lootDropOptions = new List<LootDropOption>(lootDropOptions);
            lootDropOptions.RemoveAll(lootDropOption => lootDropOption.LootRewards.Any(lootReward => lootReward.RewardType == Reward.MonsterSoul));
        }

        // Pity drops are tried in list order. The first one that ExplorationController approves
        // and the filtered list can satisfy wins, bypassing the weights.
        foreach (var pityDrop in PityDrops)
        {
            if (ExplorationController.Instance.CheckShouldUsePityDrop(pityDrop) && CanDropLootFromList(lootDropOptions, pityDrop))
            {
                selectedOption = GetLootDropFromList(lootDropOptions, pityDrop);
                ExplorationController.Instance.LootDropDetermined(this, selectedOption);
                return selectedOption;
            }
        }

        // A single option is returned without a roll. An empty list, for example after every
        // option was filtered out, logs an error and returns null.
        if(lootDropOptions.Count == 1)
        {
            selectedOption = lootDropOptions[0];
            ExplorationController.Instance.LootDropDetermined(this, selectedOption);
            return selectedOption;
        }
        else if(lootDropOptions.Count == 0)
        {
            Debug.LogError($"Issue picking loot due to missing options");
            return null;
        }

        // Weights are built in list order, so the index from DetermineRandomWeighted maps straight
        // back to lootDropOptions. Probability values 1 and 3 give weights [1, 3].
        List<float> weights = new List<float>();
        lootDropOptions.ForEach(x =>
        {
             weights.Add(x.Probability);
        });

        int selection = Utils.DetermineRandomWeighted(weights.ToArray());
        selectedOption = lootDropOptions[selection];
        ExplorationController.Instance.LootDropDetermined(this, selectedOption);
        return selectedOption;
    }

    private List<LootDropOption> GetLootDropsByRarity(ERarity rarity)
    {
        switch (rarity)
        {
            case ERarity.Common:
                return CommonDrops;
            case ERarity.Rare:
                return RareDrops;
            case ERarity.Epic:
            default:
                return EpicDrops;
        }
    }

    private bool CanDropLootFromList(List<LootDropOption> options, PityOption pityDrop)
    {
        // True when some option has the pity rarity and at least one reward of the pity type.
        // Amount is not compared.
        return options.Any(option => option.Rarity == pityDrop.Rarity && option.LootRewards.Any(drop => drop.RewardType == pityDrop.RewardType));
    }

    private LootDropOption GetLootDropFromList(List<LootDropOption> options, PityOption pityDrop)
    {
        // Returns the first matching option in list order. SelectLoot checks CanDropLootFromList
        // first, so it never reaches the null result.
        foreach (var lootDropOption in options)
        {
            if (lootDropOption.Rarity == pityDrop.Rarity)
            {
                foreach (var reward in lootDropOption.LootRewards)
                {
                    if (reward.RewardType == pityDrop.RewardType)
                    {
                        return lootDropOption;
                    }
                }
            }
        }
        return null;
    }
}
