// Stand-in for the MahApps.Metro 1.x helpers TextBoxHelper, ControlsHelper and TreeHelper: the attached
// properties and the child search that 001/003 use.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        /// <summary>Grey hint text drawn over an empty TextBox.</summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper), new FrameworkPropertyMetadata(null, OnWatermarkChanged));

        /// <summary>
        /// This property and ClearTextButton are stored, but nothing here reads them. In MahApps
        /// the first lifts the watermark above typed text and the second shows a button that
        /// empties the box.
        /// </summary>
        public static readonly DependencyProperty UseFloatingWatermarkProperty = DependencyProperty.RegisterAttached(
            "UseFloatingWatermark", typeof(bool), typeof(TextBoxHelper), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached(
            "ClearTextButton", typeof(bool), typeof(TextBoxHelper), new FrameworkPropertyMetadata(false));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);

        public static void SetUseFloatingWatermark(DependencyObject obj, bool value) => obj.SetValue(UseFloatingWatermarkProperty, value);

        public static void SetClearTextButton(DependencyObject obj, bool value) => obj.SetValue(ClearTextButtonProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a TextBox gets a watermark here. MahApps also shows it on other controls whose
            // styles read it, such as PasswordBox and ComboBox.
            if (!(d is TextBox box))
                return;
            if (box.IsLoaded)
                ShowWatermark(box);
            else
                box.Loaded += (sender, args) => ShowWatermark(box);
        }

        private static void ShowWatermark(TextBox box)
        {
            var layer = AdornerLayer.GetAdornerLayer(box);
            if (layer == null)
                return;
            var shown = layer.GetAdorners(box)?.OfType<WatermarkAdorner>().FirstOrDefault();
            if (shown == null)
                layer.Add(new WatermarkAdorner(box));
            else
                shown.InvalidateVisual();
        }

        private sealed class WatermarkAdorner : Adorner
        {
            public WatermarkAdorner(TextBox box) : base(box)
            {
                IsHitTestVisible = false;
                box.TextChanged += (sender, args) => InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var box = (TextBox)AdornedElement;
                var watermark = GetWatermark(box);
                if (!string.IsNullOrEmpty(box.Text) || string.IsNullOrEmpty(watermark))
                    return;
                var text = new FormattedText(watermark, CultureInfo.CurrentUICulture, box.FlowDirection,
                    new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch), box.FontSize, Brushes.Gray,
                    VisualTreeHelper.GetDpi(box).PixelsPerDip);
                text.MaxTextWidth = System.Math.Max(1, box.ActualWidth - 6);
                text.MaxLineCount = 1;
                drawingContext.DrawText(text, new Point(box.BorderThickness.Left + box.Padding.Left + 3, (box.ActualHeight - text.Height) / 2));
            }
        }
    }

    public static class ControlsHelper
    {
        /// <summary>Font size of a MetroTabItem's header; NaN (unset) keeps the inherited size.</summary>
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.RegisterAttached(
            "HeaderFontSize", typeof(double), typeof(ControlsHelper), new FrameworkPropertyMetadata(double.NaN));

        public static double GetHeaderFontSize(UIElement element) => (double)element.GetValue(HeaderFontSizeProperty);

        public static void SetHeaderFontSize(UIElement element, double value) => element.SetValue(HeaderFontSizeProperty, value);
    }

    public static class TreeHelper
    {
        /// <summary>
        /// Finds, depth first below <paramref name="parent"/>, the first element of type T whose Name is
        /// <paramref name="childName"/> (any T when the name is empty), or null. Walks the visual tree and,
        /// where an element has no visual children yet (not shown or not templated), its logical children.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;
            int count = parent is Visual ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            var children = count > 0
                ? Enumerable.Range(0, count).Select(i => VisualTreeHelper.GetChild(parent, i))
                : LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>();
            foreach (var child in children)
            {
                if (child is T found && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return found;
                var below = FindChild<T>(child, childName);
                if (below != null)
                    return below;
            }
            return null;
        }
    }
}
