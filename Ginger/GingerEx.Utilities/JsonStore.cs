using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GingerEx.Utilities
{
    /// <summary>
    /// Keeps a list as a JSON settings file (PlannerAddIn.BE.Common.ReadSettings/WriteSettings) in
    /// the storage folder that the service and the desktop app share. Callers lock on their own
    /// type around a load and the save that follows it (AddOrReplace and Remove take that lock
    /// themselves).
    /// </summary>
    internal static class JsonStore
    {
        internal static List<T> Load<T>(string fileName)
        {
            return PlannerAddIn.BE.Common.ReadSettings<List<T>>(fileName) ?? new List<T>();
        }

        /// <summary>
        /// A catalogue that ships beside the program (a JSON list), with the user's items of the
        /// storage folder standing over the shipped ones of the same id (any case).
        /// </summary>
        internal static List<T> LoadOverShipped<T>(string shippedFileName, string userFileName, Func<T, string> idOf)
        {
            List<T> items = JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(Path.Combine(StringResolver.ExecutingPath, shippedFileName)));
            List<T> userItems;
            lock (typeof(T))
            {
                userItems = Load<T>(userFileName);
            }
            items.RemoveAll(item => userItems.Any(userItem => string.Equals(idOf(userItem), idOf(item), StringComparison.OrdinalIgnoreCase)));
            items.AddRange(userItems);
            return items;
        }

        /// <summary>Adds the item, or puts it in place of the first stored one that is the same.</summary>
        internal static void AddOrReplace<T>(string fileName, T item, Predicate<T> isSame)
        {
            lock (typeof(T))
            {
                List<T> items = Load<T>(fileName);
                int index = items.FindIndex(isSame);
                if (index < 0)
                {
                    items.Add(item);
                }
                else
                {
                    items[index] = item;
                }
                Save(fileName, items);
            }
        }

        internal static void Remove<T>(string fileName, Predicate<T> isSame)
        {
            lock (typeof(T))
            {
                List<T> items = Load<T>(fileName);
                items.RemoveAll(isSame);
                Save(fileName, items);
            }
        }

        internal static void Save<T>(string fileName, List<T> items)
        {
            PlannerAddIn.BE.Common.WriteSettings(fileName, items);
        }
    }
}
