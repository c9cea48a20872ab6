/*
 * Converts a numeric plot value into a time-of-day label, using the DateTime that streaming stored
 * for that sample index. The map is static and shared, and it is locked on every read. Conversion
 * works in one direction only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace ScopeModule
{
    public class TimestampConverter : IValueConverter
    {
        public static Dictionary<int, DateTime> seriesTimeMaps = new Dictionary<int,DateTime>(); 

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is rounded to the nearest index before the lookup. For example, 41.6
            // becomes 42, and Math.Round's default rounding turns 2.5 into 2. An index that is not
            // in the map makes the indexer throw KeyNotFoundException.
            int idx = System.Convert.ToInt32(Math.Round(System.Convert.ToDouble(value)));
            DateTime val;
            // The streaming thread adds to the map while the UI reads it.
            lock (seriesTimeMaps)
            {
                val = seriesTimeMaps[idx];
            }
            // Formats the time as hours, minutes, seconds and milliseconds, for example
            // 14:05:09.123.
            return string.Format("{0:HH:mm:ss.fff}", val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
