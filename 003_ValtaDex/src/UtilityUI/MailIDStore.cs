/*
 * Keeps a list of mail ids stored as JSON in MailIDStore.json under the common storage path, with
 * one shared instance cached in a static field. Load reads the file only on first use, under a
 * lock, and then returns the cached instance. Save(string) adds an id only when it is not already
 * present, then rewrites the whole file through Save(MailIDStore), which also replaces the cache.
 */
using ElreVan.Collections.Generic;
using ElreVan.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using Tracer = ElreVan.Utilities.Tracer;
using System.IO;
using System;
using System.Linq;

namespace ValtaDex.UtilityUI
{
    public class MailIDStore
    {
        /// <summary>
        /// Json.NET does not serialize static fields, so the file holds only MailIds.
        /// </summary>
        [JsonIgnore]
        public static string JSONPath = System.IO.Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "MailIDStore.json");

        public List<string> MailIds = new List<string>();

        static readonly object myLock = new object();

        private static MailIDStore mailIDStore = null;

        public static MailIDStore Load()
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                if (mailIDStore == null)
                {
                    // Assigned before reading, so a missing, unreadable or malformed file still
                    // yields an empty store, with the failure only logged.
                    mailIDStore = new MailIDStore();
                    try
                    {
                        if (File.Exists(JSONPath))
                        {
                            mailIDStore = JsonConvert.DeserializeObject<MailIDStore>(File.ReadAllText(JSONPath));
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.LogException(ex);
                    }
                }
                Tracer.LogExit();
                return mailIDStore;
            }
        }

        public static void Save(MailIDStore mailidStore)
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                // An I/O or serialization exception propagates to the caller, and the cache is
                // replaced only after the write succeeds.
                File.WriteAllText(MailIDStore.JSONPath, JsonConvert.SerializeObject(mailidStore));
                mailIDStore = mailidStore;
            }
            Tracer.LogExit();
        }

        public static List<string> LoadMailIdsFromStore()
        {
            Tracer.LogEntrace();
            MailIDStore mailIDStore = MailIDStore.Load();
            Tracer.LogExit(mailIDStore.MailIds.Count);
            // Returns the cached list itself, so a caller's changes alter the shared store but
            // reach the file only on the next Save.
            return mailIDStore.MailIds;
        }

        public static void Save(string mailID)
        {
            Tracer.LogEntrace(mailID);
            MailIDStore mailIDStore = Load();

            // Duplicates, as judged by ElreVanIEqualityStringComparer, are skipped, so the file is
            // written only when an id is actually added.
            if (!mailIDStore.MailIds.Contains(mailID, new ElreVanIEqualityStringComparer()))
            {
                mailIDStore.MailIds.Add(mailID);
                Save(mailIDStore);
            }
            Tracer.LogExit();
        }

    }
}
