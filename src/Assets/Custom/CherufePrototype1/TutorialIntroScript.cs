using System.Collections.Generic;
using UnityEngine;

// Scene script of the tutorial: holds the tutorial's interactables (the tutorial map is premade) and its intro
public class TutorialIntroScript : MonoBehaviour
{
    public static TutorialIntroScript Instance { get; private set; }

    public IntroCutscene IntroCutscene;
    public Transform PlayerSpawnPoint;
    public Interactable MonsterShrine;
    public List<MapBubble> NextMapBubbles = new List<MapBubble>();

    public List<Interactable> BasicInteractables = new List<Interactable>();
    public List<Interactable> ChestInteractables = new List<Interactable>();
    public List<Interactable> MonsterGroupInteractables = new List<Interactable>();
    public List<Interactable> SmallEventInteractables = new List<Interactable>();
    public List<Interactable> DialogueInteractables = new List<Interactable>();
    public List<Interactable> AetherSpringInteractables = new List<Interactable>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // The player (still locked by the portal that led here) waits at the spawn point until the intro has played
        if (PlayerSpawnPoint != null)
        {
            PlayerMovementController.Instance.transform.position = PlayerSpawnPoint.position;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
