/*
 * Mirrors one side's aether from a CombatAetherManager onto five per-element AetherDisplays. Init
 * subscribes to the manager's generated, consumed and purged events, and those handlers drive the
 * displays. Generated aether flies in as balls laid out in two rows and is counted only when each
 * ball lands. Consumed aether plays its clip before the count drops, and purges spawn a ball under
 * the display. Preview methods compare the manager's preview and current amounts, and
 * FixAetherDisplay rewrites the counts from CombatController without animation. Init must run
 * before any preview, since preview reads the stored manager.
 */
using MonsterLove.StateMachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class AetherHUD : MonoBehaviour {
    [Header("References - Self")]
    public AetherDisplay EarthDisplay;
    public AetherDisplay FireDisplay;
    public AetherDisplay WaterDisplay;
    public AetherDisplay WindDisplay;
    public AetherDisplay WildDisplay;

    [Space]
    [Header("References - Assets")]
    public AetherHUDFlyingBall EarthBall;
    public AetherHUDFlyingBall FireBall;
    public AetherHUDFlyingBall WaterBall;
    public AetherHUDFlyingBall WindBall;
    public AetherHUDFlyingBall WildBall;

    public GameObject EarthPurgeBall;
    public GameObject FirePurgeBall;
    public GameObject WaterPurgeBall;
    public GameObject WindPurgeBall;
    public GameObject WildPurgeBall;

    [Space]
    [Header("Settings")]
    public bool IsPlayer;
    public float AetherFlyingTime = 1;
    public float AetherPreviewDistanceY = 3;
    public float AetherPreviewDistanceXAxis = 8;
    public float AetherPreviewDistanceXAxisColorBlind = 12;
    public float DelayBetweenEachIcon = 0.1f;
    /// <summary>
    /// Extra wait after a flying ball's duration before the display count goes up.
    /// </summary>
    public float UpdateAetherDelay = 0.8f;

    private CombatAetherManager aetherManager;

    #region Initialisation + Lifecyle
    void Start()
    {
        // Every display starts at zero.
        Clear();
    }

    /// <summary>
    /// Later changes arrive through these three handlers; calling Init twice adds each handler
    /// twice.
    /// </summary>
    public void Init(CombatAetherManager aetherManager)
    {
        this.aetherManager = aetherManager;

        aetherManager.OnAetherGenerated += OnAetherGenerated;
        aetherManager.OnAetherConsumed += OnAetherConsumed;
        aetherManager.OnAetherPurged += OnAetherPurged;
    }

    public void Clear()
    {
        EarthDisplay.SetAetherAmount(0);
        FireDisplay.SetAetherAmount(0);
        WaterDisplay.SetAetherAmount(0);
        WindDisplay.SetAetherAmount(0);
        WildDisplay.SetAetherAmount(0);
    }
    #endregion
    #region Previewing Aether
    public void PreviewAction()
    {
        // No preview is shown while a tutorial popup is open.
        if (TutorialPopupController.Instance.IsOpen)
            return;

        PreviewAether(EarthDisplay, EElement.Earth);
        PreviewAether(FireDisplay, EElement.Fire);
        PreviewAether(WaterDisplay, EElement.Water);
        PreviewAether(WindDisplay, EElement.Wind);
        PreviewAether(WildDisplay, EElement.Wild);
    }

    private void PreviewAether(AetherDisplay aetherDisplay, EElement element)
    {
        // For example, preview 3 and current 5 give delta -2, so the display shows 3 in the
        // negative colour; an element whose preview equals its current amount stays out of
        // preview.
        int delta = aetherManager.Aether.GetPreview(element) - aetherManager.Aether.Get(element);
        if (delta != 0) {
            aetherDisplay.PreviewAether(aetherManager.Aether.GetPreview(element), delta);
        }
    }
    public void ClearPreview()
    {
        EarthDisplay.StopPreview();
        FireDisplay.StopPreview();
        WaterDisplay.StopPreview();
        WindDisplay.StopPreview();
        WildDisplay.StopPreview();
    }
    #endregion

    #region NoAnimPlease
    /// <summary>
    /// Increments before animating so that the receive clip is chosen from the new count.
    /// </summary>
    private void AddAether(EElement element)
    {
        switch( element) {
            case EElement.Earth:
                EarthDisplay.AddAether();
                EarthDisplay.AnimateGeneration();
                break;
            case EElement.Fire:
                FireDisplay.AddAether();
                FireDisplay.AnimateGeneration();
                break;
            case EElement.Water:
                WaterDisplay.AddAether();
                WaterDisplay.AnimateGeneration();
                break;
            case EElement.Wind:
                WindDisplay.AddAether();
                WindDisplay.AnimateGeneration();
                break;
            case EElement.Wild:
                WildDisplay.AddAether();
                WildDisplay.AnimateGeneration();
                break;
        }
    }

    /// <summary>
    /// Reads totals from CombatController by IsPlayer rather than from the stored manager, and only
    /// rewrites the texts.
    /// </summary>
    public void FixAetherDisplay() {
        if (IsPlayer) {
            EarthDisplay.FixAetherDisplay(CombatController.Instance.PlayerAether.Aether.Earth);
            FireDisplay.FixAetherDisplay(CombatController.Instance.PlayerAether.Aether.Fire);
            WaterDisplay.FixAetherDisplay(CombatController.Instance.PlayerAether.Aether.Water);
            WindDisplay.FixAetherDisplay(CombatController.Instance.PlayerAether.Aether.Wind);
            WildDisplay.FixAetherDisplay(CombatController.Instance.PlayerAether.Aether.Wild);
        } else {
            EarthDisplay.FixAetherDisplay(CombatController.Instance.EnemyAether.Aether.Earth);
            FireDisplay.FixAetherDisplay(CombatController.Instance.EnemyAether.Aether.Fire);
            WaterDisplay.FixAetherDisplay(CombatController.Instance.EnemyAether.Aether.Water);
            WindDisplay.FixAetherDisplay(CombatController.Instance.EnemyAether.Aether.Wind);
            WildDisplay.FixAetherDisplay(CombatController.Instance.EnemyAether.Aether.Wild);
        }
    }

    private void RemoveAether(EElement element)
    {
        switch (element) {
            case EElement.Earth:
                EarthDisplay.RemoveAether();
                break;
            case EElement.Fire:
                FireDisplay.RemoveAether();
                break;
            case EElement.Water:
                WaterDisplay.RemoveAether();
                break;
            case EElement.Wind:
                WindDisplay.RemoveAether();
                break;
            case EElement.Wild:
                WildDisplay.RemoveAether();
                break;
        }
    }
    #endregion
    #region On Events Methods
    private void OnAetherGenerated(Monster monster, Aether aether, float duration, bool animate) {
        // Animates only when requested, when the HUD is active in the hierarchy and when the
        // combat UI may show; otherwise each unit is counted at once with its receive clip and no
        // flying ball.
        if (animate && gameObject.activeInHierarchy && CombatUIController.Instance.CanShow) {
            int middleOffset = 0;
            int bottomOffset = 0;

            // The first pass counts how many balls go in the middle row and how many in the bottom
            // row, so the second pass can centre each row.
            int middleCount = 0;
            int bottomCount = 0;
            int count = 0;
            for( int i = 0; i < (int)Aether.AetherMainTypesAndWild; i++) {
                for(int j = aether.Get((EElement)i); j > 0; j--) {
                    // Balls 0 and 1 go in the middle, 2 and 3 at the bottom, then even counts go
                    // middle and odd counts bottom; 5 balls split into 0, 1 and 4 middle and 2 and
                    // 3 bottom.
                    if ((count % 2 != 1 || count <= 1) && count != 2) {
                        middleCount++;
                    } else {
                        bottomCount++;
                    }
                    count++;
                }
            }

            count = 0;
            // The colourblind setting widens the spacing because the balls then show their text
            // element.
            float aetherDistance = GameSettingsController.Instance.AccessibilityColorblindAether ? AetherPreviewDistanceXAxisColorBlind : AetherPreviewDistanceXAxis;
            for ( int i = 0; i < (int)Aether.AetherMainTypesAndWild; i++) {
                EElement element = (EElement)i;
                for (int j = aether.Get(element); j > 0; j--) {
                    Vector3 offsetFromMiddle = Vector3.zero;
                    //centered middle 
                    if ((count % 2 != 1 || count <= 1) && count != 2) {
                        // Spacing is aetherDistance/2, and the row is shifted back by half its
                        // width. With distance 8 and three middle balls, the offsets are 0, 4 and
                        // 8 minus 4, giving -4, 0 and 4.
                        offsetFromMiddle = Vector3.right * (aetherDistance * middleOffset) / 2f - Vector3.right * (aetherDistance * (middleCount - 1)) / 2f / 2f;
                        middleOffset++;
                    } else {
                        // The bottom row uses the same centring and sits AetherPreviewDistanceY
                        // lower; two bottom balls at distance 8 land at -2 and 2.
                        offsetFromMiddle = Vector3.right * (aetherDistance * bottomOffset) / 2f - Vector3.right * (aetherDistance * (bottomCount - 1)) / 2f / 2f + Vector3.down * AetherPreviewDistanceY;
                        bottomOffset++;
                    }
                    // Each ball waits DelayBetweenEachIcon times its order, so balls spawn one
                    // after another across elements in enum order.
                    StartCoroutine(AnimateAetherGeneration(monster, offsetFromMiddle, element, duration, DelayBetweenEachIcon * count));
                    count++;
                }
            }
        } else {
            for (int i = 0; i < (int)Aether.AetherMainTypesAndWild; i++) {
                EElement element = (EElement)i;
                for (int j = aether.Get(element); j > 0; j--) {
                    AddAether(element);
                }
            }
        }
    }
    private IEnumerator AnimateAetherGeneration(Monster monster, Vector3 offsetFromMiddle, EElement element, float duration, float delay)
    {
        // The position is taken before the delay, so the ball starts where the monster was when
        // the event fired.
        var monsterPosition = monster.GetCenterPosition();
        yield return new WaitForSeconds(delay);

        // Flight length is the event's duration plus AetherFlyingTime, for example 0.5 + 1 = 1.5
        // seconds.
        duration = duration + AetherFlyingTime;

        switch (element) {
            case EElement.Earth:
                var earthBall = Instantiate(EarthBall, monsterPosition + offsetFromMiddle, Quaternion.identity);
                earthBall.Fly(monsterPosition + offsetFromMiddle, EarthDisplay.transform.position, duration);
                break;
            case EElement.Fire:
                var fireBall = Instantiate(FireBall, monsterPosition + offsetFromMiddle, Quaternion.identity);
                fireBall.Fly(monsterPosition + offsetFromMiddle, FireDisplay.transform.position, duration);

                break;
            case EElement.Water:
                var waterBall = Instantiate(WaterBall, monsterPosition+offsetFromMiddle, Quaternion.identity);
                waterBall.Fly(monsterPosition + offsetFromMiddle, WaterDisplay.transform.position, duration);
                break;
            case EElement.Wind:
                var windBall = Instantiate(WindBall, monsterPosition + offsetFromMiddle, Quaternion.identity);
                windBall.Fly(monsterPosition + offsetFromMiddle, WindDisplay.transform.position, duration);
                break;
            case EElement.Wild:
                var wildBall = Instantiate(WildBall, monsterPosition + offsetFromMiddle, Quaternion.identity);
                wildBall.Fly(monsterPosition + offsetFromMiddle, WildDisplay.transform.position, duration);
                break;
        }

        // The count goes up only after the flight plus UpdateAetherDelay; with the numbers above
        // and the default 0.8, that is 2.3 seconds after spawning.
        yield return new WaitForSeconds(duration + UpdateAetherDelay);
        AddAether(element);

    }
    private void OnAetherPurged(EElement element)
    {
        GameObject purgeballPrefab = null;
        AetherDisplay display = null;
        switch (element) {
            case EElement.Earth:
                purgeballPrefab = EarthPurgeBall;
                display = EarthDisplay;
                break;
            case EElement.Fire:
                purgeballPrefab = FirePurgeBall;
                display = FireDisplay;
                break;
            case EElement.Water:
                purgeballPrefab = WaterPurgeBall;
                display = WaterDisplay;
                break;
            case EElement.Wind:
                purgeballPrefab = WindPurgeBall;
                display = WindDisplay;
                break;
            case EElement.Wild:
                purgeballPrefab = WildPurgeBall;
                display = WildDisplay;
                break;

        }
        // The purge ball is a child of the element's display, so it spawns there; the player's
        // copy is flipped on x.
        var purgeball = Instantiate(purgeballPrefab, display.transform);
        purgeball.transform.localScale = new Vector3(IsPlayer ? -1 : 1, 1, 1);
        //throw to center if there is another purge animation currently running
        if (display.PurgeVisualCooldown > 0) {
            // Only the target x changes, to -16 for the player and 16 for the enemy, keeping the
            // prefab's y; the prefab must carry a PositionTween.
            purgeball.GetComponent<PositionTween>().TweenData.endPosition = new Vector3(IsPlayer ? -16 : 16, purgeball.GetComponent<PositionTween>().TweenData.endPosition.y, 0);
        } else {
            // Starts a one-second window in which further purges on this display take the
            // alternate target.
            display.PurgeVisualCooldown = 1;
        }
    }

    private void OnAetherConsumed(Monster monster, EElement element, float delay, bool animate) {
        // Unlike generation, consumption does not check CombatUIController.CanShow.
        if (animate && gameObject.activeInHierarchy) {
            StartCoroutine(AnimateAetherConsumption(element, delay));
        } else {
            RemoveAether(element);
        }
    }

    /// <summary>
    /// The clip plays while the count is still the old one, and the decrement follows after delay
    /// seconds.
    /// </summary>
    private IEnumerator AnimateAetherConsumption(EElement element, float delay)
    {
        switch (element) {
            case EElement.Earth:
                EarthDisplay.AnimateConsumption();
                break;
            case EElement.Fire:
                FireDisplay.AnimateConsumption();
                break;
            case EElement.Water:
                WaterDisplay.AnimateConsumption();
                break;
            case EElement.Wind:
                WindDisplay.AnimateConsumption();
                break;
            case EElement.Wild:
                WildDisplay.AnimateConsumption();
                break;
        }

        yield return new WaitForSeconds(delay);
        RemoveAether(element);
    }
    #endregion
}
