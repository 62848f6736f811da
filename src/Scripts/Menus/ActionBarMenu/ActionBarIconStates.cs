/// <summary>
/// Look of an icon in the combat action bar.
/// </summary>
public enum ActionBarIconStates
{
    SelectedAvailable,
    SelectedUnavailable,
    UnselectedAvailable,
    UnselectedUnavailable,
    UnselectedMonster
}
