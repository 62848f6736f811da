/*
 * Shows one player monster in the combat HUD: its portrait, a health bar, a buff container and
 * four frame objects for selected or unselected and turn available or spent. Init binds a monster,
 * fills the portrait and starts in the small, unselected layout. SetSelectedMonster switches
 * between the small and selected layouts, moves the HUD between two positions cached in Awake, and
 * forwards the selection to the health bar and buff container. CleanUp puts the HUD back in the
 * unselected layout, and Clear only drops the monster reference, which SetActive then checks.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class PlayerMonsterHUD : UIDisableBaseClass
{
    //-----------------------------------Monster HUD Settings------------------------------------------//
    [Header("Settings")]
    public Color PlayerColor = new Color(0.5f, 0.75f, 1.0f);
    /// <summary>
    /// Added to the start position in Awake, e.g. a start of (10,0,0) gives an above-selected
    /// position of (10,5,0).
    /// </summary>
    public Vector3 OffsetWhenAboveSelected = new Vector3(0f, 5.0f, 0);
    /// <summary>
    /// Portrait scale in the small layout; the selected layout uses Vector3.one.
    /// </summary>
    public Vector3 SizeWhenSmall = new Vector3(0.8f, 0.8f, 0.8f);
    public Color MonsterColorTurnSpent = Color.red;
    /// <summary>
    /// Local position of the BuffContainer while selected; it goes back to zero otherwise.
    /// </summary>
    public Vector3 ContaineOffsetWhenSelected = new Vector3(18f, 0, 0);

    //-----------------------------------References Self----------------------------------------------//
    [Header("References - Self")]
    [FormerlySerializedAs("Player")] 
    public PlayerMonsterHealthBar HealthBar;
    public SpriteRenderer Portrait;
    public BuffContainer BuffContainer;

    /// <summary>
    /// After Init or SetSelectedMonster exactly one of these four frames is active, chosen by
    /// selected and by turn spent.
    /// </summary>
    public GameObject SelectedBase;
    public GameObject SelectedTurnUsed;
    public GameObject UnselectedBase;
    public GameObject UnselectedTurnUsed;

    //-----------------------------------Data---------------------------------------------------------//
    Vector3 basePosition;
    Vector3 aboveSelectedPosition;

    public Monster Monster { get; private set; }
    public bool SelectedMonster { get; private set; }

    //-----------------------------------MonoBehaviour------------------------------------------------//

    void Awake()
    {
        Vector3 startPosition = transform.localPosition;
        basePosition = startPosition;
        aboveSelectedPosition = startPosition + OffsetWhenAboveSelected;
    }

    //-----------------------------------Getter / Setter----------------------------------------------//

    public void Init(Monster monster)
    {
        Monster = monster;

        if (HealthBar != null)
        {
            HealthBar.Init(monster);
        }
        if (BuffContainer != null)
        {
            BuffContainer.Init(monster);
        }

        // The small layout keeps the portrait visible only outside the mask; SetSelectedMonster
        // turns masking off when selected.
        Portrait.sprite = monster.GetPortrait();
        Portrait.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
        gameObject.SetActive(true);

        // The starting tint shows whether the monster has already finished its turn.
        SpriteColor.SetColor(Portrait.gameObject, monster.Turn.FinishedTurn ? MonsterColorTurnSpent : Color.white, this);

        // The frame starts as the unselected base even if the turn is spent; a later
        // SetSelectedMonster call can pick a turn-used frame.
        SelectedBase.SetActive(false);
        SelectedTurnUsed.SetActive(false);
        UnselectedBase.SetActive(true);
        UnselectedTurnUsed.SetActive(false);
    }

    public void CleanUp()
    {
        if (BuffContainer != null)
        {
            BuffContainer.CleanUp();
        }        
        // Returns to the small layout at the base position, with a white portrait and the
        // unselected base frame.
        SetSelectedMonster(false,false,false);
    }

    public void Clear()
    {
        // Only the reference is dropped and the GameObject stays as it is; after this,
        // SetActive(true) is refused.
        Monster = null;
    }

    public void SetActive(bool active)
    {
        // Keeps a HUD without a bound monster from being shown, while hiding it is always allowed.
        if (active && Monster == null)
        {
            return;
        }

        gameObject.SetActive(active);
    }

    public void PreviewAction(bool isSelected, bool updateBars)
    {
        // Aethermancers get no health preview.
        if (Monster.IsAethermancer)
        {
            return;
        }

        HealthBar.PreviewAction(isSelected);
    }

    public void ClearPreview(bool updateBars)
    {
        HealthBar.ClearPreview(updateBars);
    }

    public void SetSelectedMonster(bool selectedMonster, bool isAboveSelectedMonster = false, bool finishedTurn = false)
    {
        // The SortingGroup is searched on the portrait and its parents; if there is none, the
        // whole call does nothing, including the frame and selection updates.
        var sortingGroup = Portrait.GetComponentInParent<SortingGroup>();
        if (sortingGroup == null)
        {
            return;
        }

        sortingGroup.sortingOrder = Portrait.sortingOrder; //Force hack for renderers that do not belong to the UI
        
        SelectedMonster = selectedMonster;

        // Independent of selectedMonster: an unselected HUD can still be raised above the selected
        // one.
        transform.localPosition = isAboveSelectedMonster ? aboveSelectedPosition : basePosition;
        if (BuffContainer != null)
        {
            BuffContainer.gameObject.transform.localPosition = selectedMonster ? ContaineOffsetWhenSelected : Vector3.zero;
            BuffContainer.UpdateIcons(selectedMonster);
        }

        HealthBar?.SetSelected(selectedMonster);

        Portrait.color = finishedTurn ? MonsterColorTurnSpent : Color.white;
        Portrait.transform.localScale = selectedMonster ? Vector3.one : SizeWhenSmall;
        Portrait.maskInteraction = selectedMonster ? SpriteMaskInteraction.None : SpriteMaskInteraction.VisibleOutsideMask;

        // Example: selected=true, finishedTurn=false enables only SelectedBase; selected=false,
        // finishedTurn=true enables only UnselectedTurnUsed.
        SelectedBase.SetActive(selectedMonster && !finishedTurn);
        SelectedTurnUsed.SetActive(selectedMonster && finishedTurn);
        UnselectedBase.SetActive(!selectedMonster && !finishedTurn);
        UnselectedTurnUsed.SetActive(!selectedMonster && finishedTurn);
    }
}
