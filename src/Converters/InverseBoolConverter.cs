using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyreRo.Converters
{
    /// <summary>
    /// This converter will be used to make Visibilty properties mutually exclusive (Hide one when the other one is visible)
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not a bool, including null, throws rather than returning a fallback.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }
            return !(bool)value;
        }

        // This Converter only works in 1 way.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
