using GingerEx.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GingerEx.Utilities
{
    /// <summary>How a report is mailed: to whom, with what text, in the body and/or as a file of which type.</summary>
    public class SendReportDetails
    {
        public List<string> MailIDList { get; set; } = new List<string>();
        public string MailSubject { get; set; }
        /// <summary>The mail's text (HTML or plain) that the report follows.</summary>
        public string MailBody { get; set; }
        public bool IsSendReportAsMailBody { get; set; }
        public bool IsSendReportAsAttachement { get; set; }
        public FileType ReportFileType { get; set; }
        public string ReportFileName { get; set; }
        /// <summary>The lines (one per "\n") that head the report.</summary>
        public string ReportDescription { get; set; }
        /// <summary>The report's columns in the grid's order.</summary>
        public Collection<string> ColumnNames { get; set; }
        /// <summary>The report's name.</summary>
        public string CurrentReportType { get; set; }
        /// <summary>The mail server given for this sending; null sends through the stored one.</summary>
        public MailServerSettings MailServerData { get; set; }
    }
}
