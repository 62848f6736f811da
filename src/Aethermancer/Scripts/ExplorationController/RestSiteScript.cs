/*
 * Sets up the rest-site scene from its hand-placed objects. Awake registers the static instance,
 * and only when the level generator has no map yet does it build a premade map from the saved
 * seed, give that map the scene's interactables and assign next-area map bubbles to the exits.
 * Start applies the biome's lighting, fog, water, post-processing and wind settings and shows the
 * player again. One second later it checks whether this is the run's final area. If so, two
 * chained popups raise the unlocked difficulty and load Pilgrims Rest; if not, the player is
 * unlocked and the follower is activated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class RestSiteScript : MonoBehaviour
{
    /// <summary>
    /// Set on every Awake with no check, so the most recently awoken rest site wins.
    /// </summary>
    public static RestSiteScript Instance;

    public Interactable MerchantInteractable;
    public Interactable MonsterShrine;

    /// <summary>
    /// Each exit gets a different randomly chosen bubble in AssignMapBubbles, and any exit left
    /// over once the bubbles run out is deactivated.
    /// </summary>
    [SerializeField] List<ExitInteractable> ExitInteractables;
    public List<Interactable> BasicInteractables = new List<Interactable>();
    public List<Interactable> ChestInteractables = new List<Interactable>();
    public List<Interactable> MonsterGroupInteractables = new List<Interactable>();
    public List<Interactable> SmallEventInteractables = new List<Interactable>();
    public List<Interactable> DialogueInteractables = new List<Interactable>();
    public List<Interactable> AetherSpringInteractables = new List<Interactable>();

    public TilemapLevelBiome BiomeData;
    [SerializeField] Transform environmentContainer;

    private void Awake()
    {
        Instance = this;

        // An existing map skips everything below: generation, the list hand-off, merchant
        // initialization and bubble assignment.
        if (LevelGenerator.Instance.Map != null)
            return;

        int seed = SaveFileManager.instance.GetSeed();
        LevelGenerator.Instance.GeneratePremadeMap(seed);

        // Gives the freshly generated map the scene's own interactables in place of generated
        // ones.
        LevelGenerator.Instance.Map.BasicInteractables = BasicInteractables;
        LevelGenerator.Instance.Map.SmallEventInteractables = SmallEventInteractables;
        LevelGenerator.Instance.Map.AetherSpringInteractables = AetherSpringInteractables;
        LevelGenerator.Instance.Map.ChestInteractables = ChestInteractables;
        LevelGenerator.Instance.Map.DialogueInteractables = DialogueInteractables;
        LevelGenerator.Instance.Map.MonsterGroupInteractables = MonsterGroupInteractables;
        LevelGenerator.Instance.Map.MonsterShrine = MonsterShrine;
        // The cast on the following line throws InvalidCastException if the assigned interactable
        // is not a MerchantInteractable.
        LevelGenerator.Instance.Map.MerchantInteractable = MerchantInteractable;
        ((MerchantInteractable)MerchantInteractable).Initialize();

        // Runs last because it needs the generated map and the current area to pick the next
        // area's bubbles.
        AssignMapBubbles();
    }

    private void Start()
    {
        // Start runs after every Awake in the scene, so Instance and the map are already in place
        // here.
        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InExploration);

        SetupSprites();

        GameController.Instance.ExplorationLighting.SetBaseSettings(new SunLightSettings(BiomeData.SunColor, BiomeData.SunIntensity));

        PlayerLightController.Instance?.SetLightSettings(BiomeData);
        FogController.Instance?.SetBaseSettingsPlayer(new FogSettings(BiomeData.PlayerFogColor, BiomeData.PlayerFogHeight, BiomeData.PlayerFogThickness, BiomeData.PlayerFogScale, BiomeData.PlayerFogClearRadius, BiomeData.PlayerFogSpeed));
        FogController.Instance?.SetBaseSettingsTerrain(new FogSettings(BiomeData.TerrainFogColor, BiomeData.TerrainFogHeight, BiomeData.TerrainFogThickness, BiomeData.TerrainFogScale, BiomeData.TerrainFogClearRadius, BiomeData.TerrainFogSpeed));
        LevelGenerator.Instance.GroundShadowTilemap.color = BiomeData.TerrainShadowColor;

        // Writing into sharedMaterial changes the material that every renderer using it shares,
        // not a per-renderer copy.
        BiomeData.GroundTilemapWater.ApplyTo(LevelGenerator.Instance.GroundTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
        BiomeData.FenceTilemapWater.ApplyTo(LevelGenerator.Instance.OuterWallEdgecaseTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
        BiomeData.FenceTilemapWater.ApplyTo(LevelGenerator.Instance.HeightFenceTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
        BiomeData.VignetteSettingsExploration.ApplyTo(PostProcessingController.Instance.CustomVignetteMaterial);
        BiomeData.GodRaySettingsExploration.ApplyTo(PostProcessingController.Instance.GodRayMaterial);

        ConstantWindController.Instance.SetWindSettings(BiomeData);

        PostProcessingController.Instance?.SetBaseProfile(BiomeData.PostProcessingProfile);

        // Parenting to the player's movement transform makes the optional background follow the
        // player.
        if(BiomeData.PlayerBackground != null)
            Instantiate(BiomeData.PlayerBackground, PlayerMovementController.Instance.transform);

        PlayerController.Instance.AppearAfterCombat();

        // EnteredRestSite runs after a one-second delay.
        Timer.StartTimer(gameObject, 1f, EnteredRestSite);
    }

    private void EnteredRestSite()
    {
        // The run ends only when the current area equals the last entry of AreaOrder. For an order
        // of A, B, C, only C shows the finish popup.
        var currentArea = ExplorationController.Instance.CurrentArea;
        var areas = SceneLoader.Instance.AreaOrder;

        // if player is in the last run area
        if (currentArea == areas[areas.Count - 1])
        {
            PopupController.Instance.Open(Loca.TEXT("Rest Site"), Loca.TEXT("Congratulations\nRun finished successfully!"), ReturnToPilgrimsRestMessage);
        }
        else
        {
            // Releases the player, who is otherwise held in place when the run continues.
            PlayerMovementController.Instance.LockPlayer(false);
            PlayerFollower.Instance.ActivateFollower();
        }
    }

    private void ReturnToPilgrimsRestMessage()
    {
        // The unlocked difficulty can only rise. With UnlockedDifficulty 2 and Difficulty 2 it
        // becomes max(2, 3) = 3, while finishing on Difficulty 0 leaves it at 2.
        ProgressManager.Instance.UnlockedDifficulty = Mathf.Max(ProgressManager.Instance.UnlockedDifficulty, (int)ExplorationController.Instance.Difficulty + 1);
        PopupController.Instance.Open(Loca.TEXT("Rest Site"), Loca.TEXT("Thanks for playing the alpha!\nYou'll return to Pilgrims Rest now and can start another run.\nMonsters keep their Worthiness progression from previous runs if you Rebirth them."), GoingBackToPilgrimsRest);
    }

    private void GoingBackToPilgrimsRest()
    {
        GameController.Instance.SceneLoader.LoadScenesAsync(SceneLoader.Instance.PilgrimsRest, ESceneType.PilgrimsRest, true, true);
    }

    private void SetupSprites()
    {
        // Passing true also collects sprites under inactive children, so objects enabled later
        // still get the custom depth setup.
        SpriteRenderer[] sprites = environmentContainer.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer item in sprites)
        {
            LightingUtility.SetupRendererForCustomDepth(item, true);
        }
    }

    private void AssignMapBubbles()
    {
        // Runs before the biome's bubbles are read.
        LevelGenerator.Instance.StabilizeGeneration(3);

        List<MapBubble> mapBubbles = GetNextMapBubbles();

        for (int i = 0; i < ExitInteractables.Count; i++)
        {
            if (mapBubbles.Count == 0)
            {
                ExitInteractables[i].gameObject.SetActive(false);
            }
            else
            {
                // Rounding Random.value times the last index favours middle entries. With 3
                // bubbles, index 0 comes for values below 0.5 scaled (about 25%), index 1 for
                // about 50% and index 2 for about 25%.
                int index = Mathf.RoundToInt(Random.value * (mapBubbles.Count - 1));
                ExitInteractables[i].SetMapBubble(mapBubbles[index]);
                // Removing the chosen bubble keeps two exits from sharing one.
                mapBubbles.RemoveAt(index);
            }

        }
    }

    private List<MapBubble> GetNextMapBubbles()
    {
        var nextArea = SceneLoader.Instance.GetNextArea(ExplorationController.Instance.CurrentArea);

        // Only bubbles in the First section are candidates. The copy into a new list lets
        // AssignMapBubbles remove entries without touching the biome's own collection.
        return new List<MapBubble>(LevelGenerator.Instance.GetLevelBiome(nextArea).MapBubbles.Where(x => x.BubbleSection == MapBubble.MapBubbleSection.First));
    }
}
