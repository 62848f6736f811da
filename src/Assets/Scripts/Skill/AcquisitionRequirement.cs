using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A condition on a skill: only monsters with one of the required elements and one of the required monster types
/// can learn it (an empty list doesn't restrict).
/// </summary>
public class AcquisitionRequirement : MonoBehaviour
{
    public List<EElement> RequiredElements = new List<EElement>();
    public List<GameObject> RequiredTypes = new List<GameObject>();

    /// <param name="checkWholeTeam">The requirement is met if any monster of the active team fulfils it.</param>
    public bool CanMonsterLearnThis(Monster monster, bool checkWholeTeam)
    {
        if (checkWholeTeam)
        {
            foreach (Monster teamMonster in MonsterManager.Instance.Active)
            {
                if (Fulfils(teamMonster))
                {
                    return true;
                }
            }
            return false;
        }

        return Fulfils(monster);
    }

    private bool Fulfils(Monster monster)
    {
        if (RequiredElements.Count > 0)
        {
            List<EElement> elements = monster.SkillManager.GetElements(EMonsterShift.Auto);
            if (!RequiredElements.Exists(element => elements.Contains(element)))
            {
                return false;
            }
        }

        if (RequiredTypes.Count > 0 && !RequiredTypes.Exists(type => monster.SkillManager.HasType(type)))
        {
            return false;
        }

        return true;
    }
}
