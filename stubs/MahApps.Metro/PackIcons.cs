// Stand-in for the PackIcon controls of MahApps.Metro.IconPacks. The code of 001 names PackIconMaterial,
// PackIconMaterialKind and PackIconModern under MahApps.Metro.Controls (and its XAML uses the controls
// xmlns), so they live there; their shared base is in MahApps.Metro.IconPacks, which UcTask.Editing.cs imports.
// Each kind is drawn as a plain Unicode symbol, not as the icon set's artwork.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    /// <summary>A small control that draws <see cref="Glyph"/> scaled to its size (16 x 16 unless sized).</summary>
    public abstract class PackIconBase : Control
    {
        protected abstract string Glyph { get; }

        protected override Size MeasureOverride(Size constraint) => new Size(Math.Min(16, constraint.Width), Math.Min(16, constraint.Height));

        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(RenderSize);
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, area);
            var size = Math.Min(area.Width, area.Height) * 0.9;
            if (string.IsNullOrEmpty(Glyph) || size <= 0)
                return;
            var text = new FormattedText(Glyph, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI Symbol"),
                size, Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(text, new Point((area.Width - text.Width) / 2, (area.Height - text.Height) / 2));
        }
    }
}

namespace MahApps.Metro.Controls
{
    public enum PackIconMaterialKind
    {
        None,
        Account,
        AccountCircle,
        AccountMultiple,
        AccountMultiplePlus,
        AccountPlus,
        Calendar,
        CalendarRemoveOutline,
        CheckboxBlankCircle,
        Close,
        OpenInNew,
        Plus,
    }

    public class PackIconMaterial : IconPacks.PackIconBase
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind),
            typeof(PackIconMaterial), new FrameworkPropertyMetadata(PackIconMaterialKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconMaterialKind Kind
        {
            get { return (PackIconMaterialKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        protected override string Glyph
        {
            get
            {
                switch (Kind)
                {
                    case PackIconMaterialKind.Account:
                    case PackIconMaterialKind.AccountCircle: return "\U0001F464";
                    case PackIconMaterialKind.AccountMultiple: return "\U0001F465";
                    case PackIconMaterialKind.AccountMultiplePlus: return "\U0001F465+";
                    case PackIconMaterialKind.AccountPlus: return "\U0001F464+";
                    case PackIconMaterialKind.Calendar: return "\U0001F4C5";
                    case PackIconMaterialKind.CalendarRemoveOutline: return "\u2205";
                    case PackIconMaterialKind.CheckboxBlankCircle: return "\u25CF";
                    case PackIconMaterialKind.Close: return "\u2715";
                    case PackIconMaterialKind.OpenInNew: return "\u2197";
                    case PackIconMaterialKind.Plus: return "+";
                    default: return null;
                }
            }
        }
    }

    /// <summary>The code sets no kind on it (UcTask's attachment edit/delete icons): it draws only its
    /// background, which takes the clicks.</summary>
    public class PackIconModern : IconPacks.PackIconBase
    {
        protected override string Glyph => null;
    }
}
