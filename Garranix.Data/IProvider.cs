using System;
using Garranix.Data.Configuration;
using Garranix.Data.Schema;

namespace Garranix.Data
{
    /// <summary>
    /// A data provider: how commands are built, run and mapped for one kind of database.
    /// </summary>
    public interface IProvider
    {
        string ConnectionString { get; set; }
        ICommandBuilder CommandBuilder { get; }
        IMapper Mapper { get; }
        ICommandExecutor CommandExecutor { get; }
        void SetConfiguration(ProviderConfig config);
        TypeTable GetSchema(Type type);
    }
}
