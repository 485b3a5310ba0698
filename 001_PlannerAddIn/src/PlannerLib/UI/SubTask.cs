/*
 * Wraps a PlannerTask2 for display. The constructor copies its Id and Title into notifying
 * properties and builds a web link. Progress, ProgressIcon, StartDate and DueDate are computed
 * from the wrapped task on each read and raise no change notification. All of them read TaskW, so
 * it must be non-null.
 */
using PlannerAddIn.Consent;
using System;
using System.Threading.Tasks;

namespace PlannerLib.UI
{
    public class SubTask : ViewModelBase
    {
        private string _id;
        private string _title;
        private string  _webUrl;
        private string _progress;
        public PlannerTask2 TaskW;

        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged(nameof(Id)); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        public string Progress
        {
            get
            {
                // Thresholds on PercentComplete: null or 0 gives NO, 1 to 99 gives HALF, and 100
                // gives YES. For example, 50 yields HALF.
                if (TaskW.PercentComplete == null || TaskW.PercentComplete == 0)
                    return "NO";
                if (TaskW.PercentComplete > 0 && TaskW.PercentComplete < 100)
                    return "HALF";
                return "YES";
            }
        }

        public System.Drawing.Image ProgressIcon
        {
            get
            {
                // Uses the same thresholds as Progress, so the icon and the text always agree.
                if (TaskW.PercentComplete == null || TaskW.PercentComplete == 0)
                    return Properties.Resources.empty_round_new;
                if (TaskW.PercentComplete > 0 && TaskW.PercentComplete < 100)
                    return Properties.Resources.empty_round_half_new;
                return Properties.Resources.check_mark_new;
            }
        }

        public string WebUrl
        {
            get { return _webUrl; }
            set { _webUrl = value; OnPropertyChanged(nameof(WebUrl)); }
        }

        public string StartDate
        {
            get
            {
                // Drops the time part and formats with the current culture's short date pattern. A
                // task without a start date shows an empty string.
                if (TaskW.StartDateTime != null) 
                return TaskW.StartDateTime.Value.Date.ToShortDateString();
                else
                {
                    return string.Empty;
                }
            }
        }

        public string DueDate
        {
            get
            {
                if (TaskW.DueDateTime != null)
                return TaskW.DueDateTime.Value.Date.ToShortDateString();
                else
                {
                    return string.Empty;
                }
            }
        }

        public SubTask(PlannerTask2 subtask)
        {
            TaskW = subtask;
            this.Id = subtask.Id;
            this.Title = subtask.Title;
            // For Id abc, the link is the current login's UrlPrefix followed by
            // /_layouts/15/planner/Task.aspx?taskid=abc. The Id is inserted as is, with no URL
            // encoding.
            this.WebUrl = String.Format("{0}/_layouts/15/planner/Task.aspx?taskid={1}", Consent.GraphApi.LoginInfo.UrlPrefix, subtask.Id);
        }
    }
}
