/*
 * Points AvalonDock at the relative Theme.xaml resource for its theme.
 */
using System;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class CustomMetroTheme : Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("Theme.xaml", UriKind.Relative);
        }
    }
}
