/*
 * Shows a full-screen map of the generated level, with a player marker and point-of-interest icons
 * placed at level data cells scaled by mapScaleFactor. The view is panned with input or a mouse
 * drag, within limits computed in SetMap. Open relies on the textures and limits set by SetMap.
 * Open swaps the global shader texture to the full map, enables this menu's own input actions and
 * pushes a menu state layer. Close undoes each of these and runs the OnClose listeners once. When
 * teleporting is allowed, Confirm enters a selection mode in which directional input moves a
 * selector between active icons rated by distance and angle. A second Confirm closes the menus and
 * teleports the player near the point of interest linked to the focused icon.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Keeps one live instance in Instance; a second copy destroys its own GameObject in Awake.
/// </summary>
public class ExplorationMapUIMenu : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UiParent;
    public TextMeshPro TitleText;
    public TextMeshPro DifficultyText;
    public SpriteRenderer MapSprite;
    public GameObject Navigation; //Currently shown part of the map, used for navigation and drag functionality
    public GameObject PlayerIcon;
    public GameObject ArrowUp;
    public GameObject ArrowRight;
    public GameObject ArrowDown;
    public GameObject ArrowLeft;
    public GameObject Divider;
    public GameObject IndexItems; //Active when the indexsection is open
    public GameObject MapMask;
    public GameObject Interactables;
    public GameObject Teleport;
    public GameObject TeleportSelector;
    public MenuInputReminder InputReminder;
    public GameObject MouseEventsIndexShrinked;
    public GameObject MouseEventsIndexExpanded;

    [Header("References - Assets")]
    //Player Icons
    public Sprite IconPlayerTop;
    public Sprite IconPlayerTopDiagonalRight;
    public Sprite IconPlayerTopDiagonalLeft;
    public Sprite IconPlayerHorizontalLeft;
    public Sprite IconPlayerHorizontalRight;
    public Sprite IconPlayerDownDiagonalLeft;
    public Sprite IconPlayerDownDiagonalRight;
    public Sprite IconPlayerDown;
    //Interactable Icons
    public Sprite IconEquipmentDrop;
    public Sprite IconAetherSpring;
    public Sprite IconMerchant;
    public Sprite IconMonsterShrine;
    public Sprite IconEvent;
    public Sprite IconLastEncounter;
    public Sprite IconChampion;
    public Sprite IconEquipmentDropSpent;
    public Sprite IconAetherSpringSpent;
    public Sprite IconMerchantSpent;
    public Sprite IconMonsterShrineSpent;
    public Sprite IconEventSpent;

    /// <summary>
    /// Prefab cloned under Interactables for every icon; it needs a SpriteRenderer and a
    /// MouseEventHandler, because AddInteractable and PlaceDecorIcon fetch both.
    /// </summary>
    public GameObject InteractableIcon;
    /// <summary>
    /// Distance the focus coroutine moves Navigation per frame, and also the distance at which it
    /// stops stepping and snaps to the target.
    /// </summary>
    [SerializeField] private float transitionSpeed = 1f;

    [UnityEngine.Header("Settings")]
    [SerializeField] float navigationSpeed;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxy;
    public MenuListItem InputProxyNoTeleport;

    /// <summary>
    /// Minimap icon to hidden map icon; an entry is removed as soon as ShowInteractableIcon reveals
    /// the icon.
    /// </summary>
    Dictionary<GameObject, GameObject> interactableIcons = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Same as interactableIcons but for decor icons, which are never teleport targets.
    /// </summary>
    Dictionary<GameObject, GameObject> decorIcons = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Map icon to its world point of interest; the keys that are active are the only candidates
    /// for teleport selection.
    /// </summary>
    Dictionary<GameObject, GameObject> interactables = new Dictionary<GameObject, GameObject>();
    //MapStats
    float mapScaleFactor = 3f;
    float mapResolutionFactor = 1f;

    //Internal
    InputActions Input;
    Vector2 inputDirection = Vector2.zero;
    /// <summary>
    /// Holds the larger Navigation coordinates (the map's bottom-left corner centred), while
    /// topRightLimit holds the smaller ones, which is why clamps take topRight as min and
    /// bottomLeft as max.
    /// </summary>
    Vector3 bottomLeftLimit;
    Vector3 topRightLimit;
    bool isIndexOpen;
    /// <summary>
    /// True while choosing a teleport target; during it Update skips panning, and Navigate moves
    /// the selector instead.
    /// </summary>
    bool isSelectionTeleportTarget;
    /// <summary>
    /// Map icon currently selected, used as a key into interactables; null outside selection mode.
    /// </summary>
    GameObject focusedTarget;
    /// <summary>
    /// Remembered from Open; picks whether Cancel closes the map together with the pause menu, and
    /// whether the background tweens animate.
    /// </summary>
    bool instantClose;
    /// <summary>
    /// Recomputed on each Open; it chooses between Confirm starting selection mode and doing
    /// nothing.
    /// </summary>
    bool canTeleport;
    Vector3 mouseDragStartPosition;
    Vector3 mapDragStartPosition;
    bool isMapBeingDragged;
    Texture2D minimapTexture;
    Texture2D mapTexture;
    Coroutine TargetMovementCoroutine;
    /// <summary>
    /// Only one exit icon exists at a time; registering a new exit interactable destroys the
    /// previous one.
    /// </summary>
    GameObject exitIcon;

    #region Events
    [UnityEngine.Header("Events")]
    public UnityEvent OnClose;
    #endregion

    public static ExplorationMapUIMenu Instance { get; private set; }
    /// <summary>
    /// Uses activeInHierarchy, so this is false while a parent is inactive even if UiParent itself
    /// is active.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            return UiParent.activeInHierarchy;
        }
    }
    /// <summary>
    /// GeneratedEpicLootDrop reuses the equipment icon and, when spent, falls into the default
    /// event-spent icon.
    /// </summary>
    public enum InteractableType
    {
        EquipmentDrop,
        AetherSpring,
        Merchant,
        MonsterShrine,
        Event,
        LastEncounter,
        Champion,
        GeneratedEpicLootDrop
    }

    #region Loops
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }

        // Actions are built and subscribed once here. Navigate started feeds both panning and
        // selection stepping, so one press does both. Performed and canceled only update the pan
        // direction, and canceled stops panning by reading the released value.
        Input = new InputActions();
        Input.Main.Navigate.started += value => OnNavigate(value);
        Input.Main.Navigate.started += value => OnUpdateTargetSelection(value);
        Input.Main.Navigate.performed += value => OnNavigate(value);
        Input.Main.Navigate.canceled += value => OnNavigate(value);
        Input.Main.Cancel.started += value => OnCancel();
        Input.Main.Interact.started += value => OnToggleIndex();
        Input.Main.Confirm.started += value => OnSelectTarget();
        // Pressing the map key while the map is open closes it and the pause menu in one step.
        Input.Main.OpenMap.started += context =>
        {
            Close();
            PauseMenu.Instance.Close(false);
            UIController.Instance.SetPauseMenuVisibility(false);
        };
        // Input stays off until Open enables it.
        Input.Disable();

        //Allow MouseInputs for the list
        Utils.AssignInputToMouseEventHandlers(Input, gameObject);

        UiParent.SetActive(false);
        IndexItems.SetActive(false);
    }

    private void Start()
    {
        //React to stopping the drag
        MouseInputController controller = MouseInputController.Instance;
        // Drags end on any left-button release reported by the controller, not only over the map.
        controller.OnLeftMouseReleased += MouseDragStopped;
    }

    public void Update()
    {
        // A drag overrides key panning for the frame, though arrows still refresh to match the
        // clamped position.
        if (isMapBeingDragged)
        {
            UpdateMouseDrag();
            UpdateArrows();
            return;
        }

        // In selection mode the view moves only through the focus coroutine.
        if (!isSelectionTeleportTarget)
        {
            UpdateArrows();
            UpdateNavigation();
        }
    }
    #endregion

    public bool CanOpenMap()
    {
        return LevelGenerator.Instance != null
            && LevelGenerator.Instance.Map != null
            && !ExplorationController.Instance.IsInRestSite
            && SceneLoader.Instance.CurrentSceneType != ESceneType.Tutorial
            && ExplorationController.Instance.CurrentArea != EArea.Tutorial;
    }

    #region Showing/Hiding
    /// <summary>
    /// Order matters: SetPlayer and the global texture are set before the parent is shown, and
    /// input is enabled only after the selection state is reset.
    /// </summary>
    public void Open(bool instantClose = false, UnityAction closeCallback = null)
    {
        this.instantClose = instantClose;
        if (instantClose)
        {
            UIController.Instance.SetExplorationHUDVisibility(false, false, false);
        }
        // Replaces the global minimap texture with the full map texture; Close restores the
        // minimap texture.
        Shader.SetGlobalTexture(CustomShaderReferences.MinimapDisplayTexture, mapTexture);

        SetPlayer();
        UiParent.SetActive(true);
        if (closeCallback != null)
        {
            // The callback stays registered until the next Close, which invokes it and then
            // removes it.
            OnClose.AddListener(closeCallback);
        }
        // CurrentZone is zero-based, so zone 0 of 3 is shown as "1/3".
        TitleText.text = Loca.TEXT("Map") + Loca.Space + "-" + Loca.Space + LevelGenerator.Instance.LevelBiome.GetName() + Loca.Space + (ExplorationController.Instance.CurrentZone + 1) + "/" + ExplorationController.Instance.ZoneCount;
        DifficultyText.text = Loca.GetDifficultyName(ExplorationController.Instance.Difficulty);
        TeleportSelector.SetActive(false);
        isSelectionTeleportTarget = false;
        focusedTarget = null;
        Utils.TriggerTweens(gameObject, ETweenTrigger.OpenBackground, !instantClose, true);
        Input.Enable();

        FocusNavigationOnMapPosition(PlayerIcon.transform.localPosition, true);

        //If open from inside Gameplay: register state machine
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);
        // Teleport needs a non-combat base state, no other state layer open besides this one, and
        // the player not in monster mode.
        canTeleport = GameStateManager.Instance.BaseState != GameStateManager.EGameState.InCombat && !GameStateManager.Instance.StateLayerOpenBesides(this) && !PlayerController.Instance.IsInMonsterMode;
        MouseEventsIndexShrinked.SetActive(true);
        MouseEventsIndexExpanded.SetActive(false);

        DynamicTutorialManager.Instance.ShowTutorial(ETutorial.FastTravelAndIndexTutorial);

        // Picks the bottom hint that matches whether Confirm can start a teleport.
        InputReminder.Show(canTeleport ? InputProxy : InputProxyNoTeleport);

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
    }

    public void Close()
    {
        // Restores the minimap texture that Open replaced.
        Shader.SetGlobalTexture(CustomShaderReferences.MinimapDisplayTexture, minimapTexture);
        UiParent.SetActive(false);
        Input.Disable();
        Utils.TriggerTweens(gameObject, ETweenTrigger.CloseBackground, !instantClose);
        // Listeners run and are then all removed, so each closeCallback passed to Open fires
        // exactly once.
        OnClose?.Invoke();
        OnClose.RemoveAllListeners();

        GameStateManager.Instance.RemoveStateLayer(this);

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
    }

    /// <summary>
    /// Disables input while another layer covers this menu and re-enables it once this menu is on
    /// top again.
    /// </summary>
    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (isActiveLayer)
        {
            Input.Enable();
            return;
        }
        else
        {
            Input.Disable();
            return;
        }
    }
    #endregion

    #region Initializing
    /// <summary>
    /// Call on generation end
    /// </summary>
    public void SetMap(Texture2D mapTexture, Texture2D minimapTexture, Texture2D exploredTexture, int width, int height)
    {
        // Point filtering keeps map pixels sharp when the map is scaled up.
        mapTexture.filterMode = FilterMode.Point;

        Vector3Int bottomLeft = LevelGenerator.Instance.Map.GetBottomLeftPosition();
        Vector3Int topRight = LevelGenerator.Instance.Map.GetTopRightPosition();
        // The span assumes bottomLeft is at or below zero and topRight at or above it.
        float totalX = topRight.x + Mathf.Abs(bottomLeft.x);
        float totalY = topRight.y + Mathf.Abs(bottomLeft.y);
        // The pivot places the data origin at the sprite origin. With bottomLeft.x -20 and
        // topRight.x 60, totalX is 80 and correctedX is 20/80 = 0.25, a quarter of the width.
        float correctedX = Mathf.Abs(bottomLeft.x / totalX);
        float correctedY = Mathf.Abs(bottomLeft.y / totalY);

        this.minimapTexture = minimapTexture;
        this.mapTexture = mapTexture;
        // The rect covers mapScaleFactor times the given size, so exploredTexture must be at least
        // that many pixels; with resolution 1 there is one pixel per unit.
        MapSprite.sprite = Sprite.Create(exploredTexture, new Rect(0.0f, 0.0f, mapScaleFactor * width, mapScaleFactor * height), new Vector2(correctedX, correctedY), 1 / mapResolutionFactor);

        SetPlayer();

        // (320,180) is the view centre in map units used throughout. The limits add a 5-cell
        // margin. For example, if the bottom-left returns (-20,-10), this gives (320,180) -
        // 3*(-15,-5) = (365,195).
        bottomLeftLimit = new Vector3(320f, 180f, 0) - mapResolutionFactor * mapScaleFactor * (LevelGenerator.Instance.Map.GetBottomLeftPosition(true) + new Vector3(5, 5));
        topRightLimit = new Vector3(320f, 180f, 0) - mapResolutionFactor * mapScaleFactor * (LevelGenerator.Instance.Map.GetTopRightPosition(true) + new Vector3(-5, -5));
    }

    /// <summary>
    /// Destroys the map icons that are keys of interactables and empties all three dictionaries.
    /// </summary>
    public void Reset()
    {
        // Keys are copied to a list first so that destroying them does not enumerate the live
        // collection.
        new List<GameObject>(interactables.Keys).ForEach(x => Destroy(x));
        interactables.Clear();
        interactableIcons.Clear();
        decorIcons.Clear();
    }
    #endregion

    #region Navigation
    /// <summary>
    /// New offset is the offset at drag start plus the mouse travel since then. Dragging 50 right
    /// from 300 yields 350, clamped to at most bottomLeftLimit.x.
    /// </summary>
    private void UpdateMouseDrag()
    {
        Vector3 currentMousePosition = MouseInputController.Instance.GetMouseUIPosition();
        Vector3 mouseDelta = currentMousePosition - mouseDragStartPosition;
        Vector3 newPotentialPosition = mapDragStartPosition + mouseDelta;
        //Limit navigation for user sanity
        newPotentialPosition.x = Mathf.Clamp(newPotentialPosition.x, topRightLimit.x, bottomLeftLimit.x);
        newPotentialPosition.y = Mathf.Clamp(newPotentialPosition.y, topRightLimit.y, bottomLeftLimit.y);
        Navigation.transform.localPosition = newPotentialPosition;
    }

    /// <summary>
    /// Each arrow shows while more map lies that way. At a limit, the input component that would
    /// push further is clamped to zero. For example, at x = bottomLeftLimit.x an input of (-1,0)
    /// becomes (0,0).
    /// </summary>
    private void UpdateArrows()
    {
        Vector3 currentPosition = Navigation.transform.localPosition;
        ArrowLeft.SetActive(currentPosition.x < bottomLeftLimit.x);
        if (currentPosition.x >= bottomLeftLimit.x)
        {
            inputDirection = new Vector2(Mathf.Clamp(inputDirection.x, 0, 1), inputDirection.y);
        }
        ArrowRight.SetActive(currentPosition.x > topRightLimit.x);
        if (currentPosition.x <= topRightLimit.x)
        {
            inputDirection = new Vector2(Mathf.Clamp(inputDirection.x, -1, 0), inputDirection.y);
        }
        ArrowDown.SetActive(currentPosition.y < bottomLeftLimit.y);
        if (currentPosition.y >= bottomLeftLimit.y)
        {
            inputDirection = new Vector2(inputDirection.x, Mathf.Clamp(inputDirection.y, 0, 1));
        }
        ArrowUp.SetActive(currentPosition.y > topRightLimit.y);
        if (currentPosition.y <= topRightLimit.y)
        {
            inputDirection = new Vector2(inputDirection.x, Mathf.Clamp(inputDirection.y, -1, 0));
        }
    }

    private void UpdateNavigation()
    {
        // The sign is inverted: pushing right moves the map contents left, so the view travels
        // right.
        Navigation.transform.position += -1 * navigationSpeed * new Vector3(inputDirection.x, inputDirection.y, 0);
    }
    #endregion

    #region Player
    /// <summary>
    /// Converts the player's world position to a data cell, scales it like the icons, keeps the
    /// icon's depth and recentres the view on it at once.
    /// </summary>
    private void SetPlayer()
    {
        Vector3 position = PlayerMovementController.Instance.transform.position;
        Vector3Int positionData = LevelGenerator.Instance.Map.WorldPositionToDataPosition(position);
        PlayerIcon.transform.localPosition = new Vector3(mapResolutionFactor * mapScaleFactor * positionData.x, mapResolutionFactor * mapScaleFactor * positionData.y, PlayerIcon.transform.localPosition.z);
        FocusNavigationOnMapPosition(PlayerIcon.transform.localPosition, true);

        PlayerIcon.GetComponent<SpriteRenderer>().sprite = GetPlayerIcon(PlayerMovementController.Instance.LastMovedDirection);
    }

    /// <summary>
    /// Chooses one of eight sprites from the signs of the components. (0.7,-0.7) gives
    /// DownDiagonalRight, and a zero vector gives IconPlayerTop.
    /// </summary>
    private Sprite GetPlayerIcon(Vector2 direction)
    {
        if (direction.x > 0)
        {
            if (direction.y > 0)
            {
                return IconPlayerTopDiagonalRight;
            }
            else if (direction.y == 0)
            {
                return IconPlayerHorizontalRight;
            }
            else
            {
                return IconPlayerDownDiagonalRight;
            }
        }
        else if (direction.x == 0)
        {
            return direction.y < 0 ? IconPlayerDown : IconPlayerTop;
        }
        else
        {
            if (direction.y > 0)
            {
                return IconPlayerTopDiagonalLeft;
            }
            else if (direction.y == 0)
            {
                return IconPlayerHorizontalLeft;
            }
            else
            {
                return IconPlayerDownDiagonalLeft;
            }
        }
    }
    #endregion

    #region Interactable
    /// <summary>
    /// Maps the type to its sprite, falling back to the event sprite, and forwards to the sprite
    /// overload.
    /// </summary>
    public GameObject AddInteractable(GameObject minimapIcon, GameObject interactable, InteractableType type, bool showInstantly = false, bool overridePosition = false, Vector3Int overrideDataPosition = new Vector3Int(), bool isExitInteractable = false)
    {
        Sprite icon = type switch
        {
            InteractableType.EquipmentDrop => IconEquipmentDrop,
            InteractableType.AetherSpring => IconAetherSpring,
            InteractableType.Merchant => IconMerchant,
            InteractableType.MonsterShrine => IconMonsterShrine,
            InteractableType.Event => IconEvent,
            InteractableType.LastEncounter => IconLastEncounter,
            InteractableType.Champion => IconChampion,
            InteractableType.GeneratedEpicLootDrop => IconEquipmentDrop,
            _ => IconEvent,
        };
        return AddInteractable(minimapIcon, interactable, icon, showInstantly, overridePosition, overrideDataPosition, isExitInteractable);
    }

    /// <summary>
    /// Pairs the lists by index, so interactables needs at least as many entries as minimapIcons;
    /// all are created hidden.
    /// </summary>
    public void AddInteractables(List<GameObject> minimapIcons, List<GameObject> interactables, InteractableType type)
    {
        for (int i = 0; i < minimapIcons.Count; i++)
        {
            AddInteractable(minimapIcons[i], interactables[i], type);
        }
    }

    /// <summary>
    /// Creates the map icon, links its mouse handler to this menu's input, records both lookups and
    /// positions it from the POI's data cell or from the override.
    /// </summary>
    public GameObject AddInteractable(GameObject minimapIcon, GameObject interactable, Sprite interactableIcon, bool showInstantly, bool overridePosition = false, Vector3Int overrideDataPosition = new Vector3Int(), bool isExitInteractable = false)
    {
        GameObject spawnedObject = Instantiate(InteractableIcon, Interactables.transform);
        spawnedObject.GetComponent<SpriteRenderer>().sprite = interactableIcon;
        spawnedObject.GetComponent<MouseEventHandler>().LinkedInput = Input;

        // Dictionary.Add throws if the same minimapIcon or spawned icon key is already registered.
        interactableIcons.Add(minimapIcon, spawnedObject);
        interactables.Add(spawnedObject, interactable);

        Vector3Int positionData = LevelGenerator.Instance.Map.WorldPositionToDataPosition(interactable.transform.position);
        if (overridePosition)
        {
            positionData = overrideDataPosition;
        }
        spawnedObject.transform.localPosition = new Vector3(mapResolutionFactor * mapScaleFactor * positionData.x, mapResolutionFactor * mapScaleFactor * positionData.y, -2);

        // Hidden icons are not selectable as teleport targets until ShowInteractableIcon reveals
        // them.
        if (!showInstantly)
        {
            spawnedObject.SetActive(false);
        }

        // Before the new exit icon is stored, the old one is dropped from interactables and
        // destroyed.
        if (isExitInteractable)
        {
            if (exitIcon != null)
            {
                interactables.Remove(exitIcon);
                Destroy(exitIcon);
            }
            exitIcon = spawnedObject;
        }

        return spawnedObject;
    }

    /// <summary>
    /// Decor icons have their mouse handler disabled and are never added to interactables, so they
    /// can't be clicked or teleported to; they always start hidden.
    /// </summary>
    public GameObject PlaceDecorIcon(GameObject minimapIcon, GameObject interactable, Sprite interactableIcon)
    {
        GameObject spawnedObject = Instantiate(InteractableIcon, Interactables.transform);
        spawnedObject.GetComponent<SpriteRenderer>().sprite = interactableIcon;
        spawnedObject.GetComponent<MouseEventHandler>().enabled = false;
        Vector3Int positionData = LevelGenerator.Instance.Map.WorldPositionToDataPosition(interactable.transform.position);

        spawnedObject.transform.localPosition = new Vector3(mapResolutionFactor * mapScaleFactor * positionData.x, mapResolutionFactor * mapScaleFactor * positionData.y, -2);

        spawnedObject.SetActive(false);

        decorIcons.Add(minimapIcon, spawnedObject);

        return spawnedObject;
    }

    /// <summary>
    /// Reveals the map icon for a minimap icon once, checking interactable icons before decor
    /// icons. Removing the entry makes later calls do nothing. An entry whose icon is already
    /// destroyed is skipped and kept.
    /// </summary>
    public void ShowInteractableIcon(GameObject minimapIcon)
    {
        if (interactableIcons.ContainsKey(minimapIcon))
        {
            if (interactableIcons[minimapIcon] != null)
            {
                interactableIcons[minimapIcon].SetActive(true);
                interactableIcons.Remove(minimapIcon);
            }
        } else if (decorIcons.ContainsKey(minimapIcon))
        {
            if (decorIcons[minimapIcon] != null)
            {
                decorIcons[minimapIcon].SetActive(true);
                decorIcons.Remove(minimapIcon);
            }
        }

        return;
    }

    /// <summary>
    /// Swaps the sprite to its spent form; LastEncounter, Champion and any unlisted type share the
    /// event-spent sprite.
    /// </summary>
    public void UpdateSpentIcon(GameObject mapIcon, InteractableType type)
    {
        var icon = type switch
        {
            InteractableType.EquipmentDrop => IconEquipmentDropSpent,
            InteractableType.AetherSpring => IconAetherSpringSpent,
            InteractableType.Merchant => IconMerchantSpent,
            InteractableType.MonsterShrine => IconMonsterShrineSpent,
            InteractableType.Event => IconEventSpent,
            InteractableType.LastEncounter => IconEventSpent,
            InteractableType.Champion => IconEventSpent,
            _ => IconEventSpent,
        };
        mapIcon.GetComponent<SpriteRenderer>().sprite = icon;

        return;
    }

    /// <summary>
    /// Drops the icon as a teleport target and destroys it; the hidden-icon lookups are left as
    /// they are.
    /// </summary>
    public void RemoveIcon(GameObject mapIcon)
    {
        interactables.Remove(mapIcon);
        Destroy(mapIcon);
    }

    private void OnNavigate(InputAction.CallbackContext value)
    {
        inputDirection = value.ReadValue<Vector2>();
    }

    /// <summary>
    /// Records the mouse and the view offset as anchors for UpdateMouseDrag.
    /// </summary>
    public void MouseDragStarted()
    {
        mouseDragStartPosition = MouseInputController.Instance.GetMouseUIPosition();
        mapDragStartPosition = Navigation.transform.localPosition;
        isMapBeingDragged = true;
    }

    public void MouseDragStopped()
    {
        isMapBeingDragged = false;
    }

    /// <summary>
    /// In selection mode the click teleports to the icon focused by the earlier hover. Otherwise it
    /// enters selection mode, if allowed, and the hover call then moves the focus onto the clicked
    /// icon.
    /// </summary>
    public void MouseIconSelected(ExplorationMapIcon icon)
    {
        OnSelectTarget();
        MouseIconHovered(icon);
    }

    public void MouseIconHovered(ExplorationMapIcon icon)
    {
        if (isSelectionTeleportTarget)
        {
            focusedTarget = icon.gameObject;
            TeleportSelector.transform.localPosition = focusedTarget.transform.localPosition;
        }
    }

    /// <summary>
    /// On-screen arrow buttons pan along one axis only, replacing any other direction.
    /// </summary>
    public void MouseInputHorizontal(int inputX)
    {
        inputDirection = new Vector2(inputX, 0);
    }

    public void MouseInputVertical(int inputY)
    {
        inputDirection = new Vector2(0, inputY);
    }

    public void MouseInputReset()
    {
        inputDirection = Vector2.zero;
    }
    #endregion

    #region Inputs
    /// <summary>
    /// Keeps only active icons lying strictly beyond the focused one on each pressed axis. With
    /// input (1,0) and the focus at x=30, icons with x &gt; 30 remain. If none remain, the focus
    /// stays put.
    /// </summary>
    private void OnUpdateTargetSelection(InputAction.CallbackContext value)
    {
        if (isSelectionTeleportTarget)
        {
            Vector2 input = value.ReadValue<Vector2>();
            List<GameObject> icons = new List<GameObject>(interactables.Keys.Where(x => x.activeSelf));
            icons.Remove(focusedTarget);
            if (icons.Count == 0)
            {
                return;
            }

            if (input.x > 0)
            {
                icons = icons.Where(x => x.transform.localPosition.x > focusedTarget.transform.localPosition.x).ToList();
            }
            else if (input.x < 0)
            {
                icons = icons.Where(x => x.transform.localPosition.x < focusedTarget.transform.localPosition.x).ToList();
            }

            if (input.y > 0)
            {
                icons = icons.Where(x => x.transform.localPosition.y > focusedTarget.transform.localPosition.y).ToList();
            }
            else if (input.y < 0)
            {
                icons = icons.Where(x => x.transform.localPosition.y < focusedTarget.transform.localPosition.y).ToList();
            }
            if (icons.Count == 0)
            {
                return;
            }

            SelectClosestTarget(icons, input);
        }
    }

    /// <summary>
    /// In selection mode Cancel only leaves the selection. Otherwise it closes the map, together
    /// with the pause menu when opened with instantClose.
    /// </summary>
    private void OnCancel()
    {
        if (isSelectionTeleportTarget)
        {
            CancelSelectTarget();
        }
        else
        {
            if (instantClose)
            {
                Close();
                PauseMenu.Instance.Close(false);
                UIController.Instance.SetPauseMenuVisibility(false);
            }
            else
            {
                UIController.Instance.SetMapVisibility(false, false);
            }
        }
    }

    /// <summary>
    /// Shifts the divider and the left arrow by 128 and changes the mask's x scale by 128 in the
    /// opposite direction, so two toggles cancel out.
    /// </summary>
    public void OnToggleIndex()
    {
        if (isIndexOpen)
        {
            Divider.transform.position += 128 * Vector3.left;
            ArrowLeft.transform.position += 128 * Vector3.left;
            MapMask.transform.localScale += 128 * Vector3.right;
            IndexItems.SetActive(false);

            MouseEventsIndexShrinked.SetActive(true);
            MouseEventsIndexExpanded.SetActive(false);
        }
        else
        {
            Divider.transform.position += 128 * Vector3.right;
            ArrowLeft.transform.position += 128 * Vector3.right;
            MapMask.transform.localScale += 128 * Vector3.left;
            IndexItems.SetActive(true);

            MouseEventsIndexShrinked.SetActive(false);
            MouseEventsIndexExpanded.SetActive(true);
        }
        isIndexOpen = !isIndexOpen;
    }

    /// <summary>
    /// The first Confirm enters selection mode. The second closes every menu before the teleport
    /// runs.
    /// </summary>
    private void OnSelectTarget()
    {
        if (isSelectionTeleportTarget)
        {
            Close();
            PauseMenu.Instance.Close(false);
            UIController.Instance.SetPauseMenuVisibility(false);
            TeleportToPOI();
        }
        else
        {
            if (canTeleport)
            {
                // Requires at least one active icon besides the focused one; outside the mode the
                // focus is null, so any active icon counts.
                List<GameObject> icons = new List<GameObject>(interactables.Keys.Where(x => x.activeSelf && x != focusedTarget));
                if (interactables.Count == 0 || icons.Count == 0)
                {
                    return;
                }

                isSelectionTeleportTarget = true;
                Teleport.SetActive(true);
                TeleportSelector.SetActive(true);
                // The first pick has no direction, so it is rated purely by distance from the view
                // centre.
                SelectClosestTarget(new List<GameObject>(interactables.Keys.Where(x => x.activeSelf)));
            }
        }
    }

    /// <summary>
    /// Chooses a landing spot in one of three ways. Springs, the merchant and NPC events search for
    /// free tiles near the POI. An undefeated monster group inside an area whose content is "X"
    /// sends the player to the exit area. Any other POI uses its own position, adjusted for
    /// retreats. A final check applies to every branch that doesn't recurse.
    /// </summary>
    public void TeleportToPOI(int overrideRadius = -1)
    {
        GameObject poi = interactables[focusedTarget];
        Vector3 targetPosition = poi.transform.position;
        // A positive z is treated as a retreat here; its ground level is searched 96 units lower.
        bool isRetreat = targetPosition.z > 0f;
        bool isSpring = LevelGenerator.Instance.PropGenerator.AetherSprings.Contains(poi);
        bool isMonsterInCenter = poi.GetComponent<MonsterGroup>() != null && LevelGenerator.Instance.Map.GetArea(LevelGenerator.Instance.Map.WorldPositionToDataPosition(poi.transform.position, true)).content == "X";
        if (isSpring || LevelGenerator.Instance.PropGenerator.GetMerchant == poi || LevelGenerator.Instance.PropGenerator.NPCEvents.Contains(poi))
        {
            // Springs search a radius of 5 and others a radius of 3, unless a positive override
            // from a retry is given.
            int radius = isSpring ? 5 : 3;
            if (overrideRadius > 0)
            {
                radius = overrideRadius;
            }
            List<Vector3Int> possibleTargetPositions = LevelGenerator.Instance.Map.GetEmptyWorldPositionsInDistance(poi.transform.position, radius, isRetreat);
            List<Vector3Int> possibleTargetPositionsRetreat = LevelGenerator.Instance.Map.GetEmptyWorldPositionsInDistance(isRetreat ? poi.transform.position + (96 * Vector3.down) : poi.transform.position, radius, false);
            possibleTargetPositions.AddRange(possibleTargetPositionsRetreat);
            // Candidates from both searches are ordered by distance to the POI, so the nearest is
            // taken.
            possibleTargetPositions.Sort((x, y) => Vector3.Distance(targetPosition, x).CompareTo(Vector3.Distance(targetPosition, y)));
            if (possibleTargetPositions.Count > 0)
            {
                targetPosition = possibleTargetPositions[0];
                //Fix Retreats
                if (poi.transform.position.z > 0f)
                {
                    // For a retreat the candidate is moved 96 down and 96 back in z; the
                    // correction further down undoes this when the candidate came from the first
                    // list.
                    targetPosition += 96f * (Vector3.down + Vector3.back);
                }
                //Fix Spawns in Wall Holes
                Vector3Int positionData = LevelGenerator.Instance.Map.WorldPositionToDataPosition(targetPosition);
                // Nudges the spot 16 units away from inaccessible left or right neighbours. The
                // check below takes precedence over the height-edge checks, which only run when
                // the tile below is accessible.
                if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.left).IsInaccessible() || LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.left).IsCustomInaccessible)
                {
                    targetPosition += 16f * Vector3.right;
                }
                if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.right).IsInaccessible() || LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.right).IsCustomInaccessible)
                {
                    targetPosition += 16f * Vector3.left;
                }
                if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.down).IsInaccessible() || LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.down).IsCustomInaccessible)
                {
                    targetPosition += 16f * Vector3.up;
                }
                //Prevent Spawns on Height Walls
                else if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData).IsHeight() && LevelGenerator.Instance.Map.GetCluster(positionData).EdgePositions.Contains(positionData)
                   || LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.down).IsHeight() && LevelGenerator.Instance.Map.GetCluster(positionData + Vector3Int.down).EdgePositions.Contains(positionData + Vector3Int.down))
                {
                    targetPosition += 16f * Vector3.up;
                    //Prevent Spawns in Height corners (outside)
                    if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.left).IsHeight() && LevelGenerator.Instance.Map.GetCluster(positionData + Vector3Int.left).EdgePositions.Contains(positionData + Vector3Int.left) &&
                        !LevelGenerator.Instance.Map.GetCluster(positionData + Vector3Int.right + Vector3Int.up).EdgePositions.Contains(positionData + Vector3Int.right + Vector3Int.up))
                    {
                        targetPosition += 16f * Vector3.right;
                    }
                    if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(positionData + Vector3Int.right).IsHeight() && LevelGenerator.Instance.Map.GetCluster(positionData + Vector3Int.right).EdgePositions.Contains(positionData + Vector3Int.right) &&
                        !LevelGenerator.Instance.Map.GetCluster(positionData + Vector3Int.left + Vector3Int.up).EdgePositions.Contains(positionData + Vector3Int.left + Vector3Int.up))
                    {
                        targetPosition += 16f * Vector3.left;
                    }
                }
                //Correct case that spawns at the first world position, but is retreat + a retreat position exists
                if (poi.transform.position.z > 0f && !possibleTargetPositionsRetreat.Contains(possibleTargetPositions[0]))
                {
                    //I know, weird, but its actually perfectly correct, because the spawn position is the Cluster Seam
                    targetPosition += 96f * (Vector3.up + Vector3.forward);
                }
            }
            else
            {
                // Widens the search by 5 per retry: 3 becomes 8 then 13, and 5 becomes 10 then 15.
                // The retry stops once the radius exceeds 10, and the POI's own position is then
                // used.
                if (radius <= 10)
                {
                    TeleportToPOI(radius + 5);
                    return;
                }
            }
        }
        else if (isMonsterInCenter && !poi.GetComponent<MonsterGroup>().EncounterDefeated)
        {
            // Lands on the first connected position of the exit area; on height, it moves (16,16)
            // and 96 forward in z.
            targetPosition = LevelGenerator.Instance.Map.DataPositionToWorldPosition(LevelGenerator.Instance.Map.ExitArea.GetConnectedPositions()[0]);
            if (LevelGenerator.Instance.Map.GetPositionDataViaDataPosition(LevelGenerator.Instance.Map.ExitArea.GetConnectedPositions()[0]).IsHeight(true))
            {
                targetPosition += new Vector3(16f, 16f);
                targetPosition += 96 * Vector3.forward;
            }
        }
        else
        {
            //Test if the retreat position is valid. If not: Set the tile "up" (from the viewport) of the retreat, so it doesnt spawn the player in the air while overlapping collision.
            if (targetPosition.z > 0)
            {
                if (LevelGenerator.Instance.Map.TryGetPositionDataViaWorldPosition(targetPosition + (96 * Vector3Int.down), out var posData))
                {
                    if (posData.IsInaccessible() || (!posData.IsHeight() && posData.IsHeight(true)))
                    {
                        targetPosition += 32f * Vector3.up;
                    }
                }
            }
        }
        //Ensure that the tile further down for every position is accessible, to fix POI spawns in the air
        if (LevelGenerator.Instance.Map.TryGetPositionDataViaWorldPosition(targetPosition + 32f * Vector3.down, out var posDataDown) && posDataDown.IsInaccessible())
        {
            targetPosition += 16f * Vector3.up;
        }
        PlayerMovementController.Instance.TeleportToPOI(targetPosition);
    }

    /// <summary>
    /// Moves the focus, glides the view to it and places the selector on it.
    /// </summary>
    private void SelectClosestTarget(List<GameObject> icons, Vector2 direction = new Vector2())
    {
        focusedTarget = GetClosestTarget(icons, direction);
        FocusNavigationOnMapPosition(focusedTarget.transform.localPosition);
        TeleportSelector.transform.localPosition = focusedTarget.transform.localPosition;
    }

    /// <summary>
    /// Rates each icon as round(distance from view centre / 10) + round(angle off direction / 5).
    /// An icon 40 away at 30° scores 4+6 = 10, and one 80 away at 0° scores 8 and wins. Ties go to
    /// the smaller exact distance. Callers pass non-empty lists.
    /// </summary>
    private GameObject GetClosestTarget(List<GameObject> icons, Vector2 direction = new Vector2())
    {
        // The view centre in map units is (320,180) minus the Navigation offset, the inverse of
        // FocusNavigationOnMapPosition.
        Vector3 mapCenter = new Vector3(320f - Navigation.transform.localPosition.x, 180f - Navigation.transform.localPosition.y, Navigation.transform.localPosition.z);
        GameObject closestTargetIcon = icons[0];
        float angleRatingFactor = 5;
        float distanceRatingFactor = 10;
        Dictionary<GameObject, float> ratedIcons = new Dictionary<GameObject, float>();
        for (int i = 0; i < icons.Count; i++)
        {
            float rating = 0;
            Vector3 currentIconCenter = icons[i].transform.localPosition;
            rating = Mathf.RoundToInt(Vector2.Distance(mapCenter, currentIconCenter) / distanceRatingFactor);
            if (direction.magnitude > 0)
            {
                int angleRating = Mathf.RoundToInt(Vector2.Angle(direction, (currentIconCenter - mapCenter)) / angleRatingFactor);
                rating += angleRating;
            }
            ratedIcons.Add(icons[i], rating);
        }
        float bestRating = ratedIcons.Values.Min();
        List<GameObject> bestIcons = new List<GameObject>(ratedIcons.Keys.Where(x => ratedIcons[x] == bestRating));
        if (bestIcons.Count == 1)
        {
            return bestIcons[0];
        }
        else if (bestIcons.Count > 1)
        {
            Dictionary<float, GameObject> candidates = new Dictionary<float, GameObject>();
            for (int i = 0; i < bestIcons.Count; i++)
            {
                float distance = Vector2.Distance(mapCenter, bestIcons[i].transform.localPosition);
                // Icons with equal exact distance keep the first one found.
                if (!candidates.ContainsKey(distance))
                {
                    candidates.Add(distance, bestIcons[i]);
                }
            }
            return candidates[candidates.Keys.Min()];
        }
        return closestTargetIcon;
    }

    /// <summary>
    /// An immediate focus sets the offset at once. Otherwise any running glide is stopped before a
    /// new one starts, so two glides never fight.
    /// </summary>
    private void FocusNavigationOnMapPosition(Vector3 position, bool isImmediate = false)
    {
        if (isImmediate)
        {
            // Placing Navigation at (320,180) minus a map point centres that point; z is kept.
            Navigation.transform.localPosition = new Vector3(320f - position.x, 180f - position.y, Navigation.transform.localPosition.z);
        }
        else
        {
            if (TargetMovementCoroutine != null)
            {
                StopCoroutine(TargetMovementCoroutine);
            }
            TargetMovementCoroutine = StartCoroutine(MoveNavigationToMapTarget(position));
        }
    }

    /// <summary>
    /// Moves a fixed transitionSpeed step each frame along the start-to-end line, then snaps. With
    /// distance 10 and speed 3 it passes 7, 4 and 1, then snaps on the third frame.
    /// </summary>
    private IEnumerator MoveNavigationToMapTarget(Vector3 endPosition)
    {
        Vector3 startPosition = Navigation.transform.localPosition;
        endPosition = new Vector3(320f - endPosition.x, 180f - endPosition.y, startPosition.z);
        Vector3 direction = (endPosition - startPosition).normalized * transitionSpeed;

        float currentDistance = Vector3.Distance(startPosition, endPosition);

        while (currentDistance > transitionSpeed)
        {
            Navigation.transform.localPosition += direction;
            currentDistance = Vector3.Distance(Navigation.transform.localPosition, endPosition);
            yield return null;
        }
        Navigation.transform.localPosition = endPosition;
    }

    /// <summary>
    /// Leaves selection mode and clears the focus, so the next Confirm starts a fresh selection.
    /// </summary>
    private void CancelSelectTarget()
    {
        isSelectionTeleportTarget = false;
        Teleport.SetActive(false);
        TeleportSelector.SetActive(false);
        focusedTarget = null;
    }
    #endregion
}
