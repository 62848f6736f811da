/*
 * Test helper that creates and enables its own input actions and can hide the player's spotlight,
 * sprite, wind source and fog source for a free camera view.
 */
using UnityEngine;

public class FreeCameraMode : MonoBehaviour
{
    public InputActions Input;
    public GameObject SpotlightGO;
    public GameObject SpriteGO;
    public GameObject WindSourceGO;
    public FogPlayerSource FogPlayerSource;

    private bool isPlayerActive = true;

    private void Awake()
    {
        Input = new InputActions();
    }

    private void OnEnable()
    {
        Input.Enable();
    }

    private void OnDisable()
    {
        Input.Disable();
    }

    private void SwitchCameraMode()
    {
        // The four objects are switched from one flag, so they are always all shown or all hidden
        // together.
        isPlayerActive = !isPlayerActive;
        SpotlightGO.SetActive(isPlayerActive);
        SpriteGO.SetActive(isPlayerActive);
        WindSourceGO.SetActive(isPlayerActive);
        FogPlayerSource.enabled = isPlayerActive;   
    }
}
