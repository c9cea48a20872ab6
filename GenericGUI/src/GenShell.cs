/*
 * Keeps the last-used XML file and folder paths and the recent-file list in the static instance
 * shell. SaveConfiguration writes that instance as indented JSON to gen.json under the user's
 * local application data folder. RecentFileEntry describes one recent file, and its Exists and
 * IsValid start as true.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

public class GenShell 
{
    static public GenShell shell;

    public string LastUsedXMLFileName { get; set; }

    public string LastUsedXMLLoadingFolderPath { get; set; }

    public string XMLFolderPath { get; set; }

    public List<string> RecentXMLFileNames { get; set; } = new List<string>();
    public static void SaveConfiguration()
    {
        var json = JsonConvert.SerializeObject(shell, Formatting.Indented);

        // File.WriteAllText replaces an existing file but does not create missing folders, so the
        // target folder must already exist.
        File.WriteAllText(configFilePath, json);
    }

    private static string configFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\gen.json";
}

public class RecentFileEntry
{
    public string Path { get; set; }
    public DateTime LastOpened { get; set; }
    public bool Exists { get; set; } = true;
    public bool IsValid { get; set; } = true;
}
