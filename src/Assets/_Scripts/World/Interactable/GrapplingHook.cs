/*
 * A grapple point whose indicators are hidden at Start and shown only while it is focused. Using
 * it hands this hook to PlayerInteractionController.
 */
using UnityEngine;

public class GrapplingHook : Interactable
{
    #region Configuration
    /// <summary>
    /// GetInteractableDotProductAdditionvalue returns this while WasUsedUp is false, lowering the
    /// hook's targeting value by 0.1 relative to other interactables.
    /// </summary>
    public override float TargetingPriorityIncrease { get { return -0.1f; } }
    #endregion

    #region References - Self
    [Header("References - Self")]
    public GameObject[] InteractionIndicators;
    #endregion

    #region Getter & Setter
    [SerializeField, Localisation] string InteractionString;
    #endregion

    private void Start()
    {
        foreach (var interactionIndicator in InteractionIndicators)
        {
            interactionIndicator.SetActive(false);
        }
    }

    protected override void StartInteraction()
    {
        base.StartInteraction();

        PlayerInteractionController.Instance.HookToGrapplingHook(this);
    }

    public override void LoadInteraction(SerializableInteractable loadedData)
    {

    }

    public override void SaveInteraction(GameData data)
    {
        // Nothing is stored for a hook. A default entry is appended, and LoadInteraction ignores
        // it.
        SerializableInteractable interactableData = new SerializableInteractable();

        data.Interactables.BasicInteractables.Add(interactableData);
    }

    #region InteractionBase Methods
    public override void SetFocused(bool isFocused)
    {
        base.SetFocused(isFocused);

        foreach (var interactionIndicator in InteractionIndicators)
        {
            interactionIndicator.SetActive(isFocused);
        }
    }

    public override string InteractionText()
    {
        return Loca.TEXT(InteractionString);
    }
    #endregion
}
