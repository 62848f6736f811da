/*
 * Shows one team monster: Show stores it, activates the object, writes its name and hands the
 * monster to each sub-display's Init; Hide clears the stored monster and deactivates the object.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Compact overview of one monster of the team (pause menu, exploration HUD): name, image, health, level and worthiness.
/// </summary>
public class ExplorationMonsterOverview : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro NameText;
    public ExplorationMonsterOverviewMonsterDisplay MonsterDisplay;
    public ExplorationMonsterOverviewHealthBar HealthBar;
    public ExplorationMonsterOverviewXpBar XpBar;
    public ExplorationMonsterOverviewWorthinessBar WorthinessBar;
    public ExplorationMonsterOverviewActionsDisplay ActionsDisplay;

    public Monster Monster { get; private set; }

    public void Show(Monster monster)
    {
        Monster = monster;
        gameObject.SetActive(true);

        // The name text is optional, so an overview without one still fills its other displays.
        if (NameText != null)
        {
            NameText.text = monster.GetName();
        }

        MonsterDisplay?.Init(monster);
        HealthBar?.Init(monster);
        XpBar?.Init(monster);
        WorthinessBar?.Init(monster);
        ActionsDisplay?.Init(monster);
    }

    public void Hide()
    {
        // Cleared so that Monster reads null for an empty slot, such as the slots ExplorationHUD
        // hides beyond the team's size.
        Monster = null;
        gameObject.SetActive(false);
    }
}
