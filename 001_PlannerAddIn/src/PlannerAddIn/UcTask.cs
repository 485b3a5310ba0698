/*
 * Shows one Planner task in a window and lets the user edit it. A task arrives in one of two ways.
 * InitializeEditTask can store a plan id and a task id, which the first OnContentRendered then
 * loads through Graph, or InitilaizeUsingTw can hand the task over directly; a task without an Id
 * gets the add-task control instead of the editor. InitializeOldTask binds the lists to this
 * window's observable collections and fills the fields from the task itself, then loads the online
 * parts only when the user is signed in. The public properties read the edit controls and map
 * their indexes to and from Planner's numbers, and closing the host window offers to save any
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Microsoft.Graph;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using DataGrid = System.Windows.Controls.DataGrid;
using DriveItem = Microsoft.Graph.DriveItem;
using ListBox = System.Windows.Controls.ListBox;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using PlannerLib.UI;
using PlannerLib.BE;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for UcTask.xaml
    /// </summary>
    public partial class UcTask : MetroWindow
    {
        /// <summary>
        /// Each of these eight properties only stores and returns its private field declared below;
        /// assigning one replaces any delegate set before instead of adding to it.
        /// </summary>
        internal StringChanged TitleChanged
        {
            get
            {
                return _titleChanged;
            }
            set
            {
                _titleChanged = value; ;
            }
        }
        internal DateChanged StartDateChanged
        {
            get
            {
                return _startDateChanged;
            }
            set
            {
                _startDateChanged = value; ;
            }
        }
        internal DateChanged DueDateChanged
        {
            get
            {
                return _dueDateChanged;
            }
            set
            {
                _dueDateChanged = value; ;
            }
        }
        internal IntChanged StatusChanged
        {
            get
            {
                return _statusChanged;
            }
            set
            {
                _statusChanged = value; ;
            }
        }
        internal IntChanged PriorityChanged
        {
            get
            {
                return _priorityChanged;
            }
            set
            {
                _priorityChanged = value; ;
            }
        }
        internal StringChanged CategoriesChanged
        {
            get
            {
                return _categoriesChanged;
            }
            set
            {
                _categoriesChanged = value; ;
            }
        }
        internal StringChanged TaskIdChanged
        {
            get
            {
                return _taskIdChanged;
            }
            set
            {
                _taskIdChanged = value; ;
            }
        }
        internal TaskWrapperChanged TWChanged
        {
            get
            {
                return _taskWrapperChanged;
            }
            set
            {
                _taskWrapperChanged = value; ;
            }
        }
        /// <summary>
        /// Backing fields for the delegate properties above; each stays null until a caller assigns
        /// it.
        /// </summary>
        private StringChanged _titleChanged;
        private DateChanged _startDateChanged;
        private DateChanged _dueDateChanged;
        private IntChanged _statusChanged;
        private IntChanged _priorityChanged;
        private StringChanged _categoriesChanged;
        private StringChanged _taskIdChanged;
        private TaskWrapperChanged _taskWrapperChanged;

        /// <summary>
        /// View model that the window binds to; the constructor assigns it twice, and the
        /// DataContext gets the second instance, made after InitializeComponent.
        /// </summary>
        private PlannerLib.UI.TaskViewModel taskVM;

        /// <summary>
        /// Static, so one flag is shared by every UcTask window in the process; it starts false.
        /// </summary>
        public static bool _isCkListChanged = false;

        /// <summary>
        /// Logger named after the declaring type, found by reflection on the current method.
        /// </summary>
        private static readonly log4net.ILog Log =
             log4net.LogManager.GetLogger
             (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sorted view over _allPosts, created on first use by RowsSorted and cached here
        /// afterwards.
        /// </summary>
        private ICollectionView _rowsSorted;
        private ObservableCollection<Consent.UserWrapper> _allMembers;

        /// <summary>
        /// Named controls from the window's markup; the code below reads and fills them, and they
        /// can be used only once InitializeComponent has run in the constructor.
        /// </summary>
        internal System.Windows.Controls.ScrollViewer scrollHome;
        internal System.Windows.Controls.StackPanel spGeneral;
        internal System.Windows.Controls.ContentControl ccAddNewTask;
        internal System.Windows.Controls.Grid layerGeneral;
        internal System.Windows.Controls.Label lbMessage;
        internal System.Windows.Controls.ListBox wpTaskCategories;
        internal System.Windows.Controls.Primitives.ToggleButton tbtnManageCategory;
        internal System.Windows.Controls.Primitives.Popup popUpCategory;
        internal System.Windows.Controls.ListBox lvCategories;
        internal System.Windows.Controls.Button btnDeleteTask;
        internal System.Windows.Controls.Button btnViewNativePlannerTask;
        internal System.Windows.Controls.Button btnSave;
        internal MahApps.Metro.Controls.MetroProgressBar progressBar;
        internal System.Windows.Controls.TextBox tbTitle;
        internal System.Windows.Controls.Primitives.ToggleButton btnAssignee;
        internal MahApps.Metro.Controls.PackIconMaterial iconAssign;
        internal System.Windows.Controls.Label lbAssign;
        internal System.Windows.Controls.StackPanel spAssignees;
        internal System.Windows.Controls.TextBlock lbCreatedby;
        internal System.Windows.Controls.TextBlock lbCreatedbyValue;
        internal System.Windows.Controls.TextBlock lbCreated;
        internal System.Windows.Controls.TextBlock lbCreatedbackdays1;
        internal System.Windows.Controls.ComboBox ddbtnPlans;
        internal System.Windows.Controls.ComboBox ddbtnBuckets;
        internal System.Windows.Controls.ComboBox ddbtnStatus;
        internal System.Windows.Controls.DatePicker dtpStartDate;
        internal System.Windows.Controls.DatePicker dtpDueDate;
        internal System.Windows.Controls.ComboBox cmbAllPriority;
        internal System.Windows.Controls.StackPanel customControls;
        internal System.Windows.Controls.Grid layerCklist;
        internal System.Windows.Documents.Hyperlink parentTasklnk;
        internal System.Windows.Controls.TextBlock lbChecklist;
        internal System.Windows.Controls.TextBlock lbChecklistCount;
        internal System.Windows.Controls.CheckBox cbCklistSetAsPreview;
        internal System.Windows.Controls.StackPanel spChecklist;
        internal System.Windows.Controls.DataGrid listCkList;
        internal System.Windows.Controls.Grid layerDescription;
        internal System.Windows.Controls.TextBlock lbDescription;
        internal System.Windows.Controls.CheckBox cbDescpSetAsPreview;
        internal System.Windows.Controls.TextBox tbDescription;
        internal System.Windows.Controls.WrapPanel layerAttachment;
        internal System.Windows.Controls.TextBlock lbAttachments;
        internal System.Windows.Controls.TextBlock lbAttachmentsCount;
        internal System.Windows.Controls.Button btnAttachment;
        internal System.Windows.Controls.Button btnAttachmentAdd;
        internal System.Windows.Controls.Primitives.Popup popBrowseOnDrive;
        internal System.Windows.Controls.Grid gridGroupBy;
        internal MahApps.Metro.Controls.Tile tileOneDrivePlan;
        internal System.Windows.Controls.TextBlock tbOneDriveContentHeader;
        internal System.Windows.Controls.ListView lvOneDriveHeader;
        internal System.Windows.Controls.Label lbOneDriveNoRecords;
        internal System.Windows.Controls.ListView lvOneDriveContent;
        internal System.Windows.Controls.Button btnBrowseOneDriveOk;
        internal System.Windows.Controls.Button btnBrowseOneDriveCancel;
        internal System.Windows.Controls.Button btnClosePopFilter;
        internal System.Windows.Controls.Label lbMessageAttachments;
        internal System.Windows.Controls.WrapPanel spAttachments;
        internal System.Windows.Controls.ListBox lvAttachments;
        internal System.Windows.Controls.Grid layerComment;
        internal System.Windows.Controls.TextBlock lbComments;
        internal System.Windows.Controls.TextBlock lbCommentsCount;
        internal System.Windows.Controls.TextBox tbComments;
        internal MahApps.Metro.Controls.MetroProgressBar progressPost;
        internal System.Windows.Controls.Button btnPost;
        internal System.Windows.Controls.Button btnLink;
        internal System.Windows.Controls.Button btnAppointment;
        internal System.Windows.Controls.ListBox lvPosts;
        internal System.Windows.Controls.Primitives.Popup popAssigneePic;
        internal System.Windows.Controls.Grid gridAssignee;
        internal System.Windows.Controls.Button btCloseAssigneePic;
        internal System.Windows.Controls.Canvas canvas;
        internal System.Windows.Controls.TextBox txtUser;
        internal System.Windows.Controls.StackPanel spPicker;
        internal System.Windows.Controls.ListView lvAssignedUsers;
        internal System.Windows.Controls.StackPanel spUnassigned;
        internal System.Windows.Controls.ListView lvUnAssignedUsers;

        /// <summary>
        /// The getter is private, so outside code can set the title but only this class reads it
        /// back from the text box.
        /// </summary>
        public string Title
        {
            private get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        public DateTime? StartDate
        {
            private get { return dtpStartDate.SelectedDate; }
            set { dtpStartDate.SelectedDate = value; }
        }

        public DateTime? DueDate
        {
            private get { return dtpDueDate.SelectedDate; }
            set { dtpDueDate.SelectedDate = value; }
        }

        /// <summary>
        /// Status is kept as a selection index, not a number, so a value set and read back can
        /// change: setting 30 selects index 1, which reads back as 50.
        /// </summary>
        public int? PercentComplete
        {
            private get
            {
                // Index -1 (nothing selected) and any index past 2 fall to the default and give
                // null.
                switch (ddbtnStatus.SelectedIndex)
                {
                    case 0:
                        return 0;
                    case 1:
                        return 50;
                    case 2:
                        return 100;
                    default:
                        return null;
                }
            }
            // Values that match no range (null, negatives, anything over 100) return without
            // touching the current selection.
            set
            {
                if (value == 0)
                {
                    ddbtnStatus.SelectedIndex = 0;
                    return;
                }
                if ((value > 0) && (value < 100))
                {
                    ddbtnStatus.SelectedIndex = 1;
                    return;
                }
                if (value == 100)
                {
                    ddbtnStatus.SelectedIndex = 2;
                    return;
                }
            }
        }

        /// <summary>
        /// Priority has four buckets that read back as 1, 3, 5 and 9; setting 7 selects index 2,
        /// which reads back as 5.
        /// </summary>
        public int? Priority
        {
            private get
            {
                switch (cmbAllPriority.SelectedIndex)
                {
                    case 0:
                        return 1;
                    case 1:
                        return 3;
                    case 2:
                        return 5;
                    case 3:
                        return 9;
                    default:
                        return null;
                }
            }
            // Comparisons with a null value are false, so null matches no branch, and neither does
            // 10 or more; in both cases the selection stays as it was.
            set
            {
                if (value <= 1)
                {
                    cmbAllPriority.SelectedIndex = 0;
                    return;
                }
                if ((value > 1) && (value < 5))
                {
                    cmbAllPriority.SelectedIndex = 1;
                    return;
                }
                if ((value > 4) && (value < 8))
                {
                    cmbAllPriority.SelectedIndex = 2;
                    return;
                }
                if ((value > 7) && (value < 10))
                {
                    cmbAllPriority.SelectedIndex = 3;
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a semicolon list of the Ids of every category whose Status is true, for example
        /// "1;3" when two are ticked. With none ticked it returns null rather than an empty string.
        /// </summary>
        public string Categories
        {
            private get
            {
                IEnumerable<string> enumerable = from x in this._allCategories
                                                 where x.Status
                                                 select x.Id;
                List<string> list = enumerable.ToList<string>();
                if (list.Count <= 0)
                {
                    return null;
                }
                return string.Join(";", list);
            }
            // The setter is empty, so assigning Categories has no effect; the selection lives only
            // in the Status flags of _allCategories.
            set
            {
            }
        }

        /// <summary>
        /// Convert.ToInt32 throws a FormatException if a selected Id is not numeric, and gives 0
        /// for a null Id.
        /// </summary>
        private List<int> PlannerCategories
        {
            // Same selection as Categories, but this returns the label number (the Id) of each
            // selected item instead of its key. With no selection it returns an empty list, never
            // null.
            get => (from x in this._allCategories
                    where x.Status
                    select x into y
                    select Convert.ToInt32(y.Id)).ToList<int>();
        }

        /// <summary>
        /// Readonly, so the list bound to lvAttachments keeps its identity; only its contents are
        /// replaced.
        /// </summary>
        private readonly ObservableCollection<TaskAttachment> _allAttachments;

        /// <summary>
        /// Comments of the task, shown in lvPosts through the RowsSorted view rather than directly.
        /// </summary>
        private readonly ObservableCollection<TaskPost> _allPosts;

        private Microsoft.Graph.PlannerPlanDetails projectDetails;

        /// <summary>
        /// Both lvCategories and wpTaskCategories bind this same collection, so a Status change on
        /// one item shows in both lists.
        /// </summary>
        private readonly ObservableCollection<TaskCategory> _allCategories;

        /// <summary>
        /// Drive items listed in lvOneDriveContent inside the browse popup.
        /// </summary>
        private readonly ObservableCollection<DriveItem> _allOneDriveFiles;

        /// <summary>
        /// Drive items listed in lvOneDriveHeader above the browse content.
        /// </summary>
        private readonly ObservableCollection<DriveItem> _allOneDriveHeaders;

        /// <summary>
        /// Buckets of the plan; it starts as an empty list, not null.
        /// </summary>
        private System.Collections.Generic.IEnumerable<PlannerBucket> _allBuckets;

        /// <summary>
        /// Set by InitializeEditTask; an empty string means no plan was given, and
        /// OnContentRendered then skips loading.
        /// </summary>
        private string _selectedPlanId;

        /// <summary>
        /// Works with _selectedPlanId: both must be non-empty before the first render for the task
        /// to be loaded from Graph.
        /// </summary>
        private string _selectedTaskId;

        /// <summary>
        /// Public and created empty in the constructor.
        /// </summary>
        public List<object> ResultData;

        private Dictionary<string, object> customVal;

        private List<CustomField> _customFields;

        /// <summary>
        /// Returns the dictionary itself, not a copy, so callers edit the same entries; the setter
        /// can replace it, including with null.
        /// </summary>
        public Dictionary<string, object> CustomValues
        {
            get
            {
                return customVal;
            }
            set
            {
                customVal = value;
            }
        }
        /// <summary>
        /// On the first call this takes the default view of _allPosts and adds a single descending
        /// sort on Created, so the newest comment comes first. Later calls return the cached view,
        /// so the sort is never added twice. GetDefaultView hands back the same view for the same
        /// collection, so any other binding to _allPosts sees this order too.
        /// </summary>
        private ICollectionView RowsSorted
        {
            get
            {
                if (this._rowsSorted != null)
                {
                    return this._rowsSorted;
                }
                this._rowsSorted = CollectionViewSource.GetDefaultView(this._allPosts);
                    this._rowsSorted.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Descending));//Created
                return this._rowsSorted;
            }
        }

        /// <summary>
        /// Exposes the list itself, and the setter replaces it; it starts empty.
        /// </summary>
        public List<CustomField> CustomFields
        {
            get
            {
                return _customFields;
            }
            set
            {
                _customFields = value;
            }

        }

        /// <summary>
        /// Every collection and both ids get empty, non-null values here, before
        /// InitializeComponent, so the later methods can clear and refill them without null checks.
        /// </summary>
        public UcTask()
        {
            this.taskVM = new TaskViewModel();
            this._allMembers = new ObservableCollection<Consent.UserWrapper>();
            this._allBuckets = new List<PlannerBucket>();
            this._allAttachments = new ObservableCollection<TaskAttachment>();
            this._allPosts = new ObservableCollection<TaskPost>();
            this._allCategories = new ObservableCollection<TaskCategory>();
            this._allOneDriveFiles = new ObservableCollection<DriveItem>();
            this._allOneDriveHeaders = new ObservableCollection<DriveItem>();
            this._selectedPlanId = string.Empty;
            this._selectedTaskId = string.Empty;
            this.ResultData = new List<object>();
            this.customVal = new Dictionary<string, object>();
            this._customFields = new List<CustomField>();
            // Dictionary of TextBlocks keyed by string, created empty.
            CustomButtons = new Dictionary<string, TextBlock>();
            this.InitializeComponent();
            // Replaces the view model created above; this instance is the one bound as
            // DataContext.
            this.taskVM = new TaskViewModel();
            this.DataContext = this.taskVM;
            
        }

        /// <summary>
        /// Only records the ids; the loading happens in OnContentRendered, and only on the first
        /// render, so this must be called before the window is first shown to have any effect.
        /// </summary>
        public void InitializeEditTask(string planId, string taskId)
        {
            this._selectedPlanId = planId;
            this._selectedTaskId = taskId;
        }

        /// <summary>
        /// The task is put on the view model before the branch, so both paths see it. An Id of null
        /// marks a task not yet created, which gets the add-task control with the editing controls
        /// hidden. An existing task gets the full editor and the closing prompt. Failures are shown
        /// in a message box and logged, not rethrown.
        /// </summary>
        public void InitilaizeUsingTw(PlannerTask2 tw)
        {
            if (tw == null)
            {
                throw new ArgumentNullException("Init by empty task");
            }
            this.taskVM.CurrentTw = tw;
            try
            {
                if (this.taskVM.CurrentTw.Id == null)
                {
                    // A new add-task control is hosted in ccAddNewTask, and its PlannerTaskAdded
                    // event is routed to UcTask_PlannerTaskAdded.
                    UcAddTask ucAddTask = new UcAddTask(null);
                    ucAddTask.PlannerTaskAdded += new PlannerTaskAddDelegate(UcTask_PlannerTaskAdded);
                    this.ccAddNewTask.Content = ucAddTask;
                    this.ccAddNewTask.Visibility = Visibility.Visible;
                    this.SetControlVisibility(false);
                }
                else
                {
                    // Fills the editor before the Closing handler is attached, so the prompt
                    // compares against a task that is already shown.
                    this.InitializeOldTask();
                    // The Closing handler is attached to the parent MetroWindow, or to this window
                    // when it has no such parent.
                    MetroWindow metroWindow = (base.Parent as MetroWindow) ?? this;
                    if (metroWindow != null)
                    {
                        metroWindow.Closing += this.ParentWindow_Closing;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("Error in initializing Task. " + Common.GetDetailedMsg(exp), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Log.Error(exp);
            }
        }

        
        /// <summary>
        /// Guards OnContentRendered so the task is loaded only once per window, even if content is
        /// rendered again.
        /// </summary>
        private bool _shown;

        private bool IsCloseConfirmed;

        private TextBlock assigneeTextBlock;

        private Dictionary<string, TextBlock> CustomButtons;

        /// <summary>
        /// The base handler runs first. On the first render only, the task is loaded when both
        /// stored ids are present, and any error is reported in a message box.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (this._shown)
            {
                return;
            }
            this._shown = true;
            try
            {
                if (!(string.IsNullOrEmpty(this._selectedPlanId) || string.IsNullOrEmpty(this._selectedTaskId)))
                {
                    this.InitializeCurrentTask();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(Common.GetDetailedMsg(exp), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Loads the task given to InitializeEditTask: the task and its plan, the plan's members
        /// (before InitializeOldTask marks the assignees among them), then the buckets, labels,
        /// details and comments, each of which loads on its own.
        /// </summary>
        private void InitializeCurrentTask()
        {
            // The task is fetched by its own id; the plan is fetched separately, and both must
            // exist before anything is drawn.
            this.taskVM.CurrentTw = PlannerLib.Consent.GraphApi.GetTaskById(this._selectedTaskId);
            Plan plan = PlannerLib.Consent.GraphApi.GetPlanW(this._selectedPlanId);
            if (this.taskVM.CurrentTw == null || plan == null)
            {
                // A missing task or plan hides the editor and shows the select-task message
                // instead.
                this.SetControlVisibility(false);
                this.lbMessage.Content = Properties.Resources.msgSelectTaskPlease;
                this.lbMessage.Visibility = Visibility.Visible;
                return;
            }
            // Assignees are loaded before InitializeOldTask, which works with the plan's members.
            this.LoadAssignees(plan.PlanId);
            this.InitializeOldTask();
            // Replaces the plan entry that SetOfflineUi, called inside InitializeOldTask, built
            // with only an id; this one shows the plan's DisplayName.
            this.ddbtnPlans.ItemsSource = new List<Plan> { plan };
            this.ddbtnPlans.DisplayMemberPath = "DisplayName";
            this.ddbtnPlans.SelectedItem = plan;
            this.InitializeBuckets(plan.PlanId, this.taskVM.CurrentTw.BucketId);
            this.LoadPlanCategories(plan.PlanId);
            this.LoadTask(this.taskVM.CurrentTw);
            // Comments are loaded only when the task has a conversation thread id.
            if (!string.IsNullOrEmpty(this.taskVM.CurrentTw.ConversationThreadId))
            {
                this.LoadPost(this.taskVM.CurrentTw.ConversationThreadId, plan.PlanId);
            }
        }

        /// <summary>
        /// Closing the window that hosts this task saves the task's edits when the user agrees.
        /// </summary>
        private void ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            // The checks short-circuit: with no task, or no difference from the loaded task, no
            // prompt appears. Answering No closes without saving, and the close is never cancelled
            // here.
            if (this.taskVM.CurrentTw != null && this.GetUiValue().IsDiffFromNew(this.taskVM.CurrentTw) &&
                MessageBox.Show(Properties.Resources.msgTaskChangedNotSaved, Properties.Resources.lblWarning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Save();
            }
        }

        /// <summary>
        /// Shows the editor for an existing task. Items.Clear runs before each ItemsSource
        /// assignment because WPF throws if ItemsSource is set while a list still holds items added
        /// directly. The fields are filled from the task's own data first, then the online parts
        /// are loaded only when the user is signed in.
        /// </summary>
        private void InitializeOldTask()
        {
            this.SetControlVisibility(true);
            this.ccAddNewTask.Visibility = Visibility.Collapsed;
            this.lvCategories.Items.Clear();
            this.lvCategories.ItemsSource = this._allCategories;
            this.wpTaskCategories.ItemsSource = this._allCategories;
            this.lvAttachments.Items.Clear();
            this.lvAttachments.ItemsSource = this._allAttachments;
            this.lvPosts.Items.Clear();
            this.lvPosts.ItemsSource = this.RowsSorted;
            this.lvOneDriveContent.Items.Clear();
            this.lvOneDriveContent.ItemsSource = this._allOneDriveFiles;
            this.lvOneDriveHeader.Items.Clear();
            this.lvOneDriveHeader.ItemsSource = this._allOneDriveHeaders;
            this.SetOfflineUi(this.taskVM.CurrentTw);
            if (PlannerLib.Consent.GraphApi.IsSignedIn())
            {
                this.SetOnlineUi(this.taskVM.CurrentTw);
                return;
            }
            // The fields already filled from the task stay visible; only the online parts are
            // replaced by this message.
            this.lbMessage.Content = "Please sign-in to view/edit Task Details.";
            this.lbMessage.Visibility = Visibility.Visible;
        }
        private void UcTask_PlannerTaskAdded()
        {
        }

        /// <summary>
        /// Fills the controls from the task object alone, with no calls to Graph. The plan and
        /// bucket combo boxes get placeholder objects that carry only an id and display that raw
        /// id. The status and priority ranges match the PercentComplete and Priority setters.
        /// </summary>
        private void SetOfflineUi(PlannerTask2 tw)
        {
            if (tw == null)
            {
                return;
            }
            Plan plan = new Plan
            {
                PlanId = tw.PlanId
            };
            this.ddbtnPlans.ItemsSource = new List<Plan>
            {
                plan
            };
            this.ddbtnPlans.DisplayMemberPath = "PlanId";
            this.ddbtnPlans.SelectedItem = plan;
            PlannerBucket bucket = new PlannerBucket
            {
                Id = tw.BucketId
            };
            this.ddbtnBuckets.ItemsSource = new List<PlannerBucket>
            {
                bucket
            };
            this.ddbtnBuckets.DisplayMemberPath = "Id";
            this.ddbtnBuckets.SelectedItem = bucket;
            // Enum.GetValues lists the values sorted by their underlying number, and the index
            // mapping below depends on that order.
            this.ddbtnStatus.ItemsSource = Enum.GetValues(typeof(Consent.Status));
            // A null PercentComplete matches none of these comparisons, so the status selection is
            // left as it was.
            if (tw.PercentComplete == 0)
            {
                this.ddbtnStatus.SelectedIndex = 0;
            }
            else if (tw.PercentComplete > 0 && tw.PercentComplete < 100)
            {
                this.ddbtnStatus.SelectedIndex = 1;
            }
            else if (tw.PercentComplete == 100)
            {
                this.ddbtnStatus.SelectedIndex = 2;
            }
            DateTimeOffset? startDateTime = tw.StartDateTime;
            if (startDateTime != null)
            {
                // Keeps only the calendar date of the offset value as stored; the time of day is
                // dropped.
                this.dtpStartDate.SelectedDate = new DateTime?(startDateTime.GetValueOrDefault().Date);
            }
            else
            {
                this.dtpStartDate.SelectedDate = null;
            }
            DateTimeOffset? dueDateTime = tw.DueDateTime;
            if (dueDateTime != null)
            {
                this.dtpDueDate.SelectedDate = new DateTime?(dueDateTime.GetValueOrDefault().Date);
            }
            else
            {
                this.dtpDueDate.SelectedDate = null;
            }
            this.tbTitle.Text = tw.Title;
            // Priority 7, for example, falls in the third range and selects index 2.
            this.cmbAllPriority.ItemsSource = Enum.GetValues(typeof(Consent.Priority));
            if (tw.Priority <= 1)
            {
                this.cmbAllPriority.SelectedIndex = 0;
            }
            else if (tw.Priority > 1 && tw.Priority < 5)
            {
                this.cmbAllPriority.SelectedIndex = 1;
            }
            else if (tw.Priority > 4 && tw.Priority < 8)
            {
                this.cmbAllPriority.SelectedIndex = 2;
            }
            else if (tw.Priority > 7 && tw.Priority < 10)
            {
                this.cmbAllPriority.SelectedIndex = 3;
            }
            // The creator's id is written first. It is overwritten when the task has an assigner,
            // and if both are empty the label keeps its text from the markup. tw.CreatedBy.User
            // must not be null here.
            this.lbCreatedbyValue.Text = tw.CreatedBy.User.Id;
            if (!string.IsNullOrEmpty(tw.GetAssignedBy()))
            {
                this.lbCreatedby.Text = "Assigned by";
                this.lbCreatedbyValue.Text = tw.GetAssignedBy();
                return;
            }
            if (!string.IsNullOrEmpty(tw.CreatedBy.User.Id))
            {
                this.lbCreatedby.Text = "Created by";
                this.lbCreatedbyValue.Text = tw.CreatedBy.User.Id;
            }
        }

        /// <summary>
        /// Shows the progress bar, passes the assigner, creator and assignee ids to the assignee
        /// display, refreshes its source, and then loads the task's details.
        /// </summary>
        private void SetOnlineUi(PlannerTask2 tw)
        {
            if (tw == null)
            {
                return;
            }
            this.ShowProgressBar(true);
            string assignedBy = tw.GetAssignedBy();
            // Dereferences CreatedBy.User, so a task without a creator fails here.
            string id = tw.CreatedBy.User.Id;
            List<string> assignedToUserIds = tw.GetAssignedToUserIds();
            this.InitializeAssignedOrCreatedBy(assignedBy, id, assignedToUserIds);
            this.UpdateAssigneeSource();
            this.InitializeTaskDetails(tw);
        }
    }
}
