/*
 * Tracks which Wwise soundbanks are loaded and changes game, music, UI and area states as the
 * player moves between the main menu, exploration, rest sites, combat and the hub. Banks are
 * listed in the inspector as Soundbank entries keyed by ESoundbank. Awake copies their IDs and
 * preloads the general, old-sound and all-in-one music banks. Scene changes start with a stop
 * event whose completion callback unloads the banks that are no longer needed, then new banks are
 * loaded and states are set. A successful asynchronous bank load raises soundBankLoadedAction,
 * which starts the background music once the all-in-one music bank arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using AK.Wwise;
using System;
using System.Collections;

/// <summary>
/// Manages all Wwise audio, obviously.
/// </summary>
public class WwiseAudioController : MonoBehaviour
{

    #region Soundbank classes

    /// <summary>
    ///  List of all available soundbanks
    /// </summary>
    [SerializeField] List<Soundbank> Soundbanks;

    /// <summary>
    /// Keys used to find entries in Soundbanks. The values carry no meaning of their own; only the
    /// inspector entry that names a value links it to a real bank.
    /// </summary>
    public enum ESoundbank
    {
        SBGeneral,
        SBOldSounds,
        SBCombat,
        SBCharacters,
        SBExplorationGeneral,
        SBPilgrimsRest,
        SBPilgrimagePath,
        SBForbiddenFortress,
        SBAlchemicalWoods,
        SBForgeDistrict,
        SBGardenDistrict,
        SBUndergroundCistern,
        SBCaelum,

        SBMusicAllInOne,

        SBMusicPilgrimsRest,
        SBMusicPilgrimagePath,
        SBMusicPPRestSite,
        SBMusicAlchemicalWoods,
        SBMusicForbiddenFortress,
        SBMusicUndergroundCistern,
        SBMusicGardenDistrict,
        SBMusicForgeDistrict,
        SBMusicCaelum,

        SBRSPilgrimagePath,
        SBRSForbiddenFortress,
        SBRSAlchemicalWoods,
        SBRSForgeDistrict,
        SBRSGardenDistrict,
        SBRSUndergroundCistern,

        SBVoid,
        SBVoidCombatTransition,
    }

    /// <summary>
    /// One inspector row pairing an enum key with a Wwise bank. The IsForExploration and IsRestSite
    /// flags decide which banks the bulk unload loops remove. Id is copied from SBank in
    /// Initialize, so the ID lookups find nothing until Awake has run. IsLoaded is set when a load
    /// is requested and cleared on unload.
    /// </summary>
    [System.Serializable]
    public class Soundbank
    {
        public ESoundbank ESoundbank;
        public AK.Wwise.Bank SBank;
        public bool IsForExploration;
        public bool IsRestSite;
        
        public uint Id { get; set; }
        public bool IsLoaded { get; set; }
    }
    #endregion

    #region Event Field Variables 
    [Space(3)]
    [Header("Music Tracks")]
    [SerializeField] AK.Wwise.Event musicAllInOne;
    public AK.Wwise.Event MusicAllInOne => musicAllInOne;
    [SerializeField] AK.Wwise.Event stopMusicAllInOne;
    public AK.Wwise.Event StopMusicAllInOne => stopMusicAllInOne;

    [Space(3)]
    [Header("Events for Bus Management")]
    [SerializeField] AK.Wwise.Event stopAll_Exploration;
    public AK.Wwise.Event StopAll_Exploration => stopAll_Exploration;
    [SerializeField] AK.Wwise.Event pauseAll_Exploration;
    public AK.Wwise.Event PauseAll_Exploration => pauseAll_Exploration;
    [SerializeField] AK.Wwise.Event resumeAll_Exploration;
    public AK.Wwise.Event ResumeAll_Exploration => resumeAll_Exploration;

    [SerializeField] AK.Wwise.Event setup_MainMenu;
    public AK.Wwise.Event Setup_MainMenu => setup_MainMenu;
    [SerializeField] AK.Wwise.Event stopAll_Combat;
    public AK.Wwise.Event StopAll_Combat => stopAll_Combat;
    #endregion

    #region Callbacks
    /// <summary>
    /// Raised with the bank ID after each successful asynchronous load. Start subscribes
    /// StartWwiseBGM to it.
    /// </summary>
    public event Action<uint> soundBankLoadedAction;
    #endregion

    #region Blueprints
    /// <summary>
    /// Ensures the three preloaded banks are requested only once, even if Initialize runs again.
    /// </summary>
    private bool bIsInitialized = false;

    /// <summary>
    /// Only PlayMusic writes these. musicPlayingID comes from the first post made while no music is
    /// marked as playing, and SetWwiseParameterValue uses it to target the music's playing
    /// instance.
    /// </summary>
    private AK.Wwise.Event currentMusicEvent;
    private bool bMusicIsPlaying = false;
    /// <summary>
    /// Last value sent to the music state group. SetMusicState uses it to skip repeated calls with
    /// the same state.
    /// </summary>
    private string currentMusicState;
    private uint musicPlayingID;
    #endregion
    /// <summary>
    /// Area whose banks are currently in use. The stop-event callbacks read it when they run, so it
    /// must be assigned before the stop event is posted, as StartRestSite does.
    /// </summary>
    public EArea currentArea;
    /// <summary>
    /// Resolves through GameController rather than a static field, so it is only usable once
    /// GameController.Instance exists.
    /// </summary>
    public static WwiseAudioController Instance => GameController.Instance.WwiseAudioController;

    void Awake()
    {
        // Runs in Awake so bank IDs are set and the base banks are requested before any Start
        // method uses the lookups.
        Initialize();
    }

    private void Start()
    {
        // Subscribed here rather than in Awake, so a bank load that completes before Start does
        // not start the music.
        soundBankLoadedAction += StartWwiseBGM;

        // Scene-specific setup. The map scene loads character and exploration banks without
        // choosing an area. The tutorial intro also starts Pilgrimage Path exploration. The combat
        // prototype only sets the area reverb and loads no exploration banks.
        if(SceneManager.GetActiveScene() == SceneManager.GetSceneByName("TilemapScene"))
        {
            LoadSoundbank(GetSoundBank(ESoundbank.SBCharacters));
            LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));
        }
        else if(SceneManager.GetActiveScene() == SceneManager.GetSceneByName("TutorialIntro"))
        {
            LoadSoundbank(GetSoundBank(ESoundbank.SBCharacters));
            LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));
            StartExploration(EArea.PilgrimagePath);
        }
        else if (SceneManager.GetActiveScene() == SceneManager.GetSceneByName("CombatPrototype"))
        {
            SetWwiseAreaStates(E_WwiseAreaState.PilgrimagePath);
        }
    }

    #region Utility Methods

    /// <summary>
    /// Returns an audit the state of Soundbank.IsLoaded given the enum value.
    /// </summary>
    /// <param name="eSoundbank"></param>
    public bool IsSoundBankLoaded(ESoundbank eSoundbank)
    {
        // A linear scan where the first matching entry wins. An enum with no entry reads as not
        // loaded.
        foreach(Soundbank sb in Soundbanks)
        {
            if(eSoundbank == sb.ESoundbank)
            {
                return sb.IsLoaded;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns an audit of the state of Soundbank.IsLoaded given AK.Wwise.Bank.
    /// </summary>
    /// <param name="sBank"></param>
    public bool IsSoundBankLoaded(AK.Wwise.Bank sBank)
    {
        // Same scan as the enum overload, but matched by comparing the Bank objects with ==.
        foreach (Soundbank sb in Soundbanks)
        {
            if (sBank == sb.SBank)
            {
                return sb.IsLoaded;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a reference to a SoundBank given the enum.
    /// </summary>
    /// <param name="eSoundbank"></param>
    public AK.Wwise.Bank GetSoundBank(ESoundbank eSoundbank)
    {
        // Returns null when the enum has no entry. Callers such as LoadSoundbank use the result
        // directly.
        foreach(Soundbank sb in Soundbanks)
        {
            if (eSoundbank == sb.ESoundbank)
            {
                return sb.SBank;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a reference to a SoundBank given the bank ID.
    /// </summary>
    /// <param name="bankID"></param>
    public AK.Wwise.Bank GetSoundBankFromId(uint bankID)
    {
        // Depends on Initialize having copied Id from each SBank.
        foreach(Soundbank sb in Soundbanks)
        {
            if(bankID == sb.Id)
            {
                return sb.SBank;
            }
        }
        return null;
    }

    /// <summary>
    /// An unknown ID falls back to SBGeneral, so callers cannot tell that case apart from a real
    /// general bank.
    /// </summary>
    public ESoundbank GetSoundbankEnumFromId(uint bankID)
    {
        foreach (Soundbank sb in Soundbanks)
        {
            if (bankID == sb.Id)
            {
                return sb.ESoundbank;
            }
        }

        return ESoundbank.SBGeneral;
    }

    void SetSoundBankLoaded(uint Id, bool isLoaded)
    {
        // Unlike the lookups, this does not stop at the first match. Every entry with that ID is
        // updated, so duplicate rows stay in step.
        foreach (Soundbank sb in Soundbanks)
        {
            if (Id == sb.Id)
            {
                sb.IsLoaded = isLoaded;
            }
        }
    }

    /// <summary>
    /// An unknown ID gives false, the same as a bank that is not for exploration.
    /// </summary>
    public bool GetIsForExploration(uint bankID)
    {
        foreach (Soundbank sb in Soundbanks)
        {
            if (bankID == sb.Id)
            {
                return sb.IsForExploration;
            }
        }
        return false;
    }

    /// <summary>
    /// An unknown ID gives false, the same as a bank that is not a rest-site bank.
    /// </summary>
    public bool GetIsRestSite(uint bankID)
    {
        foreach (Soundbank sb in Soundbanks)
        {
            if (bankID == sb.Id)
            {
                return sb.IsRestSite;
            }
        }
        return false;
    }
    #endregion

    #region Initialization Methods
    /// <summary>
    /// Gets bankIDs, and loads preloaded banks
    /// </summary>
    void Initialize()
    {
        // Runs on every call, so IDs are refreshed even after initialization. Each entry needs a
        // non-null SBank for this line.
        foreach (Soundbank sb in Soundbanks)
        {
            sb.Id = sb.SBank.Id;
        }

        if (!bIsInitialized)
        {
            // These three banks are exempt from the main-menu unload in
            // Callback_UnloadForMainMenu, so they stay resident for the whole session.
            LoadSoundbank(GetSoundBank(ESoundbank.SBGeneral));
            LoadSoundbank(GetSoundBank(ESoundbank.SBOldSounds));
            LoadSoundbank(GetSoundBank(ESoundbank.SBMusicAllInOne));

            bIsInitialized = true;
        }
    }

    /// <summary>
    /// Load a specific bank and inform the audio manager which bank is currently loaded
    /// </summary>
    /// <param name="soundBank"></param>
    void LoadSoundbank(AK.Wwise.Bank soundBank)
    {
        // Invalid banks and banks already marked loaded are skipped, so repeated load requests for
        // the same bank are harmless.
        if(soundBank.IsValid() && !IsSoundBankLoaded(soundBank))
        {
            // Marks the bank loaded before the async load finishes. A second request made while
            // the first is in flight is therefore ignored. The flag means "requested", which is
            // also what the waiting loops check.
            SetSoundBankLoaded(soundBank.Id, true);
            AkCallbackManager.BankCallback callback = new AkCallbackManager.BankCallback(SoundBankCallback);
            // Loads in the background. SoundBankCallback receives the result later.
            soundBank.LoadAsync(callback);
        }
    }

    /// <summary>
    /// Soundbank callback which gets called whenever a soundbank is loaded or unloaded
    /// </summary>
    /// <param name="bankID"></param>
    /// <param name="intPtr"></param>
    /// <param name="result"></param>
    /// <param name="cookie"></param>
    void SoundBankCallback(uint bankID, IntPtr intPtr, AKRESULT result, object cookie)
    {
        // Only AK_Success and AK_Fail are acted on. Any other result code is ignored.
        if (result == AKRESULT.AK_Success)
        {
            OnSoundBankLoaded(true, bankID);
        }
        else if (result == AKRESULT.AK_Fail)
        {
            OnSoundBankLoaded(false, bankID);
        }
    }

    /// <summary>
    /// Invokes soundBankLoaded action when a sound bank is loaded through our own callback, checks if it succeeds
    /// </summary>
    /// <param name="success"></param>
    /// <param name="bankID"></param>
    void OnSoundBankLoaded(bool success, uint bankID)
    {
        // Failed loads raise nothing, so StartWwiseBGM never sees them.
        if (success)
        {
            soundBankLoadedAction.Invoke(bankID);
        }
    }

    void UnloadSoundbank(AK.Wwise.Bank soundBank)
    {
        // Unloads the bank and clears its flag, so a later LoadSoundbank call will request it
        // again.
        soundBank.Unload();
        SetSoundBankLoaded(soundBank.Id, false);
    }

    void UnloadUnusedExplorationSoundbanks(AK.Wwise.Bank ignoreSoundbank) // ignore soundbank should be the soundbank you are going to
    {
        // Unloads every loaded exploration bank except the target bank and SBExplorationGeneral.
        // For example, with ignoreSoundbank set to SBGardenDistrict and the fortress bank loaded,
        // the fortress bank is unloaded while the garden and general exploration banks stay.
        foreach(Soundbank sb in Soundbanks)
        {
            if(sb.IsForExploration)
            {
                if(sb.SBank != ignoreSoundbank && sb.ESoundbank != ESoundbank.SBExplorationGeneral)
                {
                    if(sb.IsLoaded)
                    {
                        UnloadSoundbank(sb.SBank);
                    }
                }
            }
        }
    }

    #endregion

    public void StartWwiseBGM(uint bankID)
    {
        // Reached for every successful load. Only the all-in-one music bank's ID starts the music.
        // GetSoundBank must find that entry, or this line fails on a null bank.
        if (GetSoundBank(ESoundbank.SBMusicAllInOne).Id == bankID)
        {
            PlayMusic(MusicAllInOne);
        }
    }

    public void StopWwiseBGM()
    {
        // Clearing the flag makes the next PlayMusic call take its first-play branch and record a
        // new playing ID.
        stopMusicAllInOne.Post(gameObject);
        bMusicIsPlaying = false;
    }

    #region Music State Methods

    /// <summary>
    /// container behaviour for music states.
    /// A switch statement compatible with both enums and int is performed.
    /// A music state is selected upon.
    /// </summary>
    /// <param name="musicState"></param>
    public void SetWwiseMusicState(E_WwiseMusicState musicState)
    {
        // Maps each enum value to a state name in the stg_musicState group. Values not listed
        // change nothing.
        switch (musicState)
        {
            case E_WwiseMusicState.MainMenu:
                SetMusicState("st_mainMenu");
                break;
            case E_WwiseMusicState.Exploration:
                SetMusicState("st_exploration");
                break;
            case E_WwiseMusicState.Combat:
                SetMusicState("st_combat");
                break;
            case E_WwiseMusicState.CombatVictory:
                SetMusicState("st_combat_victory");
                break;
            case E_WwiseMusicState.CombatChampion:
                SetMusicState("st_combatChampion");
                break;
            case E_WwiseMusicState.CombatDeity:
                SetMusicState("st_combatDeity");
                break;
            case E_WwiseMusicState.Paused:
                SetMusicState("st_paused");
                break;
            case E_WwiseMusicState.PilgrimsRest:
                SetMusicState("st_pilgrimsRest");
                break;
            case E_WwiseMusicState.RestSite:
                SetMusicState("st_restSite");
                break;
            case E_WwiseMusicState.Cutscene:
                SetMusicState("st_cutscene");
                break;
        }
    }

    /// <summary>
    /// If the passed in state does not equal the currentMusicState, that state is checked in Wwise.
    /// The current music state is stored for use in the future.
    /// </summary>
    /// <param name="state"></param>
    private void SetMusicState(string state)
    {
        // Skips the engine call when the state is unchanged. currentMusicState starts null, so the
        // first call always goes through.
        if (state == currentMusicState)
        {
            return;
        }
        AkSoundEngine.SetState("stg_musicState", state);

        currentMusicState = state;
    }

    /// <summary>
    /// On the first play, the event is posted and its playing ID is kept for parameter changes.
    /// When music is already marked as playing, the current event fades out over 500 ms on a
    /// constant curve while the new one is posted.
    /// </summary>
    private void PlayMusic(AK.Wwise.Event wwiseEvent)
    {
        if (wwiseEvent.IsValid())
        {
            if (!bMusicIsPlaying)
            {
                musicPlayingID = wwiseEvent.Post(gameObject);
                currentMusicEvent = wwiseEvent;
                bMusicIsPlaying = true;
                return;
            }
            else
            {
                currentMusicEvent.Stop(gameObject, 500, AkCurveInterpolation.AkCurveInterpolation_Constant);
                wwiseEvent.Post(gameObject);
                currentMusicEvent = wwiseEvent;
                bMusicIsPlaying = false;
                return;
            }
        }
        Debug.LogError("Wwise event is not valid!");
    }

    #endregion

    #region Game State Methods

    /// <summary>
    /// Container behaviour for game states.
    /// A switch statement compatible with both enums and int is performed.
    /// A game state is selected upon.
    /// </summary>
    /// <param name="gameState"></param>
    public void SetWwiseGameState(E_WwiseGameState gameState)
    {
        // Uses the same state names as the music states, but writes them to the stg_gameState
        // group. There is no cache here, so every call reaches the engine.
        switch(gameState)
        {
            case E_WwiseGameState.MainMenu:
                SetGameState("st_mainMenu");
                break;
            case E_WwiseGameState.Exploration:
                SetGameState("st_exploration");
                break;
            case E_WwiseGameState.Combat:
                SetGameState("st_combat");
                break;
            case E_WwiseGameState.Paused:
                SetGameState("st_paused");
                break;
            case E_WwiseGameState.PilgrimsRest:
                SetGameState("st_pilgrimsRest");
                break;
            case E_WwiseGameState.RestSite:
                SetGameState("st_restSite");
                break;
            case E_WwiseGameState.Cutscene:
                SetGameState("st_cutscene");
                break;
        }
    }

    /// <summary>
    /// The state is checked in Wwise.
    /// </summary>
    /// <param name="state"></param>
    private void SetGameState(string state)
    {
        AkSoundEngine.SetState("stg_gameState", state);
    }

    /// <summary>
    /// Waits the given seconds, then polls once per frame until the all-in-one music bank is marked
    /// loaded, and only then posts the environment stop event by name.
    /// </summary>
    IEnumerator StopAllEnvironmentSounds(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        while(!IsSoundBankLoaded(ESoundbank.SBMusicAllInOne))
        {
            yield return null;
        }
        AkSoundEngine.PostEvent("Stop_environmentBus", gameObject);

    }

    #endregion

    #region UI State Methods

    /// <summary>
    /// Container behaviour for UI states.
    /// A switch statement compatible with both enums and int is performed.
    /// A UI state is selected upon.
    /// </summary>
    /// <param name="uiState"></param>
    public void SetWwiseUiState(E_WwiseUiState uiState)
    {
        // Sets the stg_uiState group. Values not listed do nothing.
        switch (uiState)
        {
            case E_WwiseUiState.UiClosed:
                SetUiState("st_uiNotShowing");
                break;
            case E_WwiseUiState.UiOpened:
                SetUiState("st_uiShowing");
                break;
        }
    }

    /// <summary>
    /// The state is checked in Wwise.
    /// </summary>
    /// <param name="state"></param>
    private void SetUiState(string state)
    {
        AkSoundEngine.SetState("stg_uiState", state);
    }

    #endregion

    #region Void State Methods
    /// <summary>
    /// Container behaviour for VoidBlitz states.
    /// A switch statement compatible with both enums and int is performed.
    /// A VoidBlitz State is selected upon.
    /// </summary>
    /// <param name="voidBlitzState"></param>
    public void SetWwiseVoidBlitzState(E_WwiseVoidBlitzState voidBlitzState)
    {
        // Sets the state group named in SetVoidBlitzState. Values not listed do nothing.
        switch (voidBlitzState)
        {
            case E_WwiseVoidBlitzState.Standard:
                SetVoidBlitzState("st_standard");
                break;
            case E_WwiseVoidBlitzState.Targeting:
                SetVoidBlitzState("st_targeting");
                break;
        }
    }

    /// <summary>
    /// The state is checked in Wwise.
    /// </summary>
    /// <param name="state"></param>
    private void SetVoidBlitzState(string state)
    {
        AkSoundEngine.SetState("stg_voidBlitState", state);
    }
    #endregion

    /// <summary>
    /// Sets a Wwise parameter value using the music playing ID.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public void SetWwiseParameterValue(string name, float value)
    {
        // Applies the value only to the music instance started by PlayMusic's first-play branch,
        // not globally.
        AkSoundEngine.SetRTPCValueByPlayingID(name, value, musicPlayingID);
    }

    /// <summary>
    /// Posts a Wwise event on a global tag set in the controller.
    /// </summary>
    /// <param name="wwiseEvent"></param>
    public void PostWwiseEventGlobal(AK.Wwise.Event wwiseEvent)
    {
        // Posts on this controller's own GameObject, so every event sent through here shares one
        // emitter.
        if (wwiseEvent.IsValid())
        {
            wwiseEvent.Post(gameObject);
            return;
        }
        Debug.LogError("Wwise event is not valid!");
    }

    /// <summary>
    /// Post a Wwise event on a global tag set in the controller as a string.
    /// </summary>
    /// <param name="wwiseEvent"></param>
    public void PostWwiseEventGlobal(string wwiseEvent)
    {
        // Only null is rejected. An empty or unknown name is passed to the engine unchanged.
        if(wwiseEvent != null)
        {
            AkSoundEngine.PostEvent(wwiseEvent, gameObject);
            return;
        }
        Debug.LogError("Wwise event is not valid!");
    }

    /// <summary>
    /// Posts a Wwise event on the game object of choice.
    /// </summary>
    /// <param name="wwiseEvent"></param>
    public void PostWwiseEventOnGameObject(AK.Wwise.Event wwiseEvent, GameObject targetObject)
    {
        // Validates the event first, then the target, logging and returning on either failure.
        // Nothing is posted unless both checks pass.
        if (!wwiseEvent.IsValid())
        {
            Debug.LogError("Wwise event is not valid!");
            return;
        }

        if (targetObject == null)
        {
            Debug.LogError("Target object is null!");
            return;
        }

        wwiseEvent.Post(targetObject);

    }

    public void PostWwiseEventOnGameObject(string wwiseEvent, GameObject targetObject)
    {
        // Same checks as the event overload, except that a string event is only checked for null.
        if (wwiseEvent == null)
        {
            Debug.LogError("Wwise event is not valid!");
            return;
        }

        if (targetObject == null)
        {
            Debug.LogError("Target object is null!");
            return;
        }

        AkSoundEngine.PostEvent(wwiseEvent, targetObject);
    }

    /// <summary>
    /// Stops the passed in event.
    /// </summary>
    /// <param name="wwiseEvent"></param>
    public void StopWwiseEvent(AK.Wwise.Event wwiseEvent)
    {
        // Always fades out over 500 ms on a constant curve, and acts only on instances posted on
        // this controller's GameObject.
        wwiseEvent.Stop(gameObject, 500, AkCurveInterpolation.AkCurveInterpolation_Constant);
    }

    /// <summary>
    /// Debug Wwise logs within the Unity Editor.
    /// </summary>
    /// <param name="log"></param>
    public void WwiseAudioLog(string log)
    {
        Debug.Log(log);
    }

    /// <summary>
    /// Retry step for StopAllExplorationSounds. After 0.1 s it calls that method again with
    /// Callback_UnloadForMainMenu, and keeps repeating until the general bank is marked loaded.
    /// </summary>
    IEnumerator TryPostingAgain()
    {
        yield return new WaitForSeconds(0.1f);
        StopAllExplorationSounds(Callback_UnloadForMainMenu);
    }

    #region Public Audio Methods

    /// <summary>
    /// Stops all exploration sounds and calls the given callback afterwards. Retries shortly if the general bank is not loaded yet.
    /// </summary>
    void StopAllExplorationSounds(AkCallbackManager.EventCallback callback)
    { 
        // The stop-all event needs the general bank to be marked loaded. Until then, the post is
        // retried every 0.1 s.
        if(IsSoundBankLoaded(ESoundbank.SBGeneral))
        {
            // The unloading work is done in the callback rather than after this line, so sounds
            // are stopped before their banks go away.
            stopAll_Exploration.Post(gameObject, 1, callback);
            return;
        }
        else
        {
            StartCoroutine(TryPostingAgain());
            return;
        }
    }

    public void StartMainMenu()
    {
        // All main-menu teardown happens in Callback_UnloadForMainMenu, once the exploration stop
        // event reports back.
        StopAllExplorationSounds(Callback_UnloadForMainMenu);
    }

    void Callback_UnloadForMainMenu(object _cookie, AkCallbackType _type, object _info)
    {
        // Sets the music and game states, posts the menu setup event, unloads every loaded bank
        // except the three preloaded in Initialize, then clears the area reverb.
        SetWwiseMusicState(E_WwiseMusicState.MainMenu);
        SetWwiseGameState(E_WwiseGameState.MainMenu);

        Setup_MainMenu.Post(gameObject);
        foreach(Soundbank sb in Soundbanks)
        {
            if(sb.SBank != GetSoundBank(ESoundbank.SBGeneral) && sb.SBank != GetSoundBank(ESoundbank.SBMusicAllInOne) && sb.SBank != GetSoundBank(ESoundbank.SBOldSounds))
            {
                if(sb.IsLoaded)
                {
                    UnloadSoundbank(sb.SBank);
                }
            }
        }

        SetWwiseAreaStates(E_WwiseAreaState.None);
    }

    public void StartRestSite(EArea area)
    {
        // Must be set before posting, because Callback_UnloadToEnterRestSite reads currentArea to
        // pick the rest-site bank.
        currentArea = area;
        stopAll_Exploration.Post(gameObject, 1, Callback_UnloadToEnterRestSite);
    }

    void Callback_UnloadToEnterRestSite(object cookie, AkCallbackType callbackType, object info)
    {
        // Unloads exploration banks that are not rest-site banks. SBExplorationGeneral is kept,
        // and so is any rest-site bank already loaded.
        foreach (Soundbank sb in Soundbanks)
        {
            if (sb.IsForExploration && sb.ESoundbank != ESoundbank.SBExplorationGeneral)
            {
                if (!sb.IsRestSite)
                {
                    if (sb.IsLoaded)
                    {
                        UnloadSoundbank(sb.SBank);
                    }
                }
            }
        }

        LoadRestSite(currentArea);
    }

    public void LoadRestSite(EArea area)
    {
        // The Pilgrimage Path tiers and the tutorial share one rest-site bank. Areas not listed
        // load no rest bank and leave the area reverb unchanged, but still get the exploration
        // bank and rest-site states below.
        switch (area)
        {
            case EArea.PilgrimagePath:
            case EArea.PilgrimagePathTier2:
            case EArea.Tutorial:
                LoadSoundbank(GetSoundBank(ESoundbank.SBRSPilgrimagePath));
                SetWwiseAreaStates(E_WwiseAreaState.PilgrimagePath_RestSite);
                break;
            case EArea.ForbiddenFortress:
                LoadSoundbank(GetSoundBank(ESoundbank.SBRSForbiddenFortress));
                SetWwiseAreaStates(E_WwiseAreaState.ForbiddenFortress_RestSite);
                break;
            case EArea.GardenDistrict:
                LoadSoundbank(GetSoundBank(ESoundbank.SBRSGardenDistrict));
                SetWwiseAreaStates(E_WwiseAreaState.GardenDistrict_RestSite);
                break;
            case EArea.PilgrimsRest:
                LoadSoundbank(GetSoundBank(ESoundbank.SBPilgrimsRest));
                SetWwiseAreaStates(E_WwiseAreaState.PilgrimsRest);
                break;
        }

        LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));

        SetWwiseMusicState(E_WwiseMusicState.RestSite);
        SetWwiseGameState(E_WwiseGameState.RestSite);
    }

    public void StartExploration(EArea area, bool IsRestSite = false)
    {
        // Character sounds are requested for every area. A repeat request is ignored.
        LoadSoundbank(GetSoundBank(ESoundbank.SBCharacters));
        if(!IsRestSite)
        {
            // A new area posts the exploration stop. Returning to the same area from a rest-site
            // scene instead posts the stop that unloads the rest-site bank.
            if (area != currentArea)
            {
                // Callback_ChangeExplorationArea reads currentArea when it runs, not the value at
                // posting, so it keeps the bank of the area assigned below.
                ChangeExplorationArea();
            }
            else if (SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite)
            {
                StopRestSite(currentArea);
            }
            currentArea = area;

            // Each area loads its own bank plus SBExplorationGeneral and sets the exploration
            // music and game states. The Void uses deity combat music, the cutscene game state and
            // the fortress reverb. PilgrimsRest hands off to ReturnToPilgrimsRest.
            switch (currentArea)
            {
                case EArea.PilgrimagePath:
                case EArea.PilgrimagePathTier2:
                case EArea.Tutorial:
                    LoadSoundbank(GetSoundBank(ESoundbank.SBPilgrimagePath));
                    LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));

                    SetWwiseMusicState(E_WwiseMusicState.Exploration);
                    SetWwiseGameState(E_WwiseGameState.Exploration);

                    SetWwiseAreaStates(E_WwiseAreaState.PilgrimagePath);
                    break;
                case EArea.ForbiddenFortress:
                    LoadSoundbank(GetSoundBank(ESoundbank.SBForbiddenFortress));
                    LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));

                    SetWwiseMusicState(E_WwiseMusicState.Exploration);
                    SetWwiseGameState(E_WwiseGameState.Exploration);

                    SetWwiseAreaStates(E_WwiseAreaState.ForbiddenFortress);
                    break;
                case EArea.GardenDistrict:
                    LoadSoundbank(GetSoundBank(ESoundbank.SBGardenDistrict));
                    LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));

                    SetWwiseMusicState(E_WwiseMusicState.Exploration);
                    SetWwiseGameState(E_WwiseGameState.Exploration);

                    SetWwiseAreaStates(E_WwiseAreaState.GardenDistrict);
                    break;
                case EArea.Void:
                    LoadSoundbank(GetSoundBank(ESoundbank.SBVoid));
                    LoadSoundbank(GetSoundBank(ESoundbank.SBVoidCombatTransition));
                    LoadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));

                    UnloadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));
                    
                    SetWwiseMusicState(E_WwiseMusicState.CombatDeity);
                    SetWwiseGameState(E_WwiseGameState.Cutscene);

                    SetWwiseAreaStates(E_WwiseAreaState.ForbiddenFortress);
                    break;
                case EArea.PilgrimsRest:
                    ReturnToPilgrimsRest();
                    break;
            }
            return;
        }
        else
        {
            // Stored before StartRestSite, which posts the stop whose callback reads this value.
            currentArea = area;
            StartRestSite(currentArea);
            return;
        }
    }

    void StopRestSite(EArea area)
    {
        // The area parameter is not used. Callback_UnloadRestSite reads currentArea when the stop
        // event reports back.
        stopAll_Exploration.Post(gameObject, 1, Callback_UnloadRestSite);
    }

    void Callback_UnloadRestSite(object _cookie, AkCallbackType _type, object _info)
    {
        // Only the Pilgrimage Path group's rest-site bank is unloaded here. Other areas' rest
        // banks stay loaded.
        switch (currentArea)
        {
            case EArea.PilgrimagePath:
            case EArea.PilgrimagePathTier2:
            case EArea.Tutorial:
                UnloadSoundbank(GetSoundBank(ESoundbank.SBRSPilgrimagePath));
                break;
        }
    }

    /// <summary>
    /// When changing from an area to another it stops the ongoing sounds of the current area. This method then gets called.
    /// </summary>
    public void ChangeExplorationArea()
    {
        // Posts the exploration stop. The callback then unloads what the new area does not need.
        stopAll_Exploration.Post(gameObject, 1, Callback_ChangeExplorationArea);
    }

    void Callback_ChangeExplorationArea(object _cookie, AkCallbackType _type, object _info)
    {
        // Maps the current area to the bank to keep, so that UnloadUnusedExplorationSoundbanks
        // removes every other loaded exploration bank except the general one. Areas not listed
        // unload nothing.
        switch(currentArea)
        {
            case EArea.PilgrimsRest:
                UnloadUnusedExplorationSoundbanks(GetSoundBank(ESoundbank.SBPilgrimsRest));
                break;
            case EArea.PilgrimagePath:
            case EArea.PilgrimagePathTier2:
            case EArea.Tutorial:
                UnloadUnusedExplorationSoundbanks(GetSoundBank(ESoundbank.SBPilgrimagePath));
                break;
            case EArea.ForbiddenFortress:
                UnloadUnusedExplorationSoundbanks(GetSoundBank(ESoundbank.SBForbiddenFortress));
                break;
            case EArea.GardenDistrict:
                UnloadUnusedExplorationSoundbanks(GetSoundBank(ESoundbank.SBGardenDistrict));
                break;
        }
    }

    /// <summary>
    /// Loads in combat related soundbanks and sets states based on which enemy type we have encountered.
    /// </summary>
    public void StartCombatWwise()
    {
        // Exploration banks are unloaded in the callback once the stop event reports back, while
        // the combat bank is requested immediately.
        stopAll_Exploration.Post(gameObject, 1, Callback_UnloadExplorationBank);
        LoadSoundbank(GetSoundBank(ESoundbank.SBCombat));

        // Deity fights also set a separate state group for the deity theme. Regular, ambush and
        // hidden-monster encounters share the plain combat state.
        switch (CombatController.Instance.CurrentEncounter.EncounterType)
        {
            case MonsterEncounter.EEncounterType.Deity:
                SetWwiseMusicState(E_WwiseMusicState.CombatDeity);
                AkSoundEngine.SetState("stg_cs_deityChernobogState", "st_combat_deity_theme");
                break;
            case MonsterEncounter.EEncounterType.Champion:
                SetWwiseMusicState(E_WwiseMusicState.CombatChampion);
                break;
            case MonsterEncounter.EEncounterType.Regular:
            case MonsterEncounter.EEncounterType.Ambush:
            case MonsterEncounter.EEncounterType.HiddenMonsters:
                SetWwiseMusicState(E_WwiseMusicState.Combat);
                break;
        }

        // Each monster with a non-null Soundbank is given its own GameObject to handle. Monsters
        // without one are skipped.
        foreach (Monster monster in CombatController.Instance.AllMonsters)
        {
            monster.Soundbank?.HandleEvent(monster.gameObject);
        }

        SetWwiseGameState(E_WwiseGameState.Combat);
        // Combat clears the area reverb to the none setting.
        SetWwiseAreaStates(E_WwiseAreaState.None);
    }

    /// <summary>
    /// Reads the area from ExplorationController instead of currentArea. The general exploration
    /// and character banks are unloaded in every case, then the area's own bank is unloaded. The
    /// Void also drops the Pilgrimage Path rest-site bank.
    /// </summary>
    void Callback_UnloadExplorationBank(object cookie, AkCallbackType callbackType, object info)
    {
        UnloadSoundbank(GetSoundBank(ESoundbank.SBExplorationGeneral));
        UnloadSoundbank(GetSoundBank(ESoundbank.SBCharacters));

        switch (ExplorationController.Instance.CurrentArea)
        {
            case EArea.PilgrimagePath:
            case EArea.PilgrimagePathTier2:
            case EArea.Tutorial:
                UnloadSoundbank(GetSoundBank(ESoundbank.SBPilgrimagePath));
                break;
            case EArea.ForbiddenFortress:
                UnloadSoundbank(GetSoundBank(ESoundbank.SBForbiddenFortress));
                break;
            case EArea.GardenDistrict:
                UnloadSoundbank(GetSoundBank(ESoundbank.SBGardenDistrict));
                break;
            case EArea.Void:
                UnloadSoundbank(GetSoundBank(ESoundbank.SBVoid));
                UnloadSoundbank(GetSoundBank(ESoundbank.SBRSPilgrimagePath));
                break;
        }
    }

    /// <summary>
    /// Unload combat sounds and related monster banks.
    /// </summary>
    public void EndCombatWwise()
    {
        // The combat prototype scene never loads exploration banks in Start, and combat banks are
        // not torn down there.
        if (SceneManager.GetActiveScene() == SceneManager.GetSceneByName("CombatPrototype"))
        {
            return;
        }

        stopAll_Combat.Post(gameObject, 1, Callback_UnloadCombatBank);
    }

    void Callback_UnloadCombatBank(object cookie, AkCallbackType callbackType, object info)
    {
        // Monster banks are unloaded before the shared combat bank. Monsters with a null Soundbank
        // are skipped.
        foreach(Monster monster in CombatController.Instance.AllMonsters)
        {
            monster.Soundbank?.UnloadBank(monster.gameObject);
        }
        UnloadSoundbank(GetSoundBank(ESoundbank.SBCombat));
    }

    public void ReturnToPilgrimsRest()
    {
        // States are set before the scene check, so they apply even when already in the hub scene
        // and no banks are swapped.
        currentArea = EArea.PilgrimsRest;
        SetWwiseMusicState(E_WwiseMusicState.PilgrimsRest);
        SetWwiseGameState(E_WwiseGameState.PilgrimsRest);

        if (!IsSoundBankLoaded(GetSoundBank(ESoundbank.SBCharacters)))
        {
            LoadSoundbank(GetSoundBank(ESoundbank.SBCharacters));
        }
        // Already in the hub scene, so no stop event is posted and no banks are changed.
        if(SceneLoader.Instance.CurrentSceneType == ESceneType.PilgrimsRest)
        {
            return;
        }

        stopAll_Exploration.Post(gameObject, 1, Callback_UnloadBanksForPilgrimsRest);

        // Combat banks are only torn down when the combat bank is marked loaded, which covers
        // leaving straight from a fight.
        if(IsSoundBankLoaded(ESoundbank.SBCombat))
        {
            stopAll_Combat.Post(gameObject, 1, Callback_UnloadCombatBank);
        }
    }

    void Callback_UnloadBanksForPilgrimsRest(object cookie, AkCallbackType callbackType, object info)
    {
        
        // Unlike the other exploration unloads, this one also removes SBExplorationGeneral, then
        // loads the hub bank and reverb.
        foreach(Soundbank sb in Soundbanks)
        {
            if(sb.IsForExploration)
            {
                if(sb.IsLoaded)
                {
                    UnloadSoundbank(sb.SBank);
                }
            }
        }

        LoadSoundbank(GetSoundBank(ESoundbank.SBPilgrimsRest));
        SetWwiseAreaStates(E_WwiseAreaState.PilgrimsRest);
    }

    #endregion

    #region Area Reverb Methods

    /// <summary>
    /// container behaviour for area reverb.
    /// A switch statement is performed to cycle through to the correct state.
    /// An area specific reverb state is played.
    /// </summary>
    /// <param name="area"></param>
    void SetWwiseAreaStates(E_WwiseAreaState area)
    {
        // Every case sets the reverb state group and posts a matching reverb event by name. Only
        // the main area cases also set stg_areaState, so rest sites, the hub and None leave the
        // last area state in place.
        switch (area)
        {
            case E_WwiseAreaState.None:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_none");
                AkSoundEngine.PostEvent("SetReverb_none", gameObject);
                break;
            case E_WwiseAreaState.PilgrimsRest:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_pilgrimsRest");
                AkSoundEngine.PostEvent("SetReverb_pilgrimsRest", gameObject);
                break;

            case E_WwiseAreaState.PilgrimagePath:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_pilgrimagePath");
                AkSoundEngine.PostEvent("SetReverb_pilgrimagePath", gameObject);
                AkSoundEngine.SetState("stg_areaState", "st_pilgrimagePath");
                break;
            case E_WwiseAreaState.PilgrimagePath_RestSite:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_pilgrimagePath_restSite");
                AkSoundEngine.PostEvent("SetReverb_pilgrimagePath_restSite", gameObject);
                break;

            case E_WwiseAreaState.AlchemicalWoods:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_alchemicalWoods");
                AkSoundEngine.PostEvent("SetReverb_alchemicalWoods", gameObject);
                AkSoundEngine.SetState("stg_areaState", "st_alchemicalWoods");
                break;
            case E_WwiseAreaState.AlchemicalWoods_RestSite:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_alchemicalWoods_restSite");
                AkSoundEngine.PostEvent("SetReverb_alchemicalWoods_restSite", gameObject);
                break;

            case E_WwiseAreaState.ForbiddenFortress:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_forbiddenFortress");
                AkSoundEngine.PostEvent("SetReverb_forbiddenFortress", gameObject);
                AkSoundEngine.SetState("stg_areaState", "st_forbiddenFortress");
                break;
            case E_WwiseAreaState.ForbiddenFortress_RestSite:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_forbiddenFortress_restSite");
                AkSoundEngine.PostEvent("SetReverb_forbiddenFortress_restSite", gameObject);
                break;

            case E_WwiseAreaState.ForgeDistrict:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_forgeDistrict");
                AkSoundEngine.PostEvent("SetReverb_forgeDistrict", gameObject);
                AkSoundEngine.SetState("stg_areaState", "st_forgeDistrict");
                break;
            case E_WwiseAreaState.ForgeDistrict_RestSite:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_forgeDistrict_restSite");
                AkSoundEngine.PostEvent("SetReverb_forgeDistrict_restSite", gameObject);
                break;

            case E_WwiseAreaState.GardenDistrict:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_gardenDistrict");
                AkSoundEngine.PostEvent("SetReverb_gardenDistrict", gameObject);
                AkSoundEngine.SetState("stg_areaState", "st_gardenDistrict");
                break;
            case E_WwiseAreaState.GardenDistrict_RestSite:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_gardenDistrict_restSite");
                AkSoundEngine.PostEvent("SetReverb_gardenDistrict_restSite", gameObject);
                break;

            case E_WwiseAreaState.UndergroundCistern:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_undergroundCistern");
                AkSoundEngine.PostEvent("SetReverb_undergroundCistern", gameObject);
                AkSoundEngine.SetState("stg_areaState", "st_undergroundCistern");
                break;
            case E_WwiseAreaState.UndergroundCistern_RestSite:
                AkSoundEngine.SetState("stg_reverbPerArea", "st_rev_undergroundCistern_restSite");
                AkSoundEngine.PostEvent("SetReverb_undergroundCistern_restSite", gameObject);
                break;
        }
    }
    #endregion
}
