using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Shows the intro texts of the tutorial one page after another; Confirm turns the page, after the last one the callback runs
public class IntroCutscene : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UiParent;
    public TextMeshPro Text;

    [Header("Settings")]
    [Localisation] public List<string> Pages = new List<string>();

    private InputActions input;
    private Action onFinished;
    private int currentPage;

    public bool IsOpen { get; private set; }

    private void Awake()
    {
        input = new InputActions();
        input.Main.Confirm.started += context => NextPage();
        UiParent.SetActive(false);
    }

    private void OnDestroy()
    {
        input.Disable();
    }

    public void Open(Action onFinished)
    {
        this.onFinished = onFinished;
        currentPage = 0;
        IsOpen = true;

        UiParent.SetActive(true);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        input.Enable();
        ShowPage();
    }

    private void NextPage()
    {
        if (!IsOpen)
        {
            return;
        }

        currentPage++;
        ShowPage();
    }

    private void ShowPage()
    {
        if (currentPage >= Pages.Count)
        {
            Close();
            return;
        }

        Text.text = Loca.Localize(Pages[currentPage]);
    }

    private void Close()
    {
        IsOpen = false;
        input.Disable();
        UiParent.SetActive(false);
        GameStateManager.Instance.RemoveStateLayer(this);

        // The intro ends with the Aethermancer appearing (spawn animation); the spawn unlocks the player and brings the follower
        StartCoroutine(PlayerMovementController.Instance.Spawn(PlayerFollower.Instance.ActivateFollower));

        Action callback = onFinished;
        onFinished = null;
        callback?.Invoke();
    }
}
