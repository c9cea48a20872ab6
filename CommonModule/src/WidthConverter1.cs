/*
 * WPF value converter that narrows a bound width by a fixed 65, one way only.
 */
using System;
using System.Windows.Data;

namespace CommonModule
{
  public  class WidthConverter1:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization. CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws; 200 becomes 135.
            return (double)value - 65;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
