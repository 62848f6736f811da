/*
 * Draws a monster's level text, experience text and a segmented bar with one segment per
 * experience point needed for the level.
 */
using TMPro;
using UnityEngine;

public class ExplorationMonsterXpBar : MonoBehaviour
{
    #region Inspector
    [Header("References - Self")]
    public Transform XpBarContainer;
    public TextMeshPro LevelText;
    public TextMeshPro ExperienceText;

    [Header("Settings")]
    public SpriteRenderer XpBarSegmentPrefab;
    public Color EmptyColor;
    public Color FilledColor;
    public float BarWidth;
    public float BarHeight;
    #endregion


    #region Properties
    public Monster Monster { get; private set; }
    #endregion


    #region Runtime
    public void Init(Monster monster)
    {
        Monster = monster;

        UpdateXpBar();
        UpdateLevelText();
        UpdateExperienceText();
    }

    void UpdateXpBar()
    {
        // Nothing is redrawn when no experience is needed, which also keeps the width division
        // below from dividing by zero; the texts are still updated.
        if (Monster.LevelManager.ExpNeededTotal == 0)
            return;

        // Clear
        foreach (Transform child in XpBarContainer)
            Destroy(child.gameObject);
        // DetachChildren empties the container at once, because Destroy waits until the end of the
        // frame.
        XpBarContainer.DetachChildren();

        // Create
        float itemWidth = BarWidth / Monster.LevelManager.ExpNeededTotal;
        for (int i = 0; i < Monster.LevelManager.ExpNeededTotal; i++)
        {
            SpriteRenderer xpSegment = Instantiate(XpBarSegmentPrefab, XpBarContainer);
            xpSegment.size = new Vector2(itemWidth, BarHeight);
            xpSegment.transform.localPosition = Vector2.right * itemWidth * (float)i;
            if (i < Monster.LevelManager.CurrentExp)
                xpSegment.color = FilledColor;
            else
                xpSegment.color = EmptyColor;
        }
    }

    void UpdateLevelText()
    {
        LevelText.text = Loca.TEXT_FORMAT("Lv{0}", Monster.Level.ToString());
    }

    void UpdateExperienceText()
    {
        ExperienceText.text = Loca.TEXT_FORMAT("Exp {0}/{1}", Monster.LevelManager.CurrentExp.ToString(), Monster.LevelManager.ExpNeededTotal.ToString());
    }
    #endregion
}
