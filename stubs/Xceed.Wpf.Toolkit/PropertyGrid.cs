// Stand-in for the Xceed Extended WPF Toolkit (Extended.Wpf.Toolkit), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Only the shell's unused style names it (its SelectedObject and SelectedPropertyItem); no
    /// view shows one.
    /// </summary>
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid));

        public static readonly DependencyProperty SelectedPropertyItemProperty = DependencyProperty.Register(
            nameof(SelectedPropertyItem), typeof(object), typeof(PropertyGrid));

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
    }
}
