using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Garranix.Data.MySqlClient
{
    /// <summary>
    /// Wraps a MySqlCommand; the CommandExecutor gives it a connection when it runs.
    /// </summary>
    public class Command : ICommand
    {
        public MySqlCommand SqlCommand { get; private set; }

        public DbConnection Connection { get; set; }

        public Command(string commandText)
        {
            this.SqlCommand = new MySqlCommand(commandText);
        }
    }
}
