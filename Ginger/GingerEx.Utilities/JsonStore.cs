using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace GingerEx.Utilities
{
    /// <summary>
    /// Keeps a list as a JSON file in the storage folder that the service and the desktop app
    /// share. Callers lock on their own type around a load and the save that follows it.
    /// </summary>
    internal static class JsonStore
    {
        internal static List<T> Load<T>(string fileName)
        {
            string path = Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>() : new List<T>();
        }

        internal static void Save<T>(string fileName, List<T> items)
        {
            string folder = PlannerAddIn.BE.Common.GetStoragePath();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), JsonConvert.SerializeObject(items, Formatting.Indented));
        }
    }
}
