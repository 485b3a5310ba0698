/*
 * Holds the state behind a Gantt view: the task tree, the visible date range, a zoom slider value,
 * the pixel length derived from them, and the selectable Gantt areas. PixelLength is computed on
 * each read from the stored base pixel length, the slider value, the visible range and
 * VisibleArea. So setting VisibleRange or SliderValue also raises a change for PixelLength.
 * SourtBy sorts every level of the task tree, then swaps a new collection into Tasks so that bound
 * views reload the list.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace ValtaDex.Planner.UtilityUI
{
    public class GanttViewModel : ViewModelBase
    {
        ITimeLineVisualizationBehavior timeLineDeadlineBehavior;
        DateRange visibleRange;
        double sliderValue;
        TimeSpan pixelLength;
        ObservableCollection<MyGanttTask> tasks;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GanttViewModel()
        {
            // A slider value of 1 means no zoom. PixelLength then uses the base pixel length
            // unscaled, apart from the cap.
            sliderValue = 1;
            pixelLength = TimeSpan.FromMinutes(70);
            // Sets the width, in pixels, that PixelLength divides the visible range by. With 0,
            // that cap is dropped.
            VisibleArea = 1050;
        }

        /// <summary>
        /// The length of the visible range in ticks, read only by PixelLength.
        /// </summary>
        long VisibleRangeTicks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.visibleRange.End.Subtract(this.visibleRange.Start).Ticks; }
        }

        public ObservableCollection<MyGanttTask> Tasks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.tasks;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.tasks = value;
                OnPropertyChanged(() => this.Tasks);
            }
        }

        public DateRange VisibleRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.visibleRange;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.visibleRange != value)
                {
                    this.visibleRange = value;
                    OnPropertyChanged(() => this.VisibleRange);
                    // PixelLength depends on the range, so a range change also re-raises it.
                    OnPropertyChanged(() => this.PixelLength);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current time line visualization behavior.
        /// </summary>
        /// <value>The current time line behavior.</value>
        public ITimeLineVisualizationBehavior TimeLineDeadlineBehavior
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.timeLineDeadlineBehavior;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.timeLineDeadlineBehavior = value;
                OnPropertyChanged(() => this.TimeLineDeadlineBehavior);
            }
        }

        /// <summary>
        /// Backs VisibleArea. Setting it raises no change notification, so PixelLength is only
        /// re-read after another property changes.
        /// </summary>
        long bht;
        public long VisibleArea
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return bht;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                bht = value;
            }
        }

        public TimeSpan PixelLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Slider values below 0.01 are written back as 0.01, so the division below never
                // divides by zero or a negative.
                this.sliderValue = this.sliderValue < 0.01 ? 0.01 : this.sliderValue;
                // With the default 70-minute base (42,000,000,000 ticks) and slider 1, this gives
                // 42e9 ticks. With slider 0.5 it gives 84e9 ticks, so a smaller slider value means
                // a longer span per pixel.
                double ticksByPixel = this.pixelLength.Ticks / this.sliderValue;
                // The cap spreads the visible range over VisibleArea pixels, padded by 1.23 when
                // zoomed out and by 0.75 when zoomed in. For a 7-day range (6.048e12 ticks) at
                // slider 1 over 1050 pixels, this gives 5.76e9 ticks, and the result is 9.6
                // minutes per pixel.
                long maxTicks = VisibleArea == 0 ? (long)ticksByPixel : (
                    (long)
                    (this.sliderValue == 1 ? VisibleRangeTicks :
                    this.sliderValue <= 1 ? VisibleRangeTicks * 1.23 : VisibleRangeTicks * 0.75)
                    / VisibleArea);

                return TimeSpan.FromTicks(Math.Min((long)ticksByPixel, maxTicks));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.pixelLength != value)
                {
                    this.pixelLength = value;
                    this.OnPropertyChanged(() => this.PixelLength);
                }
            }
        }

        public double SliderValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.sliderValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.sliderValue != value)
                {
                    this.sliderValue = value;
                    this.OnPropertyChanged(() => this.SliderValue);
                    // PixelLength is derived from the slider, so views bound to it must re-read
                    // it.
                    this.OnPropertyChanged(() => this.PixelLength);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SourtBy(Binding propertyBinding, bool isAscending)
        {
            // Only the first segment of the binding path picks the key, so "Title.Length" sorts by
            // Title. A path matching none of the branches leaves the order unchanged, but the
            // collection is still rebuilt.
            var propertyPath = propertyBinding.Path.Path.Split('.').First();
            List<MyGanttTask> sortedTasks = Tasks.ToList();
            // Clearing Tasks first, then assigning a fresh collection, makes bound controls drop
            // the old list and rebind to the sorted one.
            Tasks = null;
            if (propertyPath == nameof(MyGanttTask.Title))
            { sortedTasks = this.Sort(sortedTasks, t => t.Title, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.Start))
            { sortedTasks = this.Sort(sortedTasks, t => t.Start, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.End))
            { sortedTasks = this.Sort(sortedTasks, t => t.End, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.Plan))
            { sortedTasks = this.Sort(sortedTasks, t => t.Plan, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.Bucket))
            { sortedTasks = this.Sort(sortedTasks, t => t.Bucket, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.AssignedTo))
            { sortedTasks = this.Sort(sortedTasks, t => t.AssignedTo, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.Progress))
            { sortedTasks = this.Sort(sortedTasks, t => t.Progress, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.DaysLeft))
            { sortedTasks = this.Sort(sortedTasks, t => t.DaysLeft, isAscending); }
            else if (propertyPath == nameof(MyGanttTask.ParentTask))
            { sortedTasks = this.Sort(sortedTasks, t => t.ParentTask, isAscending); }
            Tasks = new ObservableCollection<MyGanttTask>(sortedTasks);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<MyGanttTask> Sort<T>(List<MyGanttTask> tasks, Func<MyGanttTask, T> sortKeySelector, bool isAscending)
        {
            List<MyGanttTask> orderedTasks = new List<MyGanttTask>();

            if (tasks != null)
            {
                // OrderBy and OrderByDescending are stable, so tasks with equal keys keep their
                // relative order. ToArray fixes the order before the loop changes any child
                // collections.
                foreach (MyGanttTask myTask in (isAscending ? tasks.OrderBy(sortKeySelector) : tasks.OrderByDescending(sortKeySelector))
                                                                .ToArray())
                {
                    orderedTasks.Add(myTask);
                    // Children are sorted recursively with the same key and direction, then
                    // written back in place. This reorders the whole subtree, while only the
                    // top-level tasks are returned. The rebuilt child collection keeps only its
                    // MyGanttTask entries.
                    List<MyGanttTask> children = myTask.Children.OfType<MyGanttTask>().ToList();
                    if (children.Count > 0)
                    {
                        List<MyGanttTask> orderedChildren = this.Sort(children, sortKeySelector, isAscending);
                        myTask.Children.Clear();
                        foreach (MyGanttTask myChildTask in orderedChildren)
                        {
                            myTask.Children.Add(myChildTask);
                        }
                    }
                }
            }

            return orderedTasks;
        }

        /// <summary>
        /// Gets or sets the current gantt area.
        /// </summary>
        /// <value>The current view.</value>
        /// 
        GanttArea selectedArea;
        /// <summary>
        /// Raises a change only when the assigned area differs from the current one.
        /// </summary>
        public GanttArea SelectedArea
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.selectedArea;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.selectedArea != value)
                {
                    this.selectedArea = value;
                    this.OnPropertyChanged(() => this.SelectedArea);
                }
            }
        }

        /// <summary>
        /// Gets the gantt areas.
        /// </summary>
        /// <value>The gantt areas.</value>
        /// 
        ObservableCollection<GanttArea> ganttAreas;
        public ObservableCollection<GanttArea> GanttAreas
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Fills the list lazily with Chart, Split and Schedule. An empty collection
                // assigned through the setter is also replaced by these three on the next read.
                if (this.ganttAreas == null || this.ganttAreas.Count == 0)
                {
                    this.ganttAreas = new ObservableCollection<GanttArea>();
                    this.ganttAreas.Add(GanttArea.Chart);
                    this.ganttAreas.Add(GanttArea.Split);
                    this.ganttAreas.Add(GanttArea.Schedule);
                }
                return this.ganttAreas;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Raises no change notification, so bound views see a new collection only when
                // they read the property again.
                this.ganttAreas = value;
            }
        }
    }
}
