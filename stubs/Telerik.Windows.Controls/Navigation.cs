// Stand-in for Telerik UI for WPF's buttons, tab control and ribbon (RadButton, RadToggleButton,
// RadTabControl, RadRibbonView ...): the WPF Button, ToggleButton and TabControl they resemble,
// with the members ValtaDex calls. Own code written from those callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadRibbonButton : RadButton
    {
    }

    public class RadToggleButton : ToggleButton
    {
    }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(SelectionChangedEventArgs e) : base(e.RoutedEvent, e.RemovedItems, e.AddedItems)
        {
        }
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadTabControl : System.Windows.Controls.TabControl
    {
        /// <summary>Raised for this control's own selection only, not for selectors inside it.</summary>
        public new event EventHandler<RadSelectionChangedEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new RadSelectionChangedEventArgs(e));
        }
    }

    public class RadRibbonTab : RadTabItem
    {
    }

    /// <summary>A captioned group of a ribbon tab's buttons.</summary>
    public class RadRibbonGroup : GroupBox
    {
    }

    public class RadRibbonView : RadTabControl
    {
        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            nameof(IsMinimized), typeof(bool), typeof(RadRibbonView),
            new PropertyMetadata(false, (d, e) => ((RadRibbonView)d).MinimizedChanged?.Invoke(d, new RadRoutedEventArgs())));

        public bool IsMinimized
        {
            get => (bool)GetValue(IsMinimizedProperty);
            set => SetValue(IsMinimizedProperty, value);
        }

        /// <summary>There is no application button: the value is only kept.</summary>
        public Visibility ApplicationButtonVisibility { get; set; }

        public RadRibbonTab SelectedTab => ItemContainerGenerator.ContainerFromItem(SelectedItem) as RadRibbonTab;

        public event EventHandler<RadRoutedEventArgs> MinimizedChanged;

        protected override DependencyObject GetContainerForItemOverride() => new RadRibbonTab();

        /// <summary>A double click on a tab header minimizes or restores the ribbon.</summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if ((e.OriginalSource as DependencyObject).ParentOfType<RadRibbonTab>() != null)
            {
                IsMinimized = !IsMinimized;
            }
        }
    }
}
