/*
 * Once at startup, after the first scene has loaded, adds the scene named ControllerScene on top
 * of it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitializationHandler
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void InitializeControllers()
    {
        SceneManager.LoadScene("ControllerScene", LoadSceneMode.Additive);
    }
}
