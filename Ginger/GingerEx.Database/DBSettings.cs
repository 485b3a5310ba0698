using GingerEx.Utilities;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GingerEx.Database
{
    /// <summary>
    /// The targets whose data is kept in the local database. They ship with the program as
    /// DBSettings.json; each load gives fresh copies.
    /// </summary>
    public class DBSettings
    {
        private const string FileName = "DBSettings.json";

        public List<TargetDetail> TargetDetails { get; set; } = new List<TargetDetail>();

        /// <summary>The targets; one that serves under other names (OtherNames) is there under each of them.</summary>
        public static DBSettings Load()
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(StringResolver.ExecutingPath, FileName)));
            JArray targets = (JArray)data["TargetDetails"];
            foreach (JObject target in targets.ToList())
            {
                foreach (JToken name in target["OtherNames"] ?? new JArray())
                {
                    JObject other = (JObject)target.DeepClone();
                    other["TargetName"] = name;
                    targets.Add(other);
                }
            }
            return data.ToObject<DBSettings>();
        }
    }
}
