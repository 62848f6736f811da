/*
 * Shows the extra run statistics: mementos unlocked, NPCs rescued, and the primary and secondary
 * meta resources gained, separated by dividers. Initialize stores the data, fills the texts and
 * hides every part. StartAnimation reveals the parts in a fixed order and waits on the memento and
 * NPC animations.
 */
using System.Collections;
using TMPro;
using UnityEngine;
public class EndOfRunOtherStatsDisplay : MonoBehaviour
{
    [Header("Settings")]
    public float AnimationDelay = .25f;

    [Header("References")]
    public GameObject[] Dividers;
    public MementosUnlockedDisplay MementosUnlockedDisplay;
    public NPCsRescuedDisplay NPCsRescuedDisplay;
    public GameObject AetherCrystalContainer;
    public TextMeshPro AetherCrystalText;
    public GameObject LurkerTeethVisibleContainer;
    public GameObject LurkerTeethHiddenContainer;
    public TextMeshPro LurkerTeethText;

    /// <summary>
    /// Kept for the secondary resource check at the end of the animation.
    /// </summary>
    private GameData data;

    public void Initialize(GameData data)
    {
        this.data = data;

        foreach (var divider in Dividers)
        {
            divider.SetActive(false);
        }

        MementosUnlockedDisplay.Initialize(data.MementosUnlockedInRun);
        NPCsRescuedDisplay.Initialize(data.NPCsUnlockedInRun);

        AetherCrystalContainer.SetActive(false);
        AetherCrystalText.text = data.PrimaryMetaResourceGainedInRun.ToString();

        LurkerTeethVisibleContainer.SetActive(false);
        LurkerTeethHiddenContainer.SetActive(false);
        LurkerTeethText.text = data.SecondaryMetaResourceGainedInRun.ToString();
    }

    public void Clear()
    {
        foreach (var divider in Dividers)
        {
            divider.SetActive(false);
        }

        MementosUnlockedDisplay.Clear();
        NPCsRescuedDisplay.Clear();

        AetherCrystalContainer.SetActive(false);

        LurkerTeethVisibleContainer.SetActive(false);
        LurkerTeethHiddenContainer.SetActive(false);
    }

    public Coroutine StartAnimation()
    {
        return StartCoroutine(AnimateDisplay());
    }

    private IEnumerator AnimateDisplay()
    {
        int dividerIndex = 0;
        // The first two dividers appear together before any section.
        Dividers[dividerIndex++].SetActive(true);
        Dividers[dividerIndex++].SetActive(true);
        yield return new WaitForSeconds(AnimationDelay);

        // Mementos
        yield return MementosUnlockedDisplay.StartAnimation();
        Dividers[dividerIndex++].SetActive(true);
        yield return new WaitForSeconds(AnimationDelay);

        // NPCs
        yield return NPCsRescuedDisplay.StartAnimation();
        Dividers[dividerIndex++].SetActive(true);
        yield return new WaitForSeconds(AnimationDelay);

        // Aether Crystal
        AetherCrystalContainer.SetActive(true);
        Dividers[dividerIndex++].SetActive(true);
        yield return new WaitForSeconds(AnimationDelay);

        // Lurker teeth
        if (data.SecondaryMetaResource > 0)
        {
            LurkerTeethVisibleContainer.SetActive(true);
            LurkerTeethHiddenContainer.SetActive(false);
        }
        else
        {
            LurkerTeethVisibleContainer.SetActive(false);
            LurkerTeethHiddenContainer.SetActive(true);
        }
        Dividers[dividerIndex++].SetActive(true);
        yield return new WaitForSeconds(AnimationDelay);
    }
}
