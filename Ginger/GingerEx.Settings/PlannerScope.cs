using System;

namespace GingerEx.Settings
{
    /// <summary>The Planner scope of the signed-in account. Written with the maintenance tasks.</summary>
    public static class PlannerScope
    {
        public static ScopeConfig GetCurrentScope() => throw new NotImplementedException();
    }
}
