/// <summary>
/// Declares calls to save, load, and write or read values as JSON.
/// </summary>
public interface ISaveController
{
    void SaveValues();

    void LoadValues(bool afterPause = false);

    void SerializeValues(ref JSONObject json);

    void DeserializeValues(JSONObject json);
}
