// Something an action can target: a single Monster or a whole MonsterList.
public interface ITargetable
{
    bool BelongsToPlayer { get; }
}
