/// <summary>
/// Marker effect for a bonus that lasts the whole run (meta upgrades, run boons); the game asks for it by type
/// (SkillManager.HasPassiveRunBonus, SaveFileManager.HasPassiveMetaUpgrade).
/// </summary>
public class PassiveRunBonus : PassiveEffect
{
    public enum EBonusType
    {
        SoulCatcher,
        EnablesShiftedMonsters,
        IncreaseShiftedMonsterChances
    }

    public EBonusType BonusType;
}
