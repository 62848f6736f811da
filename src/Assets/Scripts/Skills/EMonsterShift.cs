// Normal and Shifted are the indices used for mementos (0 and 1); a shifted form N uses the
// monster's MonsterShift component N-1. None is the unshifted form, the same value as Normal.
public enum EMonsterShift
{
    Normal = 0,
    Shifted = 1,
    Auto = -1,
    None = Normal
}
