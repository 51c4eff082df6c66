using System.Data.Common;

namespace Garranix.Data
{
    public delegate T ToTDelegate<T>(DbDataReader reader);

    public delegate T ToDataObjectDelegate<T>(DbDataReader reader, ISession session);

    /// <summary>
    /// Gives the methods that turn the current row of a reader into an object.
    /// </summary>
    public interface IMapper
    {
        ToDataObjectDelegate<T> GetDataObjectMappingMethod<T>();
        ToTDelegate<T> GetTMappingMethod<T>();
    }
}
