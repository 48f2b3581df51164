using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// Edits a number setting as text. The text goes back as the type of the value last shown
    /// (a long until one is shown), so the setting keeps its type; text that is no number of that
    /// type is refused and marks the box invalid. One instance per binding, since it keeps the type.
    /// </summary>
    public class NumberTextConverter : IValueConverter
    {
        Type _valueType = typeof(long);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                _valueType = value.GetType();
            }

            return value != null ? System.Convert.ToString(value, culture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return System.Convert.ChangeType(value, _valueType, culture);
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
