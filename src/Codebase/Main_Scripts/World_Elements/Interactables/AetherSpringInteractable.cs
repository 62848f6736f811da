/*
 * A spring where the player chooses one elemental boon. Interacting turns the player toward the
 * spring, plays the selection-start clip and pushes a cinematic state layer. After that clip plus
 * a short delay, the selection idle plays, the layer is removed and the menu opens.
 * GetAvailableBoon, ActivateAetherSpring and CancelSelection are the public entry points for that
 * choice. Activation stores the element, plays its activation and loop clips, sets the audio
 * switch, notifies the exploration controller and marks the spring used up. Save and load carry
 * the used flag and the element.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

public class AetherSpringInteractable : Interactable
{
    [Header("Settings")]
    public int NumberofChoices = 2;
    /// <summary>
    /// Private, so it is not set in the inspector. It is added to the selection-start clip's length
    /// before the menu appears.
    /// </summary>
    private float AdditionalMenuDelay = 0.25f;
    public float BurstDelay = 1.33f;

    [Header("Animation")]
    public SpriteAnim Animator;
    public AnimationClip Idle;
    public AnimationClip Cancel;
    public AnimationClip SelectionStart;
    public AnimationClip SelectionIdle;
    public AnimationClip EarthActivation;
    public AnimationClip WindActivation;
    public AnimationClip FireActivation;
    public AnimationClip WaterActivation;
    public AnimationClip EarthLoop;
    public AnimationClip WindLoop;
    public AnimationClip FireLoop;
    public AnimationClip WaterLoop;
    public ParticleSystem[] BurstParticles;
    public float BurstParticleDelay; 

    [Header("Screen Shake")]
    public CinemachineImpulseDefinition ScreenShakeBurst;
    public float BurstStrength;
    

    private List<GameObject> availableBoons;
    private EElement selectedElement;

    public override bool CanBeInteracted()
    {
        // A z above zero counts as raised ground, and it must match the player's height state
        // unless the through-heights flag is set.
        return canBeInteracted && !WasUsedUp && ((transform.position.z > 0) == PlayerMovementController.Instance.IsOnHeight || CanBeInteractedWithThroughHeights);
    }

    protected override void StartInteraction()
    {
        base.StartInteraction();
        // The first stop passes the offset from the player to the spring's interaction point as a
        // third argument.
        PlayerMovementController.Instance.StopMovement(true,true, GetInteractablePosition() - PlayerMovementController.Instance.transform.position);
        Animator.Play(SelectionStart,1);
        PlayerMovementController.Instance.StopMovement(true,true);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        // For example, a selection-start clip averaging 1 s opens the menu after 1.25 s.
        Timer.StartTimer(gameObject, SelectionStart.averageDuration + AdditionalMenuDelay, PlaySelectionIdle);

        // Boons are fetched only when the list is missing or empty, so cancelling and reopening
        // offers the same list.
        if(availableBoons == null || availableBoons.Count == 0)
            availableBoons = ExplorationController.Instance.GetPossibleBoons();
    }

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        // Only a used-up spring restores anything; an unused one keeps its scene defaults.
        if (loadedData.WasUsedUp)
        {
            WasUsedUp = true;
            // The loaded data must be the spring-specific subclass, and the element is stored as
            // an int.
            selectedElement = (EElement)((SerializableAetherSpringInteractable)loadedData).Element;
            Minimap.Instance.DisableInteractableIcon(gameObject);
            // Passing false skips the screen shake and the burst particles when the spring is
            // restored.
            PlayActivationAnimation(false);
        }
    }

    public override void SaveInteraction(GameData data)
    {
        // The element is written even for an unused spring, holding whatever selectedElement
        // currently is.
        SerializableAetherSpringInteractable savedData = new SerializableAetherSpringInteractable { WasUsedUp = WasUsedUp, Element = (int)GetActiveElement() };
        data.Interactables.AetherSpringInteractables.Add(savedData);
    }

    public void ActivateAetherSpring(GameObject boon)
    {
        // The boon object must carry a Boon component.
        selectedElement = boon.GetComponent<Boon>().Element;
        PlayActivationAnimation();
        //Wwise Responsibility
        SetWwiseSwitch();
        ExplorationController.Instance.ActivateAetherSpring(boon);
        Minimap.Instance.DisableInteractableIcon(gameObject);
        WasUsedUp = true;
    }

    /// <summary>
    /// The index refers to the list filled in StartInteraction, so it is valid only after an
    /// interaction.
    /// </summary>
    public GameObject GetAvailableBoon(int index) => availableBoons[index];

    public void CancelSelection()
    {
        Animator.Play(Cancel, 1);
        // Idle resumes once the cancel clip's average duration has passed.
        Timer.StartTimer(gameObject, Cancel.averageDuration, PlayIdle);
    }

    private void PlayIdle()
    {
        Animator.Play(Idle,1);
    }

    private void PlaySelectionIdle()
    {
        Animator.Play(SelectionIdle, 1);
        // This removes the layer added in StartInteraction, so the cinematic state lasts only
        // through the opening animation.
        GameStateManager.Instance.RemoveStateLayer(this);
        UIController.Instance.SetAetherSpringMenuVisibility(true,this);
    }

    private void PlayActivationAnimation(bool doBurst = true)
    {
        // There is no default case: any element outside these four leaves the current clip
        // playing.
        switch (selectedElement)
        {
            case EElement.Water:
                Animator.Play(WaterActivation, 1);
                break;
            case EElement.Fire:
                Animator.Play(FireActivation, 1);
                break;
            case EElement.Wind:
                Animator.Play(WindActivation, 1);
                break;
            case EElement.Earth:
                Animator.Play(EarthActivation, 1);
                break;
        }

        Timer.StartTimer(gameObject, WaterActivation.averageDuration, PlayLoop);

        if (doBurst)
        {
            // The shake and the particles run on independent timers, so the two delays can differ.
            // The shake is centred on the animator's position.
            Timer.StartTimer(gameObject, BurstDelay, () => { CameraController.Instance.AddImpulse(ScreenShakeBurst,BurstStrength,Animator.transform.position); });
            Timer.StartTimer(gameObject, BurstParticleDelay, () =>
            {
                foreach (ParticleSystem system in BurstParticles)
                    system.Play();
            });
        }
    }

    private void PlayLoop()
    {
        switch (selectedElement)
        {
            case EElement.Water:
                Animator.Play(WaterLoop, 1);
                break;
            case EElement.Fire:
                Animator.Play(FireLoop, 1);
                break;
            case EElement.Wind:
                Animator.Play(WindLoop, 1);
                break;
            case EElement.Earth:
                Animator.Play(EarthLoop, 1);
                break;
        }
    }

    private void SetWwiseSwitch()
    {
        // This sets the named switch on the animator's WwiseAnimationSFX component to the
        // element's name; any other element sets nothing.
        switch (selectedElement)
        {
            case EElement.Water:
                Animator.GetComponent<WwiseAnimationSFX>().SetSwitchForAnimationSFX("swg_aether_type", "water");
                break;
            case EElement.Fire:
                Animator.GetComponent<WwiseAnimationSFX>().SetSwitchForAnimationSFX("swg_aether_type", "fire");
                break;
            case EElement.Wind:
                Animator.GetComponent<WwiseAnimationSFX>().SetSwitchForAnimationSFX("swg_aether_type", "wind");
                break;
            case EElement.Earth:
                Animator.GetComponent<WwiseAnimationSFX>().SetSwitchForAnimationSFX("swg_aether_type", "earth");
                break;
        }
    }

    /// <summary>
    /// Picks NumberofChoices distinct elements by drawing an index and then removing it. With 2
    /// choices, the first pick is from 4 elements and the second from the remaining 3.
    /// NumberofChoices must not exceed four.
    /// </summary>
    List<EElement> GetAvailableElements()
    {
        ExplorationController.Instance.GetPossibleBoons();
        List<EElement> elements = new List<EElement>();
        List<EElement> allElements = new List<EElement>
        {
            EElement.Fire,
            EElement.Earth,
            EElement.Wind,
            EElement.Water
        };
        for (int i = 0; i < NumberofChoices; i++)
        {
            int rnd = Random.Range(0, allElements.Count);
            elements.Add(allElements[rnd]);
            allElements.RemoveAt(rnd);
        }

        return elements;
    }

    public EElement GetActiveElement() => selectedElement;
}
