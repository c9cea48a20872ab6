// Stand-in for the Xceed Extended WPF Toolkit (Extended.Wpf.Toolkit), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Holds the object being inspected and the property item chosen in it. It has no look of its
    /// own: the program's style supplies the template, which shows SelectedPropertyItem's
    /// DisplayName, Value and Description.
    /// </summary>
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new FrameworkPropertyMetadata(null, OnSelectedObjectChanged));

        public static readonly DependencyProperty SelectedPropertyItemProperty = DependencyProperty.Register(
            nameof(SelectedPropertyItem), typeof(object), typeof(PropertyGrid), new FrameworkPropertyMetadata(null));

        static PropertyGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public object SelectedPropertyItem
        {
            get { return GetValue(SelectedPropertyItemProperty); }
            set { SetValue(SelectedPropertyItemProperty, value); }
        }

        // An item chosen in the old object does not belong to the new one.
        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetCurrentValue(SelectedPropertyItemProperty, null);
        }
    }
}
