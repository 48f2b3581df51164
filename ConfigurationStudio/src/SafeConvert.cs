/*
 * Converts objects or strings to primitive values without throwing on bad input. Each numeric,
 * boolean and char conversion uses the type's TryParse and returns the zero value (false, '\0', 0)
 * when the input is null, malformed or out of range. The only exception is the float and double
 * shortcut for values that already have that type. Object overloads turn the value into text
 * first, so a boxed number of another type is parsed again rather than cast: a boxed 3.7 passed to
 * ToInt32 gives 0, not 3. The first group parses with the current culture's default styles; the
 * second group fixes CultureInfo.InvariantCulture and explicit NumberStyles. Overloads that take
 * fromBase accept only 10 or 16.
 */
using System;
using System.Globalization;

namespace ConfigurationStudio
{
    /// <summary>
    /// Does safe conversions to common value types
    /// </summary>
    public static class SafeConvert
    {

        #region Locale-sensitive methods


        /// <summary>
        /// Converts to bool (return false if failed)
        /// </summary>
        public static bool ToBoolean(object obj)
        {

            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace, so anything else, including "1" and "yes", gives false, as does null.
            bool ret;
            if (obj == null || !bool.TryParse(obj.ToString(), out ret))
                ret = false;
            return ret;
        }

        /// <summary>
        /// Converts to Char (return '\0' if failed)
        /// </summary>
        public static char ToChar(object obj)
        {
            char ret;
            // char.TryParse succeeds only for text that is exactly one character long, so "ab" or
            // an empty string returns '\0'; a boxed char goes through its own ToString.
            if (obj == null || !char.TryParse(obj.ToString(), out ret))
                ret = '\0';
            return ret;
        }

        /// <summary>
        /// Converts to SByte (return 0 if failed)
        /// </summary>
        public static sbyte ToSByte(object obj)
        {
            sbyte ret;
            // The range is −128 to 127, so "200" overflows and gives 0. The default integer styles
            // allow a leading sign and surrounding whitespace, but no decimal point or thousands
            // separator.
            if (obj == null || !sbyte.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static sbyte ToSByte(string value, int fromBase)
        {
            sbyte ret = 0;
            // The base is checked before the value, so an unsupported base such as 8 throws
            // ArgumentException even when value is null, while a null value with base 10 or 16
            // simply gives 0.
            switch (fromBase)
            {
                case 10:
                    // Base 10 uses the plain TryParse, so it follows the current culture's default
                    // integer styles just like ToSByte(object).
                    if (value == null || !sbyte.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // HexNumber accepts bare hex digits with no sign and no "0x" prefix, and reads
                    // the bits as two's complement, so "FF" gives −1, "80" gives −128 and "7F"
                    // gives 127.
                    if (value == null || !sbyte.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    // Every fromBase overload throws this same exception and message.
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Byte (return 0 if failed)
        /// </summary>
        public static byte ToByte(object obj)
        {
            byte ret;
            // The range is 0 to 255, so "256" and "-1" both fail and return 0, which cannot be
            // told apart from a real "0".
            if (obj == null || !byte.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static byte ToByte(string value, int fromBase)
        {
            byte ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !byte.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // A byte holds at most two significant hex digits: "FF" gives 255, while "100"
                    // (256) overflows and returns 0.
                    if (value == null || !byte.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Short (return 0 if failed)
        /// </summary>
        public static short ToInt16(object obj)
        {
            short ret;
            // The short range is −32768 to 32767, so a boxed int 40000 becomes "40000" and returns
            // 0 instead of wrapping around.
            if (obj == null || !short.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static short ToInt16(string value, int fromBase)
        {
            short ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !short.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Four hex digits fill 16 bits, so "FFFF" gives −1 and "8000" gives −32768.
                    if (value == null || !short.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to UShort (return 0 if failed)
        /// </summary>
        public static ushort ToUInt16(object obj)
        {
            ushort ret;
            // Negative text such as "-5" is outside 0–65535 and returns 0.
            if (obj == null || !ushort.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static ushort ToUInt16(string value, int fromBase)
        {
            ushort ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !ushort.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // "FFFF" gives 65535, while a fifth significant digit, as in "10000",
                    // overflows to 0.
                    if (value == null || !ushort.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Int32 (return 0 if failed)
        /// </summary>
        public static int ToInt32(object obj)
        {
            int ret;
            // A boxed long or a fractional number is parsed again from its text, so 5000000000L
            // and 3.7 both return 0 here; no truncation or rounding takes place.
            if (obj == null || !int.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static int ToInt32(string value, int fromBase)
        {
            // The starting 0 only satisfies definite assignment, because TryParse always assigns
            // ret and the failure branch resets it.
            int ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !int.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Eight hex digits fill 32 bits: "FFFFFFFF" gives −1 and "7FFFFFFF" gives
                    // int.MaxValue.
                    if (value == null || !int.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to UInt32 (return 0 if failed)
        /// </summary>
        public static uint ToUInt32(object obj)
        {
            uint ret;
            // uint accepts 0 to 4294967295, so "4294967296" and "-1" return 0.
            if (obj == null || !uint.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static uint ToUInt32(string value, int fromBase)
        {
            uint ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !uint.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // "FFFFFFFF" gives 4294967295 here rather than the −1 of the signed overload.
                    if (value == null || !uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Long (return 0 if failed)
        /// </summary>
        public static long ToInt64(object obj)
        {
            long ret;
            // This covers the full signed 64-bit range, but text with a decimal point, such as
            // "10.0", still fails and gives 0.
            if (obj == null || !long.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static long ToInt64(string value, int fromBase)
        {
            long ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !long.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Sixteen hex digits fill 64 bits, so "FFFFFFFFFFFFFFFF" gives −1.
                    if (value == null || !long.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to ULong (return 0 if failed)
        /// </summary>
        public static ulong ToUInt64(object obj)
        {
            ulong ret;
            // The upper bound is 18446744073709551615, and one more than that overflows to 0.
            if (obj == null || !ulong.TryParse(obj.ToString(), out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Specialized conversion method
        /// Used mainly when reading binary files
        /// </summary>
        public static ulong ToUInt64(string value, int fromBase)
        {
            ulong ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !ulong.TryParse(value, out ret))
                        ret = 0;
                    break;
                case 16:
                    // These are the same digits as in the long case, but read as unsigned, so
                    // "FFFFFFFFFFFFFFFF" gives ulong.MaxValue.
                    if (value == null || !ulong.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Float (return 0 if failed)
        /// </summary>
        public static float ToSingle(object obj)
        {
            float ret;
            // A boxed float is returned unchanged, which skips the text round trip and any culture
            // effect. Other types, including a boxed double, go through ToString and the current
            // culture.
            if (obj is float)
            {
                ret = (float)obj;
            }
            else
            {
                // The default float styles allow a sign, a decimal point, an exponent and
                // thousands separators as the current culture defines them, so "1.5e3" gives 1500
                // in a culture that uses "." for decimals.
                if (obj == null || !float.TryParse(obj.ToString(), out ret))
                    ret = (float)0.0;
            }
            return ret;
        }

        /// <summary>
        /// Converts to Double (return 0 if failed)
        /// </summary>
        public static double ToDouble(object obj)
        {
            double ret;
            // This uses the same shortcut as ToSingle, so a boxed double keeps its exact value,
            // including NaN and infinities, without parsing.
            if (obj is double)
            {
                ret = (double)obj;
            }
            else
            {
                // Culture matters here: "1,5" gives 1.5 where the comma is the decimal separator,
                // but 15 where it is a thousands separator.
                if (obj == null || !double.TryParse(obj.ToString(), out ret))
                    ret = 0.0;
            }
            return ret;
        }

        /// <summary>
        /// Converts to Decimal (return 0 if failed)
        /// </summary>
        public static decimal ToDecimal(object obj)
        {
            decimal ret;
            // Decimal has no shortcut for boxed decimals, and the default decimal styles reject
            // exponents, so "1e3" gives 0.
            if (obj == null || !decimal.TryParse(obj.ToString(), out ret))
                ret = (decimal)0.0;
            return ret;
        }

        /// <summary>
        /// Converts to string (return null if failed)
        /// </summary>
        public static string ToString(object obj)
        {
            // Only null gives null; any other object returns its own ToString, never a failure
            // value.
            return obj?.ToString();
        }

        #endregion


        #region Invariant type conversion methods


        /// <summary>
        /// Converts to Boolean (return false if failed)
        /// </summary>
        public static bool ToInvariantBoolean(object obj)
        {
            // bool.TryParse only knows the fixed words true and false, so culture has no effect
            // and the invariant form reuses ToBoolean, including its null handling.
            return SafeConvert.ToBoolean(obj);
        }

        /// <summary>
        /// Converts to Char (return '\0' if failed)
        /// </summary>
        public static char ToInvariantChar(object obj)
        {
            // A one-character check has no culture rules, so this reuses ToChar.
            return SafeConvert.ToChar(obj);
        }

        /// <summary>
        /// Converts to SByte (return 0 if failed)
        /// </summary>
        public static sbyte ToInvariantSByte(object obj)
        {
            sbyte ret;
            // NumberStyles.Integer with the invariant culture allows whitespace and a leading "-"
            // or "+". The text comes from the ToInvariantString extension rather than ToString.
            if (obj == null || !sbyte.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to SByte (return 0 if failed)
        /// </summary>
        public static sbyte ToInvariantSByte(string value, int fromBase)
        {
            sbyte ret = 0;
            switch (fromBase)
            {
                case 10:
                    // Base 10 uses the same styles and culture as the object overload, so both
                    // overloads accept and reject the same text.
                    if (value == null || !sbyte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Only the culture differs from the locale-sensitive hex overload, so "80"
                    // still gives −128.
                    if (value == null || !sbyte.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Byte (return 0 if failed)
        /// </summary>
        public static byte ToInvariantByte(object obj)
        {
            byte ret;
            // Thousands separators are not allowed, so "1,0" fails and returns 0 on every machine.
            if (obj == null || !byte.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to Byte (return 0 if failed)
        /// </summary>
        public static byte ToInvariantByte(string value, int fromBase)
        {
            byte ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Both lower- and upper-case hex digits are accepted, so "0A" and "a" both
                    // give 10.
                    if (value == null || !byte.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Short (return 0 if failed)
        /// </summary>
        public static short ToInvariantInt16(object obj)
        {
            short ret;
            // This uses the same styles as the byte version, but over the range −32768 to 32767.
            if (obj == null || !short.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to Short (return 0 if failed)
        /// </summary>
        public static short ToInvariantInt16(string value, int fromBase)
        {
            short ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // "FFFF" gives −1, just as in ToInt16(string, 16).
                    if (value == null || !short.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to UShort (return 0 if failed)
        /// </summary>
        public static ushort ToInvariantUInt16(object obj)
        {
            ushort ret;
            // A leading sign is allowed, but any nonzero negative value is out of range, so "-3"
            // gives 0.
            if (obj == null || !ushort.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to UShort (return 0 if failed)
        /// </summary>
        public static ushort ToInvariantUInt16(string value, int fromBase)
        {
            ushort ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !ushort.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // HexNumber allows surrounding whitespace, so " FF " gives 255.
                    if (value == null || !ushort.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Int32 (return 0 if failed)
        /// </summary>
        public static int ToInvariantInt32(object obj)
        {
            int ret;
            // Because parsing uses the invariant culture with Integer styles, "1.000" fails and
            // returns 0 whatever the machine's locale.
            if (obj == null || !int.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to Int32 (return 0 if failed)
        /// </summary>
        public static int ToInvariantInt32(string value, int fromBase)
        {
            int ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // "FFFFFFFF" gives −1, and a ninth significant digit overflows and gives 0.
                    if (value == null || !int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to UInt32 (return 0 if failed)
        /// </summary>
        public static uint ToInvariantUInt32(object obj)
        {
            uint ret;
            // "4294967295" is the largest text accepted.
            if (obj == null || !uint.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to UInt32 (return 0 if failed)
        /// </summary>
        public static uint ToInvariantUInt32(string value, int fromBase)
        {
            uint ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Up to eight significant hex digits are read into the full unsigned range.
                    if (value == null || !uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Int64 (return 0 if failed)
        /// </summary>
        public static long ToInvariantInt64(object obj)
        {
            long ret;
            // This covers the full signed 64-bit range, so "+42" and " 42 " both give 42.
            if (obj == null || !long.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value to Int64 (return 0 if failed)
        /// </summary>
        public static long ToInvariantInt64(string value, int fromBase)
        {
            long ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // "8000000000000000" gives long.MinValue.
                    if (value == null || !long.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to UInt64 (return 0 if failed)
        /// </summary>
        public static ulong ToInvariantUInt64(object obj)
        {
            ulong ret;
            // "18446744073709551616" overflows and returns 0.
            if (obj == null || !ulong.TryParse(obj.ToInvariantString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                ret = 0;
            return ret;
        }

        /// <summary>
        /// Converts from a non-decimal value UInt64 (return 0 if failed)
        /// </summary>
        public static ulong ToInvariantUInt64(string value, int fromBase)
        {
            ulong ret = 0;
            switch (fromBase)
            {
                case 10:
                    if (value == null || !ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                case 16:
                    // Sixteen "F" digits give ulong.MaxValue, and leading zeros do not count
                    // toward that limit.
                    if (value == null || !ulong.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret))
                        ret = 0;
                    break;
                default:
                    throw new ArgumentException("The base of the number must be 10 or 16");
            }
            return ret;
        }

        /// <summary>
        /// Converts to Float (return 0 if failed)
        /// </summary>
        public static float ToInvariantSingle(object obj)
        {
            float ret;
            // A boxed float skips parsing, as in ToSingle.
            if (obj is float)
            {
                ret = (float)obj;
            }
            else
            {
                // These flags are the usual float styles plus thousands separators, read with
                // invariant symbols, so "1,234.5" gives 1234.5 and "2E-3" gives about 0.002 on
                // every machine.
                if (obj == null || !float.TryParse(obj.ToInvariantString(), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out ret))
                    ret = 0.0f;
            }
            return ret;
        }

        /// <summary>
        /// Converts to Double (return 0 if failed)
        /// </summary>
        public static double ToInvariantDouble(object obj)
        {
            double ret;
            // A boxed double is returned as it is, while a boxed float goes through text instead.
            if (obj is double)
            {
                ret = (double)obj;
            }
            else
            {
                // With invariant symbols "." is always the decimal point, so "1,5" gives 15 here
                // and never 1.5.
                if (obj == null || !double.TryParse(obj.ToInvariantString(), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out ret))
                    ret = 0.0;
            }
            return ret;
        }

        /// <summary>
        /// Converts to Decimal (return 0 if failed)
        /// </summary>
        public static decimal ToInvariantDecimal(object obj)
        {
            decimal ret;
            // NumberStyles.Number allows a sign at either end, a decimal point and thousands
            // separators, but no exponent, so "12.5-" gives −12.5 and "1e3" gives 0.
            if (obj == null || !decimal.TryParse(obj.ToInvariantString(), NumberStyles.Number, CultureInfo.InvariantCulture, out ret))
                ret = 0.0m;
            return ret;
        }

        /// <summary>
        /// Converts to string (return null if failed)
        /// </summary>
        public static string ToInvariantString(object obj)
        {
            // null stays null; any other object is formatted by the ToInvariantString extension
            // method, not by the overloads in SafeConvert.
            return obj?.ToInvariantString();
        }

        #endregion

    }
}
