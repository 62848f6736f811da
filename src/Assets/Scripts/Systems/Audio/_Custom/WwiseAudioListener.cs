/*
 * Awake registers this component as the static Instance, which WwiseSplineFollower reads as the
 * listener position. Start clears MainCamera's default-listener flag and then destroys the
 * camera's AkAudioListener and AkGameObj.
 */
using UnityEngine;

public class WwiseAudioListener : MonoBehaviour
{
    public GameObject MainCamera;
    public static WwiseAudioListener Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        MainCamera.GetComponent<AkAudioListener>().SetIsDefaultListener(false);
        Destroy(MainCamera.GetComponent<AkAudioListener>());
        Destroy(MainCamera.GetComponent<AkGameObj>());
    }
}
