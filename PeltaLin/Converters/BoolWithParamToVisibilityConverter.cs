/*
 * One-way Xamarin.Forms binding converter that passes a bool through only when the converter
 * parameter names the current runtime platform. Otherwise it returns false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PeltaLin.Converters
{
    public class BoolWithParamToVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, System.Type targetType, Object parameter, CultureInfo culture)
        {
            // A null or non-bool value throws here. A missing parameter throws on the next line.
            bool inputValue = (bool)value;
            String param = parameter.ToString();
            // The parameter must match exactly in lowercase. For example, on Android the parameter
            // "ios" yields false even when the value is true.
            if (Device.RuntimePlatform == Device.Android && param == "android")
            {
                return inputValue;
            }
            else
            if (Device.RuntimePlatform == Device.iOS && param == "ios")
            {
                return inputValue;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Only one-way bindings can use this converter.
        /// </summary>
        public Object ConvertBack(Object value, System.Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
