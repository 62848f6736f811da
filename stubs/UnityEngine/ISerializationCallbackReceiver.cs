// Stand-in for UnityEngine.ISerializationCallbackReceiver (Unity engine): called around serialization by Instantiate and JsonUtility.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
