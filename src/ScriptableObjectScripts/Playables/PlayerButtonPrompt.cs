/*
 * Shows up to two on-screen prompts while exploring: a main button for aether parry or void blitz,
 * and an interact button for a nearby interactable. Other code changes availability through
 * SetVoidBlitzAvailable, SetAetherParryAvailable and UpdateInteractableAvailable. Each call that
 * goes through rebuilds both prompts in UpdateDisplayedButtonPrompt, which sets their texts, fits
 * the backgrounds around the button bounds and moves the interact prompt into the main slot when
 * it shows alone. Update only sets the buttons' enabled flags each frame, and mouse clicks on the
 * prompts route back to PlayerController.
 */
using TMPro;
using UnityEngine;

public class PlayerButtonPrompt : UIDisableBaseClass
{
    public bool VoidBlitzAvailable {  get; private set; }
    public bool AetherParryAvailable { get; private set; }

    public ButtonView MainButton;
    public SpriteRenderer MainBackground;
    public Vector2 MainPadding = new Vector2(2, 1);
    public ButtonView InteractButton;
    public SpriteRenderer InteractBackground;
    public Vector2 InteractPadding = new Vector2(2, 1);

    /// <summary>
    /// Localisation keys passed through Loca.TEXT for the main prompt; the blitz string is the one
    /// used when VoidBlitzAvailable is set.
    /// </summary>
    [SerializeField, Header("Interaction Texts"), Localisation()] private string AetherParryInteractionString;
    [SerializeField, Localisation()] private string AetherBlitzInteractionString;


    /// <summary>
    /// Captured in Awake before anything moves the buttons, so the interact button can go back to
    /// its own slot after being shifted into the main one.
    /// </summary>
    private Vector3 originalMainButtonPos;
    private Vector3 originalInteractButtonPos;

    private void Awake()
    {
        originalMainButtonPos = MainButton.transform.localPosition;
        originalInteractButtonPos = InteractButton.transform.localPosition;
    }

    private void Start()
    {
        // Both prompts start hidden and appear only after a setter or UpdateInteractableAvailable
        // rebuilds them.
        MainButton.gameObject.SetActive(false);
        InteractButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        // This sets the components' enabled flags, not GameObject activity, so which prompts are
        // visible stays as UpdateDisplayedButtonPrompt left it; the flags are on only while main
        // input is enabled, the player is exploring and no menu is open.
        MainButton.enabled = PlayerController.Instance.Input.Main.enabled && GameStateManager.Instance.IsExploring && !GameStateManager.Instance.IsMenu;
        InteractButton.enabled = PlayerController.Instance.Input.Main.enabled && GameStateManager.Instance.IsExploring && !GameStateManager.Instance.IsMenu;
    }

    public void SetVoidBlitzAvailable(bool available)
    {
        // Returns early when nothing changed, so the layout is rebuilt only when availability
        // actually flips.
        if (VoidBlitzAvailable == available)
        {
            return;
        }
        VoidBlitzAvailable = available;
        UpdateDisplayedButtonPrompt();
    }
    public void SetAetherParryAvailable(bool available)
    {
        if (AetherParryAvailable == available)
        {
            return;
        }
        AetherParryAvailable = available;
        UpdateDisplayedButtonPrompt();
    }

    private void UpdateDisplayedButtonPrompt()
    {
        // With CanShow false nothing is touched, so the prompts keep their previous state even
        // though the flag has already been stored.
        if (!CanShow)
        {
            return;
        }

        // Aether parry has priority: when both flags are set, the parry text is shown and the
        // blitz text is not.
        if (AetherParryAvailable)
        {
            MainButton.gameObject.SetActive(true);
            MainButton.DescriptionText.text = Loca.TEXT(AetherParryInteractionString);
            MainButton.Show();

            if(MainBackground != null)
            {
                // The background is sized to the button bounds plus padding and centred on them;
                // for example, bounds of 10 by 4 with padding (2, 1) give a 12 by 5 background.
                var rect = MainButton.GetBounds();
                MainBackground.size = rect.size + MainPadding;
                MainBackground.transform.position = rect.center;
            }
        }
        else if (VoidBlitzAvailable)
        {
            MainButton.gameObject.SetActive(true);
            MainButton.DescriptionText.text = Loca.TEXT(AetherBlitzInteractionString);
            MainButton.Show();

            if (MainBackground != null)
            {
                var rect = MainButton.GetBounds();
                MainBackground.size = rect.size + MainPadding;
                MainBackground.transform.position = rect.center;
            }
        }
        else
        {
            MainButton.gameObject.SetActive(false);
        }

        // The interact prompt is allowed while exploring, or while exploring-or-interrupted as
        // long as the player is dashing; in every other state it is hidden.
        if(GameStateManager.Instance.IsExploring || (GameStateManager.Instance.IsExploringOrInterrupted && PlayerMovementController.Instance.IsDashing))
        {
            if(PlayerInteractionController.Instance.IsInteractableInVicinity(true))
            {
                InteractButton.gameObject.SetActive(true);
                // The label shows the focused interactable's own interaction text.
                InteractButton.DescriptionText.text = PlayerInteractionController.Instance.GetFocusedInteractable.InteractionText();
                InteractButton.Show();

                if(InteractBackground != null)
                {
                    var rect = InteractButton.GetBounds();
                    InteractBackground.size = rect.size + InteractPadding;
                    InteractBackground.transform.position = rect.center;
                }
            }
            else
            {
                InteractButton.gameObject.SetActive(false);
            }
        }
        else
        {
            InteractButton.gameObject.SetActive(false);
        }

        // With both prompts shown, the interact button returns to its own slot; with only the
        // interact prompt shown, it takes the main button's slot so no gap remains. In the other
        // cases its position is left as it was.
        if(InteractButton.gameObject.activeSelf && MainButton.gameObject.activeSelf)
        {
            InteractButton.transform.localPosition = originalInteractButtonPos;
        }
        else if(InteractButton.gameObject.activeSelf)
        {
            InteractButton.transform.localPosition = originalMainButtonPos;
        }
    }

    public void MouseClickedMainButton()
    {
        // A click triggers confirm only while one of the main actions is available, which matches
        // what the main prompt shows.
        if (VoidBlitzAvailable || AetherParryAvailable)
        {
            PlayerController.Instance.OnConfirm();
        }
    }

    public void MouseClickedInteractButton()
    {
        PlayerController.Instance.OnInteract();
    }

    public bool IsMouseClickedOnPrompt()
    {
        // A mouse press held on either button counts.
        return MainButton.IsMouseCurrentlyPressed() || InteractButton.IsMouseCurrentlyPressed();
    }

    public void UpdateInteractableAvailable()
    {
        // Rebuilds both prompts, not only the interact one.
        UpdateDisplayedButtonPrompt();
    }

    private void UpdatePosition()
    {
    }
}
