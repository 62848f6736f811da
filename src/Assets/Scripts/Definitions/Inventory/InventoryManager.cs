/*
 * Holds the player's resources for a run: gold (and how much was spent), skill and shrine rerolls,
 * blank mementos, monster souls, consumables with charges, and the shrine guarantee list. It also
 * holds the monster memento collection, which lasts across runs, plus the mementos unlocked during
 * the current run. Gold and soul changes refresh the exploration HUD when one exists. The lists
 * are created in Awake, and the component registers with the save file manager in Start and
 * unregisters in OnDestroy. Saving writes every field into GameData; loading is split so that core
 * data rebuilds the memento collection and run data restores counters, consumables and the run's
 * unlocked mementos.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryManager : MonoBehaviour, ISaveFile
{
    /// <summary>
    /// Serialized through the backing field so gold can be seen and set in the Inspector.
    /// </summary>
    [field: SerializeField] public int Gold { get; private set; }

    public int GoldSpent { get; private set; }
    public int SkillRerolls { get; private set; }
    public int ShrineRerolls { get; private set; }
    public int BlankMemento { get; private set; }
    public int MonsterSouls { get; private set; }
    public List<ConsumableInstance> Consumables { get; set; }
    [field: SerializeField] public List<MonsterMemento> Mementos { get; private set; }
    public List<MonsterMemento> MementosUnlockedInRun { get; private set; }
    
    public List<int> GuaranteedMonstersForNextShrine { get; private set; }

    public bool disableSummonRestrictions;

    /// <summary>
    /// Resolved through the player controller on each access, so it depends on
    /// PlayerController.Instance existing.
    /// </summary>
    public static InventoryManager Instance => PlayerController.Instance.Inventory;

    /// <summary>
    /// The lists are created in Awake so other components can use them in their own Start before
    /// this object subscribes to saving.
    /// </summary>
    private void Awake()
    {
        Consumables = new List<ConsumableInstance>();
        Mementos = new List<MonsterMemento>();
        MementosUnlockedInRun = new List<MonsterMemento>();
        GuaranteedMonstersForNextShrine = new List<int>();
    }

    private void Start()
    {
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    public void InitPlayerStartSetup()
    {
        Gold = 0;
        GoldSpent = 0;
        // Tops the player up to four blank mementos minus those already collected, with at least
        // one: 0 collected gives 4, 2 gives 2, 5 gives 1.
        BlankMemento = Mathf.Max(4 - Mementos.Count, 1);
        // A new list replaces the old one, so code holding the old list keeps its contents.
        MementosUnlockedInRun = new List<MonsterMemento>();
        MonsterSouls = 3;
        Consumables.Clear();
        GuaranteedMonstersForNextShrine.Clear();
        ResetCharges();
    }

    public void AddConsumable(ConsumableInstance consumable) { Consumables.Add(consumable); }

    public void RemoveConsumable(ConsumableInstance consumable) { Consumables.Remove(consumable); }

    public void ConsumeCharge(ConsumableInstance consumable)
    {
        // The consumable must already be in the list; IndexOf returns -1 otherwise and the indexer
        // throws.
        var i = Consumables.IndexOf(consumable);
        Consumables[i].Charges--;
    }

    public bool HasAnyConsumableChargesLeft()
    {
        foreach (var instance in Consumables)
        {
            if (instance.Charges > 0)
                return true;
        }

        return false;
    }

    public List<ConsumableInstance> GetConsumablesOfType(EConsumableType consumableType)
    {
        var l = new List<ConsumableInstance>();

        foreach (var i in Consumables)
        {
            if (i.Consumable.ConsumableType == consumableType) l.Add(i);
        }

        return l;
    }

    public List<ConsumableInstance> GetAllConsumables()
    {
        // Returns the live list, so changes made by the caller change the inventory.
        return Consumables;
    }

    public void ResetCharges()
    {
        foreach (var c in Consumables) { c.ResetCharges(); }
    }

    //Ressources
    public void AddGold(int amount)
    {
        Gold += amount;
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void AddBlankMemento(int amount = 1)
    {
        BlankMemento += amount;
        // The capture reminder is shown only after the capture tutorial has already happened.
        if (DynamicTutorialManager.Instance.CheckIfTutorialHappened(ETutorial.CaptureTutorial))
        {
            DynamicTutorialManager.Instance.ShowTutorial(ETutorial.CaptureActionReminder);
        }
    }

    public void AddMonsterSoul(int amount = 1)
    {
        MonsterSouls += amount;
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void AddSkillReroll(int amount = 1)
    {
        SkillRerolls += amount;
    }

    public void AddShrineReroll(int amount = 1)
    {
        ShrineRerolls += amount;
    }

    public void RemoveGold(int amount, bool countAsSpent = true)
    {
        // The check only logs an error; the subtraction still runs, so Gold can become negative.
        // The other Remove methods behave the same way.
        if (Gold < amount)
        {
            Debug.LogError("Tried to remove more Gold than available!");
        }

        Gold -= amount;
        // Removals with countAsSpent false lower Gold without adding to the GoldSpent total.
        if(countAsSpent)
            GoldSpent += amount;
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void RemoveBlankMemento(int amount = 1)
    {
        if (BlankMemento < amount)
        {
            Debug.LogError("Tried to remove more Blank Memento than available!");
        }

        BlankMemento -= amount;
    }

    public void RemoveSkillReroll(int amount = 1)
    {
        if (SkillRerolls < amount)
        {
            Debug.LogError("Tried to remove more Skill Rerolls than available!");
        }

        SkillRerolls -= amount;
    }

    public void RemoveShrineReroll(int amount = 1)
    {
        if (ShrineRerolls < amount)
        {
            Debug.LogError("Tried to remove more Shrine Rerolls than available!");
        }

        ShrineRerolls -= amount;
    }

    public void SetBlankMemento(int amount)
    {
        BlankMemento = amount;
    }

    public void UnlockMonsterMemento(Monster monster, EMonsterShift shift)
    {
        if (monster == null)
        {
            Debug.LogWarning("Tried to add a Memento which was Null!");
            return;
        }

        // A memento is unique per monster ID and shift, so the same monster can be held once for
        // each shift and repeated unlocks add nothing.
        if (!OwnsMonsterMemento(monster, shift))
        {
            var m = ItemManager.Instance.GetMementoForMonster(monster, shift);
            if (m == null)
            {
                Debug.LogError($"Tried to add a Memento for {monster.Name} but couldn't find one in the Item Manager! Please check why!");
                return;
            }

            Mementos.Add(m);
            // A new memento goes into both the permanent collection and the current run's list.
            MementosUnlockedInRun.Add(m);
        }
    }

    public List<Monster> GetAvailableMonsterSouls(bool excludeActiveMonsters = false)
    {
        var souls = new List<Monster>();

        foreach (var memento in Mementos)
        {
            // Only Normal-shift mementos give souls. With excludeActiveMonsters set, monsters
            // whose ID matches an active party member are left out.
            if (memento.Shift == EMonsterShift.Normal &&
                (excludeActiveMonsters == false || MonsterManager.Instance.Active.All(monster => monster.ID != memento.Monster.ID)))
                souls.Add(memento.Monster);
        }

        return souls;
    }
    
    public bool HasMonsterMemento(Monster monster, EMonsterShift shift = EMonsterShift.Auto)
    {
        // Auto is replaced by the monster's own current shift before the lookup.
        if (shift == EMonsterShift.Auto)
            shift = monster.Shift;
        foreach (var memento in Mementos)
        {
            if (memento.Monster.ID == monster.ID && memento.Shift == shift)
            {
                return true;
            }
        }

        return false;
    }

    public MonsterMemento GetMonsterMemento(Monster monster)
    {
        // Matches on ID alone and returns the first memento found, whatever its shift.
        foreach (var memento in Mementos)
        {
            if (memento.Monster.ID == monster.ID)
            {
                return memento;
            }
        }

        return null;
    }

    public bool OwnsMonsterMemento(Monster monster, EMonsterShift shift)
    {
        foreach (var memento in Mementos)
        {
            if (memento.Monster.ID == monster.ID && memento.Shift == shift)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasShiftedMementosOfMonster(Monster monster)
    {
        foreach (var memento in Mementos)
        {
            if (memento.Monster.ID == monster.ID && memento.Shift != EMonsterShift.Normal)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if any memento matches the ID of any listed monster; an empty list gives false.
    /// </summary>
    public bool OwnsMonsterMemento(List<Monster> monsters)
    {
        foreach (var memento in Mementos)
        {
            if (monsters.Any(x => x.ID == memento.Monster.ID))
                return true;
        }

        return false;
    }

    public int GetDifferentMementoCount()
    {
        var count = 0;
        foreach (var memento in Mementos)
        {
            // Shifted mementos are not counted, so each monster counts once through its Normal
            // memento.
            if (memento.Shift == EMonsterShift.Normal)
                count++;
        }
        return count;
    }
    
    public int GetDifferentMementoCountForArea(EArea area)
    {
        var count = 0;
        foreach (var memento in Mementos)
        {
            if (memento.Shift == EMonsterShift.Normal && memento.Area == area)
                count++;
        }
        return count;
    }

    public bool CanRebirthMonster(GameObject rebirthMonster, bool checkSoul = true, bool checkMaxActive = true,
        bool checkCurrentlyActive = true)
    {
        // This flag skips every check below.
        if (disableSummonRestrictions)
            return true;

        if (checkSoul && MonsterSouls <= 0)
            return false;

        // At most three monsters can be active at once.
        if (checkMaxActive && MonsterManager.Instance.Active.Count >= 3)
            return false;

        if (checkCurrentlyActive)
        {
            foreach (var active in MonsterManager.Instance.Active)
            {
                // rebirthMonster must carry a Monster component; its ID is compared with each
                // active monster's ID.
                if (active.ID == rebirthMonster.GetComponent<Monster>().ID)
                    return false;
            }
        }

        return true;
    }

    public void UseMonsterSoul()
    {
        // No lower bound is checked, so souls can go below zero.
        MonsterSouls--;
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void RemoveMonsterSouls(int count)
    {
        MonsterSouls -= count;
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public int GetAmountInInventory(IMenuListDisplayable itemInstance)
    {
        switch (itemInstance)
        {
            case ConsumableInstance consumableInstance:
                // Consumables are matched by Source, and the result is the remaining charges
                // rather than a count of instances.
                var inventoryConsumable =
                    Consumables.Find(x => x.Source == consumableInstance.Source);
                if (inventoryConsumable == null)
                    return 0;
                return inventoryConsumable.Charges;
            case MonsterSoul:
                return MonsterSouls;
            // The global qualifier is needed because the BlankMemento property hides the type of
            // the same name.
            case global::BlankMemento:
                return BlankMemento;
        }
        return 0;
    }
    
    /// <summary>
    /// Neither BlankMemento nor MonsterSouls is reset here, and the permanent mementos are cleared
    /// only when asked.
    /// </summary>
    public void Clear(bool clearMementos = false)
    {
        Gold = 0;
        GoldSpent = 0;
        SkillRerolls = 0;
        ShrineRerolls = 0;
        Consumables.Clear();
        MementosUnlockedInRun.Clear();
        GuaranteedMonstersForNextShrine.Clear();
        if (clearMementos)
            Mementos.Clear();
    }

    public bool LoadDataCore(GameData data)
    {
        try
        {
            // The collection is rebuilt from the save; an ID of 0 marks an empty slot and is
            // skipped.
            Mementos.Clear();
            foreach (var serializableMemento in data.Mementos)
            {
                if (serializableMemento.ID != 0)
                {
                    var referenceable = WorldData.Instance.GetReferenceable(serializableMemento.ID, false);
                    if (referenceable == null)
                    {
                        Debug.LogError(
                            $"Could not find Referenceable with ID {serializableMemento.ID} in the World Data! Please check if the Memento exists in the Item Manager!");
                        continue;
                    }
                    var memento = referenceable.gameObject;
                    if (memento.GetComponent<MonsterMemento>() == null)
                    {
                        Debug.LogError(
                            $"Referenceable with ID {serializableMemento.ID} is not a Monster Memento! This should only happen in unity if you use a save file from another branch with new objects that have ID's!");
                        continue;
                    }
                    // Loading goes through UnlockMonsterMemento, so duplicates are dropped, the
                    // memento is looked up again through ItemManager, and each one is also added
                    // to MementosUnlockedInRun.
                    UnlockMonsterMemento(memento.GetComponent<MonsterMemento>().Monster, (EMonsterShift)serializableMemento.Shift);
                }
            }
        }
        catch (System.Exception e)
        {
            // On any exception the method reports failure, and the mementos read before the error
            // stay in the collection.
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading Core Data in the Inventory Manager!");
            return false;
        }

        return true;
    }

    public bool LoadDataRun(GameData data)
    {
        try
        {
            Gold = data.Gold;
            GoldSpent = data.GoldSpent;
            SkillRerolls = data.SkillRerolls;
            ShrineRerolls = data.ShrineRerolls;
            BlankMemento = data.BlankMemento;
            MonsterSouls = data.MonsterSouls;
            GuaranteedMonstersForNextShrine.Clear();
            GuaranteedMonstersForNextShrine.AddRange(data.GuaranteedMonstersForNextShrine);
            Consumables.Clear();
            foreach (var savedConsumable in data.PlayerConsumables)
            {
                // The saved ID is cast straight to Consumable, and the saved AdditionalMaxCharges
                // fills AdditionalCharges.
                var consumable = new ConsumableInstance((Consumable)WorldData.Instance.GetReferenceable(savedConsumable.ID, true))
                {
                    Charges = savedConsumable.Charges,
                    AdditionalCharges = savedConsumable.AdditionalMaxCharges
                };
                Consumables.Add(consumable);
            }
            MementosUnlockedInRun.Clear();
            foreach (var memento in data.MementosUnlockedInRun)
            {
                if (memento.ID != 0)
                {
                    var referenceable = WorldData.Instance.GetReferenceable(memento.ID, true);
                    if (referenceable == null)
                    {
                        Debug.LogError(
                            $"Could not find Referenceable with ID {memento.ID} in the World Data! Please check if the Memento exists in the Item Manager!");
                        continue;
                    }
                    var gameobject = referenceable.gameObject;
                    var m = gameobject.GetComponent<MonsterMemento>();
                    // Unlike the core load, an object without a MonsterMemento component is
                    // skipped here without logging.
                    if (m != null)
                    {
                        MementosUnlockedInRun.Add(m);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading Run Data in the Inventory Manager!");
            return false;
        }
        return true;
    }

    public bool LoadDataBubble(GameData data)
    {
        // There is nothing to load in this step, so it always reports success.
        return true;
    }

    public void SaveData(GameData data)
    {
        data.Gold = Gold;
        data.GoldSpent = GoldSpent;
        data.SkillRerolls = SkillRerolls;
        data.ShrineRerolls = ShrineRerolls;
        data.BlankMemento = BlankMemento;
        data.MonsterSouls = MonsterSouls;
        // Each target list is cleared before it is filled, so saving twice into the same GameData
        // does not duplicate entries.
        data.GuaranteedMonstersForNextShrine.Clear();
        data.GuaranteedMonstersForNextShrine.AddRange(GuaranteedMonstersForNextShrine);
        data.PlayerConsumables.Clear();
        foreach (var consumable in Consumables)
        {
            data.PlayerConsumables.Add(new SerializableConsumable(consumable.Consumable.ID, consumable.Charges, consumable.AdditionalCharges));
        }

        data.Mementos.Clear();
        foreach (var memento in Mementos)
        {
            var newMemento = new SerializableMemento
            {
                ID = memento.ID,
                Shift = (int)memento.Shift
            };
            data.Mementos.Add(newMemento);
        }
        //Run
        data.MementosUnlockedInRun.Clear();
        foreach (var memento in MementosUnlockedInRun)
        {
            var newMemento = new SerializableMemento
            {
                ID = memento.ID,
                Shift = (int)memento.Shift
            };
            data.MementosUnlockedInRun.Add(newMemento);
        }
    }

    public void SubscribeToSaveFileManager()
    {
        // Registers this component so the save file manager calls its SaveData and Load methods.
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }
}
