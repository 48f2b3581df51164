using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// Gives a cell of the object details table: the value under the heading passed as parameter
    /// among a row's details, which need not be in heading order.
    /// </summary>
    public class ObjectDetailsValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<KeyValuePair<string, string>> details = value as List<KeyValuePair<string, string>>;

            return details != null ? details.Find(detail => detail.Key == parameter as string).Value : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
