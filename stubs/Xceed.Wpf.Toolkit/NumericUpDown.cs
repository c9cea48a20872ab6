// Stand-in for the Xceed Extended WPF Toolkit (Extended.Wpf.Toolkit), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// An up/down for numbers: each step adds or subtracts Increment, and the text shows Value
    /// through FormatString (e.g. "F1"), in the current culture.
    /// </summary>
    public abstract class NumericUpDown<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(T), typeof(NumericUpDown<T>), new FrameworkPropertyMetadata(default(T)));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            nameof(FormatString), typeof(string), typeof(NumericUpDown<T>),
            new FrameworkPropertyMetadata(string.Empty, OnFormatStringChanged));

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>value + increment, with null read as zero; throws OverflowException.</summary>
        protected abstract T Add(T value, T increment);

        /// <summary>value - increment, with null read as zero; throws OverflowException.</summary>
        protected abstract T Subtract(T value, T increment);

        protected override void OnIncrement()
        {
            Step(true);
        }

        protected override void OnDecrement()
        {
            Step(false);
        }

        protected override string ConvertValueToText()
        {
            object value = Value;
            IFormattable formattable = value as IFormattable;
            if (formattable != null)
                return formattable.ToString(FormatString, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        // Coercion keeps the result within Minimum and Maximum; a step past the type's range is
        // dropped.
        private void Step(bool up)
        {
            T next;
            try
            {
                next = up ? Add(Value, Increment) : Subtract(Value, Increment);
            }
            catch (OverflowException)
            {
                return;
            }
            SetCurrentValue(ValueProperty, next);
        }

        private static void OnFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown<T>)d).UpdateText();
        }
    }

    /// <summary>An up/down for int?; the range defaults to all of int and the step to 1.</summary>
    public class IntegerUpDown : NumericUpDown<int?>
    {
        static IntegerUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(int.MinValue));
            MaximumProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(int.MaxValue));
            IncrementProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(1));
        }

        protected override int? Add(int? value, int? increment)
        {
            return checked((value ?? 0) + (increment ?? 0));
        }

        protected override int? Subtract(int? value, int? increment)
        {
            return checked((value ?? 0) - (increment ?? 0));
        }

        protected override bool TryParseValue(string text, out int? value)
        {
            bool parsed = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int result);
            value = result;
            return parsed;
        }
    }

    /// <summary>An up/down for double?; the range defaults to all of double and the step to 1.</summary>
    public class DoubleUpDown : NumericUpDown<double?>
    {
        static DoubleUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(double.MinValue));
            MaximumProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            IncrementProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(1.0));
        }

        protected override double? Add(double? value, double? increment)
        {
            return (value ?? 0) + (increment ?? 0);
        }

        protected override double? Subtract(double? value, double? increment)
        {
            return (value ?? 0) - (increment ?? 0);
        }

        protected override bool TryParseValue(string text, out double? value)
        {
            bool parsed = double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands,
                CultureInfo.CurrentCulture, out double result);
            value = result;
            return parsed;
        }
    }

    /// <summary>An up/down for decimal?; the range defaults to all of decimal and the step to 1.</summary>
    public class DecimalUpDown : NumericUpDown<decimal?>
    {
        static DecimalUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(decimal.MinValue));
            MaximumProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(decimal.MaxValue));
            IncrementProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(1m));
        }

        protected override decimal? Add(decimal? value, decimal? increment)
        {
            return (value ?? 0) + (increment ?? 0);
        }

        protected override decimal? Subtract(decimal? value, decimal? increment)
        {
            return (value ?? 0) - (increment ?? 0);
        }

        protected override bool TryParseValue(string text, out decimal? value)
        {
            bool parsed = decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal result);
            value = result;
            return parsed;
        }
    }
}
