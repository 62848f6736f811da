// Stand-in for the Wwise Unity integration's components AkGameObj, AkAudioListener and AkBank (Audiokinetic Wwise): the sound engine's game-object registration, the listener flag and a bank loaded by a component; no sound.
using UnityEngine;

/// <summary>Registers its object with the sound engine; here every object can be posted on without it.</summary>
public class AkGameObj : MonoBehaviour
{
}

public class AkAudioListener : MonoBehaviour
{
    public bool isDefaultListener = true;

    public void SetIsDefaultListener(bool isDefault)
    {
        isDefaultListener = isDefault;
    }
}

public class AkBank : MonoBehaviour
{
    public AK.Wwise.Bank data = new AK.Wwise.Bank();
    public bool decodeBank;
    public bool saveDecodedBank;

    /// <summary>The trigger handler of the component: loads its bank.</summary>
    public void HandleEvent(GameObject in_gameObject)
    {
        data.Load(decodeBank, saveDecodedBank);
    }

    public void UnloadBank(GameObject in_gameObject)
    {
        data.Unload();
    }
}
