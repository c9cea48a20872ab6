// Stand-in for the Xceed Extended WPF Toolkit (Extended.Wpf.Toolkit), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The toolkit's message box, shown here as the standard WPF message box.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
