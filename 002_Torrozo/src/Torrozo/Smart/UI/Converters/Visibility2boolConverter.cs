/*
 * Converts between Visibility and bool for two-way bindings. Visible maps to true, and true maps
 * back to Visible. If the input is of the wrong type, the failure is logged and each direction
 * falls back to its "shown" value.
 */
using Torrozo.Core.RT.Log;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torrozo.Smart.UI.Converters
{
    public class Visibility2boolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var v = (System.Windows.Visibility)value;
                // Both Hidden and Collapsed map to false.
                if (v == System.Windows.Visibility.Visible)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            // A value that isn't a Visibility, null included, yields true after logging.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var v = (bool)value;
                // false maps to Hidden rather than Collapsed, so the element keeps its layout
                // space. A non-bool input yields Visible.
                if (v)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            return System.Windows.Visibility.Visible;
        }
    }

}
