/*
 * Builds and keeps a fog-of-war minimap for a generated level: a mask texture whose red channel
 * records how far each map cell has been revealed, two tile-rendered textures of the walkable
 * layout, and sprite icons for points of interest. GenerateMinimap must run first. It reads the
 * level bounds, fills the cell sets, places icons, bakes the textures and publishes them as global
 * shader values and to the UI controller. After that, Update recentres the map on the player on
 * each moving frame, refreshes icon visibility and the direction indicator, and brightens cells
 * around the player whenever a new cell is entered. Public methods let other code add drop and
 * portal icons, mark icons spent, reveal secret rooms or the whole map, and visited cells are
 * written to and replayed from save data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Minimap : MonoBehaviour, ISaveFileLate
{
    [Header("Settings")]
    public int tileSize = 3;
    /// <summary>
    /// Reveal radius in cells around the player. GetVisiblePositions uses it as a Euclidean disc,
    /// and UpdateMap uses it to fade the brightness increment to zero at the edge.
    /// </summary>
    public int viewfieldRadius = 8;
    /// <summary>
    /// World-space distance from Indicator beyond which a minimap icon is hidden, even if the
    /// player is in its area.
    /// </summary>
    public float IconMaxDistance;
    /// <summary>
    /// Only the red channel of AccessibleColor and BorderColor is read. It is the ceiling the mask
    /// texture's red value can reach for walkable cells and border cells.
    /// </summary>
    public Color AccessibleColor;
    public Color BorderColor;

    [Header("References")]
    public Transform Indicator;
    public SpriteRenderer IndicatorSprite;

    public SpriteRenderer MapRenderer;

    public GameObject MinimapPOI;

    public Sprite IconMonsterAltar;
    public Sprite IconMonsterShrineSpent;
    public Sprite IconNPC;
    public Sprite IconNPCSpent;
    public Sprite IconEvent;
    public Sprite IconEventSpent;
    public Sprite IconMerchant;
    public Sprite IconAetherSpring;
    public Sprite IconAetherSpringSpent;
    public Sprite IconEquipmentDropFull;
    public Sprite IconEquipmentDropEmpty;
    public Sprite IconLastEncounter;
    public Sprite IconChampion;

    public Tilemap MinimapTilemap;
    public Tilemap MapTilemap;
    public TileBase MinimapTile;
    public TileBase MapTile;

    [Header("Player Indicator")]
    public Sprite IndicatorUp;
    public Sprite IndicatorUpDiagonal;
    public Sprite IndicatorHorizontal;
    public Sprite IndicatorDownDiagonal;
    public Sprite IndicatorDown;

    [Header("Test")]
    public SpriteRenderer mapTest;

    public static Minimap Instance { get; private set; }

    /// <summary>
    /// Gates Update, DisableInteractableIcon and RemoveInteractableIcon. It is set once
    /// GenerateMinimap runs and is never cleared here.
    /// </summary>
    bool hasGeneratedMinimap = false;
    /// <summary>
    /// Fog mask: one opaque pixel block per cell, starting black, with the red value raised as
    /// cells are revealed.
    /// </summary>
    private Texture2D texture;

    /// <summary>
    /// Cell counts are derived from the largest minus the smallest data position, without adding
    /// one.
    /// </summary>
    int width;
    int height;

    /// <summary>
    /// Corners in map data coordinates. bottomLeftPosition is the origin subtracted to turn data
    /// positions into minimap cell positions.
    /// </summary>
    Vector3Int bottomLeftPosition;
    Vector3Int topRightPosition;

    /// <summary>
    /// All four sets hold minimap cell positions (offset by bottomLeftPosition), not texture
    /// pixels; multiply by tileSize to get the pixel block.
    /// </summary>
    HashSet<Vector3Int> mapPositions;
    HashSet<Vector3Int> borderPositions;
    /// <summary>
    /// Cells the player has stood in. HashSet.Add returns false for a repeat, and that is what
    /// stops a cell from brightening its surroundings twice.
    /// </summary>
    HashSet<Vector3Int> visitedPositions;
    /// <summary>
    /// Accessible secret-room cells, kept out of mapPositions until AddSecretRoomPositions merges
    /// them.
    /// </summary>
    HashSet<Vector3Int> secretRoomPositions;

    GeneratedMap map;

    private Transform playerTransform;
    /// <summary>
    /// Player's current minimap cell. CheckForUpdateRequired and the save replay write it, and
    /// UpdateMap reads it as the reveal centre.
    /// </summary>
    private Vector3Int playerDataPosition;

    /// <summary>
    /// Links a level object to its minimap sprite and its copy on the full map menu. Interactable
    /// is the key used for lookups when an icon is spent or removed, and its position is what the
    /// player-area check tests.
    /// </summary>
    private class Icon
    {
        public GameObject Interactable;
        public GameObject MinimapIcon;
        public GameObject MapIcon;
        public MonsterGroup MonsterGroup;
        public ExplorationMapUIMenu.InteractableType InteractableType;

        public Icon(GameObject interactable, GameObject minimapIcon, GameObject mapIcon, ExplorationMapUIMenu.InteractableType interactableType, MonsterGroup monsterGroup = null)
        {
            Interactable = interactable;
            MinimapIcon = minimapIcon;
            MapIcon = mapIcon;
            InteractableType = interactableType;
            MonsterGroup = monsterGroup;
        }
    }

    /// <summary>
    /// Can be used for not yet known objects in the data positions
    /// </summary>
    private class DecorIcon
    {
        public GameObject OverworldObject;
        public GameObject PositionObject;
        public Sprite MinimapSprite;
        public Sprite MapSprite;

        public GameObject MinimapObject;
        public GameObject MapObject;

        public DecorIcon(GameObject overworldObject, GameObject positionObject, Sprite minimapSprite, Sprite mapSprite)
        {
            OverworldObject = overworldObject;
            PositionObject = positionObject;
            MinimapSprite = minimapSprite;
            MapSprite = mapSprite;
        }
    }

    /// <summary>
    /// Every icon shown on the minimap. CreateEmptyMap replaces it with a new list, so icons must
    /// only be added after that.
    /// </summary>
    private List<Icon> allPlacedIcons;

    /// <summary>
    /// Holds the first minimap icon created for each monster group by AddEquipmentDrop.
    /// RemoveEquipmentDrop only acts on groups present here.
    /// </summary>
    Dictionary<MonsterGroup, GameObject> equipmentDropIcons = new Dictionary<MonsterGroup, GameObject>();
    /// <summary>
    /// Filled through AddDecorIcon, possibly before a minimap exists. PlaceDecorIcons creates their
    /// sprites during generation.
    /// </summary>
    List<DecorIcon> decorIcons = new List<DecorIcon>();

    private void Awake()
    {
        // Keeps one instance: a later copy destroys its whole GameObject, leaving the first as
        // Instance.
        if (Instance != null && Instance != this)
            Destroy(this.gameObject);
        else
            Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Registers for the late save and load callbacks. OnDestroy removes the registration
        // again.
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing runs before GenerateMinimap, because the cell sets, icon list and texture are
        // created there.
        if (hasGeneratedMinimap)
        {
            bool playerMoving = PlayerMovementController.Instance.CanMove && PlayerMovementController.Instance.MovementDirection.magnitude > 0;
            // Dashing, falling or teleporting also counts, even with no movement direction.
            bool playerTeleporting = PlayerMovementController.Instance.IsDashing || PlayerMovementController.Instance.IsFalling || PlayerMovementController.Instance.IsTeleporting;
            if (playerMoving || playerTeleporting)
            {
                allPlacedIcons.ForEach(x => CheckIconForDisplay(x));

                UpdateIndicator();

                // The map is recentred every time, but the fog is only repainted when the player
                // has entered a cell not visited before.
                if (CheckForUpdateRequired())
                {
                    UpdateMap();
                }
            }
        }
    }

    /// <summary>
    /// Order matters here. CreateEmptyMap must come before icon placement, because it destroys old
    /// minimap icons and replaces allPlacedIcons. CheckForUpdateRequired must come before
    /// UpdateMap, so that playerDataPosition is the player's cell and that cell is recorded as
    /// visited.
    /// </summary>
    public void GenerateMinimap()
    {
        // Clears the full map menu before the placement calls below add new icons to it.
        ExplorationMapUIMenu.Instance.Reset();

        playerTransform = PlayerMovementController.Instance.gameObject.transform;

        hasGeneratedMinimap = true;
        map = LevelGenerator.Instance.Map;
        bottomLeftPosition = map.GetSmallestDataPosition();
        topRightPosition = map.GetLargestDataPosition();

        // Example: smallest (-10,-4) and largest (30,26) give width 40 and height 30, so with
        // tileSize 3 the mask is 120 by 90 pixels.
        width = topRightPosition.x - bottomLeftPosition.x;
        height = topRightPosition.y - bottomLeftPosition.y;

        // Shaders receive the map's data-space origin and its size in cells.
        Shader.SetGlobalVector(CustomShaderReferences.MinimapBounds, new Vector4(bottomLeftPosition.x, bottomLeftPosition.y, width, height));

        texture = new Texture2D(tileSize * width, tileSize * height);
        mapPositions = new HashSet<Vector3Int>();
        borderPositions = new HashSet<Vector3Int>();
        visitedPositions = new HashSet<Vector3Int>();
        secretRoomPositions = new HashSet<Vector3Int>();

        CreateEmptyMap();

        DetermineInteractiblePositions();
        PlaceDecorIcons();

        CheckForUpdateRequired();
        UpdateMap();
        allPlacedIcons.ForEach(x => CheckIconForDisplay(x));

        MinimapTilemap.ClearAllTiles();
        MapTilemap.ClearAllTiles();

        // Only mapPositions are tiled, so secret rooms stay absent from both tile textures until
        // AddSecretRoomPositions.
        foreach (var tile in mapPositions)
        {
            MinimapTilemap.SetTile(tile, MinimapTile);
            MapTilemap.SetTile(tile, MapTile);
        }

        MinimapTilemap.RefreshAllTiles();
        MapTilemap.RefreshAllTiles();

        // Each tilemap is baked into a texture with the same pixel size as the mask, cell for
        // cell.
        Texture2D minimapTexture = CreateTexture(MinimapTilemap, width, height);
        Texture2D mapTexture = CreateTexture(MapTilemap, width, height);

        Shader.SetGlobalTexture(CustomShaderReferences.MinimapDisplayTexture, minimapTexture);//minimap icons
        Shader.SetGlobalTexture(CustomShaderReferences.MinimapMaskTexture, texture);

        UIController.Instance.SetMapTextures(mapTexture, minimapTexture, texture, width, height);
    }

    /// <summary>
    /// Destroys the placed sprites of every decor icon on both maps and forgets all registrations.
    /// A later generation places no decor icons until new ones are added.
    /// </summary>
    public void ResetDecorIcons()
    {
        decorIcons.ForEach(x => Destroy(x.MapObject));

        decorIcons.ForEach(x => Destroy(x.MinimapObject));

        decorIcons = new List<DecorIcon>();
    }

    /// <summary>
    /// Adds a full-drop icon for a monster group's loot, unless an icon already references that
    /// group.
    /// </summary>
    public void AddEquipmentDrop(Vector3 worldPosition, MonsterGroup group)
    {
        if (group != null && allPlacedIcons.Where(x => x.MonsterGroup == group).Count() > 0)
            return;

        Vector3Int objectPosition = WorldPositionToMinimapPixelPosition(worldPosition);
        var icon = PlaceInteractableIcon(objectPosition, IconEquipmentDropFull);
        // TryAdd keeps the first icon if the group is already a key.
        if (group != null)
            equipmentDropIcons.TryAdd(group, icon);

        GameObject mapIconCopy = ExplorationMapUIMenu.Instance.AddInteractable(icon, group.gameObject, ExplorationMapUIMenu.InteractableType.EquipmentDrop, true);

        allPlacedIcons.Add(new Icon(group.gameObject, icon, mapIconCopy, ExplorationMapUIMenu.InteractableType.EquipmentDrop, group));
    }

    /// <summary>
    /// Variant for loot not tied to a monster group. It does no duplicate check and makes no entry
    /// in equipmentDropIcons, so RemoveEquipmentDrop cannot reach it. DisableInteractableIcon with
    /// the same interactable switches it to the empty sprite.
    /// </summary>
    public void AddEquipmentDrop(Vector3 worldPosition, GameObject interactable)
    {
        Vector3Int objectPosition = WorldPositionToMinimapPixelPosition(worldPosition);
        var icon = PlaceInteractableIcon(objectPosition, IconEquipmentDropFull);

        GameObject mapIconCopy = ExplorationMapUIMenu.Instance.AddInteractable(icon, interactable, ExplorationMapUIMenu.InteractableType.EquipmentDrop, true);

        allPlacedIcons.Add(new Icon(interactable, icon, mapIconCopy, ExplorationMapUIMenu.InteractableType.EquipmentDrop));
    }

    /// <summary>
    /// Places the last-encounter icon and passes the portal's data position to the map menu.
    /// </summary>
    public void AddPortalInteractable(Vector3 worldPosition, GameObject gameObject)
    {
        Vector3Int objectPosition = WorldPositionToMinimapPixelPosition(worldPosition);

        var type = ExplorationMapUIMenu.InteractableType.LastEncounter;
        var icon = IconLastEncounter;

        var minimapIcon = PlaceInteractableIcon(objectPosition, icon);

        GameObject mapIconCopy = ExplorationMapUIMenu.Instance.AddInteractable(minimapIcon, gameObject, type, true, true, map.WorldPositionToDataPosition(worldPosition, false));

        // The minimap icon itself is stored as Interactable. The player-area check therefore uses
        // the icon's own position, and DisableInteractableIcon or RemoveInteractableIcon match
        // this entry only when given the icon object.
        allPlacedIcons.Add(new Icon(minimapIcon, minimapIcon, mapIconCopy, ExplorationMapUIMenu.InteractableType.LastEncounter));
    }

    /// <summary>
    /// A null group removes the first generated epic loot icon entirely. A known group has its icon
    /// switched to the empty sprite instead.
    /// </summary>
    public void RemoveEquipmentDrop(MonsterGroup group)
    {
        if (group == null)
        {
            var level = allPlacedIcons.Where(x => x.InteractableType == ExplorationMapUIMenu.InteractableType.GeneratedEpicLootDrop).ToList();
            if (level.Count == 0)
            {
                Debug.LogError("Minimap Issue: Couldn't remove epic loot drop icon");
                return;
            }

            var iconToDestroy = level.First();

            var minimapIconToDestroy = iconToDestroy.MinimapIcon;
            // RemoveInteractableIcon drops every entry with that interactable from the list and
            // the map menu, but it leaves the minimap sprite. The sprite is destroyed here from
            // the reference taken beforehand.
            RemoveInteractableIcon(iconToDestroy.Interactable);
            Destroy(minimapIconToDestroy);
            return;
        }

        if (equipmentDropIcons.ContainsKey(group))
        {
            DisableInteractableIcon(group.gameObject);
        }
    }

    /// <summary>
    /// Creates icons for generated props in a fixed order: shrines, the merchant, only the first
    /// aether spring, NPC events, small events and epic loot drops.
    /// </summary>
    private void DetermineInteractiblePositions()
    {
        var props = LevelGenerator.Instance.PropGenerator;
        for (int i = 0; i < props.GetMonsterShrine.Count; i++)
        {
            GameObject monsterShrine = props.GetMonsterShrine[i];
            // Shrines and epic loot drops are positioned by their first child, while the parent
            // stays the lookup key.
            AddIcon(monsterShrine, monsterShrine.transform.GetChild(0).gameObject, IconMonsterAltar, ExplorationMapUIMenu.InteractableType.MonsterShrine);
        }

        if (props.GetMerchant != null)
        {
            AddIcon(props.GetMerchant, props.GetMerchant, IconMerchant, ExplorationMapUIMenu.InteractableType.Merchant);
        }

        if (props.AetherSprings.Count > 0 && props.AetherSprings[0] != null)
        {
            var aetherSpring = props.AetherSprings[0];
            AddIcon(aetherSpring, aetherSpring, IconAetherSpring, ExplorationMapUIMenu.InteractableType.AetherSpring);
        }

        for (int i = 0; i < props.NPCEvents.Count; i++)
        {
            GameObject npcEvent = props.NPCEvents[i];
            AddIcon(npcEvent, npcEvent, IconNPC, ExplorationMapUIMenu.InteractableType.Event);
        }

        for (int i = 0; i < props.GeneratedSmallEvents.Count; i++)
        {
            GameObject toPlaceOnMap = props.GeneratedSmallEvents[i];
            // A small event with a custom map position uses that object as both position and
            // lookup key. DisableInteractableIcon makes the same substitution, so the two stay
            // matched.
            var customMapPosition = props.GeneratedSmallEvents[i].GetComponentInChildren<SmallEventDialogueEventManager>()?.CustomMapPosition;
            if (customMapPosition != null)
            {
                toPlaceOnMap = customMapPosition;
            }

            AddIcon(toPlaceOnMap, toPlaceOnMap, IconEvent, ExplorationMapUIMenu.InteractableType.Event);
        }

        for (int i = 0; i < props.GeneratedEpicLootDrop.Count; i++)
        {
            GameObject epicLootDrop = props.GeneratedEpicLootDrop[i].gameObject;
            AddIcon(epicLootDrop, epicLootDrop.transform.GetChild(0).gameObject, IconEquipmentDropFull, ExplorationMapUIMenu.InteractableType.GeneratedEpicLootDrop);
        }
    }

    /// <summary>
    /// Registration only. The sprite objects are created later in PlaceDecorIcon, during
    /// GenerateMinimap.
    /// </summary>
    public void AddDecorIcon(GameObject overworldObject, GameObject worldPositionGameObject, Sprite minimapSprite, Sprite mapSprite)
    {
        DecorIcon icon = new DecorIcon(overworldObject, worldPositionGameObject, minimapSprite, mapSprite);
        decorIcons.Add(icon);
    }

    /// <summary>
    /// Only the first matching registration is updated, and only its sprites already placed. Before
    /// generation the new sprites are not stored.
    /// </summary>
    public void UpdateDecorIcon(GameObject overworldObject, Sprite minimapIconUpdated, Sprite mapIconUpdated)
    {
        List<DecorIcon> decorIcons = new List<DecorIcon>(this.decorIcons.Where(x => x.OverworldObject == overworldObject));

        if (decorIcons.Count > 0)
        {
            DecorIcon decorIcon = decorIcons.First();

            if (decorIcon.MinimapObject != null)
            {
                decorIcon.MinimapObject.GetComponent<SpriteRenderer>().sprite = minimapIconUpdated;
            }

            if (decorIcon.MapObject != null)
            {
                decorIcon.MapObject.GetComponent<SpriteRenderer>().sprite = mapIconUpdated;
            }
        }
    }

    private void PlaceDecorIcons()
    {
        for (int i = 0; i < decorIcons.Count; i++)
        {
            PlaceDecorIcon(decorIcons[i]);
        }
    }

    private void PlaceDecorIcon(DecorIcon decorIcon)
    {
        Vector3Int objectPosition = WorldPositionToMinimapPixelPosition(decorIcon.PositionObject.transform.position);
        var icon = PlaceInteractableIcon(objectPosition, decorIcon.MinimapSprite);

        GameObject mapIconCopy = ExplorationMapUIMenu.Instance.PlaceDecorIcon(icon, decorIcon.PositionObject, decorIcon.MapSprite);

        decorIcon.MinimapObject = icon;
        decorIcon.MapObject = mapIconCopy;

        // Decor icons are typed Event, so DisableInteractableIcon on their overworld object
        // switches the minimap sprite to IconNPCSpent.
        allPlacedIcons.Add(new Icon(decorIcon.OverworldObject, icon, mapIconCopy, ExplorationMapUIMenu.InteractableType.Event));
    }

    private void AddIcon(GameObject interactableGO, GameObject worldPositionGameObject, Sprite iconSprite, ExplorationMapUIMenu.InteractableType interactableType)
    {
        Vector3Int objectPosition = WorldPositionToMinimapPixelPosition(worldPositionGameObject.transform.position);
        var icon = PlaceInteractableIcon(objectPosition, iconSprite);

        GameObject mapIconCopy = ExplorationMapUIMenu.Instance.AddInteractable(icon, worldPositionGameObject, interactableType, false, false, default(Vector3Int), false);

        allPlacedIcons.Add(new Icon(interactableGO, icon, mapIconCopy, interactableType));
    }

    /// <summary>
    /// Has no effect before generation or in rest site and tutorial scenes.
    /// </summary>
    public void DisableInteractableIcon(GameObject eventInteractable)
    {
        if (!hasGeneratedMinimap || SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite || SceneLoader.Instance.CurrentSceneType == ESceneType.Tutorial)
            return;

        var script = eventInteractable.GetComponent<SmallEventDialogueEventManager>();
        if (script != null && script.CustomMapPosition != null)
            eventInteractable = script.CustomMapPosition;

        // Every icon sharing the interactable is updated, not just the first.
        List<Icon> iconsToDisable = allPlacedIcons.Where(x => x.Interactable == eventInteractable).ToList();
        for (int i = 0; i < iconsToDisable.Count; i++)
        {
            var icon = iconsToDisable[i];

            // Chooses the spent sprite by type. Merchant, LastEncounter and Champion get
            // IconMerchant, IconLastEncounter and IconChampion. Any type not listed, such as
            // GeneratedEpicLootDrop, keeps its current sprite.
            Sprite newSprite = icon.InteractableType is ExplorationMapUIMenu.InteractableType.EquipmentDrop
                ? IconEquipmentDropEmpty
                : icon.InteractableType is ExplorationMapUIMenu.InteractableType.AetherSpring
                    ? IconAetherSpringSpent
                    : icon.InteractableType is ExplorationMapUIMenu.InteractableType.Merchant
                        ? IconMerchant
                        : icon.InteractableType is ExplorationMapUIMenu.InteractableType.MonsterShrine
                            ? IconMonsterShrineSpent
                            : icon.InteractableType is ExplorationMapUIMenu.InteractableType.Event
                                ? IconNPCSpent
                                : icon.InteractableType is ExplorationMapUIMenu.InteractableType.LastEncounter
                                    ? IconLastEncounter
                                    : icon.InteractableType is ExplorationMapUIMenu.InteractableType.Champion
                                        ? IconChampion
                                        : icon.MinimapIcon.GetComponent<SpriteRenderer>().sprite;

            icon.MinimapIcon.GetComponent<SpriteRenderer>().sprite = newSprite;

            // The menu updates the full map copy separately.
            ExplorationMapUIMenu.Instance.UpdateSpentIcon(icon.MapIcon, icon.InteractableType);
        }
    }

    /// <summary>
    /// Only removes list entries and map menu copies; the caller destroys the minimap sprite.
    /// </summary>
    private void RemoveInteractableIcon(GameObject eventInteractable)
    {
        if (!hasGeneratedMinimap || SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite || SceneLoader.Instance.CurrentSceneType == ESceneType.Tutorial)
            return;

        List<Icon> iconsToRemove = allPlacedIcons.Where(x => x.Interactable == eventInteractable).ToList();

        for (int i = 0; i < iconsToRemove.Count; i++)
        {
            var icon = iconsToRemove[i];

            ExplorationMapUIMenu.Instance.RemoveIcon(icon.MapIcon);

            allPlacedIcons.Remove(icon);
        }
    }


    private GameObject PlaceInteractableIcon(Vector3Int objectPosition, Sprite icon)
    {
        var iconPlaced = Instantiate(MinimapPOI, objectPosition, new Quaternion(), MapRenderer.gameObject.transform);
        // Example: with width 40, height 30, cell (25,10) and map scale 2, this is -1 times
        // (20-25, 15-10, -14), which places the icon at (5,-5,14) relative to the map. Note that
        // width / 2 is integer division.
        iconPlaced.transform.localPosition = (-.5f * MapRenderer.transform.localScale.x) * new Vector3(width / 2 - objectPosition.x, height / 2 - objectPosition.y, -14);
        iconPlaced.GetComponent<SpriteRenderer>().sprite = icon;

        return iconPlaced;
    }

    /// <summary>
    /// Resets the mask to opaque black and sorts accessible data positions into map cells or
    /// secret-room cells. It then records border cells and wraps the mask in the map sprite.
    /// </summary>
    private void CreateEmptyMap()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int xAdd = 0; xAdd < tileSize; xAdd++)
                {
                    for (int yAdd = 0; yAdd < tileSize; yAdd++)
                        texture.SetPixel(tileSize * x + xAdd, tileSize * y + yAdd, new Color(0, 0, 0, 1));
                }
            }
        }

        var dataPositions = map.GetAllDataPositions();
        foreach (Vector3Int dataPosition in dataPositions)
        {
            Vector3Int pixelPosition = DataPositionToMinimapPosition(dataPosition);

            // Cells that are missing, or flagged inaccessible in any of the three ways, are left
            // out of every set and never brighten.
            if (map.TryGetPositionDataViaDataPosition(dataPosition, out PositionData data) && !data.IsInaccessible() && !data.IsInaccessibleBiome() && !data.IsInaccessibleWater())
            {
                if (data.IsSecretRoomArea)
                {
                    secretRoomPositions.Add(pixelPosition);
                }
                else
                {
                    mapPositions.Add(pixelPosition);
                }
            }
        }

        var outerBorder = map.GetOuterBorderPositions();
        foreach (Vector3Int dataPosition in outerBorder)
        {
            Vector3Int pixelPosition = DataPositionToMinimapPosition(dataPosition);

            borderPositions.Add(pixelPosition);
        }

        texture.Apply();
        texture.filterMode = FilterMode.Point;

        // The sprite uses the whole mask with a centred pivot at 3 pixels per unit, so with
        // tileSize 3 one cell is one unit wide.
        var finalSprite = Sprite.Create(texture, new Rect(0, 0, tileSize * width, tileSize * height), new Vector2(0.5f, 0.5f), 3f);
        MapRenderer.sprite = finalSprite;

        // Old minimap sprites are destroyed before the list is replaced, so a regeneration leaves
        // no stale icons.
        if (allPlacedIcons != null)
            allPlacedIcons.ForEach(x => Destroy(x.MinimapIcon));

        allPlacedIcons = new List<Icon>();
    }

    /// <summary>
    /// Moves the map so the player's cell sits at the map centre, then reports whether that cell is
    /// newly visited. Returns false when there is no player.
    /// </summary>
    private bool CheckForUpdateRequired()
    {
        if (playerTransform == null)
            return false;

        Vector3 playerPosition = playerTransform.position;
        playerDataPosition = WorldPositionToMinimapPixelPosition(playerPosition);

        // Example: width 40, height 30, player cell (25,10) and scale 1 give (-5, 5, 0).
        MapRenderer.transform.localPosition = MapRenderer.transform.localScale.x * (new Vector3(width / 2 - playerDataPosition.x, height / 2 - playerDataPosition.y, 0));

        return visitedPositions.Add(playerDataPosition);
    }

    /// <summary>
    /// Brightens each walkable or border cell within the radius by 0.1 times (1 - distance /
    /// radius), capped by the colour's red value. Cells in neither set are skipped, so positions
    /// outside the map are never written.
    /// </summary>
    private void UpdateMap()
    {
        var positions = GetVisiblePositions(playerDataPosition);

        foreach (Vector3Int position in positions)
        {
            float d = Vector3Int.Distance(playerDataPosition, position);
            // Example with radius 8: the player's cell gains 0.1, a cell 4 away gains 0.05, and
            // one 8 away gains 0. Later visits nearby keep adding until the cap.
            float a = 1 - d / GetViewfieldRadius();
            float add = .1f * a;

            if (mapPositions.Contains(position))
            {
                // A cell in both sets is capped at the border colour.
                if (borderPositions.Contains(position))
                {
                    // Reads only the block's lower-left pixel. Every pixel of a block is always
                    // written with the same colour, so that pixel stands for the whole cell.
                    var col = texture.GetPixel(tileSize * position.x, tileSize * position.y).r;
                    for (int x = 0; x < tileSize; x++)
                    {
                        for (int y = 0; y < tileSize; y++)
                            texture.SetPixel(tileSize * position.x + x, tileSize * position.y + y, new Color(Mathf.Clamp(col + add, 0, BorderColor.r), 0, 0, 1));
                    }
                }
                else
                {
                    var col = texture.GetPixel(tileSize * position.x, tileSize * position.y).r;
                    for (int x = 0; x < tileSize; x++)
                    {
                        for (int y = 0; y < tileSize; y++)
                            texture.SetPixel(tileSize * position.x + x, tileSize * position.y + y, new Color(Mathf.Clamp(col + add, 0, AccessibleColor.r), 0, 0, 1));
                    }
                }
            }
            else if (borderPositions.Contains(position))
            {
                var col = texture.GetPixel(tileSize * position.x, tileSize * position.y).r;
                for (int x = 0; x < tileSize; x++)
                {
                    for (int y = 0; y < tileSize; y++)
                        texture.SetPixel(tileSize * position.x + x, tileSize * position.y + y, new Color(Mathf.Clamp(col + add, 0, BorderColor.r), 0, 0, 1));
                }
            }
        }

        texture.Apply();

        // Publishes the mask to shaders after Apply has uploaded the pixels.
        Shader.SetGlobalTexture(CustomShaderReferences.MinimapTexture, texture);
    }

    private int GetViewfieldRadius()
    {
        return viewfieldRadius;
    }

    /// <summary>
    /// Shows the minimap icon only if the player is in the interactable's area and the icon lies
    /// within IconMaxDistance of the Indicator; forceShow skips both tests. Showing also notifies
    /// the map menu, while hiding leaves the menu unchanged.
    /// </summary>
    private void CheckIconForDisplay(Icon icon, bool forceShow = false)
    {
        if (PlayerMovementController.Instance == null)
        {
            return;
        }

        bool isVisible = PlayerMovementController.Instance.IsPlayerInAreaOf(icon.Interactable.transform.position, true);
        float dist = Vector3.Distance(Indicator.position, icon.MinimapIcon.transform.position);

        if ((isVisible && dist <= IconMaxDistance) || forceShow)
        {
            icon.MinimapIcon.SetActive(true);

            ExplorationMapUIMenu.Instance.ShowInteractableIcon(icon.MinimapIcon);
        }
        else
        {
            icon.MinimapIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Same rule for a bare icon object, by distance alone.
    /// </summary>
    private void CheckIconForDisplay(GameObject icon, bool forceShow = false)
    {
        float dist = Vector3.Distance(Indicator.position, icon.transform.position);

        if (dist <= IconMaxDistance || forceShow)
        {
            icon.SetActive(true);

            ExplorationMapUIMenu.Instance.ShowInteractableIcon(icon);
        }
        else
        {
            icon.SetActive(false);
        }
    }

    /// <summary>
    /// Example: bottom-left (-10,-4) and data position (3,4) give cell (13,8); z is dropped.
    /// </summary>
    public Vector3Int DataPositionToMinimapPosition(Vector3Int dataPosition)
    {
        return new Vector3Int(dataPosition.x - bottomLeftPosition.x, dataPosition.y - bottomLeftPosition.y, 0);
    }

    /// <summary>
    /// Reveals secret rooms. It tiles them, rebakes and republishes both tile textures, then merges
    /// the cells into mapPositions so later fog updates and UncoverMap treat them as walkable.
    /// </summary>
    public void AddSecretRoomPositions()
    {
        foreach (var tile in secretRoomPositions)
        {
            MinimapTilemap.SetTile(tile, MinimapTile);
            MapTilemap.SetTile(tile, MapTile);
        }

        MinimapTilemap.RefreshAllTiles();
        MapTilemap.RefreshAllTiles();

        Texture2D minimapTexture = CreateTexture(MinimapTilemap, width, height);
        Texture2D mapTexture = CreateTexture(MapTilemap, width, height);

        Shader.SetGlobalTexture(CustomShaderReferences.MinimapDisplayTexture, minimapTexture);//minimap icons

        UIController.Instance.SetMapTextures(mapTexture, minimapTexture, texture, width, height);

        mapPositions.UnionWith(secretRoomPositions);
    }

    /// <summary>
    /// Converts a world position to a data position through the generated map, then offsets it to a
    /// minimap cell.
    /// </summary>
    private Vector3Int WorldPositionToMinimapPixelPosition(Vector3 worldPosition)
    {
        var dataPosition = map.WorldPositionToDataPosition(worldPosition, false);
        var pixelPosition = DataPositionToMinimapPosition(dataPosition);
        return pixelPosition;
    }

    /// <summary>
    /// Scans the square of side 2r+1 around the centre and keeps cells within Euclidean distance r,
    /// which gives a disc. With r 8, (8,0) is kept but (6,6), at about 8.49, is not.
    /// </summary>
    private HashSet<Vector3Int> GetVisiblePositions(Vector3Int centerPosition)
    {
        HashSet<Vector3Int> visiblePositions = new HashSet<Vector3Int>();
        for (int xAdd = -1 * GetViewfieldRadius(); xAdd <= GetViewfieldRadius(); xAdd++)
        {
            for (int yAdd = -1 * GetViewfieldRadius(); yAdd <= GetViewfieldRadius(); yAdd++)
            {
                Vector3Int position = new Vector3Int(xAdd, yAdd, 0) + centerPosition;

                var dist = Vector3Int.Distance(position, centerPosition);
                if (dist <= GetViewfieldRadius())
                {
                    visiblePositions.Add(position);
                }
            }
        }

        return visiblePositions;
    }

    /// <summary>
    /// Sets every border and walkable cell straight to its cap, visited or not. Secret rooms are
    /// included only after AddSecretRoomPositions. Icons are rechecked, but they still need to pass
    /// the player-area and distance tests.
    /// </summary>
    public void UncoverMap()
    {
        foreach (var borderPosition in borderPositions)
        {
            for (int x = 0; x < tileSize; x++)
            {
                for (int y = 0; y < tileSize; y++)
                    texture.SetPixel(tileSize * borderPosition.x + x, tileSize * borderPosition.y + y, new Color(BorderColor.r, 0, 0, 1));
            }
        }

        foreach (var mapPosition in mapPositions)
        {
            for (int x = 0; x < tileSize; x++)
            {
                for (int y = 0; y < tileSize; y++)
                    texture.SetPixel(tileSize * mapPosition.x + x, tileSize * mapPosition.y + y, new Color(AccessibleColor.r, 0, 0, 1));
            }
        }

        allPlacedIcons.ForEach(x => CheckIconForDisplay(x));

        texture.Apply();
    }

    /// <summary>
    /// The local texture shadows the mask field. It starts fully transparent. Then, for each
    /// occupied cell, it copies a tileSize square from the lower-left corner of that tile's sprite
    /// rectangle in its source texture; GetPixel needs that texture to be readable.
    /// </summary>
    Texture2D CreateTexture(Tilemap tilemap, int width, int height)
    {
        Texture2D texture = new Texture2D(tileSize * width, tileSize * height);

        for (int x = 0; x < tileSize * width; x++)
        {
            for (int y = 0; y < tileSize * height; y++)
            {
                for (int xAdd = 0; xAdd < tileSize; xAdd++)
                {
                    for (int yAdd = 0; yAdd < tileSize; yAdd++)
                        texture.SetPixel(x + xAdd, y + yAdd, new Color(0, 0, 0, 0));
                }
            }
        }

        var bounds = tilemap.cellBounds;

        for (int x = bounds.xMin; x < bounds.xMax; x++)
        {
            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                // Tilemap cells are minimap cell positions, so cell (x,y) fills the pixel block at
                // (tileSize*x, tileSize*y).
                Vector3Int localPosition = new Vector3Int(x, y);

                if (tilemap.GetTile(localPosition) == null)
                    continue;

                Sprite tileSprite = tilemap.GetSprite(localPosition);

                Texture2D tileTexture = tileSprite.texture;
                Vector2Int tilePosition = new Vector2Int((int)tileSprite.rect.position.x, (int)tileSprite.rect.position.y);

                for (int xAdd = 0; xAdd < tileSize; xAdd++)
                {
                    for (int yAdd = 0; yAdd < tileSize; yAdd++)
                        texture.SetPixel(tileSize * x + xAdd, tileSize * y + yAdd, tileTexture.GetPixel(xAdd + tilePosition.x, yAdd + tilePosition.y));
                }
            }
        }

        texture.Apply();

        return texture;
    }

    /// <summary>
    /// Picks one of five sprites in 45-degree bands and mirrors it for the other half.
    /// </summary>
    private void UpdateIndicator()
    {
        Vector2 direction = PlayerMovementController.Instance.MovementDirection;

        // Vector3.Angle is unsigned, from 0 to 180, so rightward movement is negated to get a
        // signed angle. A zero direction gives 0 and the up sprite.
        var angle = Vector3.Angle(Vector3.up, direction);
        if (direction.x > 0)
        {
            angle *= -1f;
        }

        // A negative angle (moving right) keeps normal scale; anything else flips x. Example:
        // direction (1,1) gives -45, the up-diagonal sprite with scale (1,1,1). Direction (-1,0)
        // gives 90, the horizontal sprite, flipped.
        Indicator.transform.localScale = angle < 0 ? new Vector3(1f, 1f, 1f) : new Vector3(-1f, 1f, 1f);

        // Determine the appropriate image based on the angle
        if (angle <= -157.5f)
        {
            IndicatorSprite.sprite = IndicatorDown;
        }
        else if (angle <= -112.5f)
        {
            IndicatorSprite.sprite = IndicatorDownDiagonal;
        }
        else if (angle <= -67.5f)
        {
            IndicatorSprite.sprite = IndicatorHorizontal;
        }
        else if (angle <= -22.5f)
        {
            IndicatorSprite.sprite = IndicatorUpDiagonal;
        }
        else if (angle <= 22.5f)
        {
            IndicatorSprite.sprite = IndicatorUp;
        }
        else if (angle <= 67.5f)
        {
            IndicatorSprite.sprite = IndicatorUpDiagonal;
        }
        else if (angle <= 112.5f)
        {
            IndicatorSprite.sprite = IndicatorHorizontal;
        }
        else if (angle <= 157.5f)
        {
            IndicatorSprite.sprite = IndicatorDownDiagonal;
        }
        else if (angle <= 180)
        {
            IndicatorSprite.sprite = IndicatorDown;
        }
    }

    public void LoadDataLate(GameData data)
    {
        // Replays the saved visited cells, but only in exploration and tutorial scenes.
        // GenerateMinimap must already have run, since this uses the cell sets, texture and icon
        // list.
        if (SceneLoader.Instance.CurrentSceneType != ESceneType.Exploration && SceneLoader.Instance.CurrentSceneType != ESceneType.Tutorial)
            return;

        Transform t = MapRenderer.transform;
        foreach (Vector3Int visitedPosition in data.MiniMap)
        {
            playerDataPosition = visitedPosition;
            visitedPositions.Add(visitedPosition);
            // Recentring for each saved cell moves the icons with the map, so the Indicator
            // distance in CheckIconForDisplay is measured as if the player stood there.
            t.localPosition = MapRenderer.transform.localScale.x * (new Vector3(width / 2 - playerDataPosition.x, height / 2 - playerDataPosition.y, 0));

            // The fog is rebuilt by the same accumulation as live play, in saved order.
            UpdateMap();

            allPlacedIcons.ForEach(x => CheckIconForDisplay(x));
        }

        // Finally recentres on the player's saved world position; that cell is not added to
        // visitedPositions.
        playerDataPosition = WorldPositionToMinimapPixelPosition(data.PlayerPosition);
        t.localPosition = MapRenderer.transform.localScale.x * (new Vector3(width / 2 - playerDataPosition.x, height / 2 - playerDataPosition.y, 0));

        allPlacedIcons.ForEach(x => CheckIconForDisplay(x));
    }

    public void SaveDataLate(GameData data)
    {
        // Skipped before generation, while visitedPositions is still null.
        if (visitedPositions != null)
            data.MiniMap = visitedPositions.ToList();
    }

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjectsLate(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        // The cast selects the unsubscribe overload for late save objects.
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects((ISaveFileLate)this);
    }
}
