/*
 * Sets a Wwise state group named in the inspector: optionally an initial state on Start, then
 * whatever state InRange or OutOfRange receives. Debug messages print only when ShowDebugMessages
 * is on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WwiseState : MonoBehaviour
{
    [SerializeField]
    private bool ShowDebugMessages;
    [SerializeField]
    private string stateGroup;
    [SerializeField]
    private bool initializeState;
    [SerializeField]
    private string initState;

	private void Start()
	{
		// Outside TilemapScene the object is deactivated, but Start still runs to the end and
		// applies the initial state.
		if (SceneManager.GetActiveScene() != SceneManager.GetSceneByName("TilemapScene"))
		{
            gameObject.SetActive(false);
		}
        if (initializeState)
            AkSoundEngine.SetState(stateGroup, initState);
	}
	public void InRange(string state)
    {
        AkSoundEngine.SetState(stateGroup, state);
        PrintDebugMessage("NPC is in range");
    }

    public void OutOfRange(string state)
    {
        AkSoundEngine.SetState(stateGroup, state);
        PrintDebugMessage("NPC is out of range");
    }

    public void PrintDebugMessage(string message)
    {
        if (ShowDebugMessages)
        {
            Debug.Log(message);
        }
    }
}
