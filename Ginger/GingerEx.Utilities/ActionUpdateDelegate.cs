using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>Receives the result rows of a running action so far (one row per object done).</summary>
    public delegate void ActionUpdateDelegate(List<Dictionary<string, object>> actionResults);
}
