// Stand-in for the Xceed Extended WPF Toolkit (Extended.Wpf.Toolkit), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// A text box with up and down buttons that edits a Value of type T. Value is kept within
    /// Minimum and Maximum; a null bound leaves that side open. Typed text is read on Enter or when
    /// the box loses focus, and the buttons, the arrow keys and the mouse wheel step the value.
    /// </summary>
    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceValue, false, UpdateSourceTrigger.PropertyChanged));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), OnRangeChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>),
            typeof(UpDownBase<T>));

        /// <summary>
        /// The template is built in code here and set from the constructor, while the toolkit
        /// itself takes its template from a theme style, so this stub looks different from the
        /// toolkit's control unless a style supplies a template.
        /// </summary>
        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        private TextBox textBox;
        private ButtonBase increaseButton;
        private ButtonBase decreaseButton;

        static UpDownBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(typeof(UpDownBase<T>)));
            BackgroundProperty.OverrideMetadata(typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(SystemColors.WindowBrush));
            BorderBrushProperty.OverrideMetadata(typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(SystemColors.ControlDarkBrush));
            BorderThicknessProperty.OverrideMetadata(typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(new Thickness(1)));
        }

        protected UpDownBase()
        {
            // A current value, not a local one, so that a style can still replace the template.
            SetCurrentValue(TemplateProperty, DefaultTemplate);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (textBox != null)
                textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
            if (increaseButton != null)
                increaseButton.Click -= IncreaseButton_Click;
            if (decreaseButton != null)
                decreaseButton.Click -= DecreaseButton_Click;

            // Only these three parts are looked up, and any of them may be missing. The toolkit's
            // own UpDownBase takes its buttons from a ButtonSpinner part named PART_Spinner, so a
            // template written for the toolkit keeps its text box here but gets no working spin
            // buttons in this stub.
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            increaseButton = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            decreaseButton = GetTemplateChild("PART_DecreaseButton") as ButtonBase;

            if (textBox != null)
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            if (increaseButton != null)
                increaseButton.Click += IncreaseButton_Click;
            if (decreaseButton != null)
                decreaseButton.Click += DecreaseButton_Click;
            UpdateText();
        }

        /// <summary>Raises Value by one step.</summary>
        protected abstract void OnIncrement();

        /// <summary>Lowers Value by one step.</summary>
        protected abstract void OnDecrement();

        /// <summary>Reads typed text; false leaves Value as it is.</summary>
        protected abstract bool TryParseValue(string text, out T value);

        protected virtual string ConvertValueToText()
        {
            return Convert.ToString(Value, CultureInfo.CurrentCulture);
        }

        /// <summary>Shows the current Value in the text box.</summary>
        protected void UpdateText()
        {
            if (textBox != null)
                textBox.Text = ConvertValueToText();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up)
            {
                Spin(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Spin(false);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                // Not handled, so that Enter still reaches a dialog's default button.
                CommitText();
            }
        }

        // The preview event, because the text box's scroll viewer marks the wheel event handled.
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (!e.Handled && IsKeyboardFocusWithin)
            {
                Spin(e.Delta > 0);
                e.Handled = true;
            }
        }

        private void Spin(bool up)
        {
            CommitText();
            if (up)
                OnIncrement();
            else
                OnDecrement();
        }

        // Text that still shows the current value is left alone, so that a rounding FormatString
        // does not change Value. Empty text clears Value; text that does not parse is put back.
        private void CommitText()
        {
            if (textBox == null || textBox.Text == ConvertValueToText())
                return;
            string text = textBox.Text.Trim();
            if (text.Length == 0)
                SetCurrentValue(ValueProperty, default(T));
            else if (TryParseValue(text, out T parsed))
                SetCurrentValue(ValueProperty, parsed);
            UpdateText();
        }

        private T Clamp(T value)
        {
            if (value == null)
                return value;
            IComparer<T> comparer = Comparer<T>.Default;
            T minimum = Minimum;
            T maximum = Maximum;
            if (minimum != null && comparer.Compare(value, minimum) < 0)
                return minimum;
            if (maximum != null && comparer.Compare(value, maximum) > 0)
                return maximum;
            return value;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            Spin(true);
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            Spin(false);
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            return ((UpDownBase<T>)d).Clamp((T)baseValue);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            upDown.UpdateText();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        // Border > DockPanel: a column of two repeat buttons on the right, the text box filling
        // the rest.
        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            textBox.SetValue(BackgroundProperty, Brushes.Transparent);
            textBox.SetValue(BorderThicknessProperty, new Thickness(0));
            textBox.SetValue(ForegroundProperty, new TemplateBindingExtension(ForegroundProperty));
            textBox.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Right);
            textBox.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Center);

            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(CreateButton("PART_IncreaseButton", "\u25B2"));
            buttons.AppendChild(CreateButton("PART_DecreaseButton", "\u25BC"));

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(buttons);
            panel.AppendChild(textBox);

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(panel);

            ControlTemplate template = new ControlTemplate(typeof(UpDownBase<T>)) { VisualTree = border };
            template.Seal();
            return template;
        }

        private static FrameworkElementFactory CreateButton(string name, string glyph)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(ContentControl.ContentProperty, glyph);
            button.SetValue(FontSizeProperty, 7.0);
            button.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(FocusableProperty, false);
            return button;
        }
    }
}
