/*
 * Supplies an AvalonDock theme whose resource dictionary is given by the relative URI
 * "Theme.xaml".
 */
using System;
using Xceed.Wpf.AvalonDock.Themes;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class CustomMetroTheme : Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri(
                "Theme.xaml",
                UriKind.Relative);
        }
    }
}
