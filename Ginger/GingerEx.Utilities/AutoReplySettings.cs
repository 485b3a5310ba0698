using System;

namespace GingerEx.Utilities
{
    /// <summary>Whom the automatic reply goes to outside the organisation.</summary>
    public enum ExternalAudience
    {
        None,
        Known,
        All
    }

    /// <summary>The automatic reply of a mailbox, as the auto-reply window returns it; the dates only when it is scheduled.</summary>
    public class AutoReplySettings
    {
        public string InternalMessage { get; set; }
        public string ExternalMessage { get; set; }
        /// <summary>An ExternalAudience name.</summary>
        public string ExternalAudience { get; set; }
        public bool IsSchedule { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
