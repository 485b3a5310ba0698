// Stand-in for the Xceed.Wpf.Toolkit up-down controls (IntegerUpDown, DecimalUpDown, DoubleUpDown,
// TimePicker) and their bases InputBase / UpDownBase<T>: text boxes whose Text and typed Value follow
// each other, Value kept within Minimum..Maximum; the Up and Down keys step the value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A text box; its TextProperty and TextAlignment are the ones bound and set by the callers.</summary>
    public abstract class InputBase : TextBox
    {
    }

    public abstract class UpDownBase<T> : InputBase where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDownBase<T>)d).ShowValue(), CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        private bool syncing;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected abstract bool TryParse(string text, out T value);

        /// <summary>
        /// The stub steps by exactly one unit, or one minute for TimePicker. It has no Increment
        /// property, whereas Xceed's numeric up-downs step by their Increment, which defaults to 1.
        /// </summary>
        protected abstract T Step(T value, int steps);

        protected virtual string Format(T value) => Convert.ToString(value, CultureInfo.CurrentCulture);

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var control = (UpDownBase<T>)d;
            if (!(baseValue is T value))
                return baseValue;
            if (control.Minimum is T min && value.CompareTo(min) < 0)
                return min;
            if (control.Maximum is T max && value.CompareTo(max) > 0)
                return max;
            return value;
        }

        private void ShowValue()
        {
            if (syncing)
                return;
            syncing = true;
            SetCurrentValue(TextProperty, Value is T value ? Format(value) : string.Empty);
            syncing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing)
                return;
            syncing = true;
            if (string.IsNullOrWhiteSpace(Text))
                SetCurrentValue(ValueProperty, null);
            else if (TryParse(Text, out T value))
                SetCurrentValue(ValueProperty, value);
            syncing = false;
        }

        /// <summary>Text that did not parse, or a value moved into range, is shown as the value again.</summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key != Key.Up && e.Key != Key.Down || IsReadOnly)
                return;
            var start = Value ?? Minimum ?? default(T);
            SetCurrentValue(ValueProperty, Value == null ? start : Step(start, e.Key == Key.Up ? 1 : -1));
            e.Handled = true;
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        protected override bool TryParse(string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);

        protected override int Step(int value, int steps) => value + steps;
    }

    public class DecimalUpDown : UpDownBase<decimal>
    {
        protected override bool TryParse(string text, out decimal value) => decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);

        protected override decimal Step(decimal value, int steps) => value + steps;
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        protected override bool TryParse(string text, out double value) => double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);

        protected override double Step(double value, int steps) => value + steps;
    }

    /// <summary>A time of day typed as text in the short time format; Up/Down move it by a minute.</summary>
    public class TimePicker : UpDownBase<DateTime>
    {
        protected override bool TryParse(string text, out DateTime value) => DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);

        protected override DateTime Step(DateTime value, int steps) => value.AddMinutes(steps);

        protected override string Format(DateTime value) => value.ToString("t", CultureInfo.CurrentCulture);
    }
}
