// Stand-in for the Xceed Extended WPF Toolkit (Extended.Wpf.Toolkit), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A drop-down of standard colours with a swatch and a name each. A SelectedColor outside the
    /// list is added to it under its #AARRGGBB text.
    /// </summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>),
            typeof(ColorPicker));

        /// <summary>
        /// The toolkit's real ColorPicker offers a larger palette along with recent colours and an
        /// advanced colour canvas. This stub offers only these thirteen named colours in a plain
        /// ComboBox, plus any outside colour that SelectedColor has added to the list.
        /// </summary>
        private static readonly string[] StandardColorNames =
        {
            "Black", "Gray", "White", "Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Purple",
            "Magenta", "Pink", "Brown",
        };

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        private ComboBox comboBox;
        private bool updatingSelection;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            // A current value, not a local one, so that a style can still replace the template.
            SetCurrentValue(TemplateProperty, DefaultTemplate);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (comboBox != null)
                comboBox.SelectionChanged -= ComboBox_SelectionChanged;

            comboBox = GetTemplateChild("PART_ColorList") as ComboBox;
            if (comboBox == null)
                return;
            comboBox.Items.Clear();
            foreach (string name in StandardColorNames)
                comboBox.Items.Add(new ColorItem((Color)ColorConverter.ConvertFromString(name), name));
            ShowSelectedColor();
            comboBox.SelectionChanged += ComboBox_SelectionChanged;
        }

        private void ShowSelectedColor()
        {
            if (comboBox == null)
                return;
            Color? color = SelectedColor;
            ColorItem match = null;
            if (color.HasValue)
            {
                foreach (ColorItem item in comboBox.Items)
                {
                    if (item.Color == color.Value)
                    {
                        match = item;
                        break;
                    }
                }
                if (match == null)
                {
                    match = new ColorItem(color.Value, color.Value.ToString());
                    comboBox.Items.Add(match);
                }
            }
            updatingSelection = true;
            comboBox.SelectedItem = match;
            updatingSelection = false;
        }

        // Handled, so that the inner list's selection does not bubble into the parents' handlers.
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            ColorItem item = comboBox.SelectedItem as ColorItem;
            if (!updatingSelection && item != null)
                SetCurrentValue(SelectedColorProperty, item.Color);
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.ShowSelectedColor();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>(
                (Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        // A ComboBox whose items show a 14x14 swatch followed by the colour's name.
        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(WidthProperty, 14.0);
            swatch.SetValue(HeightProperty, 14.0);
            swatch.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            swatch.SetBinding(Border.BackgroundProperty, new Binding(nameof(ColorItem.Brush)));

            FrameworkElementFactory name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(ColorItem.Name)));

            FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            row.AppendChild(swatch);
            row.AppendChild(name);
            DataTemplate itemTemplate = new DataTemplate { VisualTree = row };
            itemTemplate.Seal();

            FrameworkElementFactory comboBox = new FrameworkElementFactory(typeof(ComboBox), "PART_ColorList");
            comboBox.SetValue(ItemsControl.ItemTemplateProperty, itemTemplate);

            ControlTemplate template = new ControlTemplate(typeof(ColorPicker)) { VisualTree = comboBox };
            template.Seal();
            return template;
        }
    }

    /// <summary>One entry of the ColorPicker's list.</summary>
    internal sealed class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            Brush = brush;
        }

        public Color Color { get; }

        public string Name { get; }

        public Brush Brush { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
