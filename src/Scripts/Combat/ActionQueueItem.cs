/// <summary>
/// Queue entry base with target and time; Execute does nothing.
/// </summary>
public class ActionQueueItem
{
    public Monster Target { get; set; }

    public float Time { get; set; }

    public virtual void Execute(BaseAction action)
    {
    }
}
