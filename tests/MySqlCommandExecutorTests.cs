/*
 * Runs the MySQL CommandExecutor against the database named by the "MySql" connection string.
 * xUnit creates a new instance for each fact, so the constructor drops and recreates the Item
 * table before every test and each one starts with it empty. Calls without a transaction run on a
 * new connection; calls given an ITransaction from InitiateTransaction run inside it until
 * CommitTransaction or RollbackTransaction ends it. Count routes through either path so tests can
 * compare what is visible inside and outside a transaction.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using Garranix.Data;
using Garranix.Data.MySqlClient;
using MySql.Data.MySqlClient;
using Xunit;

namespace Backend.Tests
{
    public class MySqlCommandExecutorTests
    {
        private CommandExecutor m_executor = new CommandExecutor { ConnectionString = ConfigurationManager.ConnectionStrings["MySql"].ConnectionString };

        public MySqlCommandExecutorTests()
        {
            m_executor.ExecuteNonQuery(new Command("DROP TABLE IF EXISTS Item"));
            m_executor.ExecuteNonQuery(new Command("CREATE TABLE Item (ID INT PRIMARY KEY, Name VARCHAR(20))"));
        }

        private int Count(ITransaction transaction = null)
        {
            Command count = new Command("SELECT COUNT(*) FROM Item");
            return transaction == null ? m_executor.ExecuteCount(count) : m_executor.ExecuteCount(count, transaction);
        }

        [Fact]
        public void CommandsRunOnANewConnection()
        {
            // One multi-row INSERT reports 2 affected rows.
            Assert.Equal(2, m_executor.ExecuteNonQuery(new Command("INSERT INTO Item VALUES (1, 'one'), (2, 'two')")));
            Assert.Equal("two", m_executor.ExecuteScalar(new Command("SELECT Name FROM Item WHERE ID = 2")));
            Assert.Equal(2, Count());

            Command select = new Command("SELECT Name FROM Item ORDER BY ID");
            using (DbDataReader reader = m_executor.ExecuteReader(select))
            {
                Assert.True(reader.Read());
                Assert.Equal("one", reader.GetString(0));
                Assert.True(reader.Read());
                Assert.False(reader.Read());
            }
            // Disposing the reader leaves the command's connection open, so the test closes it
            // itself.
            Assert.Equal(ConnectionState.Open, select.Connection.State);
            select.Connection.Close();
        }

        [Fact]
        public void CommitKeepsTheWorkOfATransactionAndRollbackDropsIt()
        {
            ITransaction kept = m_executor.InitiateTransaction();
            m_executor.ExecuteNonQuery(new Command("INSERT INTO Item VALUES (1, 'kept')"), kept);
            // Inside the transaction the uncommitted row is already counted.
            Assert.Equal(1, Count(kept));
            m_executor.CommitTransaction(kept);
            Assert.Equal(1, Count());

            ITransaction dropped = m_executor.InitiateTransaction();
            m_executor.ExecuteNonQuery(new Command("INSERT INTO Item VALUES (2, 'dropped')"), dropped);
            // Scalar and reader calls given the transaction see both rows, the committed one and
            // the new one.
            Assert.Equal("dropped", m_executor.ExecuteScalar(new Command("SELECT Name FROM Item WHERE ID = 2"), dropped));
            using (DbDataReader reader = m_executor.ExecuteReader(new Command("SELECT ID FROM Item"), dropped))
            {
                Assert.True(reader.Read());
                Assert.True(reader.Read());
            }
            // Outside the transaction the second, uncommitted insert is not visible, so the count
            // stays at 1.
            Assert.Equal(1, Count());
            m_executor.RollbackTransaction(dropped);
            // After the rollback only the row from the committed transaction remains.
            Assert.Equal(1, Count());
        }

        [Fact]
        public void FinalizeProcedureParametersCopiesOutputValuesBack()
        {
            m_executor.ExecuteNonQuery(new Command("DROP PROCEDURE IF EXISTS DoubleIt"));
            m_executor.ExecuteNonQuery(new Command("CREATE PROCEDURE DoubleIt(IN x INT, OUT y INT) BEGIN SET y = x * 2; END"));
            // The Procedure lists parameters by bare name, while the command carries its own
            // MySqlParameter objects with the @ prefix; both describe x as input and y as output.
            Procedure procedure = new Procedure();
            procedure.Parameters.Add(new ProcedureParameter { Name = "x", Value = 21, Direction = ParameterDirection.Input });
            procedure.Parameters.Add(new ProcedureParameter { Name = "y", Direction = ParameterDirection.Output });
            Command call = new Command("DoubleIt");
            call.SqlCommand.CommandType = CommandType.StoredProcedure;
            call.SqlCommand.Parameters.AddWithValue("@x", 21);
            call.SqlCommand.Parameters.Add(new MySqlParameter("@y", MySqlDbType.Int32) { Direction = ParameterDirection.Output });

            m_executor.ExecuteNonQuery(call);
            // Values are copied from the command's parameters into the Procedure's: x stays 21 and
            // y receives 21 * 2 = 42.
            m_executor.FinalizeProcedureParameters(procedure, call);

            Assert.Equal(21, procedure.Parameters[0].Value);
            Assert.Equal(42, procedure.Parameters[1].Value);
        }
    }
}
