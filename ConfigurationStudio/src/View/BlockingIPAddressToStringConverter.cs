using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Net;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// Converts the target IP Address to the output in the correct IP string format, in a lossless manner
    /// Instead of an IPAddress, the property will be of type string to bind
    /// </summary>
    public class BlockingIPAddressToStringConverter : IValueConverter
    {
        // Cache the last time the value was properly converted to/from a string so that an invalid one
        // can be easily replaced with it.
        // Also, leniently accepts IP4 and IP6 addresses to keyboard entry
        string lastTextValue;

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not IPAddress, including null, leave the cache unchanged, so the
            // last good text keeps showing.
            IPAddress ip = value as IPAddress;

            if (ip != null)
            {
                lastTextValue = ip.ToString(); 
            }

            // Null until a valid address has been converted once.
            return lastTextValue;
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IPAddress ip;
            // TryParse accepts both IPv4 and IPv6 forms.
            if (IPAddress.TryParse(value as string, out ip))
            {
                // Only text that parses is cached, so the next Convert replaces an invalid entry
                // with the last good text.
                lastTextValue = value as string;
                return ip;
            }

            // Invalid or empty text is blocked: the source property keeps its last valid address.
            return Binding.DoNothing;
        }
    }
}
