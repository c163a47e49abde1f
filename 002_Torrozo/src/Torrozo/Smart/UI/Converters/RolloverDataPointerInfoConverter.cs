/*
 * Multi-binding converter that builds the rollover label for a chart data point from a timestamp
 * and a value. Conversion is one-way only.
 */
using System;
using System.Windows.Data;
using Torrozo.Core.RT.Log;

namespace Torrozo.Smart.UI.Converters
{
    public class RolloverDataPointerInfoConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // values[0] must be a boxed DateTime and values[1] a boxed double. A wrong type or
                // a short array is logged, and the label is "".
                var x = (DateTime)values[0];
                var y = (double)values[1];

                // The output is the bracketed timestamp, three spaces, then the value. The value
                // is formatted with the current thread culture, not with the culture argument.
                return string.Format("【{0}】   {1}", x.ToString("yyyy/MM/dd HH:mm:ss"), y);
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning null makes any binding that tries to convert back get no values.
            return null;
        }
    }
}
