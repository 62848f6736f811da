/*
 * Turns a map exit into a portal that ends the current map and decides where the run goes next.
 * SetMapBubble gives the portal its destination bubble and icon, and adds it to LevelGenerator's
 * NextMabBubbles. StartInteraction locks the player, plays the portal sound and then branches.
 * Tutorial and rest-site exits load their next scene, the last zone of a biome loads a rest site
 * or Pilgrim's Rest, and any other zone generates the chosen bubble. Exits share PropGenerator's
 * ExitInteractables list, so among overlapping portals only one is offered to the player at a
 * time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ExitInteractable : Interactable
{
    public MonsterGroup Group;
    public GameObject[] ActiveWhenInteractable;
    [SerializeField] WwiseSFX WwisePlayer;

    /// <summary>
    /// Destination set by SetMapBubble. The non-final branch of StartInteraction reads its
    /// Customization and name, so it must be set before the portal is used there.
    /// </summary>
    private MapBubble nextMapBubble;

    [Localisation]
    [SerializeField] private string InteractText;

    [Header("Portal Customization")]
    [SerializeField] SpriteRenderer iconRenderer;
    [SerializeField] Sprite noneIcon;
    [SerializeField] Sprite witchIcon;
    [SerializeField] Sprite knightIcon;
    [SerializeField] Sprite merchantIcon;
    [SerializeField] Sprite aetherSpringsIcon;
    [SerializeField] Sprite goldIcon;
    [SerializeField] Sprite aetherIcon;
    [SerializeField] Sprite mysteryNPCIcon;
    [SerializeField] Sprite cookIcon;
    [SerializeField] Sprite envoyIcon;
    [SerializeField] Sprite epicLootDropIcon;

    internal override void Awake()
    {
        base.Awake();

        // A map that spawns a Champion area keeps its exits closed. SetInteractable then applies
        // canBeInteracted so the ActiveWhenInteractable objects match it.
        if (LevelGenerator.Instance.Map != null)
        {
            if (LevelGenerator.Instance.Map.MapBubble.AreaPurposesToSpawn.Any(x => x.Purposes.Contains(TilemapArea.TilemapAreaPurpose.Champion)))
            {
                canBeInteracted = false;
            }
        }

        SetInteractable(canBeInteracted);

        // Registers the portal so that OnExitInteractionZone can re-check every exit. Skipped when
        // there is no generated map or the scene is the tutorial.
        if (LevelGenerator.Instance != null && LevelGenerator.Instance.Map != null && SceneLoader.Instance.CurrentSceneType != ESceneType.Tutorial)
        {
            LevelGenerator.Instance.PropGenerator.ExitInteractables.Add(gameObject);
        }
    }

    protected override void StartInteraction()
    {
        base.StartInteraction();

        ExplorationController.Instance.StopMonsterGroupsFromChasing();
        // The player is turned toward the portal and locked, and the game enters InTransition,
        // before any scene load starts.
        PlayerMovementController.Instance.StopMovement(false, true, GetInteractablePosition() - PlayerMovementController.Instance.transform.position);
        PlayerMovementController.Instance.LockPlayer(true);

        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InTransition);

        // Cleared so that later trigger entries take the button path in OnEnterInteractionZone
        // instead of starting the portal again.
        StartAutomatically = false;

        PlayPortalSFX();

        // Tutorial and rest-site exits leave through their own loaders and return early, skipping
        // the map-bubble logic below.
        if(ExplorationController.Instance.CurrentArea == EArea.Tutorial)
        {
            FinishedTutorialConfirmed();
            EndInteraction();
            return;
        }

        if (SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite)
        {
            FinishedRestSiteConfirmed();
            EndInteraction();
            return;
        }

        // BubbleSection is compared as an int with the last zone index. With ZoneCount 3, only
        // section 2 counts as the biome's final zone.
        if ((int)LevelGenerator.Instance.Map.MapBubble.BubbleSection == (LevelGenerator.Instance.Map.LevelBiome.ZoneCount - 1))
        {
            // GetNextArea returning None ends the area chain and sends the player to Pilgrim's
            // Rest. Otherwise the small-event counter is reset, the map is marked finished and the
            // area's rest site loads.
            if(SceneLoader.Instance.GetNextArea(ExplorationController.Instance.CurrentArea) == EArea.None)
            {
                SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.PilgrimsRest, ESceneType.PilgrimsRest, true, true, ELoadingScreenTransitionType.Default, null);
                WwiseAudioController.Instance.ReturnToPilgrimsRest();
            }
            else
            {
                LevelGenerator.Instance.PropGenerator.ResetSmallEventCounter();

                ExplorationController.Instance.MapFinished();

                SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.GetRestSiteForArea(ExplorationController.Instance.CurrentArea), ESceneType.RestSite, false, true, ELoadingScreenTransitionType.Default, null);
                WwiseAudioController.Instance.StartRestSite(ExplorationController.Instance.CurrentArea);
            }

        }

        else
        {
            // Counts the chosen portal type, then reports every candidate bubble to DataTracker
            // with a flag for the one taken, before the next bubble is generated.
            StatisticsManager.Instance.IncreaseStatistic(EStatistic.MapZoneChoice, (int)nextMapBubble.Customization, 1);

            foreach(MapBubble mapBubble in LevelGenerator.Instance.NextMabBubbles)
            {
                DataTracker.Instance.OnBranchSelected(mapBubble.name, mapBubble == nextMapBubble);
            }

            //increase counter
            LevelGenerator.Instance.PropGenerator.IncreaseSmallEventCounter();

            Debug.Log($"Generate next map bubble: {nextMapBubble.name}");
            LevelGenerator.Instance.GenerateNextMapBubble(nextMapBubble, null, false);
        }
        EndInteraction();
    }

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableInteractable interactableData = new SerializableInteractable();

        data.Interactables.BasicInteractables.Add(interactableData);
    }

    public override void OnExitInteractionZone(Collider2D other)
    {
        base.OnExitInteractionZone(other);

        // Interactable.OnEnterInteractionZone adds an exit only while no other exit is listed. So
        // after the player leaves this portal, each registered portal still touching the player
        // re-runs its entry check and can take the freed slot. Null entries are skipped.
        for (int i = 0; i < PropGenerator.Instance.ExitInteractables.Count; i++)
        {
            if (PropGenerator.Instance.ExitInteractables[i] != null)
            {
                PropGenerator.Instance.ExitInteractables[i].GetComponent<ExitInteractable>().ManuallyTriggerInteractableZone();
            }
        }
    }

    public override string InteractionText()
    {
        // With no destination, the generic Interact text is shown. A portal without customization
        // formats InteractText with an empty argument and drops the last three characters of the
        // result. Any other customization fills the argument with its localised name.
        if (nextMapBubble != null)
        {
            if (nextMapBubble.Customization == EPortalCustomization.None)
            {
                var normalStringFormated = Loca.TEXT_FORMAT(InteractText, "");
                return normalStringFormated.Substring(0, normalStringFormated.Length - 3);
            }
            return Loca.TEXT_FORMAT(InteractText, Loca.GetPortalCustomisationToString(nextMapBubble.Customization));
        }
        return Loca.TEXT("Interact");
    }

    /// <summary>
    /// Shows the ActiveWhenInteractable objects exactly when the portal is usable and hides them
    /// otherwise.
    /// </summary>
    public override void SetInteractable(bool interactable)
    {
        base.SetInteractable(interactable);

        if (interactable)
        {
            foreach (var gameObject in ActiveWhenInteractable)
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (var gameObject in ActiveWhenInteractable)
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each call appends to NextMabBubbles, the list StartInteraction walks to report which branch
    /// was chosen.
    /// </summary>
    public void SetMapBubble(MapBubble mapBubble)
    {
        nextMapBubble = mapBubble;
        CustomizePortal(mapBubble.Customization);

        LevelGenerator.Instance.NextMabBubbles.Add(nextMapBubble);
    }

    /// <summary>
    /// Always targets PilgrimagePath. It stores the chosen bubble on ExplorationController and
    /// reports each tutorial branch with a Tutorial_ prefix. It then loads exploration with
    /// StartAfterTutorialArea as the callback, or Pilgrim's Rest if that area is not in AreaOrder.
    /// </summary>
    private void FinishedTutorialConfirmed()
    {
        EArea area = EArea.PilgrimagePath;
        ExplorationController.Instance.AfterTutorialMapBubble = nextMapBubble;

        DataTracker.Instance.OnTutorialFinished();

        foreach (MapBubble mapBubble in TutorialIntroScript.Instance.NextMapBubbles)
        {
            DataTracker.Instance.OnBranchSelected("Tutorial_" + mapBubble.name, mapBubble == nextMapBubble);
        }

        if (SceneLoader.Instance.AreaOrder.Contains(area))
        {
            SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.ExplorationScene, ESceneType.Exploration, false, true, ELoadingScreenTransitionType.Default, ExplorationController.Instance.StartAfterTutorialArea);
        }
        else
        {
            SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.PilgrimsRest, ESceneType.PilgrimsRest, true, true, ELoadingScreenTransitionType.Default, null);
        }
    }

    /// <summary>
    /// The next area and chosen bubble are stored on ExplorationController before the load that
    /// passes StartAfterRestSiteArea. An area missing from AreaOrder sends the player to Pilgrim's
    /// Rest instead.
    /// </summary>
    private void FinishedRestSiteConfirmed()
    {
        EArea nextArea = SceneLoader.Instance.GetNextArea(ExplorationController.Instance.CurrentArea);
        ExplorationController.Instance.AfterRestSiteArea = nextArea;
        ExplorationController.Instance.AfterRestSiteMapBubble = nextMapBubble;

        if (SceneLoader.Instance.AreaOrder.Contains(nextArea))
        {
            SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.ExplorationScene, ESceneType.Exploration, false, true, ELoadingScreenTransitionType.Default, ExplorationController.Instance.StartAfterRestSiteArea);
        }
        else
        {
            SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.PilgrimsRest, ESceneType.PilgrimsRest, true, true, ELoadingScreenTransitionType.Default, null);
        }
    }

    /// <summary>
    /// Posts the portal-use event by name, then calls Stop and deactivates the player's GameObject.
    /// </summary>
    private void PlayPortalSFX()
    {
        WwisePlayer.PlayEventByName("Play_sfx_env_int_portal_use");
        WwisePlayer.Stop();
        WwisePlayer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps the customization to its inspector sprite. EpicLootDrop and RareLootDrop share one
    /// icon, and a value with no case leaves icon null, which clears the renderer's sprite.
    /// </summary>
    private void CustomizePortal(EPortalCustomization ePortalCustomization)
    {
        Sprite icon = null;
        switch (ePortalCustomization)
        {
            case EPortalCustomization.None:
                icon = noneIcon;
                break;
            case EPortalCustomization.Witch:
                icon = witchIcon;
                break;
            case EPortalCustomization.Knight:
                icon = knightIcon;
                break;
            case EPortalCustomization.Merchant:
                icon = merchantIcon;
                break;
            case EPortalCustomization.AetherSprings:
                icon = aetherSpringsIcon;
                break;
            case EPortalCustomization.Gold:
                icon = goldIcon;
                break;

            case EPortalCustomization.AetherDrop:
                icon = aetherIcon;
                break;
            case EPortalCustomization.MysteryNPC:
                icon = mysteryNPCIcon;
                break;
            case EPortalCustomization.Cook:
                icon = cookIcon;
                break;
            case EPortalCustomization.Envoy:
                icon = envoyIcon;
                break;
            case EPortalCustomization.EpicLootDrop:
            case EPortalCustomization.RareLootDrop:
                icon = epicLootDropIcon;
                break;
        }
        iconRenderer.sprite = icon;
    }

    /// <summary>
    /// Replays the trigger entry by hand when this portal's collider already touches the player's,
    /// since Unity sends no new enter event for an overlap that already exists.
    /// </summary>
    private void ManuallyTriggerInteractableZone()
    {
        if (GetComponent<Collider2D>().IsTouching(PlayerMovementController.Instance.Collider2D))
        {
            OnEnterInteractionZone(PlayerMovementController.Instance.Collider2D);
        }
    }
}
