/*
 * Builds, once per entity type, a compiled delegate that turns the current row of a DbDataReader
 * into a new object. The delegate is emitted as IL. It creates the instance, then for each column
 * of the type's schema it reads reader[column name], converts the value and stores it through a
 * property setter or a field. One variant uses a parameterless constructor. The other passes a
 * session to the constructor and calls AcceptChanges once all columns are set. Built delegates are
 * kept in the static cache and handed back on later requests without emitting again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using Garranix.Data.Schema;
using Garranix.Data.SqliteClient;
using Garranix.Data.Util;

namespace Garranix.Data.MySqlClient
{
    public class Mapper : IMapper
    {
        /// <summary>
        /// Static, so the cache is shared by all Mapper instances and keyed by the entity type
        /// alone. Both factory methods store under this key and cast what they find to their own
        /// delegate type. A given type must therefore always be requested through the same one.
        /// Concurrent, since requests on several threads may build mappers at the same time.
        /// </summary>
        private static ConcurrentDictionary<Type, Delegate> m_mapperCache;

        public IProvider Provider { get; set; }

        private ConcurrentDictionary<Type, Delegate> MapperCache
        {
            get
            {
                if(m_mapperCache == null)
                {
                    // CompareExchange stores a dictionary only while the field is still null, so
                    // if two threads race here both end up using the same instance and the spare
                    // one is dropped.
                    Interlocked.CompareExchange(ref m_mapperCache, new ConcurrentDictionary<Type, Delegate>(), null);
                }
                return m_mapperCache;
            }
        }
        public Mapper(IProvider provider)
        {
            Provider = provider;
        }
        /// <summary>
        /// These are reachable only through IMapper, and each call returns the cached delegate for
        /// T, building it on first use.
        /// </summary>
        ToDataObjectDelegate<T> IMapper.GetDataObjectMappingMethod<T>()
        {
            return this.GetIDataObjectMapper<T>();
        }
        ToTDelegate<T> IMapper.GetTMappingMethod<T>()
        {
            return this.GetObjectMapper<T>();
        }
        private ToTDelegate<T> GetObjectMapper<T>()
        {
            // On a miss the IL is emitted and the delegate stored, then read back from the cache,
            // so the delegate returned is whatever the cache holds for T.
            if (!this.MapperCache.ContainsKey(typeof(T)))
            {
                Type[] parameterTypes = new Type[] { typeof(DbDataReader) };
                // Passing typeof(T) as owner lets the emitted code reach non-public members of T.
                // This matters because setters and fields are looked up with NonPublic as well as
                // Public.
                DynamicMethod dynamicMethod = new DynamicMethod("MapDatareader", typeof(T), parameterTypes, typeof(T));
                ILGenerator il = dynamicMethod.GetILGenerator();
                // Local 0 holds the new instance, and CreateAssignmentMethods emits Ldloc_0 on
                // that basis, so this must stay the first local declared.
                il.DeclareLocal(typeof(T));
                // GetConstructor with EmptyTypes finds only a public parameterless constructor, so
                // T needs one for this variant.
                il.Emit(OpCodes.Newobj, typeof(T).GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Stloc_0);
                this.CreateAssignmentMethods<T>(il);
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ret);
                this.MapperCache[typeof(T)] = dynamicMethod.CreateDelegate(typeof(ToTDelegate<T>));
            }
            return (ToTDelegate<T>)this.MapperCache[typeof(T)];
        }

            private ToDataObjectDelegate<T> GetIDataObjectMapper<T>()
        {
            if (!this.MapperCache.ContainsKey(typeof(T)))
            {
                Type[] parameterTypes = new Type[] { typeof(DbDataReader), typeof(ISession) };
                DynamicMethod dynamicMethod = new DynamicMethod("MapDatareader", typeof(T), parameterTypes, typeof(T));
                ILGenerator il = dynamicMethod.GetILGenerator();
                il.DeclareLocal(typeof(T));
                // Argument 1 is the session and is pushed as the only constructor argument, so T
                // must have a public constructor taking one ISession.
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Newobj, typeof(T).GetConstructor(new Type[] { typeof(ISession) }));
                il.Emit(OpCodes.Stloc_0);
                this.CreateAssignmentMethods<T>(il);
                il.Emit(OpCodes.Ldloc_0);
                // Runs after every column has been assigned and before the object is returned;
                // calling through IDataObject requires T to implement it.
                il.Emit(OpCodes.Callvirt, typeof(IDataObject).GetMethod("AcceptChanges"));
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ret);
                this.MapperCache[typeof(T)] = dynamicMethod.CreateDelegate(typeof(ToDataObjectDelegate<T>));
            }
            return (ToDataObjectDelegate<T>)this.MapperCache[typeof(T)];
        }

        /// <summary>
        /// Appends IL to a method whose argument 0 is the reader and whose local 0 is the target.
        /// For each column the stack gets target, reader and name, and the indexer call leaves the
        /// raw value as object. An optional converter call replaces it with the typed value. The
        /// setter or stfld then consumes target and value, leaving the stack empty for the next
        /// column. Strings and nullable columns take the converter chosen by nullability, numeric,
        /// Guid and DateTime columns the two-argument InitMethodParam, and other types get the
        /// reader's object unconverted.
        /// </summary>
        private void CreateAssignmentMethods<T>(ILGenerator il)
        {
            Type type = typeof(T);
            TypeTable schema = Provider.GetSchema(type);
            
            foreach (TypeColumn item in schema)
            {
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, item.Name);
                // get_Item(string) is the reader's name indexer, so columns are matched by name
                // rather than position and the schema order need not follow the SELECT order.
                MethodInfo getItemMethod = typeof(DbDataReader).GetMethod("get_Item", new Type[] { typeof(string) });
                il.Emit(OpCodes.Callvirt, getItemMethod);
                if (item.IsNullable || item.Type == typeof(string))
                {
                    this.InitMethodParam(il, item.Type, item.IsNullable);
                }
                else if (Misc.IsNumericType(item.Type) || typeof(Guid) == item.Type || typeof(DateTime) == item.Type)
                {
                    this.InitMethodParam(il, item.Type);
                }
                if (item.StructureType == TypeColumn.ColumnStructureType.Property)
                {
                    // The setter is found through the "set_" name the compiler gives property
                    // setters, searching instance members of any visibility.
                    il.Emit(OpCodes.Callvirt, typeof(T).GetMethod(string.Concat("set_", item.MemberName),BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance));
                }
                else//field
                {
                    il.Emit(OpCodes.Stfld, typeof(T).GetField(item.MemberName,BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance));
                }
            }
        }

        

        /// <summary>
        /// Picks a converter by the upper-cased short type name, so Int32 matches "INT32" and
        /// byte[] matches "BYTE[]". A name with no case emits nothing and the value stays object.
        /// System.Convert is used except for Guid, which goes to Converter through the bool
        /// overload with false.
        /// </summary>
        protected virtual void InitMethodParam(ILGenerator il, Type type)
        {
            switch (type.Name.ToUpper())
            {
                case "INT16":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToInt16"));
                    break;
                case "INT32":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToInt32"));
                    break;
                case "INT64":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToInt64"));
                    break;
                case "SINGLE":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToSingle"));
                    break;
                case "BOOLEAN":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToBoolean"));
                    break;
                case "STRING":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToString"));
                    break;
                case "DATETIME":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToDateTime"));
                    break;
                case "DECIMAL":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToDecimal"));
                    break;
                case "DOUBLE":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToDouble"));
                    break;
                case "GUID":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToGuid", false));
                    break;
                case "BYTE[]":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToBytes"));
                    break;
                case "BYTE":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToByte"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same name table, but every case is routed by nullability to DbNullConverter or Converter
        /// instead of System.Convert.
        /// </summary>
        protected virtual void InitMethodParam(ILGenerator il, Type type, bool isNullable)
        {
            switch (type.Name.ToUpper())
            {
                case "INT16":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToInt16", isNullable));
                    break;
                case "INT32":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToInt32", isNullable));
                    break;
                case "INT64":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToInt64", isNullable));
                    break;
                case "SINGLE":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToSingle", isNullable));
                    break;
                case "BOOLEAN":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToBoolean", isNullable));
                    break;
                case "STRING":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToString", isNullable));
                    break;
                case "DATETIME":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToDateTime", isNullable));
                    break;
                case "DECIMAL":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToDecimal", isNullable));
                    break;
                case "DOUBLE":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToDouble", isNullable));
                    break;
                case "GUID":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToGuid", isNullable));
                    break;
                case "BYTE[]":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToBytes", isNullable));
                    break;
                case "BYTE":
                    il.Emit(OpCodes.Call, this.CreateConverterMethodInfo("ToByte", isNullable));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Selects the System.Convert overload taking one object, matching the raw value the
        /// indexer returns.
        /// </summary>
        protected virtual MethodInfo CreateConverterMethodInfo(string method)
        {
            return this.CreateConverterMethodInfo(method, new Type[] { typeof(object) });
        }

        /// <summary>
        /// The type array chooses the overload, and GetMethod returns null when no such overload
        /// exists.
        /// </summary>
        protected virtual MethodInfo CreateConverterMethodInfo(string method, Type[] types)
        {
            return typeof(System.Convert).GetMethod(method, types);
        }

        /// <summary>
        /// The emitted call has only the raw value on the stack, so the methods found here must be
        /// static and take a single object.
        /// </summary>
        protected virtual MethodInfo CreateConverterMethodInfo(string method, bool isNullable)
        {
            if (isNullable)
            {
                return typeof(DbNullConverter).GetMethod(method, new Type[] { typeof(object) });
            }
            else
            {
                return typeof(Converter).GetMethod(method, new Type[] { typeof(object) });
            }
        }
    }
}
