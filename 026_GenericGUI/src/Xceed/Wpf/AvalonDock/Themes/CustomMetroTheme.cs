/*
 * Supplies a docking theme whose resources load from relative "Theme.xaml".
 */
using System;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class CustomMetroTheme : Xceed.Wpf.AvalonDock.Themes.Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("Theme.xaml", UriKind.Relative);
        }

    }
}
