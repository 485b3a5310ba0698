/*
 * Plain holder pairing a report's name and ID with a tab identifier and a viewer instance. Its
 * properties raise no change notification, so bound views won't see values changed after binding.
 */
namespace ValtaDex.Planner
{
    public class ReportTabModel
    {
        private string _reportName;
        private string _reportID;
        private string _tabId;

        public string ReportName
        {
            get
            {
                return _reportName;
            }
            set
            {
                _reportName = value;
            }
        }

        public string ReportID
        {
            get
            {
                return _reportID;
            }
            set
            {
                _reportID = value;
            }
        }

        public string TabId
        {
            get
            {
                return _tabId;
            }
            set
            {
                _tabId = value;
            }
        }

        /// <summary>
        /// Holds whichever viewer instance the caller assigns; nothing in this class creates or
        /// disposes it.
        /// </summary>
        private ReportViewer _reportViewer;

        public ReportViewer ReportViewer
        {
            get
            {
                return _reportViewer;
            }
            set
            {
                _reportViewer = value;
            }
        }
    }
}
