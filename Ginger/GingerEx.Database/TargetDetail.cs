using System;

namespace GingerEx.Database
{
    /// <summary>Where a target's data is kept. Written with the scheduled-reports work.</summary>
    public class TargetDetail
    {
        public static TargetDetail GetTargetDetail(string targetName, string organizationName) => throw new NotImplementedException();
    }
}
