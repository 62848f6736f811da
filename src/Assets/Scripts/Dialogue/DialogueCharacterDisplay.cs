/*
 * Drives a dialogue portrait and its two text boxes. The portrait moves between Hidden, Inactive
 * and Active: the public show and hide methods pick a target state, record the prior one, then
 * apply the look for that pair. For each pair the Get...Tween methods take the matching inspector
 * tween settings and overwrite their start and end values with the per-state position, color and
 * scale, which are then either snapped to or tweened. A normal-dialogue box and a choice-event box
 * are faded in, faded out or swapped by coroutines, all tracked in one list. ShowNormalDialogue,
 * ShowChoiceEvent, Hide and ShowInactive each first run StopOngoingAnimations, which stops those
 * coroutines, ends running tweens and bumps a version counter so stale delayed callbacks do
 * nothing.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class DialogueCharacterDisplay : MonoBehaviour
{
    [Header("Character - References")]
    public SpriteRenderer Character;
    public SpriteColor CharacterColor;
    public bool MirrorHorizontally;

    /// <summary>
    /// Hidden is the zero value, so a fresh component counts as hidden and its first show call
    /// tweens out of the hidden settings.
    /// </summary>
    public enum CharacterState
    {
        Hidden,
        Inactive,
        Active
    }

    [Header("Character - Active")]
    public Transform CharacterActivePosition;
    public Color CharacterActiveColor;
    public Vector3 CharacterActiveScale;
    [Space]
    [Tooltip("Actual colors here will be ignored. The character colors will be used instead.")]
    public ColorTweenData ColorHiddenToActive;
    [Tooltip("Actual positions here will be ignored. The position transforms will be used instead.")]
    public PositionTweenData PositionHiddenToActive;
    [Tooltip("Actual scales here will be ignored. The character scales will be used instead.")]
    public ScaleTweenData ScaleHiddenToActive;
    [Space]
    [Tooltip("Actual colors here will be ignored. The character colors will be used instead.")]
    public ColorTweenData ColorInactiveToActive;
    [Tooltip("Actual positions here will be ignored. The position transforms will be used instead.")]
    public PositionTweenData PositionInactiveToActive;
    [Tooltip("Actual scales here will be ignored. The character scales will be used instead.")]
    public ScaleTweenData ScaleInactiveToActive;

    [Header("Character - Inactive")]
    public Transform CharacterInactivePosition;
    public Color CharacterInactiveColor;
    public Vector3 CharacterInactiveScale;
    [Space]
    [Tooltip("Actual colors here will be ignored. The character colors will be used instead.")]
    public ColorTweenData ColorHiddenToInactive;
    [Tooltip("Actual positions here will be ignored. The position transforms will be used instead.")]
    public PositionTweenData PositionHiddenToInactive;
    [Tooltip("Actual scales here will be ignored. The character scales will be used instead.")]
    public ScaleTweenData ScaleHiddenToInactive;
    [Space]
    [Tooltip("Actual colors here will be ignored. The character colors will be used instead.")]
    public ColorTweenData ColorActiveToInactive;
    [Tooltip("Actual positions here will be ignored. The position transforms will be used instead.")]
    public PositionTweenData PositionActiveToInactive;
    [Tooltip("Actual scales here will be ignored. The character scales will be used instead.")]
    public ScaleTweenData ScaleActiveToInactive;

    [Header("Character - Hidden")]
    public Transform CharacterHiddenPosition;
    public Color CharacterHiddenColor;
    public Vector3 CharacterHiddenScale;
    [Space]
    [Tooltip("Actual colors here will be ignored. The character colors will be used instead.")]
    public ColorTweenData ColorInactiveToHidden;
    [Tooltip("Actual positions here will be ignored. The position transforms will be used instead.")]
    public PositionTweenData PositionInactiveToHidden;
    [Tooltip("Actual scales here will be ignored. The character scales will be used instead.")]
    public ScaleTweenData ScaleInactiveToHidden;
    [Space]
    [Tooltip("Actual colors here will be ignored. The character colors will be used instead.")]
    public ColorTweenData ColorActiveToHidden;
    [Tooltip("Actual positions here will be ignored. The position transforms will be used instead.")]
    public PositionTweenData PositionActiveToHidden;
    [Tooltip("Actual scales here will be ignored. The character scales will be used instead.")]
    public ScaleTweenData ScaleActiveToHidden;

    // State
    private bool isTalking;
    /// <summary>
    /// The last tweens started on the portrait, kept so StopOngoingAnimations can end them and so
    /// the snap path can pass the color tween's object to SetColor.
    /// </summary>
    private ColorTween characterColorTween;
    private PositionTween characterPositionTween;
    private ScaleTween characterScaleTween;
    /// <summary>
    /// Both are updated together by SetCharacterState; the tween getters read the pair, so the
    /// state must be set before SetCharacterDisplayState is called.
    /// </summary>
    private CharacterState currentCharacterState;
    private CharacterState previousCharacterState;
    /// <summary>
    /// Bumped by StopOngoingAnimations; a delayed callback captures the value when it is scheduled
    /// and runs only if the value is still the same.
    /// </summary>
    private int displayStateVersion;

    [Header("Normal Dialogue - References")]
    public GameObject TextBoxContainer;
    public Animator TextBoxAnimator;
    public GameObject TextBox;
    public GameObject TextBoxArrow;
    public TextMeshPro NameText;
    public TextMeshPro DialogueText;
    public MenuList DialogOptions;

    [Header("Normal Dialogue - Animation")]
    public Transform TextBoxWithOptionsPosition;
    public Transform TextBoxNoOptionsPosition;
    [FormerlySerializedAs("AnimationFadeIn")]
    public AnimationClip AnimationFadeInDialogue;
    [FormerlySerializedAs("AnimationFadeOut")]
    public AnimationClip AnimationFadeOutDialogue;
    public AnimationClip AnimationStayActiveDialogue;

    [Header("Choice Event - References")]
    public GameObject EventTextBoxContainer;
    public Animator EventTextBoxAnimator;
    public GameObject EventTextBox;
    public TextMeshPro EventText;
    public MenuList ChoiceEventOptions;
    public MenuListItem ChoiceEventRefusePrefab;
    public MenuListItem ChoiceEventSmallPrefab;
    public SkillTooltip SkillTooltip;
    public KeywordTooltipList KeywordList;

    [Header("Choice Event - Animation")]
    public AnimationClip AnimationFadeInEvent;
    public AnimationClip AnimationFadeOutEvent;
    public AnimationClip AnimationStayActiveEvent;

    private bool isNormalDialogue;

    /// <summary>
    /// Holds every fade coroutine, including the inner steps of the switch coroutines, so
    /// StopOngoingAnimations can stop them all; entries are removed only by that method's Clear.
    /// </summary>
    private List<Coroutine> currentCoroutines = new();

    public bool IsTalking => isTalking;
    public bool IsHidden => currentCharacterState == CharacterState.Hidden;
    /// <summary>
    /// isNormalDialogue starts false, so before the first ShowNormalDialogue or ShowChoiceEvent the
    /// display reports event mode; Hide and ShowInactive leave the mode unchanged.
    /// </summary>
    public bool IsDisplayingDialogue => isNormalDialogue;
    public bool IsDisplayingEvent => !isNormalDialogue;

    public bool KeywordsEnabled
    {
        get;
        set;
    }
    public bool IsTextComplete
    {
        get { return true; }
    }

    /// <summary>
    /// Hovering is hooked only on the event list, since tooltips come from event choices; mouse
    /// clicks on either list go to the same confirm handler.
    /// </summary>
    private void Awake()
    {
        SkillTooltip.gameObject.SetActive(true);
        ChoiceEventOptions.OnItemHovered += OnEventOptionHovered;
        ChoiceEventOptions.OnMouseItemSelected += OnOptionMouseClicked;
        DialogOptions.OnMouseItemSelected += OnOptionMouseClicked;
    }

    /// <summary>
    /// In normal-dialogue mode a speaking character becomes Active and its text box appears;
    /// otherwise it becomes Inactive and both boxes are hidden, so the sprite stays on screen
    /// without speaking.
    /// </summary>
    public void ShowNormalDialogue(bool animate, bool asActive)
    {
        isNormalDialogue = true;

        StopOngoingAnimations();
        SetCharacterState(asActive ? CharacterState.Active : CharacterState.Inactive);
        SetCharacterDisplayState(animate);

        // The object is activated before any box method runs, since those start coroutines and the
        // hide methods only animate when the object is active in the hierarchy.
        gameObject.SetActive(true);

        if(asActive)
        {
            ShowDialogueTextBox(animate);

            isTalking = true;
        }
        else
        {
            HideEventTextBox(animate);
            HideDialogueTextBox(animate);
        }
    }

    /// <summary>
    /// Event mode has no idle pose: a non-speaking character goes to Hidden, and the else branch
    /// hands over to Hide, which repeats the stop and the state change and then deactivates the
    /// object.
    /// </summary>
    public void ShowChoiceEvent(bool animate, bool asActive)
    {
        isNormalDialogue = false;

        StopOngoingAnimations();
        SetCharacterState(asActive ? CharacterState.Active : CharacterState.Hidden);
        SetCharacterDisplayState(animate);

        gameObject.SetActive(true);

        if(asActive)
        {
            ShowEventTextBox(animate);

            isTalking = true;
        }
        else
        {
            Hide(animate);
        }
    }

    /// <summary>
    /// Moves the portrait to Hidden, hides both boxes and deactivates the object: at once when not
    /// animating, or after the portrait tweens when animating.
    /// </summary>
    public void Hide(bool animate)
    {
        StopOngoingAnimations();
        SetCharacterState(CharacterState.Hidden);

        isTalking = false;

        HideDialogueTextBox(animate);
        HideEventTextBox(animate);

        if (!animate)
        {
            SetCharacterDisplayState(false);
            gameObject.SetActive(false);
        }
        else
        {
            // The callback fires after the slowest tween. If another show or hide call happens
            // first, the version check skips it, so the object is not turned off under a newer
            // state. Example: Hide(true) leaves the version at n; a ShowNormalDialogue before the
            // timer fires raises it to n+1, so the captured n no longer matches.
            SetCharacterDisplayState(true, () => gameObject.SetActive(false));
        }
    }

    /// <summary>
    /// Leaves the object active but silent: dialogue characters drop to Inactive, event characters
    /// to Hidden, and both option lists are emptied so no stale choices stay selectable.
    /// </summary>
    public void ShowInactive(bool animate, bool isEvent)
    {
        StopOngoingAnimations();
        SetCharacterState(isEvent ? CharacterState.Hidden : CharacterState.Inactive);

        HideDialogueTextBox(animate);
        HideEventTextBox(animate);

        ClearDialogOptions();
        ClearEventOptions();

        SetCharacterDisplayState(animate);
        gameObject.SetActive(true);

        isTalking = false;
    }

    public void SetCharacter(DialogueCharacter character)
    {
        NameText.text = character.CharacterName;
        Character.sprite = character.CharacterSprite;
    }

    /// <summary>
    /// Without animation it writes the end color, the parent's local position and the sprite's
    /// local scale directly. With animation it starts one tween for each and can schedule a
    /// callback for when the slowest one ends. Position is driven on the sprite's parent, while
    /// color and scale act on the sprite itself.
    /// </summary>
    private void SetCharacterDisplayState(bool animate, UnityEngine.Events.UnityAction callback = null)
    {
        PositionTweenData positionTween = GetCharacterPositionTween();
        ColorTweenData colorTween = GetCharacterColorTween();
        ScaleTweenData scaleTween = GetCharacterScaleTween();

        if (!animate)
        {
            CharacterColor.SetColor(colorTween.endColor, characterColorTween != null ? characterColorTween.gameObject : null);
            Character.transform.parent.localPosition = positionTween.endPosition;
            Character.transform.localScale = scaleTween.endScale;
        }
        else
        {
            characterPositionTween = PositionTween.StartTween(Character.transform.parent.gameObject, positionTween);
            characterColorTween = ColorTween.StartTween(Character.gameObject, colorTween);
            characterScaleTween = ScaleTween.StartTween(Character.gameObject, scaleTween);

            // Example: position 0.3s with a 0.1s delay, color 0.5s, and scale 0.2s with a 0.4s
            // delay give max(0.4, 0.5, 0.6) = 0.6s.
            float duration = Mathf.Max(positionTween.duration + positionTween.delay, colorTween.duration + colorTween.delay, scaleTween.duration + scaleTween.delay);

            if (callback != null)
            {
                int version = displayStateVersion;
                Timer.StartTimer(gameObject, duration, () => { if (version == displayStateVersion) callback(); });
            }
        }
    }

    private void StopOngoingAnimations()
    {
        // Incremented first so that any pending Hide deactivation is voided even when no coroutine
        // or tween is running.
        displayStateVersion++;

        if (currentCoroutines != null && currentCoroutines.Count > 0)
        {
            foreach(Coroutine coroutine in currentCoroutines)
            {
                StopCoroutine(coroutine);
            }
            currentCoroutines.Clear();
        }

        // Only tweens that are still running are ended, each with its reset flag false; finished
        // or never-started tweens are left alone.
        if (characterColorTween != null && !characterColorTween.IsFinished)
        {
            characterColorTween.EndTween(resetColor: false);
        }

        if (characterPositionTween != null && !characterPositionTween.IsFinished)
        {
            characterPositionTween.EndTween(resetPosition: false);
        }

        if(characterScaleTween != null && !characterScaleTween.IsFinished)
        {
            characterScaleTween.EndTween(resetScale: false);
        }
    }

    #region Normal Dialogue

    /// <summary>
    /// Name and text vanish immediately in both branches; only the box itself fades.
    /// </summary>
    public void HideDialogueTextBox(bool animate)
    {
        NameText.gameObject.SetActive(false);
        DialogueText.gameObject.SetActive(false);

        // Unity cannot start a coroutine on an inactive object, so an inactive display, like
        // animate false, hides the arrow and the box at once.
        if (animate && gameObject.activeInHierarchy)
        {
            currentCoroutines.Add(StartCoroutine(FadeOutDialogueTextBox()));
        }
        else
        {
            TextBoxArrow.gameObject.SetActive(false);
            TextBox.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The arrow goes first, the fade clip plays from its start on layer 0, and the box is
    /// deactivated only after the clip's full length.
    /// </summary>
    private IEnumerator FadeOutDialogueTextBox()
    {
        TextBoxArrow.gameObject.SetActive(false);

        TextBoxAnimator.Play(AnimationFadeOutDialogue.name, 0, 0f);

        yield return new WaitForSeconds(AnimationFadeOutDialogue.length);
        TextBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks one of three paths: a swap when the event box is still visible, a plain fade-in, or an
    /// instant show followed by the stay-active clip. There is no active check here, so callers
    /// activate the object first, as ShowNormalDialogue does.
    /// </summary>
    public void ShowDialogueTextBox(bool animateAppearance)
    {
        if (animateAppearance)
        {
            if (EventTextBox.gameObject.activeInHierarchy)
            {
                currentCoroutines.Add(StartCoroutine(SwitchEventToDialogue()));
            }
            else
            {
                currentCoroutines.Add(StartCoroutine(FadeInDialogueTextBox()));
            }
        }
        else
        {
            // The instant path hides the event box without animation so that only one box shows,
            // then reveals every dialogue part at once.
            HideEventTextBox(false);

            TextBoxArrow.gameObject.SetActive(true);
            TextBox.gameObject.SetActive(true);
            NameText.gameObject.SetActive(true);
            DialogueText.gameObject.SetActive(true);

            currentCoroutines.Add(StartCoroutine(AnimateDialogueStaying()));
        }
    }

    /// <summary>
    /// The text stays hidden during the fade-in and appears together with the arrow only after the
    /// clip's length has elapsed.
    /// </summary>
    private IEnumerator FadeInDialogueTextBox()
    {
        NameText.gameObject.SetActive(false);
        DialogueText.gameObject.SetActive(false);

        TextBox.gameObject.SetActive(true);

        TextBoxAnimator.Play(AnimationFadeInDialogue.name, 0, 0f);

        yield return new WaitForSeconds(AnimationFadeInDialogue.length);

        TextBoxArrow.gameObject.SetActive(true);
        NameText.gameObject.SetActive(true);
        DialogueText.gameObject.SetActive(true);
    }

    private IEnumerator AnimateDialogueStaying()
    {
        TextBoxAnimator.Play(AnimationStayActiveDialogue.name, 0, 0f);

        yield return new WaitForSeconds(AnimationStayActiveDialogue.length);
    }

    #endregion

    #region Choice Events

    /// <summary>
    /// Mirrors ShowDialogueTextBox for the event box: swap from a visible dialogue box, fade in, or
    /// show at once and play the stay-active clip.
    /// </summary>
    public void ShowEventTextBox(bool animateAppearance)
    {
        if (animateAppearance)
        {
            if (TextBox.gameObject.activeInHierarchy)
            {
                currentCoroutines.Add(StartCoroutine(SwitchDialogueToEvent()));
            }
            else
            {
                currentCoroutines.Add(StartCoroutine(FadeInEventTextBox()));
            }
        }
        else
        {
            HideDialogueTextBox(false);

            EventTextBoxContainer.gameObject.SetActive(true);
            EventText.gameObject.SetActive(true);

            currentCoroutines.Add(StartCoroutine(AnimateEventStaying()));
        }
    }

    /// <summary>
    /// The container is switched on after the clip starts, and the event text appears only once the
    /// clip's length has passed.
    /// </summary>
    private IEnumerator FadeInEventTextBox()
    {
        EventText.gameObject.SetActive(false);

        EventTextBox.gameObject.SetActive(true);

        EventTextBoxAnimator.Play(AnimationFadeInEvent.name, 0, 0f);

        EventTextBoxContainer.gameObject.SetActive(true);

        yield return new WaitForSeconds(AnimationFadeInEvent.length);

        EventText.gameObject.SetActive(true);

    }

    private IEnumerator AnimateEventStaying()
    {
        EventTextBoxAnimator.Play(AnimationStayActiveEvent.name, 0, 0f);

        yield return new WaitForSeconds(AnimationStayActiveEvent.length);
    }

    /// <summary>
    /// The immediate branch only turns off the container and leaves the event options in place;
    /// only the animated fade clears them.
    /// </summary>
    public void HideEventTextBox(bool animate)
    {
        if (animate && gameObject.activeInHierarchy)
        {
            currentCoroutines.Add(StartCoroutine(FadeOutEventTextBox()));
        }
        else
        {
            EventTextBoxContainer.gameObject.SetActive(false);
        }
    }

    private IEnumerator FadeOutEventTextBox()
    {
        EventText.gameObject.SetActive(false);

        // Options are cleared as the fade begins, so the tooltip closes and no choice can be
        // picked while the box disappears.
        ClearEventOptions();

        EventTextBoxAnimator.Play(AnimationFadeOutEvent.name, 0, 0f);

        yield return new WaitForSeconds(AnimationFadeOutEvent.length);
        EventTextBoxContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs the two fades strictly in order by yielding on each inner coroutine. The inner ones go
    /// into currentCoroutines too, because stopping this outer coroutine would not stop the
    /// coroutines it started.
    /// </summary>
    private IEnumerator SwitchDialogueToEvent()
    {
        Coroutine coroutine = StartCoroutine(FadeOutDialogueTextBox());
        currentCoroutines.Add(coroutine);

        yield return coroutine;

        coroutine = StartCoroutine(FadeInEventTextBox());
        currentCoroutines.Add(coroutine);

        yield return coroutine;
    }

    /// <summary>
    /// The same sequence in reverse: the event box fades out fully before the dialogue box fades
    /// in.
    /// </summary>
    private IEnumerator SwitchEventToDialogue()
    {
        Coroutine coroutine = StartCoroutine(FadeOutEventTextBox());
        currentCoroutines.Add(coroutine);

        yield return coroutine;

        coroutine = StartCoroutine(FadeInDialogueTextBox());
        currentCoroutines.Add(coroutine);

        yield return coroutine;
    }

    #endregion

    public void SetDialogue(string text, bool animate)
    {
        DialogueText.text = text;
    }

    public void ShowAllDialogueText()
    {

    }

    /// <summary>
    /// Fewer than two options shows no list, so a single line is treated as plain dialogue.
    /// Example: {"Yes","No"} moves the box to the with-options position, adds two text items and
    /// opens the list, while {"OK"} leaves the box where ClearDialogOptions put it.
    /// </summary>
    public void SetDialogOptions(string[] options)
    {
        ClearDialogOptions();

        if (options == null || options.Length <= 1)
        {
            return;
        }

        TextBox.transform.position = TextBoxWithOptionsPosition.position;

        foreach (string option in options)
        {
            DialogOptions.AddTextItem(option);
        }

        DialogOptions.Open(true, 0f);
    }

    /// <summary>
    /// Also closes the keyword list and moves the box back to the no-options position, so each call
    /// leaves an empty dialogue layout.
    /// </summary>
    private void ClearDialogOptions()
    {
        KeywordList.Close();
        DialogOptions.Close(true, false);
        DialogOptions.Clear(true, false);
        
        TextBox.transform.position = TextBoxNoOptionsPosition.position;
    }

    /// <summary>
    /// An empty list returns 0, the same value as choosing the first option, so this value alone
    /// cannot tell the two apart.
    /// </summary>
    private int GetSelectedDialogOption()
    {
        if (DialogOptions.List.Count <= 0)
        {
            return 0;
        }

        return DialogOptions.CurrentIndex;
    }

    public void SetEventText(string text, bool animate)
    {
        EventText.text = text;
    }

    public void ShowAllEventText()
    {

    }

    /// <summary>
    /// Unlike dialogue, a single event option is shown. Keyword display is switched back on for
    /// each new set of options.
    /// </summary>
    public void SetEventOptions(string[] options, bool allOptionsSmall, bool lastOptionIsSmall)
    {
        KeywordsEnabled = true;
        ClearEventOptions();

        if (options == null || options.Length < 1)
        {
            return;
        }

        // Example with three options, allOptionsSmall false and lastOptionIsSmall true: indices 0
        // and 1 become plain text items and index 2 uses the refuse prefab. With one option the
        // length check keeps it a plain text item. With allOptionsSmall set, every option uses the
        // small prefab whatever the other flag says.
        for (int i = 0; i < options.Length; i++)
        {
            if (allOptionsSmall)
            {
                // Prefab items are created under the list's root element, given no displayable,
                // given their text, and then registered with the list.
                MenuListItem option = Instantiate(ChoiceEventSmallPrefab, ChoiceEventOptions.RootElement.transform);
                option.SetDisplayable(null);
                option.SetText(options[i]);

                ChoiceEventOptions.AddMenuItem(option);
            }
            else if (lastOptionIsSmall && i == options.Length - 1 && options.Length != 1)
            {
                MenuListItem option = Instantiate(ChoiceEventRefusePrefab, ChoiceEventOptions.RootElement.transform);
                option.SetDisplayable(null);
                option.SetText(options[i]);

                ChoiceEventOptions.AddMenuItem(option);
            }
            else
            {
                ChoiceEventOptions.AddTextItem(options[i]);
            }
        }

        ChoiceEventOptions.Open();
    }

    /// <summary>
    /// The clicked item itself is ignored; the confirm goes through the shared dialogue display.
    /// </summary>
    private void OnOptionMouseClicked(MenuListItem menuItem)
    {
        UIController.Instance.DialogueDisplay.OnConfirm();
    }

    /// <summary>
    /// Looks up the hovered entry in the current interaction's options by the list's current index,
    /// so the menu order must match that options list. If the options are null or the index is out
    /// of range, nothing is opened; the previous-selection lookup stays null when its own list is
    /// shorter.
    /// </summary>
    private void OnEventOptionHovered(MenuListItem menuItem)
    {
        bool skillHoveredOver = false;

        if (DialogueEventManager.CurrentInteraction.CurrentOptions != null && ChoiceEventOptions.CurrentIndex < DialogueEventManager.CurrentInteraction.CurrentOptions.Count)
        {
            object option = DialogueEventManager.CurrentInteraction.CurrentOptions[ChoiceEventOptions.CurrentIndex];
            object previous = null;

            if (DialogueEventManager.CurrentInteraction.PreviousSelection != null && ChoiceEventOptions.CurrentIndex < DialogueEventManager.CurrentInteraction.PreviousSelection.Count)
            {
                previous = DialogueEventManager.CurrentInteraction.PreviousSelection[ChoiceEventOptions.CurrentIndex];
            }

            // Show tooltip for selected skill option
            if (option is SkillInstance skill)
            {
                skillHoveredOver = true;
                SkillTooltip.Open(skill);
            }
            // Show tooltip for item to be replaced or added if option selected
            else if (option is EquipmentManager equipment)
            {
                skillHoveredOver = true;
                SkillTooltip.Open(equipment.Equipment);
            }
            // Show tooltip for monster perk if selected
            else if (option is Monster && previous is PerkInstance perk)
            {
                skillHoveredOver = true;
                SkillTooltip.Open(perk);
            }
        }

        // Keywords follow the tooltip: with keywords enabled they open when this hover opened a
        // tooltip and close otherwise; with keywords disabled the keyword list is left as it is.
        if (KeywordsEnabled)
        {
            if (skillHoveredOver)
            {
                OpenKeywordList();
            }
            else
            {
                KeywordList.Close();
            }
        }

        // Hovering an option with no skill, equipment or perk closes a tooltip left open from the
        // previous hover.
        if (!skillHoveredOver && SkillTooltip.IsOpen)
        {
            SkillTooltip.Close();
        }
    }

    /// <summary>
    /// Closing the tooltip here also covers the fade-out and ShowInactive, which call this method
    /// before the list is emptied.
    /// </summary>
    public void ClearEventOptions()
    {
        SkillTooltip.Close();
        ChoiceEventOptions.Close(true, false);
        ChoiceEventOptions.Clear(true, false);
    }

    /// <summary>
    /// Toggles keyword display only when the current tooltip has keywords; the sound plays only
    /// when the toggle happens.
    /// </summary>
    private void OnShowKeywordsInput()
    {
        if (SkillTooltip.Keywords.Count > 0)
        {
            KeywordsEnabled = !KeywordsEnabled;

            if (KeywordsEnabled)
            {
                OpenKeywordList();
            }
            else
            {
                KeywordList.Close();
            }

            // Play sound for menu change
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
        }
    }

    private void OpenKeywordList()
    {
        KeywordList.Open(SkillTooltip.Keywords);
    }

    private int GetSelectedEventOption()
    {
        if (ChoiceEventOptions.List.Count <= 0)
        {
            return 0;
        }

        return ChoiceEventOptions.CurrentIndex;
    }

    /// <summary>
    /// Reads from the list that matches the current mode, returning the same 0 for an empty list.
    /// </summary>
    public int GetSelectedOption()
    {
        if (IsDisplayingDialogue)
        {
            return GetSelectedDialogOption();
        }
        else if (IsDisplayingEvent)
        {
            return GetSelectedEventOption();
        }

        return 0;
    }

    /// <summary>
    /// True only when the current mode's list exists and holds at least one item.
    /// </summary>
    public bool HasSelectionOptions()
    {
        var options = GetSelectionOptions();
        return options != null && options.Count > 0;
    }

    public List<MenuListItem> GetSelectionOptions()
    {
        if(IsDisplayingDialogue)
        {
            return DialogOptions.List;
        }
        else if(IsDisplayingEvent)
        {
            return ChoiceEventOptions.List;
        }

        return null;
    }

    /// <summary>
    /// The old current state becomes the previous one, so setting the same state twice gives an
    /// identical pair, e.g. Active then Active. Such a pair makes the getters fall back to a
    /// zero-duration tween.
    /// </summary>
    private void SetCharacterState(CharacterState newState)
    {
        previousCharacterState = currentCharacterState;
        currentCharacterState = newState;
    }

    /// <summary>
    /// Picks the inspector tween for the previous-to-current pair and replaces its positions with
    /// the local positions of the state transforms.
    /// </summary>
    private PositionTweenData GetCharacterPositionTween()
    {
        switch(currentCharacterState)
        {
            case CharacterState.Hidden:
                switch (previousCharacterState)
                {
                    case CharacterState.Inactive: { PositionTweenData data = PositionInactiveToHidden; data.startPosition = CharacterInactivePosition.localPosition; data.endPosition = CharacterHiddenPosition.localPosition; return data; }
                    case CharacterState.Active: { PositionTweenData data = PositionActiveToHidden; data.startPosition = CharacterActivePosition.localPosition; data.endPosition = CharacterHiddenPosition.localPosition; return data; }
                }
                break;
            case CharacterState.Inactive:
                switch (previousCharacterState)
                {
                    case CharacterState.Hidden: { PositionTweenData data = PositionHiddenToInactive; data.startPosition = CharacterHiddenPosition.localPosition; data.endPosition = CharacterInactivePosition.localPosition; return data; }
                    case CharacterState.Active: { PositionTweenData data = PositionActiveToInactive; data.startPosition = CharacterActivePosition.localPosition; data.endPosition = CharacterInactivePosition.localPosition; return data; }
                }
                break;
            case CharacterState.Active:
                switch (previousCharacterState)
                {
                    case CharacterState.Hidden: { PositionTweenData data = PositionHiddenToActive; data.startPosition = CharacterHiddenPosition.localPosition; data.endPosition = CharacterActivePosition.localPosition; return data; }
                    case CharacterState.Inactive: { PositionTweenData data = PositionInactiveToActive; data.startPosition = CharacterInactivePosition.localPosition; data.endPosition = CharacterActivePosition.localPosition; return data; }
                }
                break;
        }

        // Reached when the pair has no entry, such as Active to Active; the result starts and ends
        // at the current state's position with zero duration.
        Vector3 position = Vector3.zero;

        switch (currentCharacterState)
        {
            case CharacterState.Hidden: position = CharacterHiddenPosition.localPosition; break;
            case CharacterState.Inactive: position = CharacterInactivePosition.localPosition; break;
            case CharacterState.Active: position = CharacterActivePosition.localPosition; break;
        }

        return new PositionTweenData() { startPosition = position, endPosition = position, duration = 0.0f };
    }

    /// <summary>
    /// Selects by pair the same way as the position getter, using the per-state colors; white is
    /// only the initial value before the current state's color is assigned.
    /// </summary>
    private ColorTweenData GetCharacterColorTween()
    {
        switch(currentCharacterState)
        {
            case CharacterState.Hidden:
                switch (previousCharacterState)
                {
                    case CharacterState.Inactive: { ColorTweenData data = ColorInactiveToHidden; data.startColor = CharacterInactiveColor; data.endColor = CharacterHiddenColor; return data; }
                    case CharacterState.Active: { ColorTweenData data = ColorActiveToHidden; data.startColor = CharacterActiveColor; data.endColor = CharacterHiddenColor; return data; }
                }
                break;
            case CharacterState.Inactive:
                switch (previousCharacterState)
                {
                    case CharacterState.Hidden: { ColorTweenData data = ColorHiddenToInactive; data.startColor = CharacterHiddenColor; data.endColor = CharacterInactiveColor; return data; }
                    case CharacterState.Active: { ColorTweenData data = ColorActiveToInactive; data.startColor = CharacterActiveColor; data.endColor = CharacterInactiveColor; return data; }
                }
                break;
            case CharacterState.Active:
                switch (previousCharacterState)
                {
                    case CharacterState.Hidden: { ColorTweenData data = ColorHiddenToActive; data.startColor = CharacterHiddenColor; data.endColor = CharacterActiveColor; return data; }
                    case CharacterState.Inactive: { ColorTweenData data = ColorInactiveToActive; data.startColor = CharacterInactiveColor; data.endColor = CharacterActiveColor; return data; }
                }
                break;
        }

        Color color = Color.white;

        switch (currentCharacterState)
        {
            case CharacterState.Hidden: color = CharacterHiddenColor; break;
            case CharacterState.Inactive: color = CharacterInactiveColor; break;
            case CharacterState.Active: color = CharacterActiveColor; break;
        }

        return new ColorTweenData() { startColor = color, endColor = color, duration = 0.0f };
    }

    /// <summary>
    /// Selects by pair for scale. ScaleTweenData is a reference type, so the chosen inspector
    /// object itself receives the start and end scales.
    /// </summary>
    private ScaleTweenData GetCharacterScaleTween()
    {
        ScaleTweenData data = null;

        switch(currentCharacterState)
        {
            case CharacterState.Hidden:
                switch (previousCharacterState)
                {
                    case CharacterState.Inactive: data = ScaleInactiveToHidden; data.startScale = CharacterInactiveScale; data.endScale = CharacterHiddenScale; break;
                    case CharacterState.Active: data = ScaleActiveToHidden; data.startScale = CharacterActiveScale; data.endScale = CharacterHiddenScale; break;
                }
                break;
            case CharacterState.Inactive:
                switch (previousCharacterState)
                {
                    case CharacterState.Hidden: data = ScaleHiddenToInactive; data.startScale = CharacterHiddenScale; data.endScale = CharacterInactiveScale; break;
                    case CharacterState.Active: data = ScaleActiveToInactive; data.startScale = CharacterActiveScale; data.endScale = CharacterInactiveScale; break;
                }
                break;
            case CharacterState.Active:
                switch (previousCharacterState)
                {
                    case CharacterState.Hidden: data = ScaleHiddenToActive; data.startScale = CharacterHiddenScale; data.endScale = CharacterActiveScale; break;
                    case CharacterState.Inactive: data = ScaleInactiveToActive; data.startScale = CharacterInactiveScale; data.endScale = CharacterActiveScale; break;
                }
                break;
        }

        // No transition matched, so a fresh zero-duration tween at the current state's scale is
        // built instead of touching an inspector object.
        if(data == null)
        {
            Vector3 scale = Vector3.zero;

            switch (currentCharacterState)
            {
                case CharacterState.Hidden: scale = CharacterHiddenScale; break;
                case CharacterState.Inactive: scale = CharacterInactiveScale; break;
                case CharacterState.Active: scale = CharacterActiveScale; break;
            }

            data = new ScaleTweenData() { startScale = scale, endScale = scale, duration = 0.0f };
        }

        // Both ends are reassigned before this step on every call, so the flip never compounds.
        // Example: an active scale of (1, 1, 1) becomes (-1, 1, 1) at both start and end, and the
        // sprite faces the other way for the whole tween.
        if(MirrorHorizontally)
        {
            data.startScale.x *= -1.0f;
            data.endScale.x *= -1.0f;
        }

        return data;
    }
}
