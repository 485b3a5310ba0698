/*
 * Stores saved grid views, each tied to a report by ReportID, as one JSON list in Grid.json under
 * the storage path. Each static method reads the whole file, picks or changes entries, and writes
 * the whole list back under one static lock; C# locks are reentrant, so LoadViews and Save can
 * call Load while holding it. Legacy entries with a blank ReportID are cleared by name in Save and
 * Remove.
 */
using ElreVan.Utilities;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using PlannerAddIn.BE;
using GingerEx;

namespace ValtaDex
{
    public class ReportViewInfo
    {
        public string SearchText="";
        public SortSetting SortSetting { get; set; }
        public List<FilterSetting> Filters=new List<FilterSetting>();
        public List<GroupSetting> Groups=new List<GroupSetting>();        
        /// <summary>
        /// Bound to the JSON key "Columns", a plain list of column names that ColumnDetails
        /// converts on read.
        /// </summary>
        [JsonProperty("Columns")]
        public List<string> Old_Columns = new List<string>();

        private List<ColumnInfo> _columnDetails = new List<ColumnInfo>();
        /// <summary>
        /// Replace makes Json.NET hand a new list to the setter instead of filling the one the
        /// getter returns, so loaded details also empty Old_Columns.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ColumnInfo> ColumnDetails
        {
            // Converts only while no details exist, so it runs once. Example: Old_Columns
            // ["A","B"] yields entries named A then B.
            get
            {
                //converting old columns to new
                if (_columnDetails.Count==0 && Old_Columns.Count>0)
                {
                    foreach (string colName in Old_Columns)
                    {
                        _columnDetails.Add(new ColumnInfo() { Name = colName });
                    }
                }

                return _columnDetails;
            }
            set
            {
                Old_Columns = new List<string>();//clearing old to avoid save them
                _columnDetails = value;
            }
        }

        /// <summary>
        /// Rebuilds the list in the order given, reusing the first entry with the same name so its
        /// details stay; names not passed are dropped. Example: existing [A, B] with ["B","C"]
        /// gives [existing B, new C].
        /// </summary>
        public void SetNewColumnDetails(List<string> columns)
        {
            List<ColumnInfo> columnsNewDetails = new List<ColumnInfo>();

            foreach(string col in columns)
            {
                ColumnInfo existingCol = ColumnDetails.ToList().FirstOrDefault(x => x.Name.Equals(col));
                if(existingCol!=null)
                {
                    columnsNewDetails.Add(existingCol);// add with existing details
                }
                else
                {
                    columnsNewDetails.Add(new ColumnInfo() { Name = col });// no details so, add as new
                }
            }

            ColumnDetails = columnsNewDetails;
        }

        public string ReportID = "";
        public string Name { get; set; }
        public bool IsDefaultView = false;
        public bool IsReportView = false;
        [JsonIgnore]
        public static string JSONPath = Path.Combine(Common.GetStoragePath(), "Grid.json");
        /// <summary>
        /// Serializes file reads and writes within this process only.
        /// </summary>
        static readonly object myLock = new object();

        /// <summary>
        /// A missing file gives an empty list.
        /// </summary>
        private static List<ReportViewInfo> Load()
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                List<ReportViewInfo> viewsCollection = new List<ReportViewInfo>();
                if (File.Exists(JSONPath))
                {
                    viewsCollection = JsonConvert.DeserializeObject<List<ReportViewInfo>>(File.ReadAllText(JSONPath));
                }

                Tracer.LogExit(viewsCollection.Count);
                return viewsCollection;
            }
        }

        public static List<ReportViewInfo> LoadViews(string reportId)
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                return Load().Where(x => x.ReportID.Equals(reportId)).ToList();
            }
        }

        public static ReportViewInfo GetViewDetail(string reportId, string viewName)
        {
            return LoadViews(reportId).Where(x => x.Name.Equals(viewName)).FirstOrDefault();
        }

        public static ReportViewInfo GetDefaultViewDetail(string reportId,string reportname)
        {
            // A report view named after the report wins; otherwise the first default view, or
            // null. Each LoadViews call rereads the file.
            ReportViewInfo reportView = LoadViews(reportId).Where(x => x.IsReportView && x.Name.Equals(reportname)).FirstOrDefault();
            if(reportView==null)
                reportView = LoadViews(reportId).Where(x => x.IsDefaultView).FirstOrDefault();

            return reportView;
        }

        public static void Save(ReportViewInfo view)
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                List<ReportViewInfo> viewsCollection = Load();
                //to update
                int i = viewsCollection.FindIndex(a => a.ReportID.Equals(view.ReportID) && a.Name.Equals(view.Name));
                // RemoveAll below also drops earlier blank-ID entries with this name, so the index
                // shifts back by their count to keep the old slot. Example: [blank "V", other, R
                // "V"] gives i=2, minus one, i=1; after removal [other], insert at 1. Not found
                // leaves i=-1 and the view is appended.
                i -= viewsCollection.Take(Math.Max(i, 0)).Count(a => string.IsNullOrEmpty(a.ReportID) && a.Name.Equals(view.Name));

                viewsCollection.RemoveAll(a => ((string.IsNullOrEmpty(a.ReportID) || a.ReportID.Equals(view.ReportID)) && a.Name.Equals(view.Name)));//to remove old view with blank id

                if (i >= 0)
                    viewsCollection.Insert(i, view);
                else
                    viewsCollection.Add(view);

                File.WriteAllText(JSONPath, JsonConvert.SerializeObject(viewsCollection));
                Tracer.LogExit();
            }
        }

        public static void Remove(string reportId, string viewName)
        {
            Tracer.LogEntrace();
            
            lock (myLock)
            {
                List<ReportViewInfo> viewsCollection = Load();

                ReportViewInfo detail = viewsCollection.FirstOrDefault(x=>x.ReportID.Equals(reportId) && x.Name.Equals(viewName));
                // Deleting a report view also removes the report and flags the planner's report
                // list for refresh.
                if (detail != null && detail.IsReportView)
                {
                    GingerExReport.RemoveReport(reportId);
                    PlannerHome.IsRefreshReportList = true;
                }

                // Legacy blank-ID entries with this name go too; the file is rewritten even if
                // nothing matched.
                viewsCollection.RemoveAll(a => ((string.IsNullOrEmpty(a.ReportID) || a.ReportID.Equals(reportId)) && a.Name.Equals(viewName)));
                File.WriteAllText(JSONPath, JsonConvert.SerializeObject(viewsCollection));
                Tracer.LogExit();
            }
        }

        public static void RemoveAllViews(string reportId)
        {
            Tracer.LogEntrace();

            lock (myLock)
            {
                List<ReportViewInfo> viewsCollection = Load();
                // Only exact ReportID matches go, so blank-ID views stay unless reportId is empty.
                viewsCollection.RemoveAll(a => a.ReportID.Equals(reportId));
                File.WriteAllText(JSONPath, JsonConvert.SerializeObject(viewsCollection));
                Tracer.LogExit();
            }
        }

        public static void SetAsDefaultView(string reportId, string viewName)
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                List<ReportViewInfo> viewsCollection = Load();
                // Clearing every view of the report first leaves at most the named one default;
                // with no such name, the report has none.
                foreach(ReportViewInfo view in viewsCollection.Where(a => a.ReportID.Equals(reportId)))
                {
                    view.IsDefaultView = false;
                    if (view.Name.Equals(viewName))
                        view.IsDefaultView = true;
                }
                File.WriteAllText(JSONPath, JsonConvert.SerializeObject(viewsCollection));
                Tracer.LogExit();
            }
        }

        public static void RemoveAsDefaultView(string reportId, string viewName)
        {
            Tracer.LogEntrace();
            lock (myLock)
            {
                List<ReportViewInfo> viewsCollection = Load();
                ReportViewInfo view = viewsCollection.FirstOrDefault(a => a.ReportID.Equals(reportId) && a.Name.Equals(viewName));
                // Only the first match is cleared, and the file is written only when one was
                // found.
                if(view!=null)
                {
                    view.IsDefaultView = false;                    
                    File.WriteAllText(JSONPath, JsonConvert.SerializeObject(viewsCollection));
                }
                Tracer.LogExit();
            }
        }
    }
}
