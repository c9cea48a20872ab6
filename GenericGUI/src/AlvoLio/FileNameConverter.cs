/*
 * One-way WPF binding converter that shows only the last part of a path string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace AlvoLio
{
    public class FileNameConverter : IValueConverter
    {
        /// <summary>
        /// Example: "C:\data\dev.xml" becomes "dev.xml", and a path ending in a separator becomes
        /// an empty string. Values that are not strings, including null, pass through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string path)
            {
                return Path.GetFileName(path);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("FileNameConverter is a one-way converter and cannot be used for ConvertBack.");
        }
    }
}
