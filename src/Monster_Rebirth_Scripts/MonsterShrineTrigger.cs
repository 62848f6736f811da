/*
 * The shrine's interactable. It owns the list of monster mementos the shrine offers, generates
 * that list on Awake unless the current area already has saved data, and saves and reloads it
 * together with the reroll count. Interacting walks the player along a one-point cutscene path to
 * summonTransform and then hands the manager and this trigger to
 * PlayerController.ActivateMonsterShrine. StartWithoutInterruption does the same with the HUD
 * hidden and a monster already chosen. Use is allowed only while the manager is idle, the shrine
 * is not used up, and the height rule passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

[RequireComponent(typeof(MonsterShrineManager))]
public class MonsterShrineTrigger : Interactable
{
    [SerializeField]
    private int maxAvailableSouls = 15;
    [SerializeField]
    private Transform summonTransform;

    public List<MonsterMemento> ShrineSpecificSouls {  get; private set; }

    private MonsterShrineManager manager;
    private MonsterShrineManager Manager
    {
        get
        {
            if (manager == null)
            {
                manager = GetComponent<MonsterShrineManager>();
            }
            return manager;
        }
    }
    /// <summary>
    /// Raises the value passed to StabilizeGeneration by 10 per reroll; it is saved and restored
    /// along with the mementos.
    /// </summary>
    private int rerollsUsed = 0;

    internal override void Awake()
    {
        base.Awake();

        //ShrineSpecificSouls are valid even outside of the Monster Shrine UI so that the minimap can show what is available within the shrine.

        ShrineSpecificSouls = new List<MonsterMemento>();
        GenerateMementosForShrine();
    }

    public void GenerateMementosForShrine(bool ignoreHasData = false, bool isReroll = false)
    {
        //Only generate if not already exited a Monster Shrine Run that Was Used Up
        if ( ignoreHasData || !SaveFileManager.instance.HasDataOfCurrentArea())
        {
            // Rebuilt from scratch, so a reroll discards the previous offer, guarantees included.
            ShrineSpecificSouls.Clear();
            if (isReroll == true)
            {
                rerollsUsed++;
            }
            //This needs to happen before AvailableMonsterSouls are calculated
            foreach ( var guaranteedMonsterId in InventoryManager.Instance.GuaranteedMonstersForNextShrine )
            {
                // Ids that do not resolve to a Monster, and monsters the player already has, are
                // skipped.
                var monster = WorldData.Instance.GetReferenceable(guaranteedMonsterId, false) as Monster;
                if (monster != null && !MonsterManager.Instance.HasMonster(monster))
                {
                    MonsterMemento memeto = new MonsterMemento();
                    memeto.Monster = monster;
                    ShrineSpecificSouls.Add(memeto);
                }
            }
            // Cleared whether or not any guarantee was added, so guarantees apply to a single
            // shrine generation. StabilizeGeneration then receives maxAvailableSouls + 10 per
            // reroll + the map bubble tier, or + 4 without a map or bubble. With the default 15,
            // no rerolls and no bubble that is 19; one reroll makes it 29.
            InventoryManager.Instance.GuaranteedMonstersForNextShrine.Clear();
            //The below is to ensure easier balancing. Luck will still affect the item gen.
            LevelGenerator.Instance.StabilizeGeneration(   maxAvailableSouls + rerollsUsed * 10 + 
                ( LevelGenerator.Instance.Map != null && LevelGenerator.Instance.Map.MapBubble != null
                    ? LevelGenerator.Instance.Map.MapBubbleTier
                    : 4 ) );
            //Gen the monster souls for loot
            var availableMonsterSouls = AvailableMonsterSouls(InventoryManager.Instance.GetAvailableMonsterSouls());

            // Draws without replacement: each pick leaves the pool, so no monster repeats, and a
            // pool smaller than maxAvailableSouls ends the loop early. Guaranteed monsters were
            // already removed from the pool by AvailableMonsterSouls.
            for (int i = 0; i < maxAvailableSouls; i++)
            {
                if (availableMonsterSouls.Count == 0) break;

                MonsterMemento memento = new MonsterMemento();
                memento.Monster = availableMonsterSouls[UnityEngine.Random.Range(0, availableMonsterSouls.Count)];

                ShrineSpecificSouls.Add(memento);

                availableMonsterSouls.Remove(memento.Monster);
            }
        }
    }

    private List<Monster> AvailableMonsterSouls(List<Monster> availableMonsterSouls)
    {
        // Edits the passed list in place, matching by ID, and returns that same list.
        availableMonsterSouls.RemoveAll(monster => ShrineSpecificSouls.Any(monsterMemento => monsterMemento.Monster.ID == monster.ID));

        return availableMonsterSouls;
    }

    public override bool CanBeInteracted()
    {
        var isIdle = Manager.IsIdle;

        var sameHeight = transform.position.z > 0 == PlayerMovementController.Instance.IsOnHeight;

        // The manager's IsIdle stays false from the access until the whole return-to-idle sequence
        // ends, which blocks re-entry mid-animation.
        return isIdle && !WasUsedUp && (sameHeight || CanBeInteractedWithThroughHeights);
    }

    protected override void StartInteraction()
    {
        base.StartInteraction();

        CutscenePath path = gameObject.AddComponent<CutscenePath>();

        path.StartFromCurrentPosition = true;

        path.PathPoints = new CutscenePathPoint[1];
        path.PathPoints[0] = new CutscenePathPoint();

        // A single point: the player moves from where they stand to summonTransform, and
        // StartMonsterShrineInteraction is passed as the path's callback.
        path.PathPoints[0].Point = summonTransform;

        PlayerMovementController.Instance.StartCutsceneMovement(path, () =>
        {
            StartMonsterShrineInteraction();
        });
    }

    /// <summary>
    /// Starts the interaction without interrupting the player with movement.
    /// </summary>
    public void StartWithoutInterruption(Monster rebirthedMonster)
    {
        // Unlike StartInteraction, this hides the exploration HUD and passes the chosen monster
        // through to ActivateMonsterShrine.
        base.StartInteraction();

        UIController.Instance.SetExplorationHUDVisibility(false);

        CutscenePath path = gameObject.AddComponent<CutscenePath>();

        path.StartFromCurrentPosition = true;

        path.PathPoints = new CutscenePathPoint[1];
        path.PathPoints[0] = new CutscenePathPoint();

        path.PathPoints[0].Point = summonTransform;

        PlayerMovementController.Instance.StartCutsceneMovement(path, () =>
        {
            StartMonsterShrineInteraction(rebirthedMonster);
        });
    }

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        WasUsedUp = loadedData.WasUsedUp;
        if(WasUsedUp)
        {
            // A used shrine ignores its saved mementos and takes the inactive look directly.
            Manager.SetInactive();
        } else
        {
            ShrineSpecificSouls.Clear();
            // The cast relies on an unused shrine being saved as
            // SerializableMonsterShrineInteractable, as SaveInteraction does; any other type
            // throws InvalidCastException.
            var msi = ((SerializableMonsterShrineInteractable)loadedData);

            // Restoring the count means a later reroll passes the same value to
            // StabilizeGeneration as it would have before saving.
            rerollsUsed = msi.RerollsUsed;

            foreach ( var serializedMemento in msi.SerializableMementos )
            {
                MonsterMemento memento = new MonsterMemento();
                memento.Monster = (Monster) WorldData.Instance.GetReferenceable( serializedMemento.ID, true );

                ShrineSpecificSouls.Add(memento);
            }
        }
    }

    public override void SaveInteraction(GameData data)
    {
        //Make sure the list of Monster Shrine Interactables is not null.

        data.Interactables.MonsterShrineInteractable = new List<SerializableMonsterShrineInteractable>();

        var serializable = new SerializableMonsterShrineInteractable()
        {
            WasUsedUp = WasUsedUp,
            SerializableMementos = new List<SerializableMemento>(),
            RerollsUsed = rerollsUsed
        };

        foreach ( var memento in ShrineSpecificSouls )
        {
            SerializableMemento serializableMemento = new SerializableMemento();

            // Only monster IDs are stored; LoadInteraction resolves them back through WorldData.
            serializableMemento.ID = memento.Monster.ID;

            serializable.SerializableMementos.Add(serializableMemento);
        }
        data.Interactables.MonsterShrineInteractable.Add(serializable);
    }

    private void StartMonsterShrineInteraction(Monster rebirthedMonster = null)
    {
        PlayerMovementController.Instance.StopMovement(true);
        // rebirthedMonster is null on the normal interaction path and holds the preselected
        // monster when the call comes from StartWithoutInterruption.
        PlayerController.Instance.ActivateMonsterShrine(GetComponent<MonsterShrineManager>(), this, rebirthedMonster);

        PlayerInteractionController.Instance.FocusInteractable(this);
    }
}
