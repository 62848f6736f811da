/*
 * Renders one ranked entry of a worthiness category: the monster's memento icon, its value in the
 * category and the worthiness it gained. SetData loads that content and records the displayed
 * monster id. SetDisplayType switches the same object between a plain look, a selected look that
 * shows the numbers, and a dots placeholder.
 */
using TMPro;
using UnityEngine;

public class WorthinessRunMonsterDisplay : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer MonsterSprite;
    public GameObject SelectionVisuals;
    public TextMeshPro CategoryValue;
    public TextMeshPro WorthinessGained;
    public Transform MonsterPositionDefault;
    public Transform MonsterPositionSelected;

    [Space]

    public GameObject ContainerMonster;
    public GameObject ContainerDots;

    /// <summary>
    /// -1 marks an empty slot, which IsMonsterDisplayed reports.
    /// </summary>
    private int displayedMonsterId;

    public bool IsMonsterDisplayed { get { return displayedMonsterId != -1; } }

    public void SetData(WorthinessCategoryEntryData entryData)
    {
        // Null only resets the id; the sprite and texts keep whatever they showed before.
        if (entryData == null)
        {
            displayedMonsterId = -1;

            return;
        }

        displayedMonsterId = entryData.MonsterId;

        // A missing prefab is logged, and the method stops with the id already recorded and the
        // old visuals untouched.
        GameObject monsterPrefab = GameController.Instance.GetMonsterPrefab(entryData.MonsterId);
        if (monsterPrefab == null)
        {
            Debug.LogError($"Monster with ID {entryData.MonsterId} not found.");

            return;
        }

        Monster monster = monsterPrefab.GetComponent<Monster>();
        // The icon comes from the monster's memento for the given shift, so the shift can change
        // the icon for the same monster.
        MonsterMemento memento = ItemManager.Instance.GetMementoForMonster(monster, entryData.Shift);

        MonsterSprite.sprite = memento.Icon;

        CategoryValue.text = entryData.CategoryValue.ToString();
        // A gain of 12 shows as +12.
        WorthinessGained.text = "+" + entryData.WorthinessGained.ToString();
    }

    public void SetDisplayType(DisplayType type)
    {
        switch (type)
        {
            case DisplayType.Default:
                {
                    // Copying the anchors' localPosition only lines up when the anchors share the
                    // sprite's parent space.
                    MonsterSprite.transform.localPosition = MonsterPositionDefault.localPosition;

                    CategoryValue.gameObject.SetActive(false);
                    WorthinessGained.gameObject.SetActive(false);

                    ContainerMonster.SetActive(true);
                    ContainerDots.SetActive(false);

                    SelectionVisuals.SetActive(false);

                    break;
                }

            // Only this type moves the sprite to the selected anchor and shows the value and gain
            // texts.
            case DisplayType.Selected:
                {
                    MonsterSprite.transform.localPosition = MonsterPositionSelected.localPosition;

                    CategoryValue.gameObject.SetActive(true);
                    WorthinessGained.gameObject.SetActive(true);

                    ContainerMonster.SetActive(true);
                    ContainerDots.SetActive(false);

                    SelectionVisuals.SetActive(false);

                    break;
                }

            case DisplayType.Truncated:
                {
                    // Truncated leaves the value texts as they were and hides the whole monster
                    // container instead.
                    MonsterSprite.transform.localPosition = MonsterPositionDefault.localPosition;

                    ContainerMonster.SetActive(false);
                    ContainerDots.SetActive(true);

                    SelectionVisuals.SetActive(false);

                    break;
                }

            default:
                break;
        }
    }

    public enum DisplayType
    {
        Default,
        Selected,
        Truncated
    }
}
