/// <summary>
/// For save file objects that depend on data which other subscribers load or save first. Called after all ISaveFile subscribers.
/// </summary>
public interface ISaveFileLate
{
    void LoadDataLate(GameData data);
    void SaveDataLate(GameData data);

    void SubscribeToSaveFileManager();
    void UnSubscribeFromSaveFileManager();
}
