// Stand-in for Xceed AvalonDock, which NuGet does not serve here. Only the members that the program
// calls, written from its callers.
using System;
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Themes
{
    /// <summary>
    /// A look for a DockingManager: a resource dictionary that the manager merges into its resources.
    /// </summary>
    public abstract class Theme : DependencyObject
    {
        /// <summary>
        /// Where the theme's resource dictionary lives.
        /// </summary>
        public abstract Uri GetResourceUri();
    }
}
