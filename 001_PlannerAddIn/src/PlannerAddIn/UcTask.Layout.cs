/*
 * Builds the task editor window's visual tree in code and handles its checklist and task-link
 * events. InitializeComponent creates the controls, wires their handlers and registers the context
 * menus as resources. It stacks the general, checklist, description, attachment and comment
 * sections in one scrolling panel, with the assignee picker popup beside it in the root grid.
 * Checklist rows and attachment items are built from FrameworkElementFactory templates, so their
 * buttons reach the bound item through DataContext. Sub-task and parent links open another UcTask
 * as a modal dialog.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using MahApps.Metro.Controls;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib;
using PlannerLib.BE;
using PlannerLib.Consent;
using PlannerLib.UI;
using Thread = System.Threading.Thread;

namespace PlannerAddIn
{
   /// <summary>
   /// Interaction logic for UcTask.xaml
   /// </summary>
   public partial class UcTask : MetroWindow
   {
      static UcTask()
      {
         // The logger is named after UcTask, taken by reflection from the static constructor's
         // declaring type.
         Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      }

      /// <summary>
      /// The category and assignee popups bind IsOpen two-way to their toggle buttons' IsChecked
      /// and have StaysOpen false, so a click outside closes the popup and unchecks its button. The
      /// "AssigneesFlyout" and "cmAssignee" keys hold the same menu instance.
      /// </summary>
      public void InitializeComponent()
      {
         var browseOneDriveItem = new MenuItem { Header = "Browse the group's files" };
         browseOneDriveItem.Click += btnBrowseOneDrive_Click;
         var uploadFileItem = new MenuItem { Header = "Upload a file" };
         uploadFileItem.Click += btnUploadFile_Click;
         var attachmentMenu = new ContextMenu();
         attachmentMenu.Items.Add(browseOneDriveItem);
         attachmentMenu.Items.Add(uploadFileItem);
         // The menus the handlers look up: the attachment menu, and the plan's members (filled by
         // LoadAssignees) for the assignee fields.
         var assigneesMenu = new ContextMenu();
         Resources.Add("cmLocalAddEmbeddedAttachment", attachmentMenu);
         Resources.Add("AssigneesFlyout", assigneesMenu);
         Resources.Add("cmAssignee", assigneesMenu);

         scrollHome = new ScrollViewer();
         spGeneral = new StackPanel();
         scrollHome.Content = spGeneral;

         ccAddNewTask = new ContentControl();
         spGeneral.Children.Add(ccAddNewTask);

         // General section
         layerGeneral = new Grid();
         var generalPanel = new StackPanel();
         layerGeneral.Children.Add(generalPanel);

         lbMessage = new Label();
         wpTaskCategories = new ListBox { DisplayMemberPath = "Name" };
         tbtnManageCategory = new ToggleButton { Content = "Labels" };
         var categoryFactory = new FrameworkElementFactory(typeof(CheckBox));
         categoryFactory.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Status") { Mode = BindingMode.TwoWay });
         categoryFactory.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
         lvCategories = new ListBox { ItemTemplate = new DataTemplate { VisualTree = categoryFactory } };
         popUpCategory = new Popup { Child = lvCategories, PlacementTarget = tbtnManageCategory, StaysOpen = false };
         popUpCategory.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = tbtnManageCategory, Mode = BindingMode.TwoWay });

         btnDeleteTask = new Button { Content = "Delete" };
         btnDeleteTask.Click += btnDeleteTask_Click;
         btnViewNativePlannerTask = new Button { Content = "Open in Planner" };
         btnViewNativePlannerTask.Click += btnViewNativePlannerTask_Click;
         btnSave = new Button { Content = "Save" };
         btnSave.Click += btnSave_Click;
         progressBar = new MetroProgressBar { IsIndeterminate = true };

         tbTitle = new TextBox();
         tbTitle.TextChanged += tbTitle_TextChanged;

         iconAssign = new PackIconMaterial();
         lbAssign = new Label();
         var assignContent = new StackPanel { Orientation = Orientation.Horizontal };
         assignContent.Children.Add(iconAssign);
         assignContent.Children.Add(lbAssign);
         btnAssignee = new ToggleButton { Content = assignContent };
         spAssignees = new StackPanel();

         lbCreatedby = new TextBlock();
         lbCreatedbyValue = new TextBlock();
         lbCreated = new TextBlock { Text = "Created" };
         lbCreatedbackdays1 = new TextBlock();

         ddbtnPlans = new ComboBox();
         ddbtnPlans.SelectionChanged += ddbtnPlans_SelectionChanged;
         ddbtnPlans.DropDownOpened += ddbtnPlans_DropDownOpened;
         ddbtnBuckets = new ComboBox();
         ddbtnStatus = new ComboBox();
         ddbtnStatus.SelectionChanged += ddbtnStatus_SelectionChanged;
         dtpStartDate = new DatePicker();
         dtpStartDate.SelectedDateChanged += dtpStartDate_SelectedDateChanged;
         dtpDueDate = new DatePicker();
         dtpDueDate.SelectedDateChanged += dtpDueDate_SelectedDateChanged;
         cmbAllPriority = new ComboBox();
         cmbAllPriority.SelectionChanged += cmbAllPriority_SelectionChanged;
         customControls = new StackPanel();

         generalPanel.Children.Add(lbMessage);
         generalPanel.Children.Add(wpTaskCategories);
         generalPanel.Children.Add(tbtnManageCategory);
         generalPanel.Children.Add(popUpCategory);
         generalPanel.Children.Add(btnDeleteTask);
         generalPanel.Children.Add(btnViewNativePlannerTask);
         generalPanel.Children.Add(btnSave);
         generalPanel.Children.Add(progressBar);
         generalPanel.Children.Add(tbTitle);
         generalPanel.Children.Add(btnAssignee);
         generalPanel.Children.Add(spAssignees);
         generalPanel.Children.Add(lbCreatedby);
         generalPanel.Children.Add(lbCreatedbyValue);
         generalPanel.Children.Add(lbCreated);
         generalPanel.Children.Add(lbCreatedbackdays1);
         generalPanel.Children.Add(ddbtnPlans);
         generalPanel.Children.Add(ddbtnBuckets);
         generalPanel.Children.Add(ddbtnStatus);
         generalPanel.Children.Add(dtpStartDate);
         generalPanel.Children.Add(dtpDueDate);
         generalPanel.Children.Add(cmbAllPriority);
         generalPanel.Children.Add(customControls);
         spGeneral.Children.Add(layerGeneral);

         // Checklist section
         layerCklist = new Grid();
         var cklistPanel = new StackPanel();
         layerCklist.Children.Add(cklistPanel);

         parentTasklnk = new Hyperlink();
         parentTasklnk.Click += parentTasklnk_Click;
         cklistPanel.Children.Add(new TextBlock(parentTasklnk));

         lbChecklist = new TextBlock { Text = "Checklist" };
         lbChecklistCount = new TextBlock();
         cbCklistSetAsPreview = new CheckBox { Content = "Show on card" };
         spChecklist = new StackPanel();

         listCkList = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false };
         listCkList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("checkLists"));
         listCkList.PreviewMouseWheel += listCkList_PreviewMouseWheel;
         listCkList.BeginningEdit += listCkList_BeginningEdit;
         listCkList.RowEditEnding += listCkList_RowEditEnding;
         listCkList.PreviewKeyDown += listCkList_PreviewKeyDown;

         var subTaskTextFactory = new FrameworkElementFactory(typeof(TextBlock));
         var subTaskLinkFactory = new FrameworkElementFactory(typeof(Hyperlink));
         subTaskLinkFactory.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(subtasklink_Click));
         var subTaskTitleFactory = new FrameworkElementFactory(typeof(Run));
         subTaskTitleFactory.SetBinding(Run.TextProperty, new Binding("SubTask.Title") { Mode = BindingMode.OneWay });
         subTaskLinkFactory.AppendChild(subTaskTitleFactory);
         subTaskTextFactory.AppendChild(subTaskLinkFactory);

         var ckActionsFactory = new FrameworkElementFactory(typeof(StackPanel));
         ckActionsFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
         var promoteAsSubTaskFactory = new FrameworkElementFactory(typeof(Button));
         promoteAsSubTaskFactory.SetValue(ContentControl.ContentProperty, "Sub-task");
         promoteAsSubTaskFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(btnPromoteAsSubTask_Click));
         ckActionsFactory.AppendChild(promoteAsSubTaskFactory);
         var promoteTaskFactory = new FrameworkElementFactory(typeof(Button));
         promoteTaskFactory.SetValue(ContentControl.ContentProperty, "Task");
         promoteTaskFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(btnPromoteTask_Click));
         ckActionsFactory.AppendChild(promoteTaskFactory);
         var ckDeleteFactory = new FrameworkElementFactory(typeof(Button));
         ckDeleteFactory.SetValue(ContentControl.ContentProperty, "Delete");
         ckDeleteFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(btnCklistDelete_Click));
         ckActionsFactory.AppendChild(ckDeleteFactory);

         listCkList.Columns.Add(new DataGridCheckBoxColumn { Binding = new Binding("IsCompleted") });
         listCkList.Columns.Add(new DataGridTextColumn { Binding = new Binding("Title"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
         listCkList.Columns.Add(new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = subTaskTextFactory } });
         listCkList.Columns.Add(new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = ckActionsFactory } });
         spChecklist.Children.Add(listCkList);

         cklistPanel.Children.Add(lbChecklist);
         cklistPanel.Children.Add(lbChecklistCount);
         cklistPanel.Children.Add(cbCklistSetAsPreview);
         cklistPanel.Children.Add(spChecklist);
         spGeneral.Children.Add(layerCklist);

         // Description section
         layerDescription = new Grid();
         var descriptionPanel = new StackPanel();
         layerDescription.Children.Add(descriptionPanel);
         lbDescription = new TextBlock { Text = "Description" };
         cbDescpSetAsPreview = new CheckBox { Content = "Show on card" };
         tbDescription = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60 };
         descriptionPanel.Children.Add(lbDescription);
         descriptionPanel.Children.Add(cbDescpSetAsPreview);
         descriptionPanel.Children.Add(tbDescription);
         spGeneral.Children.Add(layerDescription);

         // Attachment section
         layerAttachment = new WrapPanel();
         lbAttachments = new TextBlock { Text = "Attachments" };
         lbAttachmentsCount = new TextBlock();
         btnAttachment = new Button { Content = "Add file" };
         btnAttachment.Click += btnAttachment_Click_1;
         btnAttachmentAdd = new Button { Content = "Add link", ContextMenu = attachmentMenu };
         btnAttachmentAdd.Click += btnAttachmentAdd_Click;

         gridGroupBy = new Grid();
         var oneDrivePanel = new StackPanel();
         gridGroupBy.Children.Add(oneDrivePanel);
         tileOneDrivePlan = new Tile();
         tbOneDriveContentHeader = new TextBlock();
         lvOneDriveHeader = new ListView { DisplayMemberPath = "Name" };
         lvOneDriveHeader.SelectionChanged += lvOneDriveHeader_SelectionChanged;
         lbOneDriveNoRecords = new Label();
         lvOneDriveContent = new ListView { DisplayMemberPath = "Name" };
         lvOneDriveContent.MouseDoubleClick += lvOneDriveContent_MouseDoubleClick;
         btnBrowseOneDriveOk = new Button { Content = "OK" };
         btnBrowseOneDriveOk.Click += btnBrowseOneDriveOk_Click;
         btnBrowseOneDriveCancel = new Button { Content = "Cancel" };
         btnBrowseOneDriveCancel.Click += btnBrowseOneDriveCancel_Click;
         btnClosePopFilter = new Button { Content = "X" };
         btnClosePopFilter.Click += btnBrowseOneDriveCancel_Click;
         oneDrivePanel.Children.Add(tileOneDrivePlan);
         oneDrivePanel.Children.Add(tbOneDriveContentHeader);
         oneDrivePanel.Children.Add(lvOneDriveHeader);
         oneDrivePanel.Children.Add(lbOneDriveNoRecords);
         oneDrivePanel.Children.Add(lvOneDriveContent);
         oneDrivePanel.Children.Add(btnBrowseOneDriveOk);
         oneDrivePanel.Children.Add(btnBrowseOneDriveCancel);
         oneDrivePanel.Children.Add(btnClosePopFilter);
         popBrowseOnDrive = new Popup { Child = gridGroupBy };

         lbMessageAttachments = new Label();
         spAttachments = new WrapPanel();
         lvAttachments = new ListBox();
         lvAttachments.PreviewMouseWheel += listCkList_PreviewMouseWheel;

         var attachmentItemFactory = new FrameworkElementFactory(typeof(StackPanel));
         attachmentItemFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
         var attachmentOpenFactory = new FrameworkElementFactory(typeof(Button));
         attachmentOpenFactory.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
         attachmentOpenFactory.SetBinding(FrameworkElement.TagProperty, new Binding("Address"));
         attachmentOpenFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(btnAttachment_Click));
         attachmentItemFactory.AppendChild(attachmentOpenFactory);
         var attachmentEditFactory = new FrameworkElementFactory(typeof(PackIconModern));
         attachmentEditFactory.SetBinding(FrameworkElement.TagProperty, new Binding("Address"));
         attachmentEditFactory.SetValue(FrameworkElement.ToolTipProperty, "Edit");
         attachmentEditFactory.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(iconEditAttachment_MouseDown));
         attachmentItemFactory.AppendChild(attachmentEditFactory);
         var attachmentDeleteFactory = new FrameworkElementFactory(typeof(PackIconModern));
         attachmentDeleteFactory.SetBinding(FrameworkElement.TagProperty, new Binding("Address"));
         attachmentDeleteFactory.SetValue(FrameworkElement.ToolTipProperty, "Remove");
         attachmentDeleteFactory.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(iconDeleteAttachment_MouseDown));
         attachmentItemFactory.AppendChild(attachmentDeleteFactory);
         lvAttachments.ItemTemplate = new DataTemplate { VisualTree = attachmentItemFactory };
         spAttachments.Children.Add(lvAttachments);

         layerAttachment.Children.Add(lbAttachments);
         layerAttachment.Children.Add(lbAttachmentsCount);
         layerAttachment.Children.Add(btnAttachment);
         layerAttachment.Children.Add(btnAttachmentAdd);
         layerAttachment.Children.Add(popBrowseOnDrive);
         layerAttachment.Children.Add(lbMessageAttachments);
         layerAttachment.Children.Add(spAttachments);
         spGeneral.Children.Add(layerAttachment);

         // Comment section
         layerComment = new Grid();
         var commentPanel = new StackPanel();
         layerComment.Children.Add(commentPanel);
         lbComments = new TextBlock { Text = "Comments" };
         lbCommentsCount = new TextBlock();
         tbComments = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
         progressPost = new MetroProgressBar { IsIndeterminate = true, Visibility = Visibility.Collapsed };
         btnPost = new Button { Content = "Post" };
         btnPost.Click += btnPost_Click;
         btnLink = new Button { Content = "Post a link" };
         btnLink.Click += btnPost_Click;
         btnAppointment = new Button { Content = "Post an appointment" };
         btnAppointment.Click += btnPost_Click;
         lvPosts = new ListBox { DisplayMemberPath = "Comment" };
         lvPosts.PreviewMouseWheel += listCkList_PreviewMouseWheel;
         commentPanel.Children.Add(lbComments);
         commentPanel.Children.Add(lbCommentsCount);
         commentPanel.Children.Add(tbComments);
         commentPanel.Children.Add(progressPost);
         commentPanel.Children.Add(btnPost);
         commentPanel.Children.Add(btnLink);
         commentPanel.Children.Add(btnAppointment);
         commentPanel.Children.Add(lvPosts);
         spGeneral.Children.Add(layerComment);

         // Assignee picker
         gridAssignee = new Grid();
         var assigneePanel = new StackPanel();
         gridAssignee.Children.Add(assigneePanel);
         btCloseAssigneePic = new Button { Content = "X" };
         btCloseAssigneePic.Click += btCloseAssigneePic_Click;
         canvas = new Canvas();
         txtUser = new TextBox();
         txtUser.TextChanged += txtUser_TextChanged;

         spPicker = new StackPanel();
         lvAssignedUsers = new ListView();
         var removeAssigneeFactory = new FrameworkElementFactory(typeof(Button));
         removeAssigneeFactory.SetBinding(ContentControl.ContentProperty, new Binding("DisplayName"));
         removeAssigneeFactory.SetBinding(FrameworkElement.TagProperty, new Binding("Id"));
         removeAssigneeFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(btRemoveAssignee_Click));
         lvAssignedUsers.ItemTemplate = new DataTemplate { VisualTree = removeAssigneeFactory };
         spPicker.Children.Add(lvAssignedUsers);

         spUnassigned = new StackPanel();
         lvUnAssignedUsers = new ListView();
         var addAssigneeFactory = new FrameworkElementFactory(typeof(Button));
         addAssigneeFactory.SetBinding(ContentControl.ContentProperty, new Binding("DisplayName"));
         addAssigneeFactory.SetBinding(FrameworkElement.TagProperty, new Binding("Id"));
         addAssigneeFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(btAddAssignee_Click));
         lvUnAssignedUsers.ItemTemplate = new DataTemplate { VisualTree = addAssigneeFactory };
         spUnassigned.Children.Add(lvUnAssignedUsers);

         assigneePanel.Children.Add(btCloseAssigneePic);
         assigneePanel.Children.Add(canvas);
         assigneePanel.Children.Add(txtUser);
         assigneePanel.Children.Add(spPicker);
         assigneePanel.Children.Add(spUnassigned);
         popAssigneePic = new Popup { Child = gridAssignee, PlacementTarget = btnAssignee, StaysOpen = false };
         popAssigneePic.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = btnAssignee, Mode = BindingMode.TwoWay });

         var root = new Grid();
         root.Children.Add(scrollHome);
         root.Children.Add(popAssigneePic);
         Content = root;
      }

      private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
      {
         _ = e.OriginalSource.GetType() == typeof(DataGridCell);
      }

      private void listCkList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         // Only the Title column reacts, at display index 1 after the checkbox column.
         if (e.OriginalSource.GetType() == typeof(DataGridCell) && ((DataGridCell)e.OriginalSource).Column.DisplayIndex == 1)
         {
            // Entering edit mode creates the cell's editing TextBox, which the search below needs
            // in order to find it.
            listCkList.BeginEdit(e);
            TextBox textBox = FindVisualChild<TextBox>((DataGridCell)e.OriginalSource);
            // Selecting all makes the first keystroke replace the title. The check for focus stops
            // later keys in an active edit from reselecting the text.
            if (textBox != null && !textBox.IsFocused)
            {
               textBox.SelectAll();
               textBox.Focus();
            }
         }
      }

      /// <summary>
      /// The search is depth-first, so a match deep under an earlier child wins over a later
      /// sibling. It returns null when the subtree holds no T.
      /// </summary>
      public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
      {
         for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
         {
            DependencyObject child = VisualTreeHelper.GetChild(obj, i);
            if (child != null && child is T)
            {
               return (T)(child);
            }
            else
            {
               T childOfChild = FindVisualChild<T>(child);
               if (childOfChild != null)
               {
                  return childOfChild;
               }
            }
         }
         return null;
      }

      private void subtasklink_Click(object sender, RoutedEventArgs e)
      {
         var ch = (ChecklistItem)((Hyperlink)sender).DataContext;
         // The nested editor is made 10 units smaller than this window in each dimension.
         var ucTask = new UcTask { Height = Height - 10, Width = Width - 10 };
         ucTask.InitializeEditTask(ch.SubTask.TaskW.PlanId, ch.SubTask.Id);
         // The updated task is read from ResultData[1], so a result with fewer than two entries
         // leaves the row unchanged.
         if (ucTask.ShowDialog() == true && ucTask.ResultData.Count > 1)
         {
            // A new SubTask is assigned so the row's bound sub-task title shows the edited task.
            ch.SubTask = new SubTask(ucTask.ResultData[1] as PlannerTask2);
         }
      }

      private void btnPromoteAsSubTask_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // A task that is already a sub-task can't take sub-tasks, so nesting stays one level
            // deep.
            if (!taskVM.IsSubTask)
            {
               Button button = sender as Button;
               // The row button's DataContext is the checklist item it belongs to.
               taskVM.PromoteAsSubtask(button.DataContext);
            }
            else
            {
               System.Windows.MessageBox.Show("This task is itself a sub-task. Therefore, it cannot be promoted to a sub-task.", "Info", MessageBoxButton.OK,
                  MessageBoxImage.Asterisk);
            }
         }
         catch (Exception ex)
         {
            Log.Error(ex);
            System.Windows.MessageBox.Show(Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      private void btnPromoteTask_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            Button button = sender as Button;
            taskVM.PromoteAsTask(button.DataContext);
         }
         catch (Exception ex)
         {
            Log.Error(ex);
            System.Windows.MessageBox.Show(Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      private void btnCklistDelete_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            var button = sender as Button;
            var item = button.DataContext as ChecklistItem;
            // Only items linked as a sub-task ask for confirmation. Plain items are removed at
            // once.
            if (item.IsSubTask && System.Windows.MessageBox.Show("The selected checklist websites linked as a sub-task.\nDo you want to continue deletion?", "Deletion",
                   MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
               return;
            }

            taskVM.RemoveChecklistItem(item);
         }
         catch (Exception ex)
         {
            Log.Error(ex);
            System.Windows.MessageBox.Show(Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      private void treeLinkedTasks_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
      {
         e.Handled = true;
      }

      private void btnDelete_DeletedTask_Click(object sender, RoutedEventArgs e)
      {
         var button = sender as Button;
         if (button == null || button.DataContext == null)
         {
            return;
         }

         var details = button.DataContext as SubTaskDetails;
         if (details == null || string.IsNullOrEmpty(details.Id))
         {
            return;
         }

         // The warning appears only when the task has child tasks. Choosing Cancel keeps the link.
         if (details.ChildTasks.Count > 0 && System.Windows.MessageBox.Show("There might be some sub-task links associated with this task.\nClick \"Ok\" to continue deleting this sub-task link and\nits associated links.", "Confirmation", MessageBoxButton.OKCancel,
                MessageBoxImage.Warning) == MessageBoxResult.Cancel)
         {
            return;
         }

         var plan = ddbtnPlans.SelectedItem as Plan;
         if (plan == null)
         {
            return;
         }

         // The stored link setting supplies the tree id and parent task id that deleting the tree
         // link needs. Without it, nothing is deleted.
         var linkSetting = LinkSetting.Get(plan.PlanId, details.Id);
         if (linkSetting == null)
         {
            return;
         }

         TreeLinkSetting.DeleteTreeLinkSetting(plan.PlanId, linkSetting.TreeId, linkSetting.ParentTaskId, details.Id);
      }

      private void parentTasklnk_Click(object sender, RoutedEventArgs e)
      {
         var ucTask = new UcTask { Height = Height - 10, Width = Width - 10 };
         // The parent opens modally and its dialog result is not read.
         ucTask.InitializeEditTask(taskVM.ParentTask.PlanId, taskVM.ParentTask.Id);
         ucTask.ShowDialog();
      }
   }
}
