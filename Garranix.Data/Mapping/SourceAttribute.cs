using System;

namespace Garranix.Data.Mapping
{
    /// <summary>
    /// The view an entity is read from and the table it is written to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SourceAttribute : Attribute
    {
        public string View { get; set; }
        public string Update { get; set; }
    }

    /// <summary>
    /// Maps a property to a column; MemberName names the field or property that the mapper fills.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataFieldAttribute : Attribute
    {
        public string FieldName { get; set; }
        public string MemberName { get; set; }
        public bool Identity { get; set; }
        public bool PrimaryKey { get; set; }
    }
}
