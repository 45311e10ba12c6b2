/*
 * Converts a boolean into a WPF GridLength for binding a row or column size: true gives a fixed
 * 36-pixel length, and anything else gives zero, which collapses the row or column.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EPaymentsBELSAZOClient.Converters
{
    [ValueConversion(typeof(bool), typeof(GridLength))]
    public class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The type check guards the unboxing cast, so null, a string or any other non-bool
            // value falls to the zero branch instead of throwing.
            if (value is bool && (bool)value)
            {
                return new GridLength(36, GridUnitType.Pixel);
            }
            else
            {
                return new GridLength(0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Unnecessary method to fulfill IValueConverter contract.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
