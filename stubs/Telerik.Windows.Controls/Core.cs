// Stand-in for Telerik UI for WPF's core assembly (Telerik.Windows.Controls): the tree helper,
// MVVM base classes and themes that ValtaDex calls. Own code written from those callers. Themes
// are recorded but not drawn: the stand-in controls keep the plain WPF look.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = Parent(element); parent != null; parent = Parent(parent))
            {
                if (parent is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Content shown in a popup goes up to the popup itself rather than to the
        /// popup's own window.</summary>
        static DependencyObject Parent(DependencyObject element) => element == null ? null
            : (element as FrameworkElement)?.Parent as Popup
              ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null)
              ?? LogicalTreeHelper.GetParent(element);
    }

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises the change of the property the lambda reads, e.g. () =&gt; this.Tasks.</summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    public class DelegateCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void InvalidateCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class Theme
    {
    }

    public class SummerTheme : Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public class Office2013Theme : Theme
    {
    }

    public class Office2016Theme : Theme
    {
    }

    public static class Office2013Palette
    {
        public enum ColorVariation { White }

        /// <summary>The stand-in draws no theme, so there is no palette to load.</summary>
        public static void LoadPreset(ColorVariation variation)
        {
        }
    }

    public static class ThemeManager
    {
        /// <summary>The theme named without its "Theme" suffix, e.g. "Summer"; throws for an
        /// unknown name.</summary>
        public static Theme FromName(string name) =>
            (Theme)Activator.CreateInstance(typeof(Theme).Assembly.GetType(typeof(Theme).Namespace + "." + name + "Theme", true));
    }

    public static class StyleManager
    {
        static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager));

        public static Theme ApplicationTheme { get; set; }

        public static void SetTheme(DependencyObject element, Theme theme) => element.SetValue(ThemeProperty, theme);
    }
}

// Namespaces that ValtaDex files import without using anything from them.
namespace Telerik.Windows.Controls.ChartView
{
    static class NamespaceMarker
    {
    }
}

namespace Telerik.Windows.Controls.RibbonView
{
    static class NamespaceMarker
    {
    }
}

namespace Telerik.Windows.Controls.TabControl
{
    static class NamespaceMarker
    {
    }
}
