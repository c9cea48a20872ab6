/*
 * One-way WPF binding converter that turns a path string into that file's last write time, given
 * in local time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace AlvoLio
{
    public class FilePathToLastWriteTimeConverter : IValueConverter
    {
        /// <summary>
        /// Returns null for values that are not strings, for paths that do not exist when called,
        /// and when reading the time throws. File.Exists also returns false for null or malformed
        /// paths, so those also give null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string filePath && File.Exists(filePath))
            {
                try
                {
                    return File.GetLastWriteTime(filePath);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back from date to file path doesn't make sense in this context
            throw new NotImplementedException();
        }
    }
}
