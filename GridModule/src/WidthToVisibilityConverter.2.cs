/*
 * Converts a double width into a visibility: above 50 gives Visible, 50 or less gives Collapsed;
 * only this direction is supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace GridModule
{
    public class WidthToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double, so 30 gives Collapsed and 250 gives Visible.
            return ((double)value > 50) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
