/*
 * Shows a monster's experience as a row of sprite segments, one per point of exp needed for the
 * next level, and animates gained exp filling them. SetUp must run first: it stores the monster
 * and rebuilds the bar from its current exp. LevelUpAnimation is a coroutine that fills slots one
 * at a time. When the bar fills, it applies the level-up to the monster, queues the kind of pick
 * earned and restarts itself with the leftover exp in the level-up look. A post-combat menu entry
 * then consumes the queued picks in order through OpenSkillSelectionMenu.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class LevelUpUI : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro Level;
    public GameObject LevelUpText;
    public TextMeshPro LevelUpTextBottom;
    public TextMeshPro PerkInfoText;
    public GameObject NormalBackground;
    public GameObject LevelUpBackground;
    [Space]
    public Transform XpBarContainer;

    [Header("Settings")]
    public SpriteRenderer XpBarSegmentPrefabWhenBase;
    public SpriteRenderer XpBarSegmentPrefabWhenLevelUp;
    [Space]
    public SpriteRenderer XpBarSegmentPrefabWhenBaseEmpty;
    public SpriteRenderer XpBarSegmentPrefabWhenLevelUpEmpty;
    [Space]
    public SpriteRenderer XpBarSegmentPrefabWhenBaseWithoutTweens;
    [Space]
    public float BarWidth;
    public float BarHeight;
    public float XpBarLengthReduction;
    [Space]
    public float TimeBetweenBarsAppearing;
    public float TimeBeforeLevelUp;
    [Space]
    [Localisation] public string TextWhenGettingAction;
    [Localisation] public string TextWhenGettingTrait;

    public MenuListItem MenuListItem { get; private set; }

    /// <summary>
    /// Raised once per level gained in LevelUpAnimation and lowered once per pick in
    /// OpenSkillSelectionMenu; set to 0 whenever the bar is rebuilt by SetUp.
    /// </summary>
    public int LevelsGainedLeft { get; private set; }
    /// <summary>
    /// False from SetUp until an animation chain finishes without another level-up.
    /// </summary>
    public bool CanContinue { get; private set; }


    /// <summary>
    /// Segment sprites in bar order; LevelUpAnimation indexes this list by exp slot, so entry i
    /// must be the sprite for slot i.
    /// </summary>
    private List<SpriteRenderer> xpSegments;
    private Monster monster;
    /// <summary>
    /// Pick kinds earned, one per level gained, oldest first; the front entry drives PerkInfoText
    /// and the next skill selection.
    /// </summary>
    private List<SkillPicker.ELevelUpType> levelUpTypes;

    private void Awake()
    {
        MenuListItem = LevelUpTextBottom.GetComponent<MenuListItem>();
        
        xpSegments = new List<SpriteRenderer>();
        levelUpTypes = new List<SkillPicker.ELevelUpType>();
    }

    public void SetUp(Monster monster)
    {
        // A null monster leaves the previous bar, level text and CanContinue untouched.
        if (monster == null) return;

        this.monster = monster;
        Level.text = Loca.TEXT_FORMAT("Lv. {0}", monster.Level);
        CanContinue = false;
        ClearXpContainers();
        SetUpLevelBar();
    }

    private void ClearXpContainers()
    {
        // Destoy all current objects
        foreach (var item in xpSegments)
        {
            Destroy(item.gameObject);
        }

        // Destroy only takes effect at the end of the frame, so children are detached now to leave
        // the container empty immediately.
        XpBarContainer.DetachChildren();
        xpSegments.Clear();
    }

    private void SetUpLevelBar()
    {
        LevelsGainedLeft = 0;

        // Segments share BarWidth equally and are centred on the container: with BarWidth 10 and 5
        // exp needed, the width is 2, totalWidth is 8 and slot i sits at 2i − 4, so slots run from
        // −4 to 4. Each sprite is XpBarLengthReduction narrower than its slot, leaving a gap.
        float singleSegmentWidth = BarWidth / monster.LevelManager.ExpNeededTotal;

        Vector2 totalWidth = Vector2.right * (singleSegmentWidth * (monster.LevelManager.ExpNeededTotal - 1));

        NormalBackground.SetActive(true);
        LevelUpText.SetActive(false);
        LevelUpTextBottom.gameObject.SetActive(false);
        PerkInfoText.gameObject.SetActive(false);
        LevelUpBackground.SetActive(false);

        // Create full segments
        for (int i = 0; i < monster.LevelManager.CurrentExp; i++)
        {
            var newSegment = Instantiate(XpBarSegmentPrefabWhenBaseWithoutTweens, XpBarContainer);

            newSegment.size = new Vector2(singleSegmentWidth - XpBarLengthReduction, BarHeight);
            newSegment.transform.localPosition = Vector2.right * (singleSegmentWidth * i) - (totalWidth / 2);
            // Full segments are moved left by half their width; empty ones below keep the plain
            // slot position.
            newSegment.transform.localPosition = new Vector3(newSegment.transform.localPosition.x - (newSegment.size.x / 2), newSegment.transform.localPosition.y);

            xpSegments.Add(newSegment);
        }

        // Create empty segments
        for (int i = monster.LevelManager.CurrentExp; i < monster.LevelManager.ExpNeededTotal; i++)
        {
            var newSegment = Instantiate(XpBarSegmentPrefabWhenBaseEmpty, XpBarContainer);

            newSegment.size = new Vector2(singleSegmentWidth - XpBarLengthReduction, BarHeight);
            newSegment.transform.localPosition = Vector2.right * (singleSegmentWidth * i) - (totalWidth / 2);

            xpSegments.Add(newSegment);
        }
    }

    /// <summary>
    /// Fills expGained slots one by one, waiting TimeBetweenBarsAppearing after each. The monster's
    /// exp is only changed after the loop, so CurrentExp stays the starting slot throughout.
    /// </summary>
    public IEnumerator LevelUpAnimation(int expGained, bool isLevelUp = false)
    {
        bool gotLevelUp = false;
        float singleSegmentWidth = BarWidth / monster.LevelManager.ExpNeededTotal;

        Vector2 totalWidth = Vector2.right * (singleSegmentWidth * (monster.LevelManager.ExpNeededTotal - 1));

        NormalBackground.SetActive(!isLevelUp);
        LevelUpText.SetActive(isLevelUp);
        LevelUpTextBottom.gameObject.SetActive(isLevelUp);
        PerkInfoText.gameObject.SetActive(isLevelUp);
        LevelUpBackground.SetActive(isLevelUp);

        // Update levelup text
        if (isLevelUp)
        {
            // The menu entry is added only for the first pending level; later levels reuse it and
            // just raise the count.
            if (this.LevelsGainedLeft == 1) UIController.Instance.PostCombatMenu.MenuList.AddMenuItem(MenuListItem, OpenSkillSelectionMenu, SelectMonster);

            // Rebuilds the bar in the level-up look, creating only empty segments from the
            // monster's current exp onward.
            ClearXpContainers();

            PerkInfoText.text = Loca.Localize(levelUpTypes[0] == SkillPicker.ELevelUpType.PickSpell ? TextWhenGettingAction : TextWhenGettingTrait);

            // Create empty segments
            for (int i = monster.LevelManager.CurrentExp; i < monster.LevelManager.ExpNeededTotal; i++)
            {
                var newSegment = Instantiate(XpBarSegmentPrefabWhenLevelUpEmpty, XpBarContainer);

                newSegment.size = new Vector2(singleSegmentWidth - XpBarLengthReduction, BarHeight);
                newSegment.transform.localPosition = Vector2.right * (singleSegmentWidth * i) - (totalWidth / 2);

                xpSegments.Add(newSegment);
            }
        }

        for (int newSegments = monster.LevelManager.CurrentExp; newSegments < monster.LevelManager.CurrentExp + expGained; newSegments++)
        {
            // Filling the last slot marks a level-up, and any slot past the bar stops the loop.
            // With 5 needed, exp 3 and 4 gained, slots 3 and 4 fill, slot 4 sets gotLevelUp and
            // slot 5 breaks, leaving 2 exp for the next pass.
            if (newSegments + 1 >= monster.LevelManager.ExpNeededTotal)
                gotLevelUp = true;

            if (newSegments >= monster.LevelManager.ExpNeededTotal) break;
                

            // Remove old segment
            var oldSegment = xpSegments[newSegments];
            xpSegments.Remove(oldSegment);
            Destroy(oldSegment.gameObject);

            // Create new full segment
            var newSegment = Instantiate(isLevelUp ? XpBarSegmentPrefabWhenLevelUp : XpBarSegmentPrefabWhenBase, XpBarContainer);

            newSegment.size = new Vector2(singleSegmentWidth - XpBarLengthReduction, BarHeight);
            newSegment.transform.localPosition = Vector2.right * (singleSegmentWidth * newSegments) - (totalWidth / 2);
            newSegment.transform.localPosition = new Vector3(newSegment.transform.localPosition.x - (newSegment.size.x / 2), newSegment.transform.localPosition.y);
            xpSegments.Insert(newSegments, newSegment);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_sfx_ui_exp_earn");
            yield return new WaitForSeconds(TimeBetweenBarsAppearing);
        }

        if (gotLevelUp)
        {
            yield return new WaitForSeconds(TimeBeforeLevelUp);

            this.LevelsGainedLeft++;
            // Subtracts the exp used to fill the bar; read before AddExp changes ExpNeededLeft.
            expGained -= monster.LevelManager.ExpNeededLeft;
            // Looked up with the level before the level-up is applied, as index Level − 1.
            levelUpTypes.Add(GameController.Instance.LevelUpDefine[monster.Level - 1]);
            monster.LevelManager.AddExp(monster.LevelManager.ExpNeededLeft);

            Level.text = Loca.TEXT_FORMAT("Lv. {0}", monster.Level);

            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_sfx_ui_exp_lvlup");
            // Continues in a new coroutine with the leftover exp and the level-up look. This also
            // runs when nothing is left, as when exp exactly fills the bar, so a chain ends only
            // through the else branch below.
            StartCoroutine(LevelUpAnimation(expGained, true));
            // Shows the front pick kind now that a level is pending.
            UpdateLevelUpBottomText();
        }
        else
        {
            // Last pass of the chain: leftover exp that does not fill the bar is given to the
            // monster, and the menu is told it may be used.
            monster.LevelManager.AddExp(expGained);

            CanContinue = true;
            UIController.Instance.PostCombatMenu.CheckIfMenuListShouldBeAbleToBeSelected();
        }
    }

    /// <summary>
    /// Set state to open skillmenu
    /// </summary>
    private void OpenSkillSelectionMenu(MenuListItem item)
    {
        // Takes the oldest pending pick; once none are left, the menu entry and the hint texts are
        // removed.
        UIController.Instance.PostCombatMenu.CallSkillSelectionForMonster(monster, levelUpTypes[0]);

        levelUpTypes.RemoveAt(0);
        this.LevelsGainedLeft--;

        if (this.LevelsGainedLeft <= 0) {
            UIController.Instance.PostCombatMenu.MenuList.RemoveMenuItem(item, false);
            LevelUpTextBottom.gameObject.SetActive(false);
            PerkInfoText.gameObject.SetActive(false);
        }

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }

    /// <summary>
    /// Display info for and select monster
    /// </summary>
    private void SelectMonster(MenuListItem item)
    {
        UIController.Instance.PostCombatMenu.SelectMonster(monster);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
    }

    private void UpdateLevelUpBottomText()
    {
        // With no pending picks the hint texts are hidden and the queue is not read.
        if (this.LevelsGainedLeft <= 0) {
            LevelUpTextBottom.gameObject.SetActive(false);
            PerkInfoText.gameObject.SetActive(false);
            return;
        }

        PerkInfoText.text = Loca.Localize(levelUpTypes[0] == SkillPicker.ELevelUpType.PickSpell ? TextWhenGettingAction : TextWhenGettingTrait);
        LevelUpTextBottom.gameObject.SetActive(true);
    }
}
