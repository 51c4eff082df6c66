/*
 * Assembles the SQL Server provider from a mapper, a command builder and a command executor. The
 * constructor makes each of them once, and the provider keeps them for its whole life. The
 * connection string is stored only on the executor, so a ProviderBase.SetConfiguration call
 * reaches every connection that ExecuteReader opens later.
 */
using System;
using Garranix.Data.MySqlClient;

namespace Garranix.Data.SqlClient
{
    /// <summary>
    /// The SQL Server provider. It maps and translates with the MySqlClient Mapper and Translator.
    /// </summary>
    public class SqlProvider : ProviderBase
    {
        private const String PROVIDER_NAME = "Garranix.SqlClient";

        private Mapper m_mapper;
        private CommandBuilder m_builder;
        private CommandExecutor m_commandExecutor;

        public override String ConnectionString
        {
            // This is null until it is set, and ExecuteReader gives it unchanged to each new
            // SqlConnection.
            get { return m_commandExecutor.ConnectionString; }
            set { m_commandExecutor.ConnectionString = value; }
        }

        public override ICommandBuilder CommandBuilder
        {
            get { return m_builder; }
        }

        public override IMapper Mapper
        {
            get { return m_mapper; }
        }

        public override ICommandExecutor CommandExecutor
        {
            get { return m_commandExecutor; }
        }

        public SqlProvider()
            : base(PROVIDER_NAME)
        {
            m_mapper = new Mapper(this);
            m_builder = new CommandBuilder(this);
            m_commandExecutor = new CommandExecutor();
        }
    }
}
