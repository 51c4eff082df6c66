using System;
using System.Data.Common;
using System.Linq.Expressions;
using Garranix.Data;

namespace Ixririo.Base.Data
{
    /// <summary>
    /// A session on one provider: entities are read through its command builder, executor and
    /// mapper.
    /// </summary>
    public class DataSession : ISession
    {
        public IProvider Provider { get; private set; }

        public DataSession(IProvider provider)
        {
            this.Provider = provider;
        }

        public T Get<T>(Expression<Func<T, bool>> predicate)
        {
            ICommand command = Provider.CommandBuilder.BuildSelect(predicate);
            DbDataReader reader = Provider.CommandExecutor.ExecuteReader(command);
            using (command.Connection)
            using (reader)
            {
                return reader.Read() ? Provider.Mapper.GetDataObjectMappingMethod<T>()(reader, this) : default(T);
            }
        }
    }
}
