using GingerEx.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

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

        public static DBSettings Load()
        {
            return JsonConvert.DeserializeObject<DBSettings>(File.ReadAllText(Path.Combine(StringResolver.ExecutingPath, FileName)));
        }
    }
}
