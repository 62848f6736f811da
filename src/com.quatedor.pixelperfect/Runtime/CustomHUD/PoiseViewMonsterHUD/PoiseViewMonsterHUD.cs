/*
 * Shows an enemy's poise as one ball per element, each instantiated under a slot from
 * PoisePositions. Init hides the view for player monsters, builds a prefab lookup and a max-poise
 * table from PoisePrefabs, then creates balls from the monster's stagger data. UpdatePoiseDisplay
 * rebuilds everything when a stagger element or max changes; otherwise it repositions the balls
 * and applies the poise lost since the last update. UpdatePreview passes each stagger's preview
 * poise and effectiveness to its ball.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoiseViewMonsterHUD : MonoBehaviour
{
    //-----------------------------------Settings------------------------------------------//

    [Header("Settings")] public bool UseOffsetForBigHealthBar = true;

    //-----------------------------------References------------------------------------------//

    [Header("References - Self")]
    public List<Transform> PoisePositions;
    /// <summary>
    /// Local offset for every ball while the big health bar is shown and UseOffsetForBigHealthBar
    /// is on.
    /// </summary>
    public Vector3 BigHealthbarPoiseOffset;
    
    [Space]
    [Header("References - Prefabs")] 
    public List<PoisePrefabEntry> PoisePrefabs;

    [System.Serializable]
    public class PoisePrefabEntry
    {
        public EElement Element;
        public PoiseBallMonsterHUD Prefab;
    }

    //-----------------------------------Data------------------------------------------------//

    private int maxDifferentPoise = 2;

    /// <summary>
    /// Keys are the elements that have prefabs; values are the MaxHits recorded at the last build,
    /// which BasePoiseHasChanged compares against.
    /// </summary>
    private Dictionary<EElement, int> maxPoise;
    private Dictionary<EElement, PoiseBallMonsterHUD> poisePrefabDictionary;
    /// <summary>
    /// Live ball instances by element, placed in slot order as they are added.
    /// </summary>
    private Dictionary<EElement, PoiseBallMonsterHUD> poiseBalls;

    public Monster Monster { get; private set; }


    //-----------------------------------Monobehaviour Functions------------------------------------//

    private void Awake()
    {
        maxDifferentPoise = PoisePositions.Count;
    }

    public void Init(Monster monster)
    {
        // Player monsters are hidden but still initialised; UpdatePoiseDisplay returns early for
        // them.
        if (monster.BelongsToPlayer)
        {
            gameObject.SetActive(false);
        }

        Monster = monster;

        // InitVariables must run first, because ResetPoise copies the keys of maxPoise; a
        // duplicate element in PoisePrefabs makes Dictionary.Add throw.
        InitVariables();
        InitPoiseDisplay();
    }

    //------------------------Setup--------------------------------------------------//
    private void InitVariables()
    {
        maxPoise = new Dictionary<EElement, int>();
        poisePrefabDictionary = new Dictionary<EElement, PoiseBallMonsterHUD>();

        foreach (PoisePrefabEntry entry in PoisePrefabs)
        {
            maxPoise.Add(entry.Element, 0);
            poisePrefabDictionary.Add(entry.Element, entry.Prefab);
        }
    }

    public void InitPoiseDisplay()
    {
        // Zeroes the recorded maxima and destroys any existing balls before the rebuild.
        ResetPoise();

        poiseBalls = new Dictionary<EElement, PoiseBallMonsterHUD>();

        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger)
        {
            if (maxPoise.ContainsKey(stagger.Element))
            {
                // The max is recorded even when AddPoise makes no ball for it, e.g. when MaxHits
                // is zero.
                maxPoise[stagger.Element] = stagger.MaxHits;
                AddPoise(stagger.MaxHits, stagger.CurrentPoise, stagger.Element);
            }
        }
    }

    public void UpdatePoiseDisplay(bool bigHealthBar)
    {
        if (Monster == null || Monster.BelongsToPlayer)
        {
            return;
        }

        // The rebuild returns before the big-bar offset is applied, so new balls sit at zero
        // offset until the next call.
        if (BasePoiseHasChanged())
        {
            InitPoiseDisplay();
            return;
        }

        foreach (KeyValuePair<EElement, PoiseBallMonsterHUD> element in poiseBalls)
        {
            element.Value.transform.localPosition = bigHealthBar  && UseOffsetForBigHealthBar ? BigHealthbarPoiseOffset : Vector3.zero;
        }

        UpdatePoiseState();
    }

    public void UpdatePreview(bool visible, bool isSelected, bool isTargetSelection)
    {
        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger)
        {
            if (poiseBalls.ContainsKey(stagger.Element))
            {
                if (!poiseBalls[stagger.Element].IsBreaking)
                {
                    // Effectiveness is checked only when the preview is visible and this monster
                    // is selected.
                    poiseBalls[stagger.Element].PreviewPoise(visible, stagger.PreviewPoise, 
                        visible && isSelected ? IsPreviewActionElementEffective(stagger) : false, isTargetSelection);
                }
            }
        }
    }

    private bool IsPreviewActionElementEffective(StaggerDefine stagger)
    {
        // True if any element of the previewed action is effective against this stagger.
        foreach (EElement actionElement in CombatStateManager.Instance.PreviewActionInstance.GetActionElements())
        {
            if (stagger.IsElementEffective(actionElement))
            {
                return true;
            }
        }

        return false;
    }

    private void ResetPoise()
    {
        // Rebuilds the table with the same keys and every value set to zero.
        Dictionary<EElement, int> newDictionary = new Dictionary<EElement, int>();
        foreach (EElement element in maxPoise.Keys)
        {
            newDictionary[element] = 0;
        }

        maxPoise = newDictionary;

        if (poiseBalls != null)
        {
            foreach (KeyValuePair<EElement, PoiseBallMonsterHUD> pair in poiseBalls)
            {
                // Unity's Destroy takes effect later in the frame, but the entries are removed
                // from the dictionary right away.
                Destroy(pair.Value.gameObject);
            }

            poiseBalls.Clear();
        }
    }


    private void AddPoise(int maxPoise, int currentPoise, EElement element)
    {
        if (maxPoise <= 0)
        {
            return;
        }

        if (!poisePrefabDictionary.ContainsKey(element))
        {
            Debug.LogWarning($"Trying to add poise to the health bar for unknown element {element}");
            return;
        }

        // With two slots, a third element is logged and skipped.
        if (poiseBalls.Count >= maxDifferentPoise)
        {
            Debug.LogError($"Tried to add a Poise Element when there were already two poise Elements");
            return;
        }

        // The slot index equals the current count, so the first ball goes to PoisePositions[0] and
        // the second to PoisePositions[1].
        PoiseBallMonsterHUD instance = Instantiate(poisePrefabDictionary[element], PoisePositions[poiseBalls.Count]);
        poiseBalls.Add(key: element, value: instance);
        poiseBalls[element].Init(currentPoise);
    }

    private bool BasePoiseHasChanged()
    {
        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger)
        {
            if (!maxPoise.ContainsKey(stagger.Element))
            {
                return true;
            }

            // A changed MaxHits for a known element also triggers a rebuild.
            if (maxPoise[stagger.Element] != stagger.MaxHits)
            {
                return true;
            }
        }

        return false;
    }

    private void UpdatePoiseState()
    {
        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger)
        {
            if (poiseBalls.ContainsKey(stagger.Element))
            {
                if (!poiseBalls[stagger.Element].IsBreaking)
                {
                    // The hit is the shown poise minus the actual poise: with 3 shown and 1
                    // actual, the hit is 2; equal values give 0, which GetHit ignores.
                    poiseBalls[stagger.Element].GetHit(animate: true,
                        amount: poiseBalls[stagger.Element].CurrentPoise - stagger.CurrentPoise);
                }
            }
        }
    }
}
