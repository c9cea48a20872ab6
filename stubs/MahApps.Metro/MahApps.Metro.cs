// Stand-in for MahApps.Metro, which NuGet does not serve here. Only the members that the program
// calls, written from its callers.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>
        /// The first descendant of parent, depth first, that is a T and, where childName is given,
        /// carries that name; null if there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return found;
                T inner = FindChild<T>(child, childName);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>Anchor of a namespace that files import; no member is used.</summary>
    public class DialogCoordinator
    {
    }
}
