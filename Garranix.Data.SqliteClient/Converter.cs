/*
 * Static helpers that turn raw column values into typed values. Int16 and Int32 take two paths: a
 * value already of the target type is cast straight through Misc.IsNull, and any other type is
 * turned to its string and parsed. For example, a boxed 5L becomes "5" and then 5. Most other
 * conversions hand the value to Misc.IsDbNull with a fallback for the type: zero for numbers,
 * default for DateTime and Guid, and null for String and byte[].
 */
using System;
using Garranix.Data.Util;

namespace Garranix.Data.SqliteClient
{
    public class Converter
    {
        public static Int16 ToInt16(object value)
        {
            if (value.GetType() != typeof(Int16))
                return Int16.Parse(Misc.IsNull(value,"0").ToString());
            else
                return (Int16)Misc.IsNull(value, (Int16)0);
        }

        public static Int32 ToInt32(object value)
        {
            if (value.GetType() != typeof(int))
                return Int32.Parse(Misc.IsNull(value, "0").ToString());
            else
                return (Int32)Misc.IsNull(value, 0);
        }

        public static Int64 ToInt64(object value)
        {
            return Misc.IsDbNull<Int64>(value, 0L);
        }

        public static Single ToSingle(object value)
        {
            return Misc.IsDbNull<Single>(value, 0f);
        }

        /// <summary>
        /// Only a value whose string form is exactly "1" counts as true. Null, "true", "0" and 2
        /// all give false.
        /// </summary>
        public static Boolean ToBoolean(object value)
        {
            if (value == null)
                return false;
            else
                if (value.ToString()=="1")
                    return true;
            else
                return false;
        }

        /// <summary>
        /// The fallback here is null, not an empty string, so callers must handle null.
        /// </summary>
        public static String ToString(object value)
        {
            return Misc.IsDbNull<String>(value, null);
        }

        public static DateTime ToDateTime(object value)
        {
            return Misc.IsDbNull<DateTime>(value, default(DateTime));
        }

        public static decimal ToDecimal(object value)
        {
            return Misc.IsDbNull<decimal>(value, new decimal());
        }

        public static double ToDouble(object value)
        {
            return Misc.IsDbNull<double>(value, 0d);
        }

        public static Guid ToGuid(object value)
        {
            return Misc.IsDbNull<Guid>(value, default(Guid));
        }

        public static byte ToByte(object value)
        {
            return Misc.IsDbNull<byte>(value, (byte)0);
        }

        public static byte[] ToBytes(object value)
        {
            return Misc.IsDbNull<byte[]>(value, null);
        }
    }
}
