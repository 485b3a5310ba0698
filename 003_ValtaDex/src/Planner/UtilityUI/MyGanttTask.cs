/*
 * Extends a Telerik Gantt task with planner fields (plan, bucket, assignee, ids and parent links),
 * a status colour derived from progress, and logic that keeps parent and summary tasks in step
 * with their children. The constructor hooks the Children collection, so each child's
 * PropertyChanged is routed to OnChildPropertyChanged. That handler widens a parent's dates to fit
 * its children and shifts nested tasks when a summary start moves. Setting ProgressItem stores the
 * progress, resets the cached colour and pushes a floored average up through Parent links.
 * Progress roll-up happens only through Parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Telerik.Windows.Controls.GanttView;

namespace ValtaDex.Planner.UtilityUI
{
    public class MyGanttTask : GanttTask
    {
        /// <summary>
        /// One shared converter builds the four status brushes once, when the type is first used,
        /// and every task reuses those instances.
        /// </summary>
        static BrushConverter converter = new BrushConverter();

        static readonly Brush redBrush = (Brush)converter.ConvertFromString("#F25D58");
        static readonly Brush greenBrush = (Brush)converter.ConvertFromString("#CEED84");
        static readonly Brush blueBrush = (Brush)converter.ConvertFromString("#B8D8F2");
        static readonly Brush yellowBrush = (Brush)converter.ConvertFromString("#FFA700");


        private string _plan;
        public string Plan
        {
            get { return _plan; }
            set
            {
                _plan = value;
            }
        }

        private string _bucket;
        public string Bucket
        {
            get { return _bucket; }
            set
            {
                _bucket = value;
            }
        }

        private string _assignedTo;
        public string AssignedTo
        {
            get { return _assignedTo; }
            set
            {
                _assignedTo = value;
            }
        }

        private string _taskId;
        public string TaskId
        {
            get { return _taskId; }
            set
            {
                _taskId = value;
            }
        }

        private string _planId;
        public string PlanId
        {
            get { return _planId; }
            set
            {
                _planId = value;
            }
        }

        private bool _noStart;

        public bool IsNoStart
        {
            get { return _noStart; }
            set
            {
                _noStart = value;
            }
        }

        private bool _noEnd;

        public bool IsNoEnd
        {
            get { return _noEnd; }
            set
            {
                _noEnd = value;
            }
        }


        private string _parentTask;
        public string ParentTask
        {
            get { return _parentTask; }
            set
            {
                _parentTask = value;
            }
        }

        private string _parentTaskId;
        public string ParentTaskId
        {
            get { return _parentTaskId; }
            set
            {
                _parentTaskId = value;
            }
        }

        private bool _isParentTask;

        public bool IsParentTask
        {
            get { return _isParentTask; }
            set
            {
                _isParentTask = value;
            }
        }


        /// <summary>
        /// Recomputed on every read and never raises a change notification. It floors the days
        /// between End and now, so an End 2.5 days ahead gives "2" and one half a day past gives
        /// "-1".
        /// </summary>
        public string DaysLeft
        {
            get
            {
                TimeSpan ts = End - DateTime.Now;
                return Convert.ToInt32(Math.Floor(ts.TotalDays)).ToString();
            }
        }

        /// <summary>
        /// Cached colour, where null means the getter picks one from Progress on the next read. The
        /// ProgressItem setter clears it when progress changes.
        /// </summary>
        private Brush background;
        public Brush Background
        {
            get
            {
                if (background == null)
                {
                    // Exact double comparisons: 0 is yellow, 100 is green, and exactly 50 with End
                    // not yet passed is blue. Anything else is red, including a custom value such
                    // as 30 or 50 after End.
                    if (this.Progress == 0.0)
                    {
                        this.background = yellowBrush;
                    }
                    else if (this.Progress == 100.0)
                    {
                        this.background = greenBrush;
                    }
                    else if (this.Progress == 50.0 && DateTime.Now <= this.End)
                    {
                        this.background = blueBrush;
                    }
                    else
                    {
                        this.background = redBrush;
                    }
                    // Notifies after caching, so bound views learn of the colour picked during
                    // this first read.
                    OnPropertyChanged(() => this.Background);
                }
                return background;
            }
            set
            {
                // Raises a notification only when a different brush reference is assigned.
                if (background != value)
                {
                    background = value;
                    OnPropertyChanged(() => this.Background);
                }
            }
        }


        /// <summary>
        /// Background, Parent, IsParentTask and Children are not copied. The clone therefore has no
        /// parent wiring and picks its colour afresh from Progress.
        /// </summary>
        public MyGanttTask Clone()
        {
            return new MyGanttTask
            {
                Title = this.Title,
                AssignedTo = this.AssignedTo,
                Plan = this.Plan,
                Bucket = this.Bucket,
                TaskId = this.TaskId,
                PlanId = this.PlanId,
                Progress = this.Progress,
                Start = this.Start,
                End = this.End,
                IsNoStart = this.IsNoStart,
                IsNoEnd = this.IsNoEnd,
                ParentTask = this.ParentTask,
                ParentTaskId = this.ParentTaskId
            };
        }

        public MyGanttTask()
        {
            // The subscription is made only if Children raises collection events. Without it,
            // children added later never reach OnChildPropertyChanged.
            INotifyCollectionChanged col = this.Children as INotifyCollectionChanged;
            if (col != null)
            {
                col.CollectionChanged += this.OnChildrenCollectionChanged;
            }
        }
        private MyGanttTask parent;
        public MyGanttTask Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Besides notifying, this subscribes this task's handler to the new parent's
                // PropertyChanged, so parent changes also run OnChildPropertyChanged with the
                // parent as sender.
                if (parent != value)
                {
                    parent = value;
                    this.OnPropertyChanged(() => this.Parent);

                    if (this.Parent != null)
                    {
                        this.Parent.PropertyChanged += this.OnChildPropertyChanged;
                    }
                }
            }
        }

        void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For add, remove, replace and move, the handler detaches old items and attaches new
            // ones. Reset events carry no item lists, so that branch attaches to whatever Children
            // holds now.
            if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                if (e.OldItems != null)
                {
                    foreach (INotifyPropertyChanged child in e.OldItems.OfType<INotifyPropertyChanged>())
                    {
                        child.PropertyChanged -= this.OnChildPropertyChanged;
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (INotifyPropertyChanged child in e.NewItems.OfType<INotifyPropertyChanged>())
                    {
                        child.PropertyChanged += this.OnChildPropertyChanged;
                    }
                }
            }
            else
            {
                foreach (INotifyPropertyChanged child in this.Children.OfType<INotifyPropertyChanged>())
                {
                    child.PropertyChanged += this.OnChildPropertyChanged;
                }
            }
        }

        void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
            // Assumes the sender is a MyGanttTask, because both its Parent and its own Children
            // are read below.
            MyGanttTask ganttChild = sender as MyGanttTask;
            MyGanttTask parent = (sender as MyGanttTask).Parent;

            if (parent != null)
            {
                // A Start change sets the parent's start to the earliest child start, but only
                // when the parent is a summary. An End change sets the parent's end to the latest
                // child end whatever its type. These assignments raise their own events, so the
                // update can climb further up.
                if (e.PropertyName == "Start" && parent.IsSummary)
                {
                    DateTime start = parent.Children.OfType<IGanttTask>().Select(t => t.Start).Min();
                    parent.Start = start;
                }
                else if (e.PropertyName == "End")
                {
                    DateTime end = parent.Children.OfType<IGanttTask>().Select(t => t.End).Max();
                    parent.End = end;
                }
            }

            // When a summary's own start moves, its tasks shift by the gap so that durations are
            // kept. For example, if the earliest child starts on day 10 and the summary now starts
            // on day 12, diff is +2 days and every start and end moves by 2 days.
            if (ganttChild.IsSummary && e.PropertyName == "Start")
            {
                DateTime minNestedChildStart = ganttChild.Children.OfType<IGanttTask>().Select(t => t.Start).Min();

                if (minNestedChildStart != ganttChild.Start)
                {
                    TimeSpan diff = ganttChild.Start.Subtract(minNestedChildStart);

                    // Only the first child decides the depth. If it is a leaf, the direct children
                    // shift; otherwise each child's own children shift and the middle level is
                    // left as is.
                    if (((MyGanttTask)ganttChild.Children[0]).IsSummary == false)
                    {
                        ganttChild.Children.OfType<IGanttTask>().ToList().ForEach(t =>
                        {
                            t.Start =   t.Start.Add(diff);
                            t.End = t.End.Add(diff);
                        });
                    }
                    else
                    {
                        foreach (var child in ganttChild.Children)
                        {
                            ((IGanttTask)child).Children.OfType<IGanttTask>().ToList().ForEach(t => { t.Start = t.Start.Add(diff); t.End = t.End.Add(diff); });
                        }
                    }
                }
            }
        }

        public ProgressModel ProgressItem {
            get {
                // Progress values 0, 50 and 100 map to the matching preset from ProgressItems. Any
                // other value is returned as a "Custom (%)" entry that carries the current
                // progress.
                ProgressModel item = new ProgressModel() { Name = "Custom (%)", Value = this.Progress };
                if (Progress == 0)
                {
                    item = ProgressItems[0];
                }
                else if (Progress == 50)
                {
                    item = ProgressItems[1];
                }
                else if (Progress == 100)
                {
                    item = ProgressItems[2];
                }
                return item;
            } set
            {
                // Equal values are ignored, which is what ends the upward recursion once a
                // parent's average is unchanged.
                if (this.Progress != value.Value)
                {
                    this.Progress = value.Value;
                    // Clearing the cache makes the next Background read choose a colour for the
                    // new progress.
                    background = null;
                    this.OnPropertyChanged(() => this.Background);

                    if (Parent != null)
                    {
                        ProgressModel item = new ProgressModel() { Name = "Custom (%)", Value = Parent.Progress };
                        double pro = 0;

                        // Leaf children give a floored mean; for example, 50, 100 and 0 give 150/3
                        // = 50. For two levels, all grandchildren are pooled, so buckets holding
                        // 100 and 0, and 50, give 150/3 = 50. A zero sum leaves pro at 0.
                        if (((MyGanttTask)Parent.Children[0]).IsSummary == false)
                        {
                            pro = Math.Floor(Parent.Children.Sum(a => a.Progress) / Parent.Children.Count());
                        }
                        else
                        {
                            double sum = 0;
                            int tot = 0;
                            foreach (MyGanttTask mt in Parent.Children)
                            {
                                sum += mt.Children.Sum(a => a.Progress);
                                tot += mt.Children.Count();
                            }
                            if (sum != 0 && tot != 0)
                            {
                                pro = Math.Floor(sum / tot);
                            }
                        }
                        item.Value = pro;
                        // Assigning through the parent's ProgressItem repeats this setter one
                        // level up, updating its colour and its own parent in turn.
                        Parent.ProgressItem = item;
                    }
                }
            }
        }

        /// <summary>
        /// Get bucket/task Progress List
        /// </summary>
        public List<ProgressModel> ProgressItems
        {
            get
            {
                // A new list is built on each read, so the presets are distinct objects every
                // time. The setter compares only Value, never references.
                return new List<ProgressModel>() {
                    new ProgressModel() { Name = "Not Started (0%)", Value = 0.0 },
                    new ProgressModel() { Name = "In Progress (50%)", Value = 50.0 },
                    new ProgressModel() { Name = "Completed (100%)", Value = 100.0 }
                };
            }
        }

    }
}
