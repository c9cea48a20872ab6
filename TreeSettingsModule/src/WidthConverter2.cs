/*
 * One-way binding converter that makes a width 100 smaller. For example, 300 becomes 200.
 */
using System;
using System.Windows.Data;

namespace TreeSettingsModule
{
    public class WidthConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws.
            return (double)value - 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            // Returns null, so the binding gets nothing back from the target.
            return null;
        }
    }
}
