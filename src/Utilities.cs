using System.IO;
using UnityEngine;

public static class Utilities
{
    /// <summary>
    /// The Data folder beside the program.
    /// </summary>
    public static string GetDataDirectory()
    {
        return Path.Combine(Application.dataPath, "Data");
    }
}
