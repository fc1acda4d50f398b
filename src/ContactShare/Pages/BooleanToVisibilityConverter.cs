/*
 * Maps a boolean binding value to a Visibility so page elements can be shown or hidden from data,
 * one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace ContactShare.Pages
{
    /// <summary>
    /// Converter used to transform a boolean, true <-> Visible, false <-> Collapsed
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts param of type boolean to corresponding controle visibility
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct unboxing cast throws NullReferenceException on a null value and
            // InvalidCastException on any non-bool value, instead of falling through to Collapsed.
            bool current = (bool)value;
            if (current == true)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
        /// <summary>
        /// Converting back is not supported, null is returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
