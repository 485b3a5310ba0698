/*
 * Holds the state of one action job: its identifiers, the request payload lists, a result table
 * and progress fields. Setting ResultData, IsProgress or ProgressMessage raises a property-change
 * notification through the base class, so a bound view can react. The other members raise no
 * notification when changed. The constructor creates the lists, so callers can add to them without
 * null checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerEx.ExchAudit;
using PlannerAddIn.BE;
using PlannerLib.UI;

namespace ValtaDex
{
    public class ActionData : ViewModelBase
    {

        //Action/Job ID to identify the action output and response
        public string JobId { get; set; }
        public ActionCallBackInfo ProcessInfo { get; set; }
        public string ActionName { get; set; }

        /// <summary>
        /// Action is a public field, not a property, so assigning it notifies no listener.
        /// </summary>
        public ActionSettings Action;

        // To send the request
        public List<Dictionary<string, string>> Objects;
        public List<object> Parameters;
        public List<Dictionary<string, object>> OldData;
        public List<Dictionary<string, object>> Result; // will be used to send Action result to add-in

        //Result Data, this will be used for result output
        private DataTable _resultData;
        public DataTable ResultData
        {
            get { return _resultData; }
            set
            {
                _resultData = value;
                // The notification follows the assignment, so listeners read the new value.
                OnPropertyChanged("ResultData");
            }
        }

        private bool _isProgress;
        public bool IsProgress
        {
            get
            {
                return _isProgress;
            }
            set
            {
                _isProgress = value;
                OnPropertyChanged("IsProgress");
            }
        }

        private string _progressMsg;
        public string ProgressMessage
        {
            get
            {
                return _progressMsg;
            }
            set
            {
                _progressMsg = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        /// <summary>
        /// JobId, ActionName, ProcessInfo, Action and ResultData stay null until a caller sets
        /// them.
        /// </summary>
        public ActionData()
        {
            Objects = new List<Dictionary<string, string>>();
            Parameters = new List<object>();
            OldData = new List<Dictionary<string, object>>();
            Result = new List<Dictionary<string, object>>();
            _progressMsg = string.Empty;
        }
    }
}
