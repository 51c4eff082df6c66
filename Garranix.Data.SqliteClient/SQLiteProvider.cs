/*
 * Builds a SQLite provider by giving the base class the name PROVIDER_NAME and exposing three
 * helpers through the ProviderBase interfaces. The mapper and the command builder each get this
 * provider. The command executor holds the connection string, and ConnectionString forwards to it.
 */
using System;

namespace Garranix.Data.SqliteClient
{
    public class SQLiteProvider : ProviderBase
    {
        private const String PROVIDER_NAME = "Garranix.SqlClient";
        private const String PARAM_IDENTIFIER = "@";

        private Mapper m_mapper;
        private CommandBuilder m_builder;
        private CommandExecutor m_commandExecutor;

        public override String ConnectionString
        {
            get { return m_commandExecutor.ConnectionString; }
            set { m_commandExecutor.ConnectionString = value; }
        }

        public override ICommandBuilder CommandBuilder
        {
            get
            {
                return m_builder;
            }
        }

        public override IMapper Mapper
        {
            get
            {
                return m_mapper;
            }
        }

        public override ICommandExecutor CommandExecutor
        {
            get
            {
                return m_commandExecutor;
            }
        }

        /// <summary>
        /// All three helpers are made here and never replaced, so the property getters and
        /// ConnectionString always find them set once construction finishes.
        /// </summary>
        public SQLiteProvider()
            : base(PROVIDER_NAME)
        {
            m_mapper = new Mapper(this);
            m_builder = new CommandBuilder(this);
            m_commandExecutor = new CommandExecutor();
        }
    }
}
