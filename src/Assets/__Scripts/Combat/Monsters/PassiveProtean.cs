/// <summary>
/// Marker effect: a monster with it rolls its second level-up skill choice as enhanced and maverick (see SkillPicker).
/// </summary>
public class PassiveProtean : PassiveEffect
{
}
