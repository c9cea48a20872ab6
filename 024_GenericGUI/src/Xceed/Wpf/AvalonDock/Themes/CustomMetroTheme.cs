/*
 * Defines an AvalonDock theme whose resources come from the relative URI "Theme.xaml".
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
