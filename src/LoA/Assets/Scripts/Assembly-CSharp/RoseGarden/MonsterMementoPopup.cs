/*
 * Shows a notification for a monster's newly unlocked memento, with its animation, name, types and
 * elements, then fades out and closes on its own. UnlockNewMonsterMementoNotification stores the
 * monster, shift and callback and starts the coroutine. The coroutine calls Open, waits, triggers
 * the close tweens and finally calls Close, which invokes the callback. Confirm, cancel or a left
 * click first shows SkipButton, and the next press restarts the coroutine in skip mode. Input is
 * enabled only while this popup's game state layer is the active one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;
using TMPro;

public class MonsterMementoPopup : UIDisableBaseClass
{
    #region References
    [Header("References - Self")]
    public ExplorationMonsterOverviewMonsterDisplay MonsterAnimation;
    public TextMeshPro MonsterName;
    public List<MonsterTypeDisplay> Types;
    public HorizontalUiLayoutGroup TypeLayout;
    public List<MonsterElementDisplay> Elements;
    public HorizontalUiLayoutGroup ElementLayout;
    public GameObject SkipButton;
    #endregion

    [Header("Settings")]
    public float TimeBetweenFadeInAndFadeOut = 2.0f;
    public float TimeForFadeout = 0.5f;
    public float TimeForFadeoutSkipped = 0.5f;

    #region Sound
    [Space]
    public AK.Wwise.Event notificationSFX;
    #endregion

    public delegate void MementoPopupFinished();

    private MementoPopupFinished mementoFinishedMethod;
    /// <summary>
    /// Open sets this to false and it becomes true once the close tweens start; after that, skip
    /// input is ignored.
    /// </summary>
    private bool skipped;

    private Monster monster;
    private EMonsterShift shift;

    public bool IsOpen { get; set; }
    public InputActions Input { get; set; }
    /// <summary>
    /// Resolves through UIController, so UIController.Instance must exist.
    /// </summary>
    public static MonsterMementoPopup Instance { get { return UIController.Instance.MonsterMementoPopup; } }

    #region Unity Functions
    private void Awake()
    {
        Input = new InputActions();
        Input.Main.Confirm.started += ctx => SkipInput();
        Input.Main.Cancel.started += ctx => SkipInput();
    }

    private void Start()
    {
        // Awake has already built the input actions, and the popup then stays hidden until a
        // notification activates it.
        gameObject.SetActive(false);
        MouseInputController.Instance.OnLeftMousePressed += SkipInput;
    }
    #endregion

    #region Methods
    public void UnlockNewMonsterMementoNotification(Monster monster, EMonsterShift shift, MementoPopupFinished finishedMethod = null)
    {
        // The object must be active before StartCoroutine, because Unity cannot start a coroutine
        // on an inactive object. Shift is also stored here before Open reads it.
        gameObject.SetActive(true);

        this.monster = monster;
        this.shift = shift;

        mementoFinishedMethod = finishedMethod;
        StartCoroutine(MonsterMementoPopUpCoroutine(monster, false));
    }

    public IEnumerator MonsterMementoPopUpCoroutine(Monster monster, bool skip)
    {
        if (skip == false)
        {
            Open(monster);

            yield return new WaitForSeconds(TimeBetweenFadeInAndFadeOut);
            // Sets the close tweens to TimeForFadeout so they end when the wait below ends.
            UpdateTweenTimes(false);
        }
        else
        {
            UpdateTweenTimes(true);
        }

        skipped = true;
        Utils.TriggerTweens(gameObject, ETweenTrigger.CloseBackground);

        yield return new WaitForSeconds(skip ? TimeForFadeoutSkipped : TimeForFadeout);

        Close();
    }

    private void UpdateTweenTimes(bool isSkipped)
    {
        foreach (ColorTween colorTween in GetComponents<ColorTween>())
        {
            if (colorTween.Trigger == ETweenTrigger.CloseBackground)
            {
                colorTween.TweenData.duration = isSkipped ? TimeForFadeoutSkipped : TimeForFadeout;
            }
        }
        foreach (PositionTween checkPositionTween in GetComponents<PositionTween>())
        {
            if (checkPositionTween.Trigger == ETweenTrigger.CloseBackground)
            {
                checkPositionTween.TweenData.duration = isSkipped ? TimeForFadeoutSkipped : TimeForFadeout;
            }
        }
    }

    private void SkipInput()
    {
        if (Input.Main.enabled && skipped == false)
        {
            if (SkipButton.activeSelf == false)
            {
                SkipButton.SetActive(true);
            }
            else
            {
                SkipButton.SetActive(false);

                // Stops the running timed coroutine so it cannot close the popup a second time.
                StopAllCoroutines();

                StartCoroutine(MonsterMementoPopUpCoroutine(monster, true));
            }
        }
    }

    private void Open(Monster monster)
    {
        IsOpen = true;
        ShadeLayer.Instance.Open(gameObject, 0.3f);

        SkipButton.SetActive(false);
        skipped = false;

        MonsterName.text = monster.GetOriginalName();

        MonsterAnimation.Init(monster);

        TypeLayout.Clear(false);
        List<GameObject> types = monster.SkillManager.GetMonsterTypes(shift);
        // Each slot shows the type at its index or is hidden. With three slots and two types,
        // slots 0 and 1 are filled and slot 2 is hidden. Init can hide a filled slot again if its
        // type has no icon.
        for (int i = 0; i < Types.Count; i++)
        {
            if (types.Count > i)
            {
                Types[i].gameObject.SetActive(true);
                Types[i].Init(types[i].GetComponent<MonsterType>());
                TypeLayout.AddItem(Types[i].transform);
            }
            else
            {
                Types[i].gameObject.SetActive(false);
            }
        }
        TypeLayout.UpdateLayout();
          
        ElementLayout.Clear(false);
        List<EElement> elements = monster.SkillManager.GetElements();
        for (int i = 0; i < Elements.Count; i++)
        {
            if (elements.Count > i)
            {
                Elements[i].gameObject.SetActive(true);
                Elements[i].Init(elements[i]);
                ElementLayout.AddItem(Elements[i].transform);
            }
            else
            {
                Elements[i].gameObject.SetActive(false);
            }
        }
        ElementLayout.UpdateLayout();

        // Pushing an InCinematic state layer drives GameStateManagerCallBackFunction, which turns
        // input on and off.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic, GameStateManagerCallBackFunction, true, false);

        Utils.TriggerTweens(gameObject, ETweenTrigger.OpenBackground);

        //Sound - Gameplay Sounds
        notificationSFX.Post(gameObject);
    }


    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (isActiveLayer == true)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    void Close()
    {
        IsOpen = false;
        gameObject.SetActive(false);
        ShadeLayer.Instance.Close(gameObject, 0.3f);
        GameStateManager.Instance.RemoveStateLayer(this);

        // The callback runs last, after the state layer is removed.
        mementoFinishedMethod?.Invoke();
    }

    #endregion
}
