using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using ConfigurationStudio.Controls;
using static ConfigurationStudio.Model.DatabaseModel;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// Converter to set base
    /// </summary>
    public class RadixTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Written by every Convert call and read by ConvertBack, so an edit is parsed with
        /// whatever radix and type the last Convert saw; sharing one instance across several
        /// bindings mixes these up.
        /// </summary>
        int _currentRadix = 0; //current radix
        DataTypes _curDataType; //Pass back vales in this format

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the System.Windows.Data.MultiBinding produces.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values = [value, int radix, data type]
            object retValue = null;
            if (values != null && values.Count() == (int)ConverterParameters.LAST &&
                values[(int)ConverterParameters.VALUE] != DependencyProperty.UnsetValue &&
                values[(int)ConverterParameters.RADIX] != DependencyProperty.UnsetValue &&
                values[(int)ConverterParameters.DATATYPE] != DependencyProperty.UnsetValue)
            {
                try
                {
                    // A radix value of 1 selects hexadecimal; any other value shows the source
                    // value's own ToString text.
                    _currentRadix = SafeConvert.ToInt32(values[(int)ConverterParameters.RADIX]);
                    _curDataType = (DataTypes)values[(int)ConverterParameters.DATATYPE];
                    if (_currentRadix == 1) //hex
                    {
                        switch(_curDataType)
                        {
                            case DataTypes.UInt8:
                                // Hex width follows the type size, two digits per byte: 200 as
                                // UInt8 gives "C8", 200 as UInt16 gives "00C8".
                                retValue = String.Format("{0:X2}", SafeConvert.ToByte(values[(int)ConverterParameters.VALUE]));
                                break;
                            case DataTypes.Int8:
                                // Signed values print their two's-complement bits, so -1 as Int8
                                // gives "FF" and as Int16 gives "FFFF".
                                retValue = String.Format("{0:X2}", SafeConvert.ToSByte(values[(int)ConverterParameters.VALUE]));
                                break;
                            case DataTypes.UInt16:
                                retValue = String.Format("{0:X4}", SafeConvert.ToUInt16(values[(int)ConverterParameters.VALUE]));
                                break;
                            case DataTypes.Int16:
                                retValue = String.Format("{0:X4}", SafeConvert.ToInt16(values[(int)ConverterParameters.VALUE]));
                                break;
                            case DataTypes.UInt32:
                                retValue = String.Format("{0:X8}", SafeConvert.ToUInt32(values[(int)ConverterParameters.VALUE]));
                                break;
                            case DataTypes.Int32:
                                retValue = String.Format("{0:X8}", SafeConvert.ToInt32(values[(int)ConverterParameters.VALUE]));
                                break;
                            case DataTypes.Float:
                                // Shows the float's raw bit pattern rather than its numeric value.
                                byte []float4bytes = BitConverter.GetBytes(SafeConvert.ToSingle(values[(int)ConverterParameters.VALUE]));
                                if (BitConverter.IsLittleEndian)
                                    float4bytes.Reverse();
                                retValue = String.Format("{0:X8}", BitConverter.ToUInt32(float4bytes, 0));
                                break;
                            default:
                                // Any other data type gets hex with no fixed width, widened to 64
                                // bits first.
                                retValue = String.Format("{0:X}", SafeConvert.ToInt64(values[(int)ConverterParameters.VALUE]));
                                break;
                        }
                    }      
                    else
                        retValue = values[(int)ConverterParameters.VALUE].ToString();
                }
                catch
                {
                    // A value that cannot be converted yields null, so the target shows the null
                    // value instead of throwing into the binding engine.
                    retValue = null;
                }
            }
            return retValue;
        }
        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An array of values that have been converted from the target value back to the source values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // All three slots are returned; slots never assigned stay null. Text that fails to
            // parse gives null instead, a failed conversion, so the edit is rejected.
            object []ret = new object[(int)ConverterParameters.LAST];
            if (value != null && targetTypes != null && targetTypes.Count() == (int)ConverterParameters.LAST)
            {
                try
                {
                    // Parsing uses the type and radix cached by the last Convert, not the target
                    // types passed in.
                    switch (_curDataType)
                    {
                        case DataTypes.UInt8:
                            // Hex text is parsed without a prefix at the width of the type, so
                            // "FF" as UInt8 gives 255.
                            ret[(int)ConverterParameters.VALUE] = SafeConvert.ToByte((value as String), ((_currentRadix == 1) ? 16 : 10));
                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.UInt8;
                            break;
                        case DataTypes.Int8:
                            ret[(int)ConverterParameters.VALUE] = SafeConvert.ToSByte((value as String), ((_currentRadix == 1) ? 16 : 10));
                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.Int8;
                            break;
                        case DataTypes.UInt16:
                            ret[(int)ConverterParameters.VALUE] = SafeConvert.ToUInt16((value as String), ((_currentRadix == 1) ? 16 : 10));
                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.UInt16;
                            break;
                        case DataTypes.Int16:
                            ret[(int)ConverterParameters.VALUE] = SafeConvert.ToInt16((value as String), ((_currentRadix == 1) ? 16 : 10));
                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.Int16;
                            break;
                        case DataTypes.UInt32:
                            ret[(int)ConverterParameters.VALUE] = SafeConvert.ToUInt32((value as String), ((_currentRadix == 1) ? 16 : 10));
                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.UInt32;
                            break;
                        case DataTypes.Int32:
                            ret[(int)ConverterParameters.VALUE] = SafeConvert.ToInt32((value as String), ((_currentRadix == 1) ? 16 : 10));
                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.Int32;
                            break;
                        case DataTypes.Float:
                            if (_currentRadix == 1) //hex
                            {
                                // Hex text for a float is read as its 32-bit pattern, the reverse
                                // of the hex display in Convert.
                                byte[] byte4bytes = BitConverter.GetBytes(SafeConvert.ToUInt32((value as String), ((_currentRadix == 1) ? 16 : 10)));
                                if (BitConverter.IsLittleEndian)
                                    byte4bytes.Reverse();
                                ret[(int)ConverterParameters.VALUE] = BitConverter.ToSingle(byte4bytes, 0);
                            }
                            else
                                ret[(int)ConverterParameters.VALUE] = SafeConvert.ToSingle((value as String));

                            ret[(int)ConverterParameters.RADIX] = _currentRadix;
                            ret[(int)ConverterParameters.DATATYPE] = DataTypes.Float;
                            break;
                        // Data types without a case return an array of nulls.
                        default:
                            break;
                    }
                }
                catch 
                {
                    ret = null;
                }
            }
            return ret;
        }

        #endregion
    }
}
