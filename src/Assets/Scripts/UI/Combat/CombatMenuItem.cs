using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entry of the combat menu: besides name and icon (MenuListItem) it shows the action's aether cost
/// and is disabled while the action can't be used.
/// </summary>
public class CombatMenuItem : MonoBehaviour
{
    [Tooltip("One icon per aether of the cost, filled from the left.")]
    public List<SpriteRenderer> AetherCostIcons;

    public SkillInstance Action { get; private set; }

    public void SetAction(SkillInstance action)
    {
        Action = action;

        Aether cost = action.GetActionCost();
        int iconIndex = 0;
        for (int element = 0; element < Aether.AetherTypes; element++)
        {
            for (int i = 0; i < cost.Get(element) && iconIndex < AetherCostIcons.Count; i++)
            {
                AetherCostIcons[iconIndex].sprite = Prefabs.Instance.ElementIconsSmall[element];
                AetherCostIcons[iconIndex].gameObject.SetActive(true);
                iconIndex++;
            }
        }

        for (; iconIndex < AetherCostIcons.Count; iconIndex++)
        {
            AetherCostIcons[iconIndex].gameObject.SetActive(false);
        }

        MenuListItem menuListItem = GetComponent<MenuListItem>();
        if (menuListItem != null && !(action is ConsumableInstance))
        {
            menuListItem.SetDisabled(!action.Action.CanUseAction(action));
        }
    }
}
