/*
 * Shows a paged settings menu over the audio, screen and game settings singletons. Open captures
 * all current values in a rollback snapshot and copies them into the list items. It then pushes a
 * menu layer onto GameStateManager, and that layer's callback enables or locks input. Each setter
 * writes one value through its singleton and marks the current page as changed, which enables the
 * revert buttons. Revert and reset reapply a snapshot to the visible page only, by calling the
 * same setters. Close removes the layer, hides the pages and fires, then clears, the OnClose
 * listeners that Open added.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class SettingsMenu : MonoBehaviour
{
    [Header("References - Self")]
	public GameObject UiParent;
	public GameObject ShadeLayer;

	public MenuList AvailableResolutionsList;
	public MenuList AvailableLanguagesList;

	public DataTrackingDisclaimer DataTrackingDisclaimer;
	public MenuListItemSliderAndToggle MasterItem;
	public MenuListItemSliderAndToggle MusicItem;
	public MenuListItemSliderAndToggle SfxItem;
	public MenuListItemToggle SoundInBackgroundItem;
	public MenuListItemToggle UseHeadphonesItem;
	public MenuListItemToggle WindowedModeItem;
	public MenuListItemToggle ScreenShakeItem;
	public MenuListItemToggle SkipBaseIntroItem;
    public MenuListItemToggle DisableTutorialPopUpsItem;
    public MenuListItemToggle AllowDataTrackingItem;
    public MenuListItemToggle AccessibilityReduceEnemyLevel;
    public MenuListItemToggle AccessibilityDisableResetActions;
    public MenuListItemToggle AccessibilityReduceCorruption;
    public MenuListItemToggle AccessibilityDisableCorruption;
    public MenuListItemToggle AccessibilityColorblindAether;
    public MenuListItem ResolutionSelectionItem;
	public MenuListItem LanguageSelectionItem;

	public TMPro.TextMeshPro CurrentResolutionText;
	public TMPro.TextMeshPro CurrentLanguageText;

	public PagingHeader[] Pages;

    public MenuInputReminder InputReminder;
    public ButtonView ButtonLeft;
	public ButtonViewSettings ButtonLeftSettings;
    public ButtonView ButtonRight;
	public ButtonViewSettings ButtonRightSettings;

    public MenuListItem[] RevertChangesButtons;
	
	[Header("Settings")]
	public SettingsSnapshot defaultSettings;

    [Header("Events")]
    public UnityEvent OnClose;

    /// <summary>
    /// Open is read from the root UI object, so it follows that object's active state, including
    /// its parents'.
    /// </summary>
    public bool IsOpen => UiParent.activeInHierarchy;

    // Managerial
    private int currentPageIndex;
    /// <summary>
    /// One flag per entry in Pages, set when a setter runs while that page is shown. The flag for
    /// the current page decides whether every revert button is enabled.
    /// </summary>
    private bool[] revertEnabled;

    // Input
    private InputActions input;

    /// <summary>
    /// Holds the values captured by the latest Open. Revert reads them back for the current page.
    /// </summary>
    private SettingsSnapshot rollBackSnapshot;

    /// <summary>
    /// The cast in ApplySnapshot maps currentPageIndex onto this enum, so Pages must be ordered
    /// Gameplay, Input, Audio, Video, Accessibility. For example, index 2 applies audio settings.
    /// </summary>
    private enum SettingsPage
    {
        Gameplay,
        Input,
        Audio,
        Video,
        Accessibility,
    }

    private void Awake()
	{
		// The event is replaced with a fresh instance, so any listeners assigned in the Inspector
		// are dropped.
		OnClose = new UnityEvent();

        // Cancelling either selection list closes it the same way as picking an item, minus
        // applying a value.
        AvailableResolutionsList.OnSelectionCancelled = CloseResolutionSelection;
		AvailableResolutionsList.OnItemSelected = HandleResolutionSelected;

		AvailableLanguagesList.OnSelectionCancelled = CloseLanguageSelection;
        AvailableLanguagesList.OnItemSelected = HandleLanguageSelected;
        ResolutionSelectionItem.OnItemSelected.AddListener(_ => OpenResolutionSelection());
		LanguageSelectionItem.OnItemSelected.AddListener(_ => OpenLanguageSelection());

		DataTrackingDisclaimer.gameObject.SetActive(true);
        UiParent.SetActive(false);

        input = new InputActions();
        input.Main.LeftMonster.started      += value => GoToPreviousPage();
        input.Main.RightMonster.started     += value => GoToNextPage();
        input.Main.Cancel.started			+= value => Close();
        // Input stays off until Open enables it.
        input.Disable();

        foreach (var page in Pages) {
            page.AddOnHoverFunction(InputReminder.Show);
        }

	    // Sized once here, so adding pages after Awake would leave pages without a flag.
	    revertEnabled = new bool[Pages.Length];
    }

	public void Open(UnityAction callback)
	{
		// Listen for audio UI state
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
		
		// Create snapshot
		CreateSettingsSnapshot();
		
		// Set revert buttons as disabled
        for (int i = 0; i < Pages.Length; i++) {
            // Every page starts as unchanged for this session, since the snapshot was just taken.
            DisableRevertSettings(i);
        }
        
        // Set initial values
		MasterItem.SetToggleState(AudioController.Instance.IsMasterPlaying, false);
		MasterItem.SetSliderValue(AudioController.Instance.MasterVolume, false);
		MusicItem.SetToggleState(AudioController.Instance.IsMusicPlaying, false);
		MusicItem.SetSliderValue(AudioController.Instance.MusicVolume, false);
		// Music and SFX items can only be used while master audio is playing. SetMasterPlaying
		// keeps the same rule on later changes.
		MusicItem.SetDisabled(!AudioController.Instance.IsMasterPlaying);
		SfxItem.SetToggleState(AudioController.Instance.IsSfxPlaying, false);
		SfxItem.SetSliderValue(AudioController.Instance.SfxVolume, false);
		SfxItem.SetDisabled(!AudioController.Instance.IsMasterPlaying);
		SoundInBackgroundItem.SetState(AudioController.Instance.PlaySoundInBackground, false);
		UseHeadphonesItem.SetState(AudioController.Instance.UsingHeadphones, false);

		WindowedModeItem.SetState(ScreenSettingsController.Instance.IsWindowed, false);

		CurrentResolutionText.text = GetCurrentResolutionText();

		ScreenShakeItem.SetState(ScreenSettingsController.Instance.IsScreenShakeEnabled, false);

		SkipBaseIntroItem.SetState(GameSettingsController.Instance.SkipTutorial, false);
        DisableTutorialPopUpsItem.SetState(GameSettingsController.Instance.DisableDynamicTutorials, false);

		CurrentLanguageText.text = GetCurrentLanguageText();
		
		AllowDataTrackingItem.SetState(GameSettingsController.Instance.AllowDataTracking, false);

		AccessibilityReduceEnemyLevel.SetState(GameSettingsController.Instance.AccessibilityReduceEnemyLevel, false);
		AccessibilityDisableResetActions.SetState(GameSettingsController.Instance.AccessibilityDisableResetActions, false);
		AccessibilityReduceCorruption.SetState(GameSettingsController.Instance.AccessibilityReduceCorruption, false);
		AccessibilityDisableCorruption.SetState(GameSettingsController.Instance.AccessibilityDisableCorruption, false);
		AccessibilityColorblindAether.SetState(GameSettingsController.Instance.AccessibilityColorblindAether, false);

		// The four gameplay-affecting accessibility options can be changed only from the main menu
		// or in PilgrimsRest. ApplyAccessibilitySettings checks the same condition.
		AccessibilityReduceEnemyLevel.SetDisabled(!GameStateManager.Instance.IsMainMenu && ExplorationController.Instance.CurrentArea != EArea.PilgrimsRest);
        AccessibilityDisableResetActions.SetDisabled(!GameStateManager.Instance.IsMainMenu && ExplorationController.Instance.CurrentArea != EArea.PilgrimsRest);
        AccessibilityReduceCorruption.SetDisabled(!GameStateManager.Instance.IsMainMenu && ExplorationController.Instance.CurrentArea != EArea.PilgrimsRest);
        AccessibilityDisableCorruption.SetDisabled(!GameStateManager.Instance.IsMainMenu && ExplorationController.Instance.CurrentArea != EArea.PilgrimsRest);

		// Activate first page
        for (int i = 0; i < Pages.Length; i++) {
            // currentPageIndex is not reset on Close, so the menu reopens on the page that was
            // last shown.
            Pages[i].SetActive(i == currentPageIndex);
        }
        UiParent.SetActive(true);

		// ADD Callback to OnClose event
		if (callback != null)
		{
			// One listener is added per Open, and Close removes them all after invoking them.
			OnClose.AddListener(callback);
		}

        // Setup buttons
        ButtonLeft.ApplySettings(ButtonLeftSettings, input);
        // The paging buttons are bound to this menu's input actions.
        ButtonRight.ApplySettings(ButtonRightSettings, input);
        ButtonLeft.Show();
        ButtonRight.Show();

        // Listen for input
        Utils.AssignInputToMouseEventHandlers(input, gameObject);
        input.Enable();
		
        // Add new layer to game state
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, true, true);
	}

	public void Close()
	{
        // Remove state layer
        GameStateManager.Instance.RemoveStateLayer(this);
		
        // Stop listening for audio UI state
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);

        // Disable input
        input.Disable();

        // Disable visuals
        foreach (var page in Pages) {
            page.SetActive(false);
        }
        UiParent.SetActive(false);

        // Invoke and remove OnClose event
        OnClose?.Invoke();
		// Clearing after the invoke means a callback passed to Open fires only once.
		OnClose.RemoveAllListeners();
	}

    /// <summary>
    /// Runs when this menu's state layer gains or loses the top position.
    /// </summary>
    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (isActiveLayer)
        {
            input.Enable();
            Pages[currentPageIndex].SetLocked(false);
        }
        else
        {
			// The selection lists are closed first because their close methods re-enable input and
			// unlock the page. Input is then disabled and the page locked afterwards so that the
			// layer stays inert.
			CloseLanguageSelection();
			CloseResolutionSelection();
			
            input.Disable();
            Pages[currentPageIndex].SetLocked(true);
        }
    }

    public void GoToPreviousPage()
	{
		// Wraps downward. With 5 pages, index 0 becomes -1 and then 4. Pages must hold at least
		// one page for the loop to end.
		currentPageIndex--;

		while (currentPageIndex < 0)
		{
			currentPageIndex += Pages.Length;
		}
		
		for (var i = 0; i < Pages.Length; i++)
		{
			Pages[i].SetActive(i == currentPageIndex);
		}

		// Revert buttons now reflect the newly shown page's flag.
		UpdateRevertButtons();
    }

	public void GoToNextPage()
	{
		currentPageIndex++;

		// Wraps upward. With 5 pages, index 4 becomes 5 and then 0.
		while (currentPageIndex >= Pages.Length)
		{
			currentPageIndex -= Pages.Length;
		}
		
		for (var i = 0; i < Pages.Length; i++)
		{
			Pages[i].SetActive(i == currentPageIndex);
		}

        UpdateRevertButtons();
    }

    public void OnPageIndexClicked(int index)
    {
        // The index is used as given, so it must be a valid position in Pages.
        currentPageIndex = index;
        for (var i = 0; i < Pages.Length; i++)
        {
            Pages[i].SetActive(i == currentPageIndex);
        }

        UpdateRevertButtons();
    }

    #region Audio Settings

    public void SetMasterVolume(float volume)
	{
		AudioController.Instance.SetMasterVolume(volume);
        // The change is credited to whichever page is visible, which is the Audio page during
        // normal use.
        EnableRevertSettings(currentPageIndex);
    }

	public void SetMasterPlaying(bool shouldPlay)
	{
		AudioController.Instance.SetMasterPlaying(shouldPlay);
		// Turning master off greys out the music and SFX items without changing their own playing
		// state.
		MusicItem.SetDisabled(!shouldPlay);
		SfxItem.SetDisabled(!shouldPlay);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetMusicVolume(float volume)
	{
		AudioController.Instance.SetMusicVolume(volume);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetMusicPlaying(bool shouldPlay)
	{
		AudioController.Instance.SetMusicPlaying(shouldPlay);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetSfxVolume(float volume)
	{
		AudioController.Instance.SetSfxVolume(volume);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetSfxPlaying(bool shouldPlay)
	{
		AudioController.Instance.SetSfxPlaying(shouldPlay);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetPlayingSoundInBackground(bool shouldPlay)
	{
		AudioController.Instance.SetPlayingSoundInBackground(shouldPlay);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetUsingHeadphones(bool useHeadphones)
	{
		AudioController.Instance.SetUsingHeadphones(useHeadphones);
        EnableRevertSettings(currentPageIndex);
    }

	#endregion

	#region Video Settings

	public void SetScreenWindowed(bool isWindowed)
	{
		ScreenSettingsController.Instance.SetWindowed(isWindowed);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetScreenResolution(int resolutionIndex)
	{
		var resolution = ScreenSettingsController.Instance.GetResolution(resolutionIndex);
		// resolutionIndex is looked up through ScreenSettingsController, and the resulting width
		// and height are applied.
		ScreenSettingsController.Instance.SetResolution(resolution.x, resolution.y);
        
        CurrentResolutionText.text = GetCurrentResolutionText();
        EnableRevertSettings(currentPageIndex);
    }

    public void OpenResolutionSelection()
    {
        input.Disable();
        // Main input is disabled and the page locked so that navigation only reaches the open
        // list.
        Pages[currentPageIndex].SetLocked();

        // Old entries are cleared so that reopening the list does not duplicate them.
        AvailableResolutionsList.Clear(true);
        var availableResolutions = ScreenSettingsController.Instance.GetAvailableResolutions();

		// Entries are added in the order GetAvailableResolutions returns, so the list position
		// chosen later is passed back as an index in that order.
		foreach (var resolution in availableResolutions)
		{
			var resString = ScreenSettingsController.Instance.GetResolutionString(resolution);
			AvailableResolutionsList.AddTextItem(resString);
		}

        ShadeLayer.SetActive(true);
        AvailableResolutionsList.gameObject.SetActive(true);
        AvailableResolutionsList.Open();
    }

    public void CloseResolutionSelection()
    {
        // Undoes what OpenResolutionSelection disabled. It also runs from the layer callback when
        // the list was never opened.
        input.Enable();
        Pages[currentPageIndex].SetLocked(false);

		AvailableResolutionsList.Close(true);
		AvailableResolutionsList.gameObject.SetActive(false);
		ShadeLayer.SetActive(false);
    }

    public void HandleResolutionSelected(MenuListItem selecteditem)
    {
		// The list's CurrentIndex is used rather than the item passed in.
		SetScreenResolution(AvailableResolutionsList.CurrentIndex);
        CloseResolutionSelection();
    }

    private string GetCurrentResolutionText() => $"{Loca.TEXT("Current")}: {ScreenSettingsController.Instance.GetResolutionString(ScreenSettingsController.Instance.ScreenResolution)}";

	public void SetScreenShakeEnabled(bool enabled)
	{
		ScreenSettingsController.Instance.SetScreenShakeEnabled(enabled);
        EnableRevertSettings(currentPageIndex);
    }

	#endregion

	#region General Settings

	public void SetSkipTutorialIntro(bool shouldSkip)
	{
		GameController.Instance.GameSettingsController.SetSkipTutorial(shouldSkip);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetDisableDynamicTutorial(bool shouldDisable)
	{
		GameController.Instance.GameSettingsController.SetDisableDynamicTutorials(shouldDisable);
        EnableRevertSettings(currentPageIndex);
    }

	public void OpenLanguageSelection()
    {
        input.Disable();
        Pages[currentPageIndex].SetLocked();

        AvailableLanguagesList.Clear(true);
        var availableLanguages = LocalisationData.Instance.GetAvailableLanguages();

		// Entries follow the order of GetAvailableLanguages. HandleLanguageSelected relies on the
		// same order when it indexes a fresh call.
		foreach (var language in availableLanguages)
		{
			AvailableLanguagesList.AddTextItem(Loca.GetLanguageString(language));
		}

        ShadeLayer.SetActive(true);
        AvailableLanguagesList.gameObject.SetActive(true);
        AvailableLanguagesList.Open();
    }

    public void CloseLanguageSelection()
    {
        input.Enable();
        Pages[currentPageIndex].SetLocked(false);
		
		AvailableLanguagesList.Close(true);
		AvailableLanguagesList.gameObject.SetActive(false);
        ShadeLayer.SetActive(false);
    }

    public void HandleLanguageSelected(MenuListItem selecteditem)
    {
		// CurrentIndex picks from a new call to GetAvailableLanguages. This matches the list only
		// if that call returns the same order as when the list was built.
		var language = LocalisationData.Instance.GetAvailableLanguages()[AvailableLanguagesList.CurrentIndex];
		SetCurrentLanguage(language);
        CloseLanguageSelection();
    }


	public void SetCurrentLanguage(ELanguage language)
	{
		GameSettingsController.Instance.SetLanguage(language);
		// The label is refreshed so it shows the newly set language.
		CurrentLanguageText.text = GetCurrentLanguageText();
	}

    private string GetCurrentLanguageText() => $"{Loca.TEXT("Current")}: {GameController.Instance.LocalisationData.GetCurrentLanguageDisplayString()}";
	
	public void SetAllowDataTracking(bool allow)
	{
        EnableRevertSettings(currentPageIndex);

		// The toggle shows the requested value at once, but turning tracking on is not written
		// here. It waits on the disclaimer.
		AllowDataTrackingItem.SetState(allow, false);
		
		if (allow)
		{
			// The page stays locked while the disclaimer is shown.
			Pages[currentPageIndex].SetLocked();
			// The disclaimer is handed OnDataTrackingDisplaimerClosed to run when it closes.
			DataTrackingDisclaimer.Open(OnDataTrackingDisplaimerClosed);
		}
		else
		{
			// Turning tracking off needs no disclaimer and is written at once.
			GameController.Instance.GameSettingsController.SetAllowDataTracking(allow);
		}
	}

	public void OnDataTrackingDisplaimerClosed()
	{
		// Resyncs the toggle with the stored value. If the disclaimer did not store true, the
		// toggle falls back to off.
		AllowDataTrackingItem.SetState(GameController.Instance.GameSettingsController.AllowDataTracking, false);
	}

	#endregion

	#region Accessibility Settings

	public void SetAccessibilityReduceEnemyLevel(bool reduceEnemyLevel)
    {
		GameSettingsController.Instance.SetAccessibilityReduceEnemyLevel(reduceEnemyLevel);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetAccessibilityDisableResetActions(bool disableResetActions)
    {
        GameSettingsController.Instance.SetAccessibilityDisableResetActions(disableResetActions);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetAccessibilityReduceCorruption(bool reduceCorruption)
    {
        GameSettingsController.Instance.SetAccessibilityReduceCorruption(reduceCorruption);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetAccessibilityDisableCorruption(bool disableCorruption)
    {
        GameSettingsController.Instance.SetAccessibilityDisableCorruption(disableCorruption);
        EnableRevertSettings(currentPageIndex);
    }

	public void SetAccessibilityColorblindAether(bool colorblindAether)
    {
        GameSettingsController.Instance.SetAccessibilityColorblindAether(colorblindAether);
        EnableRevertSettings(currentPageIndex);
    }

	#endregion

    #region Menu Buttons Functionality

    public void CreateSettingsSnapshot()
	{
		// A new ScriptableObject instance is made on each call, and values for all pages are
		// captured together.
		var settingsSnapshot = ScriptableObject.CreateInstance<SettingsSnapshot>();

		// Audio
		settingsSnapshot.MasterEnabled = AudioController.Instance.IsMasterPlaying;
		settingsSnapshot.MasterVolume = AudioController.Instance.MasterVolume;
		settingsSnapshot.MusicEnabled = AudioController.Instance.IsMusicPlaying;
		settingsSnapshot.MusicVolume = AudioController.Instance.MusicVolume;
		settingsSnapshot.SfxEnabeld = AudioController.Instance.IsSfxPlaying;
		settingsSnapshot.SfxVolume = AudioController.Instance.SfxVolume;
		settingsSnapshot.PlaySoundInBackground = AudioController.Instance.PlaySoundInBackground;
		settingsSnapshot.UseHeadphones = AudioController.Instance.UsingHeadphones;

		// Video
		settingsSnapshot.WindowedMode = ScreenSettingsController.Instance.IsWindowed;
		// The resolution is stored as an index. ApplyVideoSettings skips it when negative.
		settingsSnapshot.ResolutionIndex = ScreenSettingsController.Instance.GetCurrentResolutionIndex();
        settingsSnapshot.ScreenShakeEnabled = ScreenSettingsController.Instance.IsScreenShakeEnabled;

		// General
		settingsSnapshot.SkipBaseIntro = GameSettingsController.Instance.SkipTutorial;
		settingsSnapshot.DisableTutorialPopups = GameSettingsController.Instance.DisableDynamicTutorials;
		settingsSnapshot.CurrentLanguage = GameSettingsController.Instance.CurrentLanguage;
		settingsSnapshot.AllowDataTracking = GameSettingsController.Instance.AllowDataTracking;

		// Accessibility
		settingsSnapshot.AccessibilityReduceEnemyLevel = GameSettingsController.Instance.AccessibilityReduceEnemyLevel;
		settingsSnapshot.AccessibilityDisableResetActions = GameSettingsController.Instance.AccessibilityDisableResetActions;
		settingsSnapshot.AccessibilityReduceCorruption = GameSettingsController.Instance.AccessibilityReduceCorruption;
		settingsSnapshot.AccessibilityDisableCorruption = GameSettingsController.Instance.AccessibilityDisableCorruption;
		settingsSnapshot.AccessibilityColorblindAether = GameSettingsController.Instance.AccessibilityColorblindAether;

		rollBackSnapshot = settingsSnapshot;
	}

	public void RevertSettingChanges()
    {
		// The Set methods called while applying re-enable the revert flag, so the flag is cleared
		// after applying and not before.
		ApplySnapshot(rollBackSnapshot);
        DisableRevertSettings(currentPageIndex);
    }

	public void ResetToDefaultSettings()
    {
		// Only the visible page is reset. Because the setters mark the page as changed, revert
		// stays enabled afterwards and returns to the values from Open.
		ApplySnapshot(defaultSettings);
    }

	public void ApplySnapshot(SettingsSnapshot snapshot, bool currentPageOnly = true)
    {
		// Only the visible page is applied, chosen by casting currentPageIndex to SettingsPage.
		switch ((SettingsPage)currentPageIndex)
        {
			case SettingsPage.Gameplay:
			{
				ApplyGameplaySettings(snapshot);
                break;
			}
			case SettingsPage.Input:
			{
				ApplyInputSettings(snapshot);
                break;
			}
			case SettingsPage.Audio:
			{
				ApplyAudioSettings(snapshot);
				break;
			}
			case SettingsPage.Video:
			{
				ApplyVideoSettings(snapshot);
				break;
			}
			case SettingsPage.Accessibility:
			{
				ApplyAccessibilitySettings(snapshot);
				break;
			}			
			default:
			{
                // Reached when Pages holds more entries than the enum, for example at index 5.
                Debug.LogWarning($"WARNING - Trying to apply settings to unknown page number {currentPageIndex}");
                break;
			}
        }        
	}

	#region Application

    // GAMEPLAY
	private void ApplyGameplaySettings(SettingsSnapshot snapshot)
	{
        // Each value is written through the same setter the UI uses, and the item is then updated
        // to match.
        SetSkipTutorialIntro(snapshot.SkipBaseIntro);
        SkipBaseIntroItem.SetState(snapshot.SkipBaseIntro, false);
        
        SetDisableDynamicTutorial(snapshot.DisableTutorialPopups);
        DisableTutorialPopUpsItem.SetState(snapshot.DisableTutorialPopups, false);
        
        // SetCurrentLanguage already refreshes the label, so the next line sets the same text
        // again.
        SetCurrentLanguage(snapshot.CurrentLanguage);
        CurrentLanguageText.text = GetCurrentLanguageText();
        
        // The value is written directly, bypassing SetAllowDataTracking, so no disclaimer opens
        // when restoring a snapshot.
        GameController.Instance.GameSettingsController.SetAllowDataTracking(snapshot.AllowDataTracking);
        AllowDataTrackingItem.SetState(snapshot.AllowDataTracking, false);
    }

    // INPUT
    private void ApplyInputSettings(SettingsSnapshot snapshot)
    {
    }
    
    // AUDIO
    private void ApplyAudioSettings(SettingsSnapshot snapshot)
    {
        // Master is applied first, so the music and SFX items are enabled or disabled before their
        // own values are set.
        SetMasterPlaying(snapshot.MasterEnabled);
        MasterItem.SetToggleState(snapshot.MasterEnabled, false);

        SetMasterVolume(snapshot.MasterVolume);
        MasterItem.SetSliderValue(snapshot.MasterVolume, false);

        SetMusicPlaying(snapshot.MusicEnabled);
        MusicItem.SetToggleState(snapshot.MusicEnabled, false);

        SetMusicVolume(snapshot.MusicVolume);
        MusicItem.SetSliderValue(snapshot.MusicVolume, false);

        SetSfxPlaying(snapshot.SfxEnabeld);
        SfxItem.SetToggleState(snapshot.SfxEnabeld, false);

        SetSfxVolume(snapshot.SfxVolume);
        SfxItem.SetSliderValue(snapshot.SfxVolume, false);

        SetPlayingSoundInBackground(snapshot.PlaySoundInBackground);
        SoundInBackgroundItem.SetState(snapshot.PlaySoundInBackground, false);

        SetUsingHeadphones(snapshot.UseHeadphones);
        UseHeadphonesItem.SetState(snapshot.UseHeadphones, false);

    }
    
    // VIDEO
    private void ApplyVideoSettings(SettingsSnapshot snapshot)
    {
        SetScreenWindowed(snapshot.WindowedMode);
        WindowedModeItem.SetState(snapshot.WindowedMode, false);

        // A negative index leaves the current resolution untouched.
        if (snapshot.ResolutionIndex >= 0)
        {
            // SetScreenResolution already refreshes the resolution label.
            SetScreenResolution(snapshot.ResolutionIndex);
            CurrentResolutionText.text = GetCurrentResolutionText();
        }

        SetScreenShakeEnabled(snapshot.ScreenShakeEnabled);
        ScreenShakeItem.SetState(snapshot.ScreenShakeEnabled, false);
    }
    
    // ACCESSIBILITY
    private void ApplyAccessibilitySettings(SettingsSnapshot snapshot)
    {
        // The four gameplay-affecting options are restored only where Open leaves them editable.
        if (GameStateManager.Instance.IsMainMenu ||
		    ExplorationController.Instance.CurrentArea == EArea.PilgrimsRest)
        {
            SetAccessibilityReduceEnemyLevel(snapshot.AccessibilityReduceEnemyLevel);
            AccessibilityReduceEnemyLevel.SetState(snapshot.AccessibilityReduceEnemyLevel, false);

            SetAccessibilityDisableResetActions(snapshot.AccessibilityDisableResetActions);
            AccessibilityDisableResetActions.SetState(snapshot.AccessibilityDisableResetActions, false);

            SetAccessibilityReduceCorruption(snapshot.AccessibilityReduceCorruption);
            AccessibilityReduceCorruption.SetState(snapshot.AccessibilityReduceCorruption, false);

            SetAccessibilityDisableCorruption(snapshot.AccessibilityDisableCorruption);
            AccessibilityDisableCorruption.SetState(snapshot.AccessibilityDisableCorruption, false);
        }

		// Colorblind Aether is applied in every location, matching Open, which never disables that
		// item.
		SetAccessibilityColorblindAether(snapshot.AccessibilityColorblindAether);
		AccessibilityColorblindAether.SetState(snapshot.AccessibilityColorblindAether, false);
    }

	#endregion
	#endregion

	/// <summary>
	/// A change on one page does not enable revert on the others. For example, after an Audio
	/// change the buttons stay disabled on Video until something there changes.
	/// </summary>
	private void EnableRevertSettings(int pageIndex)
    {
        revertEnabled[pageIndex] = true;
        UpdateRevertButtons();
    }
    
    private void DisableRevertSettings(int pageIndex)
    {
        revertEnabled[pageIndex] = false;
        UpdateRevertButtons();
    }

    private void UpdateRevertButtons()
    {
        foreach (var button in RevertChangesButtons)
        {
            // Every revert button shares the current page's flag.
            button.SetDisabled(!revertEnabled[currentPageIndex]);
        }
    }

}
