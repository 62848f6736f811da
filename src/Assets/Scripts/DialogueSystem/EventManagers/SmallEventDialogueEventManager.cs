/*
 * Implements the interactions of the small events as dialogue-driven steps: elemental challenges,
 * monster type boons, a soul-gated door with loot, monster rebirth, equipment affixes, and
 * collectable NPCs with a care package fallback. Dialogue calls these methods on one component,
 * while the state they use sits on DialogueEventManager.CurrentInteraction. Because of that, most
 * methods cast that interaction to this type and use its fields rather than their own. Choices
 * made earlier in the dialogue arrive by index through GetSelection or PreviousSelection. Many
 * paths finish through EndEvent, either directly or as the post-combat menu's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;


public partial class SmallEventDialogueEventManager : NPCDialogueEventManager
{
    /// <summary>
    /// Defaults to -1; EndEvent compares it against 1 to choose which statistic is raised.
    /// </summary>
    public int SmallEventID = -1;
    [Localisation]
    public string Name;
    public GameObject CustomMapPosition;
    public GameObject[] HighlightVfx;

    [Header("General")]
    public bool CountStatisticOnEndEvent = true;

    [Header("Elemental Challenge")]
    public EElement ElementalChallengeElement = EElement.None;
    /// <summary>
    /// Current success chance, raised after each lost challenge by IncreaseElementalChallengeChance
    /// and kept between the base and maximum below.
    /// </summary>
    public float ElementalChallengeChanceCurrent = 0.5f;

    [SerializeField] private int elementalChallengeWorthinessGain = 50;
    [SerializeField] private float elementalChallengeChanceBase = 0.5f;
    [SerializeField] private float elementalChallengeChanceIncrease = 0.15f;
    [SerializeField] private float elementalChallengeChanceMax = 0.95f;

    [Header("Shifting Stone Altar")]
    [SerializeField] private GameObject lootDrop;
    [SerializeField] private GameObject doorGO;
    [SerializeField] private WwiseSFX SFX;
    [SerializeField] private Vector3 doorUnlockedLocalPosition;
    public int ExpGained;
    public int CorruptionGained;

    [FormerlySerializedAs("MementoGateAnimationCurve")]
    public AnimationCurve SoulGateAnimationCurve;

    [Header("Altar Table")]
    public List<GameObject> MonsterTypeBoons;

    /// <summary>
    /// Types rolled by DetermineRequiredSoul for the current interaction; the list is cleared and
    /// refilled on each roll.
    /// </summary>
    public List<MonsterType> RolledTypeBoni { get; set; }
    [Header("Pentagram")]
    public int FullRebirthCost;
    public int IncompleteRebirthCost;
    public int IncompleteRebirthMinusXP;

    [Header("Torment's Blessing")]
    [SerializeField] private int worthinessGainedValue;

    [Header("Collectable NPCs")]
    public List<CollectableNPC> collectableNPCoptions;
    public SpriteAnim Animator;
    /// <summary>
    /// NPC shown by this event. It is chosen in Awake or by LoadNPC, or is a care package when no
    /// collectable NPC is left.
    /// </summary>
    public CollectableNPC SelectedNPC;
    [SerializeField] private int collectableNPCCleanseAmount;
    [SerializeField][Localisation] private string npcBiomeCollectionCompleteHeadline;
    [SerializeField][Localisation] private string npcBiomeCollectionCompleteMessage;
    [SerializeField] private List<CollectableNPC> biomeCarePackages;
    [SerializeField] private int carePackageCorruptionCleanse;
    [SerializeField] private int carePackageGoldGain;
    [SerializeField] private int carePackageLayer;
    [SerializeField] private Material carePackageMaterial;
    public int Tries { get; set; } // Used to stabilize previous generation process after re-imports to prevent large changes in level layout when changing something around

    void Awake()
    {
        // Registers the event with the prop generator only when a level map exists.
        if (LevelGenerator.Instance != null && LevelGenerator.Instance.Map != null)
        {
            LevelGenerator.Instance.PropGenerator.GeneratedSmallEvents.Add(gameObject);
        }

        Tries = 0;
        RolledTypeBoni = new List<MonsterType>();

        // Picks and assigns an NPC here so Start can play its animation; when none is available,
        // ChooseNPC switches to a care package instead.
        bool hasItems = collectableNPCoptions.Count > 0;
        if (hasItems)
        {
            ChooseNPC();
            AssignNPC(SelectedNPC);
        }

        // Assigns sublist to main list for Shifting Stone Altar
        if (lootDrop != null)
        {
            // The chest is added to each level list at most once, then the loot drop is hidden
            // until MoveDoor shows it again.
            ChestInteractible chest = lootDrop.GetComponentInChildren<ChestInteractible>(true);
            if (!LevelGenerator.Instance.PropGenerator.LootDrops.Contains(chest))
            {
                LevelGenerator.Instance.PropGenerator.LootDrops.Add(chest);
            }

            if (!LevelGenerator.Instance.Map.ChestInteractables.Contains(chest))
            {
                LevelGenerator.Instance.Map.ChestInteractables.Add(chest);
            }

            lootDrop.SetActive(false);
        }
    }

    void Start()
    {
        // Runs after Awake has set SelectedNPC.
        if (collectableNPCoptions.Count > 0)
        {
            UpdateNPCAnimation(SelectedNPC);
        }

        // Highlights stay off for events that are already used up.
        if (!GetComponent<DialogueInteractable>().WasUsedUp)
        {
            foreach (GameObject go in HighlightVfx) go.SetActive(true);
        }
    }

    public void DisableHighlights(bool useInstance = true)
    {
        // With useInstance set, the highlights of the current interaction are hidden; otherwise
        // this object's own are hidden.
        SmallEventDialogueEventManager target = useInstance ? (SmallEventDialogueEventManager)CurrentInteraction : this;
        foreach (GameObject go in target.HighlightVfx) go.SetActive(false);
    }

    public string GetName()
    {
        return Loca.Localize(Name);
    }

    #region Elemental Challenge

    #region Methods - Interaction

    public void AddElementalAffinityPerk()
    {
        // Reads the monster and the perk from the first two previous selections.
        Monster monster = (Monster)DialogueEventManager.CurrentInteraction.PreviousSelection[0];
        PerkInstance perkInstance = (PerkInstance)DialogueEventManager.CurrentInteraction.PreviousSelection[1];

        monster.Stats.AddPerk(perkInstance.Perk, perkInstance.Multiplier);

        EndEvent();

        // Hides this component's own highlights as well, after EndEvent has hidden those of the
        // current interaction.
        foreach (GameObject go in HighlightVfx) go.SetActive(false);
    }
    #endregion
    #endregion

    #region Generic

    #region Methods - Content

    public void Cleanse(string parameterString)
    {
        // Expects "gold,corruption": "100,5" takes 100 gold and lowers each active monster's
        // corruption by 5. It throws when a part is missing or not a number.
        string[] parameters = parameterString.Split(",");
        InventoryManager.Instance.RemoveGold(int.Parse(parameters[0]));
        for (int i = 0; i < MonsterManager.Instance.Active.Count; i++)
        {
            MonsterManager.Instance.Active[i].ModifyCorruption(-1 * int.Parse(parameters[1]), ECorruptionSource.Any);
        }
        EndEvent();
    }

    #endregion

    #region Methods - Interaction

    public override void AssignDialogueVariables()
    {
        // Writes to the current interaction. A tier 3 biome gives 3 experience and 1 + 2 × 3 = 7
        // corruption; without a map or biome, both are 0.
        if (LevelGenerator.Instance.Map != null && LevelGenerator.Instance.Map.LevelBiome != null)
        {
            ((SmallEventDialogueEventManager)DialogueEventManager.CurrentInteraction).ExpGained = LevelGenerator.Instance.Map.LevelBiome.Tier;
            ((SmallEventDialogueEventManager)DialogueEventManager.CurrentInteraction).CorruptionGained = 1 + (2 * LevelGenerator.Instance.Map.LevelBiome.Tier);

        }
        else
        {
            ((SmallEventDialogueEventManager)DialogueEventManager.CurrentInteraction).ExpGained = 0;
            ((SmallEventDialogueEventManager)DialogueEventManager.CurrentInteraction).CorruptionGained = 0;
        }
    }

    #region Elemental Challenge

    public void DetermineElementalChallengeChance()
    {
        // The value passed grows with each retry: 0, 31, 62 and so on.
        LevelGenerator.Instance.StabilizeGeneration(((SmallEventDialogueEventManager)CurrentInteraction).Tries * 31);
        // The use is counted only on the first attempt, not on retries.
        if (((SmallEventDialogueEventManager)CurrentInteraction).Tries == 0)
        {
            StatisticsManager.Instance.IncreaseStatistic(EStatistic.SmallEventUsedCount,
                                                     ((SmallEventDialogueEventManager)CurrentInteraction).SmallEventID);
        }

        // Succeeds when a random value from 0 to 1 is at or below the current chance; with 0.65,
        // any draw up to 0.65 wins.
        DialogueEventManager.CurrentInteraction.InteractionConditionSuccessful = UnityEngine.Random.value <= ((SmallEventDialogueEventManager)CurrentInteraction).ElementalChallengeChanceCurrent;
    }

    public void WinElementalChallenge()
    {
        // Grants the tier-based experience and the fixed worthiness gain to the first selected
        // monster; EndEvent runs as the menu's callback.
        Monster monster = (Monster)((SmallEventDialogueEventManager)CurrentInteraction).GetSelection(0);
        UIController.Instance.PostCombatMenu.Open(monster, ((SmallEventDialogueEventManager)CurrentInteraction).ExpGained, elementalChallengeWorthinessGain, EndEvent);
    }

    public void LoseElementalChallenge()
    {
        Monster monster = (Monster)((SmallEventDialogueEventManager)CurrentInteraction).GetSelection(0);
        // A loss corrupts the monster by CorruptionGained and raises the chance for the next try,
        // without ending the event.
        monster.ModifyCorruption(((SmallEventDialogueEventManager)CurrentInteraction).CorruptionGained, ECorruptionSource.Any);

        ((SmallEventDialogueEventManager)CurrentInteraction).IncreaseElementalChallengeChance();

        StatisticsManager.Instance.IncreaseStatistic(EStatistic.ElementalChallengeFailedCount);
    }

    public void IncreaseElementalChallengeChance()
    {
        Tries++;

        // With the default values the chance goes 0.5, 0.65, 0.8, 0.95 and then stays at 0.95; the
        // lower bound lifts a chance that sits below the base up to it.
        ElementalChallengeChanceCurrent = Mathf.Clamp(ElementalChallengeChanceCurrent + elementalChallengeChanceIncrease,
            elementalChallengeChanceBase,
            elementalChallengeChanceMax);
    }
    #endregion

    #region - Monster Boons

    public void DetermineRequiredSoul()
    {
        List<MonsterType> rolledTypeBoni = ((SmallEventDialogueEventManager)CurrentInteraction).RolledTypeBoni;
        rolledTypeBoni.Clear();

        LevelGenerator.Instance.StabilizeGeneration(0);
        // Rolls three types, each taken from a random active monster's types while leaving out
        // types already rolled.
        for (int i = 0; i < 3; i++)
        {
            // Integer Random.Range excludes its upper bound, so the index stays below Count.
            Monster randomMonster = MonsterManager.Instance.Active[UnityEngine.Random.Range(0, MonsterManager.Instance.Active.Count)];
            List<MonsterType> potentialTypes = new List<MonsterType>();

            randomMonster.SkillManager.GetMonsterTypes(EMonsterShift.Auto).Where(
                x => !rolledTypeBoni.Contains(x.GetComponent<MonsterType>())).ToList().ForEach(x => potentialTypes.Add(x.GetComponent<MonsterType>()));

            MonsterType monsterType = Utils.DetermineRandom(potentialTypes);
            rolledTypeBoni.Add(monsterType);
        }
    }

    /// <summary>
    /// Get Boons that boost available Monsters
    /// </summary>
    /// <returns></returns>
    public List<Boon> GetMonsterTypeBoons()
    {
        var boons = new List<Boon>();

        HashSet<MonsterType> availableMonsterTypes = new HashSet<MonsterType>();
        // Collects each monster type in the active party once, through the set.
        MonsterManager.Instance.Active.ForEach(x => x.SkillManager.GetMonsterTypes(EMonsterShift.Auto).ForEach(y => availableMonsterTypes.Add(y.GetComponent<MonsterType>())));

        // Keeps the boon prefabs whose type is in the party, in the order of MonsterTypeBoons.
        MonsterTypeBoons.Where(x => availableMonsterTypes.Contains(x.GetComponent<Boon>().MonsterType)).ToList().ForEach(y => boons.Add(y.GetComponent<Boon>()));

        return boons;
    }

    public void ActivateMonsterTypeBoon()
    {
        var smallManager = (SmallEventDialogueEventManager)CurrentInteraction;

        // Spends one monster soul, activates the boon chosen as the first selection and counts a
        // use of this small event.
        InventoryManager.Instance.UseMonsterSoul();

        var boonInstance = (BoonInstance)smallManager.GetSelection(0);
        ExplorationController.Instance.ActivateBoon(boonInstance.Boon.gameObject);

        StatisticsManager.Instance.IncreaseStatistic(EStatistic.SmallEventUsedCount,
                                                     ((SmallEventDialogueEventManager)CurrentInteraction).SmallEventID);
    }

    #endregion - Monster Boons

    #region - Shifting Stone Altar

    public void ActivateShiftingStoneAltar()
    {
        SmallEventDialogueEventManager smallManager = (SmallEventDialogueEventManager)CurrentInteraction;

        // Remove Soul from Inventory
        InventoryManager.Instance.UseMonsterSoul();

        // Move door object away from blockade
        MoveDoor(smallManager);

        // The sound is optional.
        if (smallManager.SFX != null)
        {
            smallManager.SFX.Play();
        }

        EndEvent();
    }

    public void MoveDoor(SmallEventDialogueEventManager eventManager)
    {
        // Slides the door over 0.5 seconds from where it stands to its unlocked position, shaped
        // by SoulGateAnimationCurve.
        PositionTweenData tweenData = new PositionTweenData
        {
            startPosition = eventManager.doorGO.transform.localPosition,
            endPosition = eventManager.doorUnlockedLocalPosition,
            duration = 0.5f,
            type = PositionTweenType.Custom,
            customTween = eventManager.SoulGateAnimationCurve
        };

        PositionTween.StartTween(eventManager.doorGO, tweenData);

        // Reveals the loot hidden in Awake and unlocks the chest inside it when one is found.
        eventManager.lootDrop.gameObject.SetActive(true);

        ChestInteractible chestInteractible = eventManager.lootDrop.GetComponentInChildren<ChestInteractible>();
        if (chestInteractible != null)
        {
            chestInteractible.UnlockEquipment(false);
        }
    }
    #endregion - Shifting Stone Altar

    #region - Pentagram of Rebirth

    public void StartFullRebirth()
    {
        RebirthMonster(false);
    }

    public void StartIncompleteRebirth()
    {
        RebirthMonster(true);
    }

    public void RebirthMonster(bool isIncomplete)
    {
        // An incomplete rebirth costs IncompleteRebirthCost and also keeps less experience.
        int rebirthPrice = isIncomplete ? IncompleteRebirthCost : FullRebirthCost;
        InventoryManager.Instance.RemoveGold(rebirthPrice);

        Monster monster = (Monster)((SmallEventDialogueEventManager)CurrentInteraction).GetSelection(0);
        // Slot index, perks, experience and equipment are captured before the monster is removed
        // and reinitialized, then restored onto the re-added monster at the same party slot.
        int indexInActiveList = MonsterManager.Instance.Active.IndexOf(monster);
        // Takes a copy of the perk list, which is assigned back to the new monster after
        // reinitialization.
        List<PerkInstance> permanentPerks = new List<PerkInstance>(monster.Stats.Perks);

        int remainingExp = monster.LevelManager.ExpTotal;
        // An ExpTotal of 500 with a 200 penalty leaves 300; nothing clamps it, so a penalty above
        // ExpTotal gives a negative value.
        if (isIncomplete) remainingExp -= IncompleteRebirthMinusXP;

        EquipmentInstance currentEquipment = monster.Equipment.Equipment;

        MonsterManager.Instance.Active.Remove(monster);
        MonsterManager.Instance.ReinitializeMonster(monster);

        Monster newMonster = MonsterManager.Instance.AddActiveMonster(monster.gameObject, indexInActiveList);
        newMonster.Stats.Perks = permanentPerks;
        if (currentEquipment != null)
        {
            newMonster.Equipment.Equip(currentEquipment, false);
        }

        // Reapplies active boon effects to the reborn monster.
        ExplorationController.Instance.ActivateBoonEffectsForRebirthedMonster();

        // The post-combat menu grants the kept experience back; it gets no callback, and EndEvent
        // runs right after it opens.
        UIController.Instance.PostCombatMenu.Open(newMonster, remainingExp, 0, null);

        Debug.Log("Pentagram: Rebirthed " + monster.name);

        EndEvent();
    }
    #endregion - Pentagram of Rebirth

    #region - Altar of Torment's Blessing

    public void ApplyTormentsBlessing()
    {
        SmallEventDialogueEventManager smallManager = (SmallEventDialogueEventManager)CurrentInteraction;

        // Get selected Equipment
        EquipmentManager equipmentManager = (EquipmentManager)smallManager.GetSelection(0);

        // Combine Perks
        MergedPerkInstance mergedAffix = (MergedPerkInstance)smallManager.GetSelection(1);

        // Add Affixes to Equipment
        for (int i = 0; i < mergedAffix.PerkInfos.Count; i++)
        {
            PerkInfos usedPerk = mergedAffix.PerkInfos[i];
            // Each perk in the merged selection becomes a new affix on the selected equipment,
            // bound to the equipment's monster with its multiplier.
            equipmentManager.Equipment.AddAffix(new PerkInstance(usedPerk.Perk.GetComponent<Perk>(), equipmentManager.Monster, usedPerk.Multiplier));
        }

        // Current Equipment on Monster is an Upgrade
        if (equipmentManager.Equipment.Equipment.Upgrade != null)
        {
            // When the equipped item has an Upgrade, that Upgrade becomes the equipment's Source.
            Equipment baseEquipment = equipmentManager.Equipment.Equipment.Upgrade;
            equipmentManager.Equipment.Source = baseEquipment;
        }

        // Grants worthiness but no experience; EndEvent runs as the menu's callback.
        UIController.Instance.PostCombatMenu.Open(equipmentManager.Monster, 0, worthinessGainedValue, EndEvent);
    }

    #endregion - Altar of Torment's Blessing

    #region Collectable NPCs

    public List<CollectableNPC> GetAvailableCollectableNPCs()
    {
        // Leaves out NPCs whose character ID the save file lists as unlocked, and NPCs of other
        // areas.
        List<int> unusableIDs = SaveFileManager.instance.GetUnlockedNPCs();
        EArea currentArea = ExplorationController.Instance.CurrentArea;
        return new List<CollectableNPC>(collectableNPCoptions.Where(x => !unusableIDs.Contains(x.Character.CharacterID) && x.Biome == currentArea));
    }

    public void ChooseNPC(CollectableNPC npc = null)
    {
        if (npc == null)
        {
            List<CollectableNPC> availableNPCs = GetAvailableCollectableNPCs();
            // With nothing left, a care package is assigned instead, and it sets SelectedNPC
            // itself.
            if (availableNPCs.Count == 0)
            {
                ActivateCarePackage();
                return;
            }

            // Picks an index from 0 to Count - 1: with 4 NPCs, a draw of 0.4 gives 1.2, which
            // rounds to index 1.
            npc = availableNPCs[Mathf.RoundToInt(UnityEngine.Random.value * (availableNPCs.Count - 1))];

        }

        SelectedNPC = npc;
    }

    public void AssignNPC(CollectableNPC npc)
    {
        // Swaps in the NPC's default dialogue and character, and the dialogue shown after the
        // event ends.
        GetComponent<DialogueInteractable>().AssignDialogue(npc.DefaultDialogue, npc.Character);
        AfterEventDialogue = npc.AfterEventDialogue;
    }

    private void UpdateNPCAnimation(CollectableNPC npc)
    {
        // Plays the NPC's clip from its start.
        Animator.Play(npc.AnimationClip, 1);
        Animator.SetTime(0);
    }

    [Serializable]
    public class CollectableNPC
    {
        public AnimationClip AnimationClip;
        public DialogueCharacter Character;
        public DialogueContainer DefaultDialogue;
        public DialogueContainer AfterEventDialogue;
        public EArea Biome;
    }

    // Event Interaction Methods
    public void CollectNPC()
    {
        // Unlocks the NPC, cleanses all active monsters and ends the event, then checks whether
        // the area's collection is complete.
        UnlockNPC();
        CleanseCorruptionFromAllMonsters(collectableNPCCleanseAmount);
        EndEvent();
        ShowLastBiomeNPCMessage();
    }

    public void LoadNPC(int id)
    {
        // Loads by character ID: the first match is chosen and assigned, and several matches are
        // logged as an error.
        List<CollectableNPC> foundNPC = collectableNPCoptions.Where(x => x.Character.CharacterID == id).ToList();
        if (foundNPC.Count > 0)
        {
            ChooseNPC(foundNPC.First());
            AssignNPC(foundNPC.First());
            if (foundNPC.Count > 1)
            {
                Debug.LogError("Issue loading collectable NPC: Found two characters to load (potential duplicate character ID)");
            }
        }
        else
        {
            // An ID of 1 that isn't in the list falls back to the care package; other unknown IDs
            // keep the NPC chosen in Awake.
            if (id == 1) // Character not in List! Check for default or mistake!
            {
                // Care package is default for story character id 1, but it might not should be soulcage was used last in another scene (could happen at a later time when multiple levels)
                ActivateCarePackage();
                return;
            }

            Debug.Log("Issue loading collectable NPC: Couldn't find character to load, using default generated character instead");
        }
    }

    #endregion  Collectable NPCs

    #region Care Package NPC

    public void CleanseCorruptionFromAllMonsters(int amount)
    {
        // A positive amount lowers the corruption of each active monster.
        for (int i = 0; i < MonsterManager.Instance.Active.Count; i++)
        {
            MonsterManager.Instance.Active[i].ModifyCorruption(-1 * amount, ECorruptionSource.Any);
        }
    }

    public void TakeCarePackage()
    {
        // Cleanses all active monsters, adds gold and ends the event.
        CleanseCorruptionFromAllMonsters(carePackageCorruptionCleanse);
        InventoryManager.Instance.AddGold(carePackageGoldGain);
        EndEvent();
    }

    private void ShowLastBiomeNPCMessage()
    {
        // Shows the completion popup once no collectable NPC remains for the current area.
        if (GetAvailableCollectableNPCs().Count == 0)
        {
            PopupController.Instance.Open(Loca.TEXT(npcBiomeCollectionCompleteHeadline), Loca.TEXT(npcBiomeCollectionCompleteMessage));
        }
    }

    private void ActivateCarePackage()
    {
        // Shows a care package in place of an NPC and switches the prop to the care package look.
        CollectableNPC NPCToShow = PickCarePackage();
        SelectedNPC = NPCToShow;
        AssignNPC(NPCToShow);
        AdjustCarePackageProp();
    }

    private CollectableNPC PickCarePackage()
    {
        // Takes the first package of the current area. With none, it logs an error and falls back
        // to the first package overall, which throws if the list is empty.
        List<CollectableNPC> packagesInCurrentArea = biomeCarePackages.Where(x => x.Biome == ExplorationController.Instance.CurrentArea).ToList();
        if (packagesInCurrentArea.Count == 0)
        {
            Debug.LogError("Issue loading care package for current area");
            return biomeCarePackages.First(); // First package will be default for "world1" story, if there is a mistake
        }

        return packagesInCurrentArea.First();
    }

    private void AdjustCarePackageProp()
    {
        // Gives the animated prop the care package layer and material.
        Animator.gameObject.layer = carePackageLayer;
        Animator.GetComponent<SpriteRenderer>().material = carePackageMaterial;
    }
    #endregion  Care Package NPC
    #endregion
    #endregion
}
