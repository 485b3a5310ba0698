/*
 * View-model for a report page: a list of reports, report tabs, group-box panels, and the
 * currently selected report and tab. Replacing Reports or ReportTabs always notifies, while
 * ReportGroupPnls is stored silently. The two selection setters ignore null, so a selection can be
 * changed but never cleared by assignment.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ValtaDex.Planner
{
    public class ReportPageModel : Telerik.Windows.Controls.ViewModelBase
    {
        private List<GingerEx.GingerExReport> _reports;
        public List<GingerEx.GingerExReport> Reports
        {
            get
            {
                return _reports;
            }
            set
            {
                _reports = value;
                // The string must match the property name exactly; a rename that misses it leaves
                // bindings unrefreshed.
                OnPropertyChanged("Reports");
            }
        }

        List<GroupBox> _reportGroupPnls;

        public List<GroupBox> ReportGroupPnls
        {
            get
            {
                return _reportGroupPnls;
            }
            set
            {
                // No notification is raised here, so panels swapped in after binding stay unseen
                // by the view.
                _reportGroupPnls = value;                
            }
        }

        private GingerEx.GingerExReport _currentReport;
        public GingerEx.GingerExReport CurrentReport
        {
            get
            {
                return _currentReport;
            }
            set
            {
                // When a bound selector clears its selection and passes null, the previous report
                // stays current.
                if (value != null)
                {
                    _currentReport = value;
                    OnPropertyChanged("CurrentReport");
                }
            }
        }

        private List<ReportTabModel> _reportTabs;
        public List<ReportTabModel> ReportTabs
        {
            get
            {
                return _reportTabs;
            }
            set
            {
                _reportTabs = value;
                OnPropertyChanged("ReportTabs");
            }
        }

        private ReportTabModel _selectedTab;
        public ReportTabModel CurrentReportTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                // Same rule as CurrentReport: null is dropped and the last selected tab is kept.
                if (value != null)
                {
                    _selectedTab = value;
                    OnPropertyChanged("CurrentReportTab");
                }
            }
        }

        public ReportPageModel()
        {
            // Both lists start empty rather than null; ReportGroupPnls and the two selections
            // remain null until assigned.
            _reports = new List<GingerEx.GingerExReport>();
            _reportTabs = new List<ReportTabModel>();
        }
    }
}
