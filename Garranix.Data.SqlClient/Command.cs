using System.Data.Common;
using System.Data.SqlClient;

namespace Garranix.Data.SqlClient
{
    /// <summary>
    /// Wraps a SqlCommand; the CommandExecutor gives it a connection when it runs.
    /// </summary>
    public class Command : ICommand
    {
        public SqlCommand SqlCommand { get; private set; }

        public DbConnection Connection { get; set; }

        public Command(string commandText)
        {
            this.SqlCommand = new SqlCommand(commandText);
        }
    }
}
