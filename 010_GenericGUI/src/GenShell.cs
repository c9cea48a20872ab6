using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System;
using Formatting = Newtonsoft.Json.Formatting;

public class RecentFileEntry
{
    public string Path { get; set; }
    public DateTime LastOpened { get; set; }
    public bool Exists { get; set; } = true;
    public bool IsValid { get; set; } = true;
}

/// <summary>
/// Settings persisted as JSON. SaveConfiguration serializes the static shell instance, so shell
/// must be assigned before any save.
/// </summary>
public class GenShell
{
    /// <summary>
    /// Shared by RecentXMLWindow. Saving fails with File.WriteAllText's exception if the folder
    /// under LocalApplicationData does not exist.
    /// </summary>
    public static GenShell shell = null;

    // Property to store the last used XML file path
    public string LastUsedXMLFileName { get; set; }

    // Property to store last loaded folder path
    public string LastUsedXMLLoadingFolderPath { get; set; }

    // Property to store last XML folder path
    public string XMLFolderPath { get; set; }

    // Property to hold the list of recent XML file paths, initialized as an empty list
    public List<string> RecentXMLFileNames { get; set; } = new List<string>();

    // Method to save the configuration to a JSON file
    public static void SaveConfiguration()
    {
        // Serialize the shell instance to JSON format with indentation for readability
        string json = JsonConvert.SerializeObject(shell, Formatting.Indented);

        // Write the serialized JSON string to the specified file path
        File.WriteAllText(configFilePath, json);
    }

    // Private static variable to store the file path, initialized to a specific path
    private static string configFilePath =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        + @"\Obvevo\Generic Software\gen.json";

}
