using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace Garranix.Data.SqlClient
{
    /// <summary>
    /// Executes commands against a SQL Server database
    /// </summary>
    public class CommandExecutor : ICommandExecutor
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// Opens a new connection for the command and leaves it open for the reader; the caller
        /// closes it through the command's Connection.
        /// </summary>
        public DbDataReader ExecuteReader(ICommand command)
        {
            SqlCommand sqlCmd = (command as Command).SqlCommand;
            SqlConnection conn = new SqlConnection(this.ConnectionString);
            conn.Open();
            command.Connection = conn;
            sqlCmd.Connection = conn;
            return sqlCmd.ExecuteReader();
        }
    }
}
