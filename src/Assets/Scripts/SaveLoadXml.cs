/*
 * Saves and loads games as text in PlayerPrefs, with one key per slot built from the slot number.
 * A save is a timestamp line followed by the XML of a SaveData. Loading skips that first line and
 * deserializes the rest, and GetSaveGameInfo reads only the timestamp for display. Errors while
 * saving or loading are logged rather than thrown.
 */
using UnityEngine;
using System.Text;
using System.IO;

public class SaveLoadXml
{
    public static void SaveGame(int slot)
    {
        PlayerPrefs.SetInt("LastSaveSlot", slot);
        PlayerPrefs.SetInt("Version", SaveData.Version);

        string filePath = GetSaveGameFile(slot);
        SaveGameFile(filePath);
    }

    public static void SaveGameFile(string filePath)
    {
        try
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SaveData save = new SaveData();
                save.GetGameState();

                XMLSerializer.SerializeObject(stream, save);  

                // The timestamp must stay on the first line, since LoadGameFile discards exactly
                // one line before it parses the XML.
                string txt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                byte[] buffer = stream.ToArray();
                string outputXml = Encoding.UTF8.GetString(buffer);
                txt += outputXml;

                PlayerPrefs.SetString(filePath, txt);
                PlayerPrefs.Save();
            }
          
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static void LoadGame(int slot)
    {
        PlayerPrefs.SetInt("LastSaveSlot", slot);
        FlowController.Instance.SaveSlot = slot;

        string filePath = GetSaveGameFile(slot);
        LoadGameFile(filePath);
    }

    public static void LoadGameFile(string filePath)
    {
        try
        {
            // load it!
            string input = PlayerPrefs.GetString(filePath);
            using(StringReader reader = new StringReader(input))
            {
                // skip the date line
                reader.ReadLine();
                string rest = reader.ReadToEnd();

                // DeserializeObject returns null on failure; SetGameState then throws, and the
                // catch below logs that exception.
                var save = XMLSerializer.DeserializeObject<SaveData>(rest);
                save.SetGameState();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static string GetSaveGameFile(int slot)
    {
        // Slot 2 maps to the key game_2.game.
        return "game_"+slot+".game";
    }

    public static string GetSaveGameInfo(int slot) {
        var filePath = GetSaveGameFile(slot);
        if (PlayerPrefs.HasKey(filePath))
        {
            var input = PlayerPrefs.GetString(filePath);
            using(StringReader reader = new StringReader(input))
            {
                return reader.ReadLine();
            }
        }
        // Empty when the slot has never been saved.
        return string.Empty;
    }
}
