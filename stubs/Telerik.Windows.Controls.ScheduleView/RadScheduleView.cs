// Stand-in for Telerik UI for WPF's RadScheduleView (assembly Telerik.Windows.Controls.ScheduleView):
// a WPF ListBox of the appointments that fall in the active view definition's range around the
// current date, in start order. Own code written from the ValtaDex callers. A double click on an
// appointment raises AppointmentEditing, then ShowDialog; the stand-in has no dialog of its own,
// no drag and drop and no grouping by resource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.ScheduleView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ScheduleView")]

namespace Telerik.Windows.Controls
{
    public class RadScheduleView : ListBox
    {
        public static readonly DependencyProperty AppointmentsSourceProperty = Register(nameof(AppointmentsSource), typeof(IEnumerable), null);
        public static readonly DependencyProperty CurrentDateProperty = Register(nameof(CurrentDate), typeof(DateTime), DateTime.Today);
        public static readonly DependencyProperty ActiveViewDefinitionIndexProperty = Register(nameof(ActiveViewDefinitionIndex), typeof(int), 0);
        static readonly DependencyPropertyKey ActiveViewDefinitionKey = DependencyProperty.RegisterReadOnly(
            nameof(ActiveViewDefinition), typeof(ViewDefinitionBase), typeof(RadScheduleView), new PropertyMetadata());

        public RadScheduleView()
        {
            ViewDefinitions.CollectionChanged += (s, e) => Refresh();
            ItemTemplate = AppointmentTemplate();
        }

        public IEnumerable AppointmentsSource { get => (IEnumerable)GetValue(AppointmentsSourceProperty); set => SetValue(AppointmentsSourceProperty, value); }
        public DateTime CurrentDate { get => (DateTime)GetValue(CurrentDateProperty); set => SetValue(CurrentDateProperty, value); }
        public int ActiveViewDefinitionIndex { get => (int)GetValue(ActiveViewDefinitionIndexProperty); set => SetValue(ActiveViewDefinitionIndexProperty, value); }
        public ViewDefinitionBase ActiveViewDefinition => (ViewDefinitionBase)GetValue(ActiveViewDefinitionKey.DependencyProperty);
        public ObservableCollection<ViewDefinitionBase> ViewDefinitions { get; } = new ObservableCollection<ViewDefinitionBase>();
        /// <summary>Kept only: appointments are not grouped by resource.</summary>
        public IEnumerable ResourceTypesSource { get; set; }

        public event EventHandler<AppointmentEditingEventArgs> AppointmentEditing;
        public event EventHandler<ShowDialogEventArgs> ShowDialog;

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (SelectedItem is IAppointment appointment)
            {
                var editing = new AppointmentEditingEventArgs(appointment);
                AppointmentEditing?.Invoke(this, editing);
                if (!editing.Cancel)
                {
                    // Cancel on these args is never read and no dialog follows, whereas Telerik
                    // opens its own edit dialog unless a handler cancels the event.
                    ShowDialog?.Invoke(this, new ShowDialogEventArgs());
                }
            }
        }

        static DependencyProperty Register(string name, Type type, object defaultValue) => DependencyProperty.Register(
            name, type, typeof(RadScheduleView), new PropertyMetadata(defaultValue, (d, e) => ((RadScheduleView)d).Refresh()));

        void Refresh()
        {
            int index = ActiveViewDefinitionIndex;
            ViewDefinitionBase view = index >= 0 && index < ViewDefinitions.Count ? ViewDefinitions[index] : null;
            SetValue(ActiveViewDefinitionKey, view);
            DateTime date = CurrentDate;
            ItemsSource = !(AppointmentsSource is IList appointments) || view == null ? null : new ListCollectionView(appointments)
            {
                Filter = item => view.Shows((IAppointment)item, date),
                SortDescriptions = { new SortDescription(nameof(IAppointment.Start), ListSortDirection.Ascending) },
            };
        }

        /// <summary>Start, end and subject on the appointment's category colour.</summary>
        static DataTemplate AppointmentTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetBinding(Panel.BackgroundProperty, new Binding("Category.CategoryBrush"));
            foreach (var (path, format) in new[] { ("Start", "{0:g} - "), ("End", "{0:g}   "), ("Subject", null) })
            {
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
                panel.AppendChild(text);
            }
            return new DataTemplate { VisualTree = panel };
        }
    }

    /// <summary>A view of the schedule: which dates it shows around the current date.</summary>
    public class ViewDefinitionBase
    {
        string title;

        /// <summary>Defaults to the class name, e.g. "Week" for WeekViewDefinition.</summary>
        public string Title { get => title ?? GetType().Name.Replace("ViewDefinition", ""); set => title = value; }

        /// <summary>Seven days from the current date, unless a view says otherwise.</summary>
        protected virtual DateTime GetVisibleRangeStart(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek) => currentDate.Date;

        protected virtual DateTime GetVisibleRangeEnd(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek) =>
            GetVisibleRangeStart(currentDate, culture, firstDayOfWeek).AddDays(7);

        internal bool Shows(IAppointment appointment, DateTime currentDate) =>
            appointment.Start < GetVisibleRangeEnd(currentDate, CultureInfo.CurrentCulture, null)
            && appointment.End > GetVisibleRangeStart(currentDate, CultureInfo.CurrentCulture, null);
    }

    public class DayViewDefinition : ViewDefinitionBase
    {
        protected override DateTime GetVisibleRangeEnd(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek) => currentDate.Date.AddDays(1);
    }

    public class WeekViewDefinition : ViewDefinitionBase
    {
        protected override DateTime GetVisibleRangeStart(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek) =>
            CalendarHelper.GetFirstDayOfWeek(currentDate, firstDayOfWeek ?? culture.DateTimeFormat.FirstDayOfWeek);
    }

    public class MonthViewDefinition : ViewDefinitionBase
    {
        protected override DateTime GetVisibleRangeStart(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek) =>
            new DateTime(currentDate.Year, currentDate.Month, 1);

        protected override DateTime GetVisibleRangeEnd(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek) =>
            new DateTime(currentDate.Year, currentDate.Month, 1).AddMonths(1);
    }

    public class CustomViewDefinition : ViewDefinitionBase
    {
    }

    public class TimelineViewDefinition : ViewDefinitionBase
    {
    }

    public static class CalendarHelper
    {
        /// <summary>The date's day, moved back to the given first day of its week.</summary>
        public static DateTime GetFirstDayOfWeek(DateTime date, DayOfWeek firstDayOfWeek) =>
            date.Date.AddDays(-(((int)date.DayOfWeek - (int)firstDayOfWeek + 7) % 7));
    }

    public class AppointmentEditingEventArgs : CancelEventArgs
    {
        public AppointmentEditingEventArgs(IAppointment appointment)
        {
            Appointment = appointment;
        }

        public IAppointment Appointment { get; }
    }

    public class ShowDialogEventArgs : CancelEventArgs
    {
    }

    public class Resource
    {
        public Resource(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }
    }

    public class ResourceType
    {
        public ResourceType(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public ObservableCollection<Resource> Resources { get; } = new ObservableCollection<Resource>();
    }

    public class ResourceTypeCollection : ObservableCollection<ResourceType>
    {
        public ResourceTypeCollection(IEnumerable<ResourceType> resourceTypes) : base(resourceTypes)
        {
        }
    }

    // The schedule view has no drag and drop: a behaviour says what it allows, and the view asks none.
    public class DragDropState
    {
    }

    /// <summary>
    /// Abstract in this stub, so a subclass must override all four checks; Telerik's
    /// ScheduleViewDragDropBehavior gives each a default body and consults it during drag and
    /// resize.
    /// </summary>
    public abstract class ScheduleViewDragDropBehavior
    {
        public abstract bool CanStartDrag(DragDropState state);
        public abstract bool CanDrop(DragDropState state);
        public abstract bool CanStartResize(DragDropState state);
        public abstract bool CanResize(DragDropState state);
    }
}

namespace Telerik.Windows.Controls.ScheduleView
{
    /// <summary>
    /// Only subject, start and end here; Telerik's IAppointment also carries further members such
    /// as Body and IsAllDayEvent.
    /// </summary>
    public interface IAppointment
    {
        string Subject { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
    }

    public class Category
    {
        public Brush CategoryBrush { get; set; }
        public string CategoryName { get; set; }
    }

    public class Appointment : IAppointment, INotifyPropertyChanged
    {
        string subject;
        DateTime start, end;
        Category category;

        public string Subject { get => subject; set => Set(ref subject, value); }
        public DateTime Start { get => start; set => Set(ref start, value); }
        public DateTime End { get => end; set => Set(ref end, value); }
        public Category Category { get => category; set => Set(ref category, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}

// Imported by CalendarViewModel; nothing in it is used.
namespace Telerik.Windows.Controls.ScheduleView.Decorations
{
    static class NamespaceMarker
    {
    }
}
