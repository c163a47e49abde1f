/*
 * WPF binding converter between a Color and a SolidColorBrush, used for line colours. Both
 * directions catch any failure, log it with LOG.Write and fall back to black.
 */
using Torrozo.Core.RT.Log;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Torrozo.Smart.UI.Converters
{
    public class LineColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing demands a boxed Color. Any other value, including null, throws, and the
                // result becomes Brushes.Black.
                var color = (Color)value;
                return new SolidColorBrush(color);
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var br = (SolidColorBrush)value;
                // The brush's string form is its colour in hex, such as "#FFFF0000".
                // ColorConverter parses that back into a boxed Color.
                return ColorConverter.ConvertFromString(br.ToString());
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            return Colors.Black;
        }
    }

}
