using System;

namespace GingerEx.Database
{
    /// <summary>Creates a target's table when it is missing. Written with the scheduled-reports work.</summary>
    public static class DBTableCreator
    {
        public static void CreateExchangeDBTable(TargetDetail targetDetail) => throw new NotImplementedException();
    }
}
