using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using SolbeVo;

namespace ConfigurationStudio
{
    /// <summary>
    /// Various extension methods.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Determines whether the specified objects are equal, regardless of difference in type.
        /// </summary>
        /// <param name="obj1">The first object.</param>
        /// <param name="obj2">The second object.</param>
        /// <returns></returns>
        public static bool EqualsIgnoreType(this object obj1, object obj2)
        {
            // Any exception from a converter, a conversion or an element comparison is caught and
            // reported as not equal.
            try
            {
                // Two nulls also compare as not equal, because every null path reaches the final
                // return false.
                if (obj1 != null && obj2 != null)
                {
                    var type1 = obj1.GetType();
                    var type2 = obj2.GetType();

                    // first compare types.
                    if (type1 != type2)
                    {
                        var converter1 = TypeDescriptor.GetConverter(type1);
                        var converter2 = TypeDescriptor.GetConverter(type2);
                        if (converter1 != null && converter2 != null)
                        {
                            // Conversions are tried in a fixed order, and the first one that
                            // applies wins: obj2 into type1, then obj1 into type2, then the
                            // reverse pair. Reordering them can change which side is converted and
                            // so the result.
                            if (converter1.CanConvertFrom(type2))
                            {
                                obj2 = converter1.ConvertFrom(obj2);
                                type2 = type1;
                            }
                            else if (converter1.CanConvertTo(type2))
                            {
                                obj1 = converter1.ConvertTo(obj1, type2);
                                type1 = type2;
                            }
                            else if (converter2.CanConvertFrom(type1))
                            {
                                obj1 = converter2.ConvertFrom(obj1);
                                type1 = type2;
                            }
                            else if (converter2.CanConvertTo(type1))
                            {
                                obj2 = converter2.ConvertTo(obj2, type1);
                                type2 = type1;
                            }
                            else
                            {
                                // Finally just treat them all as strings to compare
                                obj1 = converter1.ConvertToString(obj1);
                                // ConvertToString can return null. GetType then throws, and the
                                // catch turns that into false.
                                type1 = obj1.GetType();
                                obj2 = converter2.ConvertToString(obj2);
                                type2 = obj2.GetType();
                            }
                        }
                    }

                    // OK, we should now have 2 things of the same type, ready to compare...
                    if (type1.IsArray)
                    {
                        // dynamic resolves the element comparison at run time, so != uses the
                        // element type's own operator rather than reference comparison of boxed
                        // values.
                        dynamic array1 = obj1;
                        dynamic array2 = obj2;
                        if (array1 != null && array2 != null && array1.Length == array2.Length)
                        {
                            for (int index = 0; index < array1.Length; index++)
                            {
                                if (array1[index] != array2[index]) return false;
                            }
                            return true;
                        }
                        return false;
                    }

                    // After conversion, equality is decided by the converted left-hand value's
                    // Equals.
                    return obj1.Equals(obj2);
                }
            }
            catch { return false; }
            return false;
        }

        /// <summary>
        /// Converts the value of the current instance to its equivalent string representation using formatting
        /// conventions appropriate to the invariant culture.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToInvariantString(this object obj)
        {
            string str;

            // A null obj throws here; there is no null check.
            var objType = obj.GetType();
            MethodInfo toStringMethod;
            try
            {
                // GetMethod can throw when overloads are ambiguous. The method then falls back to
                // plain ToString.
                toStringMethod = objType.GetMethod("ToString", new[] { typeof(IFormatProvider) });
            }
            catch
            {
                toStringMethod = null;
            }
            if (toStringMethod != null)
            {
                str = toStringMethod.Invoke(obj, new Object[] { System.Globalization.CultureInfo.InvariantCulture }) as string;
            }
            else
            {
                str = obj.ToString();
            }
            return str;
        }

        /// <summary>
        /// Sorts a observable collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="comparer">The comparer.</param>
        public static void Sort<T>(this ObservableCollection<T> collection, IComparer<T> comparer)
        {
            if (collection != null)
            {
                // The sorted copy is applied back through Move, so bound views get move
                // notifications and keep their items instead of being reset. Positions before i
                // are already final when item i is placed.
                var newCollection = collection.ToList();
                newCollection.Sort(comparer);

                for (int i = 0; i < newCollection.Count; ++i)
                {
                    // The search starts at i, so an equal duplicate already placed before i is
                    // not matched again.
                    int oldIndex = collection.Skip(i).ToList().IndexOf(newCollection[i]);
                    if (oldIndex > 0)
                    {
                        collection.Move(i + oldIndex, i);
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the device is a bootloader.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>True, if the device is a bootloader, otherwise false.</returns>
        public static bool IsBootloader(this IccOnlineDevice device)
        {
            return device.ProductId == 0x2FF6 || device.ProductId == 0x3000;
        }

        /// <summary>
        /// Creates a character-separated string containing the address bytes for the specified device. A given
        /// character separates each byte.
        /// </summary>
        /// <param name="macAddr">The MAC address object.</param>
        /// <param name="separator">The character that separates each byte.</param>
        /// <returns>A hexadecimal string with each byte separated by the given character.</returns>
        public static string ToCharSeparatedString(this PhysicalAddress macAddr, char separator)
        {
            byte[] bytes;
            // The result is always six bytes. Shorter addresses are left-padded with zeros, for
            // example bytes AB CD with '-' give "00-00-00-00-AB-CD". Addresses longer than six
            // bytes are not copied, so they format as all zeros.
            byte[] newBytes = new byte[6];
            if (macAddr != null)
            {
                bytes = macAddr.GetAddressBytes();
                if (bytes != null && bytes.Length <= newBytes.Length)
                {
                    for (int ii = newBytes.Length - bytes.Length; ii < newBytes.Length; ii++)
                    {
                        newBytes[ii] = bytes[ii - (newBytes.Length - bytes.Length)];
                    }
                }
                return string.Join(separator.ToString(), newBytes.Select(b => b.ToString("X2")));
            }
            // A null address gives null rather than an empty string.
            return null;
        }

        /// <summary>
        /// Determines whether the specified sequences are compatible; they are if they contain the same data, 
        /// regardless of the order that the data are in.
        /// </summary>
        /// <typeparam name="TSource">Type of source</typeparam>
        /// <param name="first">The first sequence.</param>
        /// <param name="second">The second sequence.</param>
        /// <returns>true if the sequences are compatible; otherwise, false.</returns>
        public static bool SequenceCompatible<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            if (first == null && second == null) return true;
            if (first != null && second != null)
            {
                // Both sequences are enumerated several times, so they should be repeatable and
                // not too costly to enumerate.
                var firstCount = first.Count();
                var secondCount = second.Count();
                // With equal counts each item must occur as often in both, in any order.
                if (firstCount == secondCount)
                    return first.All(obj => first.Count(o => Equals(o, obj)) == second.Count(o => Equals(o, obj)));

                // First order sequences from smallest to largest
                IEnumerable<TSource> small;
                IEnumerable<TSource> large;
                if (firstCount > secondCount)
                {
                    small = second;
                    large = first;
                }
                else
                {
                    small = first;
                    large = second;
                }

                // Ensure small has no elements not contained in large (this will be slow for large amounts of data).
                foreach (var obj in small)
                {
                    if (!large.Contains(obj))
                    {
                        return false;
                    }
                }

                return true; 
            }
            return false;
        }

        /// <summary>
        /// Converts a IP address to an unsigned integer.
        /// </summary>
        /// <param name="ip">The IP address.</param>
        /// <returns>THe IP address as an unsigned integer.</returns>
        public static uint ToInteger(this IPAddress ip)
        {
            var parts = ip.GetAddressBytes();
            // Only IPv4 addresses convert. Any other address, such as IPv6, maps to 0, the same
            // value as 0.0.0.0.
            if (parts != null && parts.Length == 4)
            {
                return (uint) parts[0] << 24 | (uint) parts[1] << 16 | (uint) parts[2] << 8 | (uint) parts[3];
            }
            return 0;
        }

        /// <summary>
        /// Compares this instance to a given IP address.
        /// </summary>
        /// <param name="thisIp">This IP address.</param>
        /// <param name="ip">The IP address to compare to.</param>
        /// <returns>Indicates whether this instance is less than, equal to, or greater than the specified address.</returns>
        public static int CompareTo(this IPAddress thisIp, IPAddress ip)
        {
            return thisIp.ToInteger().CompareTo(ip == null ? 0 : ip.ToInteger());
        }

        /// <summary>
        /// Returns a new IP address that is one greater than this address.
        /// </summary>
        /// <param name="ip">The IP address.</param>
        /// <returns>The IP address incremented by one.</returns>
        public static IPAddress Increment(this IPAddress ip)
        {
            var integer = ip.ToInteger();
            integer++;

            return new IPAddress((uint)IPAddress.HostToNetworkOrder((int)integer));
        }
    }
}
