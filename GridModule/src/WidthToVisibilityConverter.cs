/*
 * Maps a double to Visible above 50 and to Collapsed otherwise: 250 gives Visible, 30 gives
 * Collapsed. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GridModule
{
  public class WidthToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value > 50 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
