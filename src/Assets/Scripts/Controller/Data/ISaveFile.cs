/// <summary>
/// Implemented by every object that keeps a part of the save game. The SaveFileManager loads the core (meta) data, the data of the current run
/// and the data of the current map bubble into each subscriber and collects their data when saving.
/// </summary>
public interface ISaveFile
{
    bool LoadDataCore(GameData data);
    bool LoadDataRun(GameData data);
    bool LoadDataBubble(GameData data);
    void SaveData(GameData data);

    void SubscribeToSaveFileManager();
    void UnSubscribeFromSaveFileManager();
}
