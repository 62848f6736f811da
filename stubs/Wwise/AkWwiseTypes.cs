// Stand-in for the Wwise Unity integration's inspector types AK.Wwise.Event, Bank, AuxBus and Switch (Audiokinetic Wwise): a named Wwise object whose id is Wwise's short id of the name; events post and stop through the AkSoundEngine stand-in, banks load and unload there.
using System;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public abstract class BaseType
    {
        [SerializeField] private string name = string.Empty;

        /// <summary>The Wwise object's name (set when the object is picked in the inspector).</summary>
        public string Name
        {
            get { return name ?? string.Empty; }
            set { name = value; }
        }

        public uint Id => AkSoundEngine.GetIDFromString(Name);

        public bool IsValid() => Id != AkSoundEngine.AK_INVALID_UNIQUE_ID;

        public override string ToString() => IsValid() ? Name : "Empty";
    }

    [Serializable]
    public class Event : BaseType
    {
        public uint Post(GameObject gameObject)
        {
            if (!IsValid()) return AkSoundEngine.AK_INVALID_PLAYING_ID;
            return AkSoundEngine.Post(Id, Name, gameObject, 0, null, null);
        }

        public uint Post(GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie = null)
        {
            if (!IsValid()) return AkSoundEngine.AK_INVALID_PLAYING_ID;
            return AkSoundEngine.Post(Id, Name, gameObject, flags, callback, cookie);
        }

        public void Stop(GameObject gameObject, int transitionDuration = 0, AkCurveInterpolation curveInterpolation = AkCurveInterpolation.AkCurveInterpolation_Linear)
        {
            if (!IsValid()) return;
            AkSoundEngine.StopEvent(Id, Name, gameObject, transitionDuration);
        }
    }

    [Serializable]
    public class Bank : BaseType
    {
        public void Load(bool decodeBank = false, bool saveDecodedBank = false)
        {
            if (!IsValid()) return;
            AkSoundEngine.LoadBank(Name, out uint _);
        }

        /// <summary>Loads the bank; the callback comes when the load is done (the next frame).</summary>
        public void LoadAsync(AkCallbackManager.BankCallback callback = null)
        {
            if (!IsValid()) return;
            AkSoundEngine.LoadBank(Name, callback, null, out uint _);
        }

        public void Unload()
        {
            if (!IsValid()) return;
            AkSoundEngine.UnloadBank(Name, IntPtr.Zero);
        }
    }

    [Serializable]
    public class AuxBus : BaseType
    {
    }

    /// <summary>A Wwise object that belongs to a group (a switch value in its switch group).</summary>
    [Serializable]
    public abstract class BaseGroupType : BaseType
    {
        [SerializeField] private string groupName = string.Empty;

        public string GroupName
        {
            get { return groupName ?? string.Empty; }
            set { groupName = value; }
        }
    }

    [Serializable]
    public class Switch : BaseGroupType
    {
        public void SetValue(GameObject gameObject)
        {
            if (!IsValid()) return;
            AkSoundEngine.SetSwitch(GroupName, Name, gameObject);
        }
    }
}
