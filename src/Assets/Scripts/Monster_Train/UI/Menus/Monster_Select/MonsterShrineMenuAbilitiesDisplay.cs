/*
 * Fills a panel with one monster's abilities, and is marked obsolete. SetMonster writes the
 * signature trait's name and its keyword-colored description. It then shows how many actions
 * exceed the panel's fixed action slots, along with the trait count. Finally it walks the
 * normal-shift starting actions, up to the number of slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Controls a ui element that displays stats of member of monster manager
/// </summary>
[ObsoleteAttribute("This class should no longer be used")]
public class MonsterShrineMenuAbilitiesDisplay : MonoBehaviour
{
    [Header("References - Self")]

    public TextMeshPro SignatureTraitHeader;

    public TextMeshPro SignatureTraitDescription;

    public MonsterShrineMenuActionDisplay[] ActionDisplays;

    public TextMeshPro AdditionalActionsText;

    public TextMeshPro AdditionalTraitsText;

    public List<Keyword> Keywords { get; set; }

    /// <summary>
    /// Displays the stats of the given monster
    /// </summary>
    /// <param name="monster">Monster to use</param>
    public void SetMonster(Monster monster)
    {
        //Update the signature trait
        UpdateSignatureTrait(monster.SkillManager.SignatureTraitInstance);

        //Update the additional abilities texts
        UpdateAdditionalAbilities(monster.SkillManager.Actions.Count, monster.SkillManager.Traits.Count);

        //Update the actions
        UpdateActionDisplays(monster.SkillManager.GetStartingActions(EMonsterShift.Normal));
    }

    private void UpdateSignatureTrait(SkillInstance signatureTrait)
    {
        SignatureTraitHeader.text = signatureTrait.GetName();

        string description = signatureTrait.Skill.GetDescription(signatureTrait);
        // FindAndColorizeKeywords rewrites description in place through ref, so the text must be
        // assigned after the call; each call replaces Keywords with the newly found list.
        Keywords = KeywordManager.Instance.FindAndColorizeKeywords(ref description);
        SignatureTraitDescription.text = description;
    }

    private void UpdateAdditionalAbilities(int actionsAmount, int traitsAmount)
    {
        // Only actions beyond the display slots are counted: 6 actions and 4 slots show
        // "Additional Actions: 2", while traits are shown as the plain total.
        actionsAmount -= ActionDisplays.Length;

        AdditionalActionsText.text = Loca.TEXT_FORMAT("Additional Actions: {0}", actionsAmount.ToString());
        AdditionalTraitsText.text = Loca.TEXT_FORMAT("Additional Traits: {0}", traitsAmount.ToString());
    }

    private void UpdateActionDisplays(List<GameObject> actionObjects)
    {
        for (int index = 0; index < actionObjects.Count; index++)
        {
            // Actions past the number of ActionDisplays slots are not visited.
            if (index >= ActionDisplays.Length)
                break;

            BaseAction baseAction = actionObjects.ElementAt(index).GetComponent<BaseAction>();
        }
    }
}
