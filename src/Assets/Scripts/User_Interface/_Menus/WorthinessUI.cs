/*
 * Animates a monster's worthiness gain after combat. It shows a level numeral, a "current /
 * required" counter, a fill bar and one badge per worthiness type with a positive value. On
 * level-up it also shows the last worthiness perk and an aether crystal reward. SetUp resets the
 * panel for one monster, and LevelUpAnimation then fills the bar point by point. On reaching the
 * required total, it commits the missing worthiness, starts ShowAetherCrystals and restarts itself
 * in level-up mode with the remainder. CanContinue turns true only when a pass ends without
 * reaching a level.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CodecksTitleBlocker;
using System;
using UnityEngine.Serialization;
using AK.Wwise;

public class WorthinessUI : MonoBehaviour
{
    public float TimeBeforeWorthinessBadges = 0.1f;

    public float DelayBetweenEachBadge = 0.05f;
    /// <summary>
    /// Horizontal spacing within a row, and how far the second row sits below the first.
    /// </summary>
    public float DistanceBetweenBadgesX = 10;
    public float DistanceBetweenBadgesY = 5;

    [Header("References - Self")]
    public TextMeshPro WorthinessLevel;
    public TextMeshPro WorthinessAmount;
    public GameObject LevelUpText;
    public GameObject NormalBackground;
    public GameObject LevelUpBackground;
    public SpriteRenderer PreLevelUpBar;
    public SpriteRenderer LevelUpBar;
    [Space]
    public GameObject PerkObject;
    public TextMeshPro PerkTitle;
    public TextMeshPro PerkDescription;
    public GameObject AetherCrystalSubObject;
    public TextMeshPro AetherCrystalTitle;
    public TextMeshPro AetherCrystalDescription;
    [Space]
    public GameObject WorthinessBadgeContainer;

    [Header("References - External")]
    public WorthinessBadge WorthinessBadge;

    [Header("Settings")]
    public float TotalTimeFillingUp;
    public float TimeBeforeStartFillUp;
    public Vector3 PositionForBadgesOnLevelUp;
    [Space]
    public float AetherCrystalGainAmountShowDuration;
    public ColorTweenData AetherCrystalAppear;
    public ColorTweenData AetherCrystalDisappear;

    [Space]
    [Header("Wwise Events")]
    public AK.Wwise.Event worthinessEarn;
    public AK.Wwise.Event worthinessEarnEnd;
    public AK.Wwise.Event worthinessLevelUp;
    
    private Vector3 originalPositionWorthinessBadges;
    private Vector3 movedPositionWorthinessBadges;

    private float preLevelUpBarLength;
    private float levelUpBarLength;

    private Monster monster;

    #region INTERFACE
    public bool CanContinue { get; set; }
    #endregion

    /// <summary>
    /// Cached before any pass moves the container or refills the bars, so fills are fractions of
    /// each bar's full length and SetUp can put the badges back.
    /// </summary>
    private void Awake()
    {
        originalPositionWorthinessBadges = WorthinessBadgeContainer.transform.localPosition;
        movedPositionWorthinessBadges = PositionForBadgesOnLevelUp;

        preLevelUpBarLength = PreLevelUpBar.size.x;
        levelUpBarLength = LevelUpBar.size.x;
    }

    /// <summary>
    /// A null monster leaves the panel unchanged. Must run before LevelUpAnimation, which reads the
    /// stored monster.
    /// </summary>
    public void SetUp(Monster monster)
    {
        if (monster == null) { return; }
        this.monster = monster;

        WorthinessBadgeContainer.transform.localPosition = originalPositionWorthinessBadges;
        ClearOldBadges();
        CanContinue = false;

        WorthinessLevel.text = monster.Worthiness.WorthinessLevel.ToString();

        SetUpWorthinessBar();
    }

    private void ClearOldBadges()
    {
        foreach (Transform childTranform in WorthinessBadgeContainer.transform)
        {
            // NOTE: Don't use Utils.SmartDestroy() here - Initial tests indicate that the Container has at most one child at any time, and thus these teardowns are cheap.
            //       Also, going through SmartDestroy() may introduce timing problems as this function is called from a coroutine.
            Destroy(childTranform.gameObject);
        }
    }

    /// <summary>
    /// Started again on every animation pass, so each pass clears and respawns all badges, one per
    /// DelayBetweenEachBadge.
    /// </summary>
    private IEnumerator SetUpBadges()
    {
        yield return new WaitForSeconds(TimeBeforeWorthinessBadges);
        ClearOldBadges();

        // The total is needed before the first badge is placed, because row sizes depend on it.
        int totalBadges = ((WorthinessType[])Enum.GetValues(typeof(WorthinessType))).Cast<WorthinessType>().Count(worthinessType => monster.Worthiness.GetWorthinessPerStat(worthinessType) > 0);

        int currentSymbol = 0;
        int currenTopBadges = 0;
        int currentBottomBadges = 0;

        // Loop indices are cast to WorthinessType, which assumes its values run from 0 to the
        // count minus one.
        for (int worthinessType = 0; worthinessType < Enum.GetValues(typeof(WorthinessType)).Length; worthinessType++)
        {
            if (monster.Worthiness.GetWorthinessPerStat((WorthinessType)worthinessType) > 0)
            {
                WorthinessBadge newWorthinessBadge = Instantiate(WorthinessBadge, WorthinessBadgeContainer.transform);
                // With more than two badges, placement alternates top, bottom, top and so on, and
                // each row is centred on zero. For example, 5 badges put 3 on top at -1, 0 and 1
                // times DistanceBetweenBadgesX and 2 below at -0.5 and 0.5. With 1 or 2 badges,
                // all stay on top.
                if (currenTopBadges > currentBottomBadges && totalBadges > 2)
                {
                    newWorthinessBadge.transform.localPosition = Vector3.right * ((currentBottomBadges - (GetBadgesInARow(totalBadges, false) - 1) / 2f) * DistanceBetweenBadgesX) + Vector3.down * DistanceBetweenBadgesY;
                    newWorthinessBadge.Setup(monster, (WorthinessType)worthinessType);
                    currentBottomBadges++;
                }
                else
                {
                    newWorthinessBadge.transform.localPosition = Vector3.right * ((currenTopBadges - (GetBadgesInARow(totalBadges) - 1) / 2f) * DistanceBetweenBadgesX);
                    newWorthinessBadge.Setup(monster, (WorthinessType)worthinessType);
                    currenTopBadges++;
                }
                currentSymbol++;

                yield return new WaitForSeconds(DelayBetweenEachBadge);
            }
        }
    }

    private static bool IsTop(int currentSymbol)
    {
        return (currentSymbol % 2 != 1 || currentSymbol <= 1) && currentSymbol != 2;
    }

    /// <summary>
    /// Shows the pre-level-up state: the normal bar is filled to current over required, or 0 when
    /// the required total is not positive; 3 of 12 fills a quarter.
    /// </summary>
    private void SetUpWorthinessBar()
    {
        WorthinessAmount.gameObject.SetActive(true);
        WorthinessAmount.text = GetWorthinessAmountText(monster.Worthiness.CurrentWorthiness, monster.Worthiness.CurrentRequiredWorthinessTotal);

        NormalBackground.SetActive(true);
        PreLevelUpBar.gameObject.SetActive(true);

        LevelUpBar.gameObject.SetActive(false);
        LevelUpBackground.SetActive(false);
        PerkObject.gameObject.SetActive(false);
        LevelUpText.gameObject.SetActive(false);

        Utils.SetFillForSlicedSprite(
            PreLevelUpBar,
            preLevelUpBarLength,
            monster.Worthiness.CurrentRequiredWorthinessTotal <= 0 ? 0 : ((float)monster.Worthiness.CurrentWorthiness / monster.Worthiness.CurrentRequiredWorthinessTotal)
        );

        WorthinessLevel.text = Utils.ToRoman(monster.Worthiness.WorthinessLevel);
    }

    /// <summary>
    /// The amount shown is what GainWorthinessLevel returns, called once per level reached. The
    /// panel holds for the appear time plus AetherCrystalGainAmountShowDuration, fades out, then
    /// fades back in with the running total.
    /// </summary>
    public IEnumerator ShowAetherCrystals(int newWorthinessLevel)
    {
        AetherCrystalSubObject.gameObject.SetActive(true);
        AetherCrystalDescription.text = Loca.TEXT_FORMAT("+ {0} Aether Crystals", ProgressManager.Instance.GainWorthinessLevel(newWorthinessLevel));
        ColorTween.StartTween(AetherCrystalSubObject.gameObject, AetherCrystalAppear, true, false);

        yield return new WaitForSeconds(AetherCrystalAppear.duration + AetherCrystalGainAmountShowDuration);

        ColorTween.StartTween(AetherCrystalSubObject.gameObject, AetherCrystalDisappear, true, false);
        yield return new WaitForSeconds(AetherCrystalDisappear.duration);

        ColorTween.StartTween(AetherCrystalSubObject.gameObject, AetherCrystalAppear, true, false);
        AetherCrystalDescription.text = Loca.TEXT_FORMAT("Total Aether Crystals: {0}", ProgressManager.Instance.AetherCrystals);
    }

    /// <summary>
    /// worthinessGained is what remains to show. previousWorthinessGained is only used for pacing.
    /// isLevelUp selects the level-up bar and panel.
    /// </summary>
    public IEnumerator LevelUpAnimation(int worthinessGained, int previousWorthinessGained = 0, bool isLevelUp = false)
    {
        // Only the first pass waits; a level-up pass continues straight on.
        if (!isLevelUp)
        {
            yield return new WaitForSeconds(TimeBeforeStartFillUp);
        }

        StartCoroutine(SetUpBadges());
        
        NormalBackground.SetActive(!isLevelUp);
        PreLevelUpBar.gameObject.SetActive(!isLevelUp);
        
        LevelUpText.gameObject.SetActive(isLevelUp);
        PerkObject.SetActive(isLevelUp);
        LevelUpBackground.SetActive(isLevelUp);
        LevelUpBar.gameObject.SetActive(isLevelUp);

        if (isLevelUp)
        {
            // The perk lines are hidden when GetLastWorthinessPerk returns null.
            bool perkWasGained = monster.Stats.GetLastWorthinessPerk() != null;
            PerkTitle.gameObject.SetActive(perkWasGained);
            PerkDescription.gameObject.SetActive(perkWasGained);
            if (perkWasGained)
            {
                PerkInfos worthinessPerk = monster.Stats.GetLastWorthinessPerk();
                PerkTitle.text = worthinessPerk.Perk.GetComponent<Perk>().GetName();
                PerkDescription.text = worthinessPerk.LinkedPerkInstance.GetShortDescription();
            }
            WorthinessAmount.text = GetWorthinessAmountText(0, monster.Worthiness.CurrentRequiredWorthinessTotal);
            Utils.SetFillForSlicedSprite(LevelUpBar, levelUpBarLength, 0);
            WorthinessBadgeContainer.transform.localPosition = movedPositionWorthinessBadges;
        }

        bool gotLevelUp = false;
        // Keeps one point's duration the same across passes. For example, TotalTimeFillingUp 2
        // with 5 gained and 2 needed gives 2 / 5 = 0.4 s; the next pass gets (3, 2) and again 0.4
        // s.
        float timePerWorthiness = TotalTimeFillingUp / (worthinessGained + previousWorthinessGained);

        // CurrentWorthiness is only changed after the loop, by AddWorthiness. For example, with
        // current 8, required 10 and 5 gained, 9 is shown, then 10 reaches the total, the counter
        // reads 0 / next and the loop stops.
        for (int worthinessIncrease = monster.Worthiness.CurrentWorthiness + 1; worthinessIncrease <= (monster.Worthiness.CurrentWorthiness + worthinessGained); worthinessIncrease++)
        {
            // A non-positive required total never triggers a level-up, so the whole gain plays on
            // the current bar.
            if (worthinessIncrease >= monster.Worthiness.CurrentRequiredWorthinessTotal && monster.Worthiness.CurrentRequiredWorthinessTotal > 0)
            {
                WorthinessAmount.text = GetWorthinessAmountText(0, monster.Worthiness.NextRequiredWorthinessTotal);
                gotLevelUp = true;
                break;
            }
            WorthinessAmount.text = GetWorthinessAmountText(worthinessIncrease, monster.Worthiness.CurrentRequiredWorthinessTotal);
            Utils.SetFillForSlicedSprite(
                isLevelUp ? LevelUpBar : PreLevelUpBar,
                isLevelUp ? levelUpBarLength : preLevelUpBarLength,
                monster.Worthiness.CurrentRequiredWorthinessTotal <= 0 ? 0 : ((float)worthinessIncrease / monster.Worthiness.CurrentRequiredWorthinessTotal) 
            );
            // The closing sound plays on the last point of the gain and the regular sound on each
            // earlier point.
            PlaySFX(worthinessIncrease == (monster.Worthiness.CurrentWorthiness + worthinessGained) ? worthinessEarnEnd : worthinessEarn);

            yield return new WaitForSeconds(timePerWorthiness);
        }

        if (gotLevelUp)
        {
            // Both the remainder and the pacing amount are read before AddWorthiness commits
            // exactly the missing points. If CurrentRequiredWorthinessLeft is 2 in the example
            // above, 3 are left for the next pass.
            worthinessGained -= monster.Worthiness.CurrentRequiredWorthinessLeft;
            int additionalWorthinessNeeded = monster.Worthiness.CurrentRequiredWorthinessLeft;
            monster.Worthiness.AddWorthiness(monster.Worthiness.CurrentRequiredWorthinessLeft);

            WorthinessLevel.text = Utils.ToRoman(monster.Worthiness.WorthinessLevel);

            // Both coroutines run side by side on this object; the chain ends on a pass that does
            // not level up.
            StartCoroutine(ShowAetherCrystals(monster.Worthiness.WorthinessLevel));
            StartCoroutine(LevelUpAnimation(worthinessGained, additionalWorthinessNeeded, true));
            
            PlaySFX(worthinessLevelUp);
        }
        else
        {
            // Final pass: the leftover gain is committed and the continue prompt shown.
            monster.Worthiness.AddWorthiness(worthinessGained);
            CanContinue = true;
            UIController.Instance.PostCombatMenu.ShowContinueInputs();
        }
    }

    /// <summary>
    /// 1 or 2 badges share one row; otherwise the top row takes the odd extra, so 5 gives 3 and 2,
    /// and 4 gives 2 and 2.
    /// </summary>
    private static int GetBadgesInARow(int amount, bool getTop = true)
    {
        return amount switch
        {
            1 or 2 => amount,
            _ => (int)Math.Ceiling(amount / 2d) - (getTop ? 0 : amount % 2)
        };
    }

    private string GetWorthinessAmountText(int currentAmount, int maxAmount)
    {
        return $"{currentAmount} / {maxAmount}";
    }

    /// <summary>
    /// Invalid events are skipped; valid ones are posted on this object.
    /// </summary>
    private void PlaySFX(AK.Wwise.Event wwiseEvent)
    {
        if (wwiseEvent.IsValid())
        {
            wwiseEvent.Post(gameObject);
        }
    }
}
