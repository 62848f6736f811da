/*
 * Handles the two element options as an either-or choice and shows the sprite for the chosen
 * element. SetOptions fills both sides and selects the left one by default. SetSelected changes
 * which option is marked and refreshes the icon, and the getters read whichever option is current.
 */
using UnityEngine;

public class AetherSpringElementSelection : MonoBehaviour
{
    [Header("References - Self")]
    public AetherSpringElementOption LeftOption;

    public AetherSpringElementOption RightOption;
    public SpriteRenderer ElementIcon;

    [Header("References - Assets")]
    public Sprite EarthIcon;

    public Sprite FireIcon;
    public Sprite WaterIcon;
    public Sprite WindIcon;

    public AetherSpringElementOption SelectedOption { get; private set; }

    public void SetOptions(GameObject left, GameObject right)
    {
        LeftOption.SetElement(left);
        RightOption.SetElement(right);

        SetSelected(true);
    }

    public void SetSelected(bool selectLeft)
    {
        // SelectedOption starts null, so the getters below are valid only after SetOptions or
        // SetSelected has run.
        SelectedOption = selectLeft ? LeftOption : RightOption;

        LeftOption.SetSelected(selectLeft);
        RightOption.SetSelected(!selectLeft);

        UpdateElementIcon();
    }

    public EElement GetSelectedElement()
    {
        return SelectedOption.Element;
    }

    public GameObject GetSelectedBoon()
    {
        return SelectedOption.Boon;
    }

    private void UpdateElementIcon()
    {
        if (SelectedOption == null) { return; }

        switch (SelectedOption.Element)
        {
            case EElement.Earth: ElementIcon.sprite = EarthIcon; break;
            case EElement.Fire: ElementIcon.sprite = FireIcon; break;
            case EElement.Water: ElementIcon.sprite = WaterIcon; break;
            case EElement.Wind: ElementIcon.sprite = WindIcon; break;
            // An element without a sprite only logs a warning and leaves the previous icon in
            // place.
            default: Debug.LogWarning($"Aether Spring Menu - Element selection couldn't update the element icon. There is no sprite for element {SelectedOption.Element}"); break;
        }
    }
}
