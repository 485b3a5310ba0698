/*
 * Holds one Planner task as a set of mutable fields, read and written through plain properties,
 * and turns its checklist, attachments and categories into joined text through read-only
 * properties. The start and due date setters keep the stored time of day when a new value falls on
 * the same calendar date. The label status map is built from the categories on its first read and
 * then cached, so later changes to the categories are not reflected in it. TaskComments separately
 * carries a conversation id together with its last comment and full comment text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Graph;
using PlannerLib.BE;

namespace PlannerAddIn
{
    public class ResolvedTaskWrapper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _id;
        private string _title;
        private string _planName;
        private string _planId;
        private string _bucketId;
        private string _progress;
        private string _priotity;
        private int? _priorityNumber;
        /// <summary>
        /// Starts at the default DateTime rather than null, so the first assignment takes the
        /// "cleared" branch of the setter below. Reading the property before any assignment returns
        /// that default, not null.
        /// </summary>
        private DateTime? _startDateTime = new DateTime();
        private DateTime? _dueDateTime = new DateTime();
        private string _assignedBy;
        private string _assignedTo;
        private string _createdBy;
        private DateTime? _createdDateTime;
        private DateTime? _assignedDateTime;
        private DateTime? _completedDateTime;
        private string _completedBy;
        private string _description;
        private int? _checklistItemCount;
        private int? _activeChecklistItemCount;
        private List<PlannerChecklistItem> _checklist = new List<PlannerChecklistItem>();
        private Dictionary<string, PlannerExternalReference> _attachments = new Dictionary<string, PlannerExternalReference>();
        private ObservableCollection<TaskCategory> _categories = new ObservableCollection<TaskCategory>();
        public Hashtable customFields = new Hashtable();
        private Dictionary<string, bool> _exp_labelstatus;
        private string _lastComment;
        private string _comments;
        public int previewType;
        private string _ParentTask;
        private string _ParentTaskId;
        private List<CustomField> _CustomFieldSettings;

        public string id { get => _id; set => _id = value; }
        public string title { get => _title; set => _title = value; }
        public string planName { get => _planName; set => _planName = value; }
        public string planId { get => _planId; set => _planId = value; }
        public string bucketId { get => _bucketId; set => _bucketId = value; }
        public string Progress { get => _progress; set => _progress = value; }
        public string Priority { get => _priotity; set => _priotity = value; }
        public int? PriorityNumber { get => _priorityNumber; set => _priorityNumber = value; }
        public DateTime? startDateTime { get => _startDateTime;
            // A non-null value on the same date as the stored one is dropped, so a stored 09:00
            // stays 09:00 when 17:00 of that day is assigned. Every other value, including null,
            // ends up stored, whichever branch runs.
            set
            {
                // Ignore when time would change only (keep orginal time for unchanged dates)
                if (value.HasValue && _startDateTime.HasValue && _startDateTime.Value.Date == value.Value.Date)
                    return;

                // Set always when orginal value was cleared (with date and time values)
                if (_startDateTime == new DateTime())
                    _startDateTime = value;
                else
                {
                    // Initialize null value with orginal date format
                    if(_startDateTime == null)
                        _startDateTime = new DateTime();

                    _startDateTime = value;
                }
            }
        }
        /// <summary>
        /// Same rules as startDateTime: a same-day value keeps the stored time, and anything else,
        /// null included, replaces it.
        /// </summary>
        public DateTime? dueDateTime { get => _dueDateTime;
            set
            {
                // Ignore when time would change only (keep orginal time for unchanged dates)
                if (value.HasValue && _dueDateTime.HasValue && _dueDateTime.Value.Date == value.Value.Date)
                    return;

                // Set always when orginal value was cleared (with date and time values)
                if (_dueDateTime == new DateTime())
                    _dueDateTime = value;
                else
                {
                    // Initialize null value with orginal date format
                    if (_dueDateTime == null)
                        _dueDateTime = new DateTime();

                    _dueDateTime = value;
                }
            }
        }
        public string assignedBy { get => _assignedBy; set => _assignedBy = value; }
        public string assignedTo { get => _assignedTo; set => _assignedTo = value; }
        public string createdBy { get => _createdBy; set => _createdBy = value; }
        public DateTime? createdDateTime { get => _createdDateTime; set => _createdDateTime = value; }
        public DateTime? assignedDateTime { get => _assignedDateTime; set => _assignedDateTime = value; }
        public DateTime? completedDateTime { get => _completedDateTime; set => _completedDateTime = value; }
        public string completedBy { get => _completedBy; set => _completedBy = value; }
        public string description { get => _description; set => _description = value; }
        public int? checklistItemCount { get => _checklistItemCount; set => _checklistItemCount = value; }
        public int? activeChecklistItemCount { get => _activeChecklistItemCount; set => _activeChecklistItemCount = value; }
        public List<PlannerChecklistItem> checklist { get => _checklist; set => _checklist = value; }
        /// <summary>
        /// Writes one line per item: the quoted title followed by the checked flag in angle
        /// brackets, for example "Draft" &lt;True&gt;.
        /// </summary>
        public string exp_checklist { get => string.Join(Environment.NewLine, checklist.Select(item => @"""" + item.Title + @""" <" + item.IsChecked.ToString() + ">")); }
        public Dictionary<string, PlannerExternalReference> attachments { get => _attachments; set => _attachments = value; }
        public string exp_attachments { get
            {
                // Each non-null reference becomes a line of its quoted alias followed by its key
                // in angle brackets, and each line ends in a newline. Null entries are skipped,
                // and an exception returns the lines built so far.
                string attachList = string.Empty;
                try
                {
                    if (attachments != null)
                    {
                        foreach (KeyValuePair<string, PlannerExternalReference> att in attachments)
                        {
                            if (att.Value != null)
                            {
                                attachList += @"""" + att.Value.Alias + @""" <" + att.Key + ">" + Environment.NewLine;
                            }
                        }
                    }
                }
                catch (Exception) { }
                return attachList;
            }
        }
        public ObservableCollection<TaskCategory> categories { get => _categories; set => _categories = value; }
        /// <summary>
        /// Only categories with Status true are listed, quoted and comma-separated. A category
        /// without a name shows its Map. A named one shows Name, an underscore and its Id parsed as
        /// an integer, so an Id of "07" gives Name_7, and a non-numeric Id makes the getter throw a
        /// FormatException.
        /// </summary>
        public string exp_categories { get => String.Join(", ", categories.Where(a => a.Status == true).Select(b => @"""" + (string.IsNullOrEmpty(b.Name) ? b.Map :  b.Name + "_" + Int32.Parse(b.Id).ToString()) + @"""").ToList()); }
        /// <summary>
        /// Same filter as exp_categories, but the names are unquoted and have no Id suffix.
        /// </summary>
        public string exp_activelabels { get => String.Join(", ", categories.Where(a => a.Status == true).Select(b => string.IsNullOrEmpty(b.Name) ? b.Map: b.Name).ToList()); }
        /// <summary>
        /// Lists every category regardless of Status.
        /// </summary>
        public string exp_allavailablelabels { get => String.Join(", ", categories.Select(b => string.IsNullOrEmpty(b.Name) ? b.Map : b.Name).ToList()); }
        public Dictionary<string, bool> exp_labelstatus {
            get {
                // Built once from the categories present at the first read. Later reads return the
                // same dictionary even if categories has since been replaced or changed.
                if (_exp_labelstatus == null)
                {
                    _exp_labelstatus = new Dictionary<string, bool>();
                    foreach (TaskCategory category in categories)
                    {
                        // Keys are "Label" plus the category Id, so when two categories share an
                        // Id only the later status is kept.
                        _exp_labelstatus["Label" + category.Id] = category.Status;
                    }
                }
                return _exp_labelstatus;
            }
        }
        public string LastComment { get => _lastComment; set => _lastComment = value; }
        public string Comments { get => _comments; set => _comments = value; }
        public string ShowOnCard { get
            {
                // Codes 1 to 4 map to a preview kind. Any other previewType, including the default
                // 0, reads as "Not Set".
                string value = "Not Set";
                if (previewType == 1)
                    value = "Checklist";
                else if (previewType == 2)
                    value = "Description";
                else if (previewType == 3)
                    value = "Conversation";
                else if (previewType == 4)
                    value = "Attachment";

                return value;
            }
        }
        /// <summary>
        /// Depends only on ParentTaskId, so a task with a ParentTask name but an empty id still
        /// counts as not a subtask.
        /// </summary>
        public bool IsSubTask { get => !string.IsNullOrEmpty(ParentTaskId); }
        public string ParentTask { get => _ParentTask; set => _ParentTask = value; }
        public string ParentTaskId { get => _ParentTaskId; set => _ParentTaskId = value; }
        public List<CustomField> CustomFieldSettings { get => _CustomFieldSettings; set => _CustomFieldSettings = value; }
        /// <summary>Whether the task's order on its assignees' boards was read back after the save (null when it could not be).</summary>
        public bool? Actualized { get; set; }
    }

    /// <summary>
    /// Plain holder for a conversation id with its newest comment and the full comment text.
    /// </summary>
    public class TaskComments
    {
        private string _ConvsnId;
        private string _LastComment;
        private string _Comments;

        public string ConvsnId { get => _ConvsnId; set => _ConvsnId = value; }
        public string LastComment { get => _LastComment; set => _LastComment = value; }
        public string Comments { get => _Comments; set => _Comments = value; }
    }
}
