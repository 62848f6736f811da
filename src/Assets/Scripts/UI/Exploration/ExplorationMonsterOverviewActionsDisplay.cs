/*
 * Lists a monster's actions as icons, leaving out the default attack, by reusing children that
 * already sit in a container. Init first hides every child. It then reactivates one child per
 * shown action, in the order the actions come.
 */
using UnityEngine;

public class ExplorationMonsterOverviewActionsDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public Transform IconContainer;

    [Header("References - Assets")]
    public ExplorationMonsterOverviewActionIcon IconPrefab;

    [Header("Settings")]
    public float IconWidth;
    public float IconHeight;
    public float Spacing;

    public void Init(Monster monster)
    {
        ClearIconContainer();
        // index counts only the shown actions, so the icons pack with no gaps; for example,
        // actions [DefaultAttack, A, B] fill children 0 and 1.
        int index = 0;
        foreach (SkillInstance action in monster.SkillManager.Actions)
        {
            if (action.Action.gameObject != Prefabs.Instance.DefaultAttack)
            {
                AddActionIcon(action, index);
                index++;
            }
        }
    }

    private void ClearIconContainer()
    {
        foreach (Transform child in IconContainer)
            child.gameObject.SetActive(false);
    }

    private void AddActionIcon(SkillInstance action, int index)
    {
        // The container must already hold at least as many children with this icon component as
        // there are shown actions, because nothing is instantiated here.
        ExplorationMonsterOverviewActionIcon icon = IconContainer.GetChild(index).GetComponent<ExplorationMonsterOverviewActionIcon>();
        icon.SetIcon(action.GetSmallIcon());
        icon.gameObject.SetActive(true);
    }
}
