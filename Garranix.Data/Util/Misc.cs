using System;
using System.Globalization;

namespace Garranix.Data.Util
{
    public static class Misc
    {
        /// <summary>
        /// The fallback for null or DBNull, else the value.
        /// </summary>
        public static object IsNull(object value, object fallback)
        {
            return value == null || value is DBNull ? fallback : value;
        }

        /// <summary>
        /// The fallback for null or DBNull, else the value converted to T (or to T's underlying
        /// type when T is Nullable).
        /// </summary>
        public static T IsDbNull<T>(object value, object fallback)
        {
            if (value == null || value is DBNull)
                return (T)fallback;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return (T)value;
        }

        /// <summary>
        /// True for the types that System.Convert turns a column value into: Boolean, Byte, Int16,
        /// Int32, Int64, Single, Double and Decimal.
        /// </summary>
        public static bool IsNumericType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
