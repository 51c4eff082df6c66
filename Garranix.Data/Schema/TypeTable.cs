using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Garranix.Data.Mapping;

namespace Garranix.Data.Schema
{
    /// <summary>
    /// The mapped columns of a type, in declaration order, read from its [Source] and [DataField]
    /// attributes.
    /// </summary>
    public class TypeTable : IEnumerable<TypeColumn>
    {
        private const BindingFlags MEMBER_FLAGS = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Keyed by the name of the property that carries the [DataField].
        /// </summary>
        private Dictionary<string, TypeColumn> m_columns = new Dictionary<string, TypeColumn>();

        public string ViewSource { get; private set; }

        public TypeTable(Type type)
        {
            SourceAttribute source = (SourceAttribute)Attribute.GetCustomAttribute(type, typeof(SourceAttribute));
            this.ViewSource = source != null ? source.View : type.Name;
            foreach (PropertyInfo property in type.GetProperties(MEMBER_FLAGS))
            {
                DataFieldAttribute field = (DataFieldAttribute)Attribute.GetCustomAttribute(property, typeof(DataFieldAttribute));
                if (field == null)
                    continue;
                string memberName = field.MemberName ?? property.Name;
                FieldInfo member = type.GetField(memberName, MEMBER_FLAGS);
                Type memberType = member != null ? member.FieldType : property.PropertyType;
                Type underlyingType = Nullable.GetUnderlyingType(memberType);
                m_columns.Add(property.Name, new TypeColumn
                {
                    Name = field.FieldName ?? property.Name,
                    MemberName = memberName,
                    Type = underlyingType ?? memberType,
                    IsNullable = underlyingType != null,
                    StructureType = member != null ? TypeColumn.ColumnStructureType.Field : TypeColumn.ColumnStructureType.Property
                });
            }
        }

        /// <summary>
        /// The column mapped to a property; an unmapped name throws KeyNotFoundException.
        /// </summary>
        public string GetDbColumn(string propertyName)
        {
            return m_columns[propertyName].Name;
        }

        public IEnumerator<TypeColumn> GetEnumerator()
        {
            return m_columns.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class TypeColumn
    {
        public enum ColumnStructureType { Property, Field }

        /// <summary>
        /// The column name.
        /// </summary>
        public string Name { get; set; }
        public string MemberName { get; set; }
        /// <summary>
        /// The member's type, or the underlying type of a Nullable member.
        /// </summary>
        public Type Type { get; set; }
        public bool IsNullable { get; set; }
        public ColumnStructureType StructureType { get; set; }
    }
}
