/*
 * Maps raw column values to nullable types by passing each value, with null as the fallback, to
 * Misc.IsDbNull under the matching Nullable type argument. No method parses text or looks at the
 * value itself, so any conversion is left to Misc. String and byte array are reference types, so
 * they take null as the fallback without a Nullable wrapper.
 */
using System;
using Garranix.Data.Util;

namespace Garranix.Data.SqliteClient
{
    /// <summary>
    /// Nullable counterpart of Converter: a database null becomes a C# null instead of a zero or
    /// default value.
    /// </summary>
    public class DbNullConverter
    {
        /// <summary>
        /// Unlike Converter.ToInt16, nothing is parsed from text, so a value boxed as another
        /// integer type depends on Misc.IsDbNull to handle it.
        /// </summary>
        public static System.Nullable<Int16> ToInt16(object value)
        {
            return Misc.IsDbNull<System.Nullable<Int16>>(value, null);
        }

        public static System.Nullable<Int32> ToInt32(object value)
        {
            return Misc.IsDbNull<System.Nullable<Int32>>(value, null);
        }

        public static System.Nullable<Int64> ToInt64(object value)
        {
            return Misc.IsDbNull<System.Nullable<Int64>>(value, null);
        }

        public static System.Nullable<Single> ToSingle(object value)
        {
            return Misc.IsDbNull<System.Nullable<Single>>(value, null);
        }

        /// <summary>
        /// Unlike Converter.ToBoolean, there is no check for the text "1"; the value goes straight
        /// to Misc.IsDbNull.
        /// </summary>
        public static System.Nullable<Boolean> ToBoolean(object value)
        {
            return Misc.IsDbNull<System.Nullable<Boolean>>(value, null);
        }

        /// <summary>
        /// This is the same call as Converter.ToString, so both classes give the same string
        /// result.
        /// </summary>
        public static String ToString(object value)
        {
            return Misc.IsDbNull<String>(value, null);
        }

        public static System.Nullable<DateTime> ToDateTime(object value)
        {
            return Misc.IsDbNull<System.Nullable<DateTime>>(value, null);
        }

        public static System.Nullable<decimal> ToDecimal(object value)
        {
            return Misc.IsDbNull<System.Nullable<decimal>>(value, null);
        }

        public static System.Nullable<double> ToDouble(object value)
        {
            return Misc.IsDbNull<System.Nullable<double>>(value, null);
        }

        public static System.Nullable<Guid> ToGuid(object value)
        {
            return Misc.IsDbNull<System.Nullable<Guid>>(value, null);
        }

        public static System.Nullable<byte> ToByte(object value)
        {
            return Misc.IsDbNull<System.Nullable<byte>>(value, null);
        }

        /// <summary>
        /// Null stays null; an empty blob and a missing blob are told apart.
        /// </summary>
        public static Byte[] ToBytes(object value)
        {
            return Misc.IsDbNull<Byte[]>(value, null);
        }
    }
}
