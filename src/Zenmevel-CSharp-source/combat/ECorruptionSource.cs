/// <summary>
/// Enumerates corruption sources: Any is the zero default, Combat the only other.
/// </summary>
public enum ECorruptionSource
{
    Any,
    Combat,
}
