using MySql.Data.MySqlClient;

namespace Garranix.Data.MySqlClient
{
    /// <summary>
    /// Wraps a MySqlTransaction and, through it, the open connection it runs on.
    /// </summary>
    public class Transaction : ITransaction
    {
        public MySqlTransaction SqlTransaction { get; private set; }

        public Transaction(MySqlTransaction transaction)
        {
            this.SqlTransaction = transaction;
        }
    }
}
