using System;
using System.Collections.Concurrent;
using Garranix.Data.Configuration;
using Garranix.Data.Schema;

namespace Garranix.Data
{
    /// <summary>
    /// Base of the providers; reads the mapping of an entity type once and shares it.
    /// </summary>
    public abstract class ProviderBase : IProvider
    {
        private static readonly ConcurrentDictionary<Type, TypeTable> m_schemaCache = new ConcurrentDictionary<Type, TypeTable>();

        public string Name { get; private set; }

        public abstract string ConnectionString { get; set; }
        public abstract ICommandBuilder CommandBuilder { get; }
        public abstract IMapper Mapper { get; }
        public abstract ICommandExecutor CommandExecutor { get; }

        protected ProviderBase(string name)
        {
            this.Name = name;
        }

        public virtual void SetConfiguration(ProviderConfig config)
        {
            this.ConnectionString = (string)config.GetConfigValue(ProviderConfig.CONNECTION_STRING);
        }

        /// <summary>
        /// The [Source] and [DataField] mapping of a type, read on the first call for that type.
        /// </summary>
        public TypeTable GetSchema(Type type)
        {
            return m_schemaCache.GetOrAdd(type, t => new TypeTable(t));
        }
    }
}
