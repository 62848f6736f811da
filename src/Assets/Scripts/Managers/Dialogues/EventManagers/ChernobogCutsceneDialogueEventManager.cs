/*
 * Runs a two-stage void cutscene. On Start it places the void background at the player, pushes the
 * biome's lighting, fog, tilemap water, vignette, god-ray, wind and post-processing settings into
 * the scene controllers, and switches Wwise to cutscene audio. Dialogue events then drive it:
 * PlayAferFirstDialogue runs AfterFirstDialogue, which positions three lightning objects, fires
 * the first two with pauses and sounds, reveals the map and activates SecondDialogue.
 * PlayAfterSecondDialogue runs StartDemoSceneTransition once, which fires the transition lightning
 * and loads the demo scene. The static Instance and the base class's CurrentInteraction are shared
 * state, and Instance is reassigned from CurrentInteraction before the first coroutine reads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

#region CLAUDE_CONTEXT
// Assembly: Assembly-CSharp | Namespace: global | File: Assets/Scripts/Managers/Dialogues/EventManagers/ChernobogCutsceneDialogueEventManager.cs
// Declared types: class ChernobogCutsceneDialogueEventManager : DialogueEventManager
#endregion
public class ChernobogCutsceneDialogueEventManager : DialogueEventManager
{
    /// <summary>
    /// Set in Awake and overwritten in PlayAferFirstDialogue with CurrentInteraction. The
    /// coroutines read the lightning objects, SecondDialogue and some pause lengths through it
    /// rather than through this.
    /// </summary>
    public static ChernobogCutsceneDialogueEventManager Instance { get; private set; }

    [Header("References")]
    [SerializeField] private GameObject VoidBackground;
    /// <summary>
    /// AfterFirstDialogue moves each lightning to the player, links it to the vignette color and
    /// later shows it with SetActive(true). Each one needs a ColorTween component, because its
    /// GetComponent result is handed to the copier.
    /// </summary>
    [SerializeField] private GameObject FirstLightning;
    [SerializeField] private GameObject SecondLightning;
    [SerializeField] private GameObject TransitionLightning;
    /// <summary>
    /// Activated at the very end of AfterFirstDialogue to present the second dialogue.
    /// </summary>
    public GameObject SecondDialogue;

    [Header("Settings")]
    [SerializeField] private TilemapLevelBiome BiomeData;
    /// <summary>
    /// Pause lengths in seconds. DialogueToTransitionLightningPauseLength and
    /// DialogueToDemoScenePauseLength are both measured from the second dialogue closing. With
    /// values 1 and 3, the transition lightning fires 1 s after the close and the scene load starts
    /// 3 s after it.
    /// </summary>
    [SerializeField] private float DialogueToLightningPauseLength;
    [SerializeField] private float LightningToDialoguePauseLength;
    [SerializeField] private float BetweenLightningPauseLength;
    [SerializeField] private float DialogueToTransitionLightningPauseLength;
    [SerializeField] private float DialogueToDemoScenePauseLength;

    /// <summary>
    /// Set on CurrentInteraction by the first PlayAfterSecondDialogue call, so later calls return
    /// at once and the transition coroutine starts only once per object.
    /// </summary>
    public bool StartedTransition = false;

    /// <summary>
    /// If more than one of these objects exists, the last one to run Awake holds Instance until
    /// PlayAferFirstDialogue replaces it.
    /// </summary>
    public void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Reads PlayerMovementController.Instance and writes to many other singletons, so those must
    /// already exist when this Start runs. The background takes the player's x and y but keeps its
    /// own z.
    /// </summary>
    private void Start()
    {
        // move the void background to the player position
        Instance.VoidBackground.transform.position = new Vector3(PlayerMovementController.Instance.transform.position.x, PlayerMovementController.Instance.transform.position.y, Instance.VoidBackground.transform.position.z);

        // setup level
        if (BiomeData != null)
        {
            // sun lighting
            GameController.Instance.ExplorationLighting.SetBaseSettings(new SunLightSettings(BiomeData.SunColor, BiomeData.SunIntensity));

            // Player light
            PlayerLightController.Instance?.SetLightSettings(BiomeData);

            // Fog settings
            FogController.Instance?.SetBaseSettingsPlayer(new FogSettings(BiomeData.PlayerFogColor, BiomeData.PlayerFogHeight, BiomeData.PlayerFogThickness, BiomeData.PlayerFogScale, BiomeData.PlayerFogClearRadius, BiomeData.PlayerFogSpeed));
            FogController.Instance?.SetBaseSettingsTerrain(new FogSettings(BiomeData.TerrainFogColor, BiomeData.TerrainFogHeight, BiomeData.TerrainFogThickness, BiomeData.TerrainFogScale, BiomeData.TerrainFogClearRadius, BiomeData.TerrainFogSpeed));

            // Ground
            LevelGenerator.Instance.GroundShadowTilemap.color = BiomeData.TerrainShadowColor;
            // Water settings for ground shader
            BiomeData.GroundTilemapWater.ApplyTo(LevelGenerator.Instance.GroundTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
            // Both the outer wall edge-case tilemap and the height fence tilemap get the fence
            // water settings. Because sharedMaterial is written, the change reaches every renderer
            // that uses those material assets.
            BiomeData.FenceTilemapWater.ApplyTo(LevelGenerator.Instance.OuterWallEdgecaseTilemap.GetComponent<TilemapRenderer>().sharedMaterial);
            BiomeData.FenceTilemapWater.ApplyTo(LevelGenerator.Instance.HeightFenceTilemap.GetComponent<TilemapRenderer>().sharedMaterial);

            // Vignette Settings
            BiomeData.VignetteSettingsExploration.ApplyTo(PostProcessingController.Instance.CustomVignetteMaterial);
            // These are the same vignette and god-ray materials that the lightning copiers later
            // write _VignetteColor into.
            BiomeData.GodRaySettingsExploration.ApplyTo(PostProcessingController.Instance.GodRayMaterial);

            // Wind
            ConstantWindController.Instance.SetWindSettings(BiomeData);

            // Post Processing
            PostProcessingController.Instance?.SetBaseProfile(BiomeData.PostProcessingProfile, -1f);
        }

        // Start sounds
        SetupAudioForCutscene();
    }

    public void PlayAferFirstDialogue()
    {
        // Hides all exploration UI for the cutscene. StartDemoSceneTransition later sets it back
        // to ShowAll.
        UIController.Instance.SetExplorationUiState(UIController.CombatUIStates.DisableAll);

        //set the good ChernobogCutsceneDialogueEventManager. Because shadows often get in the way
        Instance = (ChernobogCutsceneDialogueEventManager)CurrentInteraction;

        // The coroutine is started on CurrentInteraction, so it lives on that object and stops if
        // that object is disabled or destroyed.
        CurrentInteraction.StartCoroutine(AfterFirstDialogue());
    }

    public void PlayAfterSecondDialogue()
    {
        // The flag is checked and set on CurrentInteraction, not on this, so repeated dialogue
        // events for the same interaction start only one transition.
        if (((ChernobogCutsceneDialogueEventManager)CurrentInteraction).StartedTransition) return;
        else ((ChernobogCutsceneDialogueEventManager)CurrentInteraction).StartedTransition = true;
        CurrentInteraction.StartCoroutine(StartDemoSceneTransition());
    }

    /// <summary>
    /// The unprefixed pause fields, DialogueToLightningPauseLength and BetweenLightningPauseLength,
    /// come from the object this method was called on. Instance.LightningToDialoguePauseLength
    /// comes from Instance.
    /// </summary>
    public IEnumerator AfterFirstDialogue()
    {

        // Move the lightnings
        Vector3 FinalPosition = new Vector3(PlayerMovementController.Instance.transform.position.x, PlayerMovementController.Instance.transform.position.y, Instance.FirstLightning.transform.position.z);
        
        // First Lightning
        Instance.FirstLightning.transform.position = FinalPosition;
        // The three blocks are identical. Each lightning gets a CopyColorTweenToMaterial that
        // copies its ColorTween to the vignette material's _VignetteColor. Because a component is
        // added on each call, running this twice gives each lightning a second copier.
        CopyColorTweenToMaterial CopyColorTweenToMaterial_firstlightning = Instance.FirstLightning.AddComponent<CopyColorTweenToMaterial>();
        CopyColorTweenToMaterial_firstlightning.Tween = Instance.FirstLightning.GetComponent<ColorTween>();
        CopyColorTweenToMaterial_firstlightning.TargetMaterial = PostProcessingController.Instance.CustomVignetteMaterial;
        CopyColorTweenToMaterial_firstlightning.ColorPropertyName = "_VignetteColor";

        // Second Lightning
        Instance.SecondLightning.transform.position = FinalPosition;
        CopyColorTweenToMaterial CopyColorTweenToMaterial_secondlightning = Instance.SecondLightning.AddComponent<CopyColorTweenToMaterial>();
        CopyColorTweenToMaterial_secondlightning.Tween = Instance.SecondLightning.GetComponent<ColorTween>();
        CopyColorTweenToMaterial_secondlightning.TargetMaterial = PostProcessingController.Instance.CustomVignetteMaterial;
        CopyColorTweenToMaterial_secondlightning.ColorPropertyName = "_VignetteColor";

        // Transition Lightning
        Instance.TransitionLightning.transform.position = FinalPosition;
        CopyColorTweenToMaterial CopyColorTweenToMaterial_discardDoneNPCLightning = Instance.TransitionLightning.AddComponent<CopyColorTweenToMaterial>();
        CopyColorTweenToMaterial_discardDoneNPCLightning.Tween = Instance.TransitionLightning.GetComponent<ColorTween>();
        CopyColorTweenToMaterial_discardDoneNPCLightning.TargetMaterial = PostProcessingController.Instance.CustomVignetteMaterial;
        CopyColorTweenToMaterial_discardDoneNPCLightning.ColorPropertyName = "_VignetteColor";

        // wait for dialogue to close
        yield return new WaitForSeconds(UIController.Instance.DialogueDisplay.CloseDuration);

        // Enter Cutscene
        GameStateManager.Instance.AddStateLayer(Instance, GameStateManager.EGameState.InCinematic);

        // pause
        yield return new WaitForSeconds(DialogueToLightningPauseLength);

        // trigger first lightning
        PostProcessingController.Instance.CustomVignetteMaterial.SetVector("_GradientRange", Vector4.zero);
        // The same zeroing of _GradientRange comes right before the second and transition
        // lightnings are shown.
        Instance.FirstLightning.SetActive(true);
        AkSoundEngine.PostEvent("Play_sfx_cs_void_thunder_03", Instance.gameObject);
        
        // pause
        yield return new WaitForSeconds(BetweenLightningPauseLength);

        // trigger second lightning
        PostProcessingController.Instance.CustomVignetteMaterial.SetVector("_GradientRange", Vector4.zero);
        Instance.SecondLightning.SetActive(true);
        // ShowMapWithDelay runs in parallel on Instance and reveals the map once the second
        // lightning's tween has run, while this coroutine keeps waiting.
        Instance.StartCoroutine(ShowMapWithDelay());
        AkSoundEngine.PostEvent("Play_sfx_cs_void_thunder_04", Instance.gameObject);
        AkSoundEngine.PostEvent("Play_sfx_cs_void_ambience_ff", Instance.gameObject);

        // The state layer is removed before SecondDialogue is activated, so the second dialogue
        // opens outside the InCinematic layer.
        yield return new WaitForSeconds(Instance.LightningToDialoguePauseLength);
        
        // Leave Cutscene
        GameStateManager.Instance.RemoveStateLayer(Instance);

        // Show second dialogue
        Instance.SecondDialogue.SetActive(true);
    }

    IEnumerator ShowMapWithDelay()
    {
        // Waits one full tween duration of SecondLightning. For example, a 1.5 s tween reveals the
        // map 1.5 s after the second lightning starts.
        yield return new WaitForSeconds(Instance.SecondLightning.GetComponent<ColorTween>().TweenData.duration);

        // The list holds only CurrentInteraction's parent GameObject and is passed along with
        // making the map visible.
        LevelGenerator.Instance.SetMapVisible(true, new List<GameObject>() { CurrentInteraction.transform.parent.gameObject });
    }

    // I can't just skip the next scene since there are no save points
    // I am instead switching the scenes manually
    public IEnumerator StartDemoSceneTransition()
    {
        // Enter Cutscene
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        // wait for dialogue to close
        yield return new WaitForSeconds(UIController.Instance.DialogueDisplay.CloseDuration);

        // pause
        yield return new WaitForSeconds(DialogueToTransitionLightningPauseLength);

        // trigger transition lightning
        PostProcessingController.Instance.CustomVignetteMaterial.SetVector("_GradientRange", Vector4.zero);
        // Unlike in AfterFirstDialogue, the InCinematic layer here is added before waiting for the
        // dialogue to close, with this as its owner. The sound is posted on Instance's GameObject.
        Instance.TransitionLightning.SetActive(true);
        AkSoundEngine.PostEvent("Play_sfx_cs_void_thunder_transition", Instance.gameObject);

        // start the demo scene transition after lightning is almost done
        yield return new WaitForSeconds(DialogueToDemoScenePauseLength - DialogueToTransitionLightningPauseLength);

        // disable the level generator
        LevelGenerator.Instance.gameObject.SetActive(false);
        // lock UI
        UIController.Instance.SetCombatUIVisibility(false);
        // disable camera controls
        CameraController.Instance.CameraBrain.enabled = false;
        // Keep game in cutscene state
        UIController.Instance.SetExplorationUiState(UIController.CombatUIStates.ShowAll);

        // start scene loads
        SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.DemoScene, ESceneType.Exploration, false, false, ELoadingScreenTransitionType.Default, DisableLevelGenerator);
    }

    /// <summary>
    /// Handed to LoadScenesAsync as its completion callback, so the deactivation done just before
    /// the load is repeated once loading finishes.
    /// </summary>
    private void DisableLevelGenerator()
    {
        // disable the level generator - otherwise at some settings things will generate in the empty space
        LevelGenerator.Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called from Start after the biome setup. The exploration stop event is posted on this
    /// GameObject, and the reverb event is posted globally.
    /// </summary>
    private void SetupAudioForCutscene()
    {
        // stop all wwise sounds that may play in the void
        WwiseAudioController.Instance.StopAll_Exploration.Post(gameObject);

        // Wwise Music State
        WwiseAudioController.Instance.SetWwiseMusicState(E_WwiseMusicState.Cutscene);

        // Wwise Game State
        WwiseAudioController.Instance.SetWwiseGameState(E_WwiseGameState.Cutscene);

        // Cutscene Sound State
        AkSoundEngine.SetState("stg_cs_deityChernobogState", "st_silence");

        // Reverb Zone
        WwiseAudioController.Instance.PostWwiseEventGlobal("SetReverb_forbiddenFortress");
    }
}
