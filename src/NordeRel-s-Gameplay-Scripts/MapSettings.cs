/*
 * Holds the map's WorldData and, on Start, additively loads ControllerScene when no GameController
 * instance exists yet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MapSettings : MonoBehaviour
{
    public WorldData WorldData;

    void Start()
    {
        if(GameController.Instance == null)
            SceneManager.LoadScene("ControllerScene", LoadSceneMode.Additive);
    }
}
