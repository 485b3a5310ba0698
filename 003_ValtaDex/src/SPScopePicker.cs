using GingerEx.Settings;

namespace ValtaDex
{
    /// <summary>The scope's SharePoint server and content database, as a report input that reads
    /// the database asks for them (the SharePoint settings window, filled with the scope).</summary>
    public class SPScopePicker : SharePtConfigWin
    {
        public SPScopePicker(ScopeConfig scope)
        {
            SetServerDetails(scope);
        }
    }
}
