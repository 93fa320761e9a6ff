// Stand-in for Valribex.Utilities.DataAccess.Core's conversion extensions, with only the members
// the project calls.
using System;
using System.ComponentModel;

namespace Valribex.Utilities.DataAccess.Core
{
    /// <summary>
    /// Conversions of request and database values.
    /// </summary>
    public static class ConversionExtensions
    {
        /// <summary>
        /// Converts text to T; null, empty or text that does not convert gives default(T).
        /// </summary>
        public static T ToType<T>(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return default(T);
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Converts a stored number or name to the enum T.
        /// </summary>
        public static T ToEnum<T>(this object value) where T : struct, Enum
        {
            if (value is string name)
                return Enum.Parse<T>(name, true);
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value));
        }
    }
}
