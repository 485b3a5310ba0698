// Stand-in for Telerik UI for WPF's RadGanttView (assembly Telerik.Windows.Controls.GanttView): a
// WPF ListView of the tasks in tree order, one column per column definition (the tree column
// indented by depth) and a timeline column with each task's bar over the visible range, and the
// page images its exporting service prints. Own code written from the ValtaDex callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using WpfGridView = System.Windows.Controls.GridView;
using WpfGridViewColumn = System.Windows.Controls.GridViewColumn;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GanttView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Scheduling")]

namespace Telerik.Windows.Controls
{
    public class RadGanttView : System.Windows.Controls.ListView
    {
        /// <summary>The stand-in draws one day of the timeline as this many pixels.</summary>
        internal const double DayWidth = 20;
        public static readonly DependencyProperty TasksSourceProperty = DependencyProperty.Register(
            nameof(TasksSource), typeof(IEnumerable), typeof(RadGanttView), new PropertyMetadata((d, e) => ((RadGanttView)d).Rebuild()));
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(DateRange), typeof(RadGanttView), new PropertyMetadata((d, e) => ((RadGanttView)d).Rebuild()));
        readonly Dictionary<object, int> depths = new Dictionary<object, int>();

        public RadGanttView()
        {
            Columns.CollectionChanged += (s, e) => Rebuild();
            ExportingService = new ExportingService(this);
        }

        public IEnumerable TasksSource { get => (IEnumerable)GetValue(TasksSourceProperty); set => SetValue(TasksSourceProperty, value); }
        public DateRange VisibleRange { get => (DateRange)GetValue(VisibleRangeProperty); set => SetValue(VisibleRangeProperty, value); }
        public ObservableCollection<ColumnDefinitionBase> Columns { get; } = new ObservableCollection<ColumnDefinitionBase>();
        public ExportingService ExportingService { get; }

        // Never raised: the stand-in does not edit tasks.
        public event EventHandler<TaskEditingEventArgs> TaskEditing { add { } remove { } }
        public event EventHandler<TaskEditedEventArgs> TaskEdited { add { } remove { } }

        /// <summary>
        /// This stub rebuilds its rows only when TasksSource or VisibleRange is set or Columns
        /// changes, so tasks added to or removed from the source or from a task's Children
        /// afterwards do not show here, unlike Telerik, whose gantt view follows such collection
        /// changes.
        /// </summary>
        void Rebuild()
        {
            var rows = new List<IGanttTask>();
            void AddTasks(IEnumerable<IGanttTask> tasks, int depth)
            {
                foreach (IGanttTask task in tasks)
                {
                    depths[task] = depth;
                    rows.Add(task);
                    AddTasks(task.Children, depth + 1);
                }
            }
            depths.Clear();
            AddTasks(TasksSource?.OfType<IGanttTask>() ?? Enumerable.Empty<IGanttTask>(), 0);

            var view = new WpfGridView();
            foreach (ColumnDefinitionBase definition in Columns)
            {
                var column = new WpfGridViewColumn { Header = definition.Header, Width = definition.Width };
                Binding member = (definition as ColumnDefinition)?.MemberBinding;
                if (definition is TreeColumnDefinition)
                {
                    var text = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
                    text.SetBinding(System.Windows.Controls.TextBlock.TextProperty, member);
                    text.SetBinding(MarginProperty, new Binding { Converter = new DepthIndent(depths) });
                    column.CellTemplate = new DataTemplate { VisualTree = text };
                }
                else
                {
                    column.DisplayMemberBinding = member;
                }
                view.Columns.Add(column);
            }
            DateRange range = VisibleRange;
            var bar = new FrameworkElementFactory(typeof(GanttBar));
            bar.SetValue(WidthProperty, range == null ? 0 : (range.End - range.Start).TotalDays * DayWidth);
            view.Columns.Add(new WpfGridViewColumn { Header = range?.Start.ToString("d"), CellTemplate = new DataTemplate { VisualTree = bar } });
            View = view;
            ItemsSource = rows;
        }

        sealed class DepthIndent : IValueConverter
        {
            readonly Dictionary<object, int> depths;

            public DepthIndent(Dictionary<object, int> depths)
            {
                this.depths = depths;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                new Thickness(value != null && depths.TryGetValue(value, out int depth) ? depth * 16 : 0, 0, 0, 0);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        /// <summary>The task's span over the visible range, its done part darker; summaries grey.</summary>
        sealed class GanttBar : FrameworkElement
        {
            public GanttBar()
            {
                Height = 14;
                DataContextChanged += (s, e) => InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawing)
            {
                DateRange range = this.ParentOfType<RadGanttView>()?.VisibleRange;
                if (!(DataContext is IGanttTask task) || range == null)
                {
                    return;
                }
                double left = (task.Start - range.Start).TotalDays * DayWidth;
                double width = Math.Max(2, (task.End - task.Start).TotalDays * DayWidth);
                drawing.DrawRectangle(task.IsSummary ? Brushes.Gray : Brushes.LightSteelBlue, null, new Rect(left, 2, width, 10));
                drawing.DrawRectangle(task.IsSummary ? Brushes.DimGray : Brushes.SteelBlue, null, new Rect(left, 2, width * Math.Min(task.Progress, 100) / 100, 10));
            }
        }
    }
}

namespace Telerik.Windows.Controls.GanttView
{
    public enum GanttArea { Chart, Split, Schedule }

    public interface IGanttTask
    {
        string Title { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        double Progress { get; set; }
        IList<IGanttTask> Children { get; }
        bool IsSummary { get; }
    }

    public class GanttTask : ViewModelBase, IGanttTask
    {
        string title;
        DateTime start, end;
        double progress;

        public string Title { get => title; set => Set(ref title, value); }
        public DateTime Start { get => start; set => Set(ref start, value); }
        public DateTime End { get => end; set => Set(ref end, value); }
        /// <summary>Per cent done, 0 to 100.</summary>
        public double Progress { get => progress; set => Set(ref progress, value); }
        public IList<IGanttTask> Children { get; } = new ObservableCollection<IGanttTask>();
        public bool IsSummary => Children.Count > 0;

        void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            field = value;
            OnPropertyChanged(property);
        }
    }

    public class ColumnDefinitionBase
    {
        public object Header { get; set; }
        public double Width { get; set; } = double.NaN;
    }

    public class ColumnDefinition : ColumnDefinitionBase
    {
        public Binding MemberBinding { get; set; }
    }

    /// <summary>The column that shows the task tree, each task indented under its parent.</summary>
    public class TreeColumnDefinition : ColumnDefinition
    {
    }

    public class TaskEditingEventArgs : EventArgs
    {
        public TaskEditingEventArgs(object task)
        {
            Task = task;
        }

        public object Task { get; }
    }

    public class TaskEditedEventArgs : EventArgs
    {
        public TaskEditedEventArgs(object task)
        {
            Task = task;
        }

        public object Task { get; }
    }

    /// <summary>Page size of the images. The pages show the view as it stands, so whether headers
    /// show and which area is wanted are not applied.</summary>
    public class ImageExportSettings
    {
        public ImageExportSettings(Size pageSize, bool showHeaders, GanttArea area)
        {
            PageSize = pageSize;
        }

        internal Size PageSize { get; }
    }

    public class ImageInfo
    {
        readonly BitmapSource image;

        internal ImageInfo(BitmapSource image)
        {
            this.image = image;
        }

        public BitmapSource Export() => image;
    }

    public interface IImageExporter : IDisposable
    {
        IEnumerable<ImageInfo> ImageInfos { get; }
    }

    public class ExportingService
    {
        readonly RadGanttView view;

        internal ExportingService(RadGanttView view)
        {
            this.view = view;
        }

        /// <summary>Renders the view and cuts it into pages of the settings' size, row by row.</summary>
        public IImageExporter BeginExporting(ImageExportSettings settings)
        {
            int width = Math.Max(1, (int)view.ActualWidth), height = Math.Max(1, (int)view.ActualHeight);
            int pageWidth = Math.Max(1, (int)settings.PageSize.Width), pageHeight = Math.Max(1, (int)settings.PageSize.Height);
            var drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(view), null, new Rect(0, 0, width, height));
            }
            var whole = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            whole.Render(drawing);
            var pages = new List<ImageInfo>();
            for (int y = 0; y < height; y += pageHeight)
            {
                for (int x = 0; x < width; x += pageWidth)
                {
                    pages.Add(new ImageInfo(new CroppedBitmap(whole, new Int32Rect(x, y, Math.Min(pageWidth, width - x), Math.Min(pageHeight, height - y)))));
                }
            }
            return new Pages(pages);
        }

        sealed class Pages : IImageExporter
        {
            public Pages(IEnumerable<ImageInfo> images)
            {
                ImageInfos = images;
            }

            public IEnumerable<ImageInfo> ImageInfos { get; }

            public void Dispose()
            {
            }
        }
    }

    // The gantt view has no dragging, resizing or linking: a behaviour says what it allows, and the
    // view asks none.
    public abstract class GanttDragDependenciesBehavior
    {
        protected abstract bool CanStartLink(SchedulingLinkState state);
        protected abstract bool CanLink(SchedulingLinkState state);
    }
}

namespace Telerik.Windows.Controls.Scheduling
{
    public class DateRange
    {
        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }
    }

    public interface ITimeLineVisualizationBehavior
    {
    }

    public class SchedulingDragDropState
    {
        public bool IsReorderOperation { get; internal set; }
        public object DraggedItem { get; internal set; }
    }

    public class SchedulingDragDropBehavior
    {
        /// <summary>A task can be dragged.</summary>
        protected virtual bool CanStartDrag(SchedulingDragDropState state) => state.DraggedItem is IGanttTask;
    }

    public class SchedulingResizeState
    {
        public object ResizedItem { get; internal set; }
    }

    public class SchedulingResizeBehavior
    {
        /// <summary>A task can be resized.</summary>
        protected virtual bool CanResize(SchedulingResizeState state) => state.ResizedItem is IGanttTask;
    }

    public class SchedulingLinkState
    {
    }
}
