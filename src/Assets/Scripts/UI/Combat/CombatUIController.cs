/*
 * Central access point for the combat UI. Awake switches most child views on, StartCombat and
 * EndCombat fire the matching tweens, and the HUD helpers treat the player monster HUD list and
 * the aethermancer HUD as one set.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatUIController : UIDisableBaseClass
{
    [Header("References - Self")]
    public CombatMenu Menu;
    public CombatItemMenu ItemMenu;
    public ActionTitle ActionTitle;
    public CombatLog CombatLog;
    public AetherHUD PlayerAetherHUD;
    public AetherHUD EnemyAetherHUD;
    public UIOpeningAnim OpeningAnim;
    public BigTextBanner BigTextBannerVictory;
    public BigTextBanner BigTextBannerDefeat;
    public CombatVariablesView TraitCounterViewPlayer;
    public CombatVariablesView TraitCounterViewEnemy;
    public List<PlayerMonsterHUD> PlayerMonsterHUDs;
    public PlayerMonsterHUD AethermancerMonsterHUD;
    [Header("Settings")]
    public float TimeBeforeDefeatBanner = 0.3f;
    /// <summary>
    /// Has no static field of its own; each access goes through UIController's CombatUI reference.
    /// </summary>
    public static CombatUIController Instance
    {
        get { return UIController.Instance.CombatUI; }
    }
    /// <summary>
    /// Uses activeInHierarchy, so this is false whenever any parent is inactive, even if the menu
    /// object itself is active.
    /// </summary>
    public bool IsOpen
    {
		get { return Menu.gameObject.activeInHierarchy; }
    }
    /// <summary>
    /// Forces these views active whatever their saved scene state; OpeningAnim, the trait counter
    /// views and the aethermancer HUD are not switched here.
    /// </summary>
    private void Awake()
    {
        Menu.gameObject.SetActive(true);
        ItemMenu.gameObject.SetActive(true);
        ActionTitle.gameObject.SetActive(true);
        CombatLog.gameObject.SetActive(true);
        PlayerAetherHUD.gameObject.SetActive(true);
        EnemyAetherHUD.gameObject.SetActive(true);
        BigTextBannerVictory.gameObject.SetActive(true);
        BigTextBannerDefeat.gameObject.SetActive(true);

        foreach (var monsterHUD in PlayerMonsterHUDs)
        {
            monsterHUD.gameObject.SetActive(true);
        }
    }
    public void StartCombat()
    {
        OpeningAnim?.Open();

        Utils.TriggerTweens(this.gameObject, ETweenTrigger.StartCombat);
    }
    public void EndCombat()
    {
        // Previews are cleared and HUDs deselected before the end-of-combat tweens start.
        SetHudsInactive();

        Utils.TriggerTweens(this.gameObject, ETweenTrigger.EndCombat);
    }
    private void SetHudsInactive()
    {
        PlayerAetherHUD.ClearPreview();
        EnemyAetherHUD.ClearPreview();
        foreach (var monsterHUD in PlayerMonsterHUDs)
        {
            monsterHUD.SetSelectedMonster(false);
        }
        AethermancerMonsterHUD.SetSelectedMonster(false);
    }
    public void PlayerMonsterHUDsSetActive(bool active)
    {
        for (int i = 0; i < PlayerMonsterHUDs.Count; ++i)
        {
            PlayerMonsterHUDs[i].SetActive(active);
        }
        AethermancerMonsterHUD.SetActive(active);
    }
    /// <summary>
    /// Searches the player HUD list first, then the aethermancer HUD, and returns null when neither
    /// shows the monster.
    /// </summary>
    public PlayerMonsterHUD GetPlayerMonsterHUD(Monster monster)
    {
        foreach (var monsterHUD in PlayerMonsterHUDs)
        {
            if (monsterHUD.Monster == monster)
                return monsterHUD;
        }

        if (monster == AethermancerMonsterHUD.Monster)
            return AethermancerMonsterHUD;

        return null;
    }
}
