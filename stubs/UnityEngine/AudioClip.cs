// Stand-in for UnityEngine.AudioClip (Unity engine): a named sound asset with a length; no samples (sound goes through the Wwise stand-in).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }
}
