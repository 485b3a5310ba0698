using GingerEx.Utilities;
using System.Collections.Generic;

namespace GExService.Scheduler
{
    /// <summary>What a report schedule produces: its reports, their file type, and whom it mails.</summary>
    public class GExScheduleDetail
    {
        public FileType fileType { get; set; }
        public List<ReportInfo> SelectedReports { get; set; } = new List<ReportInfo>();
        public bool IsSendEmail { get; set; }
        public List<string> SendEmailNotificationAddress { get; set; } = new List<string>();
        public string sendReportSubject { get; set; }
        public string sendReportPlainText { get; set; }
        public bool isSendReportInEmailBody { get; set; }
        public bool isSendReportInHTML { get; set; }
    }
}
