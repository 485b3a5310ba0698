// Stand-in for the MahApps.Metro 1.x controls: each is the nearest WPF control plus the properties the
// XAML and code of 001/003 set.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        /// <summary>
        /// Defaults to Normal and is only stored here, since no template reads it, so titles show
        /// as typed. MahApps 1.x draws the window title in this casing, which is Upper by default.
        /// </summary>
        public static readonly DependencyProperty TitleCharacterCasingProperty = DependencyProperty.Register(
            nameof(TitleCharacterCasing), typeof(CharacterCasing), typeof(MetroWindow), new PropertyMetadata(CharacterCasing.Normal));

        public CharacterCasing TitleCharacterCasing
        {
            get { return (CharacterCasing)GetValue(TitleCharacterCasingProperty); }
            set { SetValue(TitleCharacterCasingProperty, value); }
        }
    }

    public static class Extensions
    {
        /// <summary>Queues the action on the object's dispatcher without waiting for it.</summary>
        public static void BeginInvoke(this DispatcherObject dispatcherObject, Action invokeAction, DispatcherPriority priority = DispatcherPriority.Background)
        {
            dispatcherObject.Dispatcher.BeginInvoke(priority, invokeAction);
        }
    }

    /// <summary>
    /// Adds nothing to ProgressBar, so it keeps WPF's look. The MahApps control draws its own
    /// indeterminate animation.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
    }

    public class MetroTabControl : TabControl
    {
    }

    /// <summary>A tab whose header shows its text at ControlsHelper.HeaderFontSize and, when
    /// CloseButtonEnabled, a button that removes the tab from its tab control.</summary>
    public class MetroTabItem : TabItem
    {
        public static readonly DependencyProperty CloseButtonEnabledProperty = DependencyProperty.Register(
            nameof(CloseButtonEnabled), typeof(bool), typeof(MetroTabItem), new PropertyMetadata(false));

        private static readonly DataTemplate headerTemplate = CreateHeaderTemplate();

        public MetroTabItem()
        {
            HeaderTemplate = headerTemplate;
        }

        public bool CloseButtonEnabled
        {
            get { return (bool)GetValue(CloseButtonEnabledProperty); }
            set { SetValue(CloseButtonEnabledProperty, value); }
        }

        private static DataTemplate CreateHeaderTemplate()
        {
            var ownTab = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(MetroTabItem), 1);
            var text = new FrameworkElementFactory(typeof(ContentPresenter));
            text.SetBinding(ContentPresenter.ContentProperty, new Binding());
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetBinding(TextElement.FontSizeProperty, new Binding { RelativeSource = ownTab, Path = new PropertyPath(ControlsHelper.HeaderFontSizeProperty), Converter = new SetSizeOnly() });
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "\u2715");
            close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetBinding(UIElement.VisibilityProperty, new Binding { RelativeSource = ownTab, Path = new PropertyPath(CloseButtonEnabledProperty), Converter = new BooleanToVisibilityConverter() });
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnCloseClick));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(text);
            panel.AppendChild(close);
            return new DataTemplate { VisualTree = panel };
        }

        private static void OnCloseClick(object sender, RoutedEventArgs e)
        {
            var node = (DependencyObject)sender;
            while (node != null && !(node is MetroTabItem))
                node = VisualTreeHelper.GetParent(node);
            if (node is MetroTabItem item && ItemsControl.ItemsControlFromItemContainer(item) is TabControl tabs && tabs.ItemsSource == null)
                tabs.Items.Remove(item);
            e.Handled = true;
        }

        /// <summary>An unset header font size (NaN) leaves the inherited font size in place.</summary>
        private sealed class SetSizeOnly : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is double size && !double.IsNaN(size) ? value : DependencyProperty.UnsetValue;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>An on/off switch shown as a check box whose text is the Header.</summary>
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(ToggleSwitch), new PropertyMetadata(null, ShowAsContent));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Puts Header or Title in as Content unless Content already holds something else. The
        /// MahApps ToggleSwitch and Tile show these apart from their content.
        /// </summary>
        internal static void ShowAsContent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentControl)d;
            if (control.Content == null || Equals(control.Content, e.OldValue))
                control.Content = e.NewValue;
        }
    }

    /// <summary>A button that shows its Title while no other content is set.</summary>
    public class Tile : Button
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Tile), new PropertyMetadata(null, ToggleSwitch.ShowAsContent));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    /// <summary>A drop-down choice of items; SelectedItem is the chosen one.</summary>
    public class SplitButton : ComboBox
    {
    }

    /// <summary>
    /// Picks only a date, as WPF's DatePicker does. The MahApps DateTimePicker also picks a time of
    /// day.
    /// </summary>
    public class DateTimePicker : DatePicker
    {
    }
}
