using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;

namespace GingerEx.Reports
{
    /// <summary>Syncs a target's data into its table. Written with the maintenance tasks.</summary>
    public static class ExchangeData
    {
        public static void UpdateExchangeData(ScopeConfig scope, TargetDetail targetDetail, ReportOptions options) => throw new NotImplementedException();
    }
}
