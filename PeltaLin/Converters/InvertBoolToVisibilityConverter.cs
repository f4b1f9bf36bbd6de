/*
 * One-way binding converter that negates a bool, for showing an element while a flag is false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PeltaLin.Converters
{
    public class InvertBoolToVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, System.Type targetType, Object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a bool.
            return !(bool)value;
        }
        public Object ConvertBack(Object value, System.Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
