using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySql.Data.MySqlClient;

namespace Garranix.Data.MySqlClient
{
    /// <summary>
    /// Executes commands against a MySQL database
    /// </summary>
    public class CommandExecutor : ICommandExecutor, IDisposable
    {
        private string m_connectionString = String.Empty;
        private const string PARAM_IDENTIFIER = "@";

        #region Public Methods

        public CommandExecutor() {}

        /// <summary>
        /// Get or Set ConnectionString
        /// </summary>
        public string ConnectionString
        {
            set { m_connectionString = value; }
            get { return m_connectionString; }
        }

        /// <summary>
        /// Get new instance of MySqlConnection with the ConnectionString that is set in the CommandExecutor 
        /// </summary>
        /// <returns></returns>
        public MySqlConnection NewConnection()
        {
            // Each call returns a new, unopened connection built from the current
            // ConnectionString. Changing the property affects only connections created after the
            // change.
            return new MySqlConnection(m_connectionString);
        }

        /// <summary>
        /// Get new instance of MySqlTransaction with the ConnectionString that is set in the CommandExecutor 
        /// </summary>
        /// <returns></returns>
        public ITransaction InitiateTransaction()
        {
            MySqlConnection connection = null;
            try
            {
                connection = NewConnection();
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The connection is opened here and belongs to the returned transaction. It is
                // only closed by CommitTransaction or RollbackTransaction.
                MySqlTransaction sqlTransaction = connection.BeginTransaction();
                return new Transaction(sqlTransaction);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Commit transaction
        /// </summary>
        /// <param name="transaction"></param>
        public void CommitTransaction(ITransaction transaction)
        {
            // The as-cast yields null for any ITransaction that is not a Transaction, and the next
            // line then throws a NullReferenceException.
            Transaction realTransaction = transaction as Transaction;
            try
            {
                realTransaction.SqlTransaction.Commit();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                // The connection is closed whether Commit succeeds or throws, so a transaction
                // cannot be reused after this call. The null check covers a transaction whose
                // Connection is already null.
                if (realTransaction.SqlTransaction.Connection != null 
                    && realTransaction.SqlTransaction.Connection.State == ConnectionState.Open)
                    realTransaction.SqlTransaction.Connection.Close();
            }
        }

        /// <summary>
        /// Rollback transaction
        /// </summary>
        /// <param name="transaction"></param>
        public void RollbackTransaction(ITransaction transaction)
        {
            Transaction realTransaction = transaction as Transaction;
            try
            {
                realTransaction.SqlTransaction.Rollback();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                // The connection is closed whether Rollback succeeds or throws, the same way as
                // after a commit.
                if (realTransaction.SqlTransaction.Connection != null 
                    && realTransaction.SqlTransaction.Connection.State == ConnectionState.Open)
                    realTransaction.SqlTransaction.Connection.Close();
            }
        }

        /// <summary>
        /// Executes the query, and returns a MySqlDataReader
        /// </summary>
        /// <param name="command"></param>
        /// <returns>MySqlDataReader</returns>
        public DbDataReader ExecuteReader(ICommand command)
        {
            try
            {
                // The as-cast yields null for an ICommand that is not a Command, and dereferencing
                // SqlCommand then throws.
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                MySqlConnection conn = this.NewConnection();
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                // The same connection is set on both the wrapper and the inner MySqlCommand, so
                // the caller can still reach it after execution through the ICommand.
                command.Connection = conn;
                sqlCmd.Connection = conn;
                // The new connection is left open after this returns, because the reader still
                // needs it to read rows. Closing or disposing that connection is up to whoever
                // holds the reader or the command's Connection.
                return sqlCmd.ExecuteReader();
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Executes the query, and returns a MySqlDataReader
        /// </summary>
        /// <param name="command"></param>
        /// <param name="transaction"></param>
        /// <returns>MySqlDataReader</returns>
        public DbDataReader ExecuteReader(ICommand command, ITransaction transaction)
        {
            try
            {
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                MySqlTransaction realTransaction = (transaction as Transaction).SqlTransaction;
                // The transaction's connection is opened again if it has been closed. The
                // transaction itself is reused as it stands.
                if (realTransaction.Connection.State != ConnectionState.Open)
                    realTransaction.Connection.Open();
                command.Connection = realTransaction.Connection;
                sqlCmd.Connection = realTransaction.Connection;
                // The command is bound to both the transaction and that transaction's connection,
                // so it runs inside the caller's unit of work. Nothing is committed or closed
                // here.
                sqlCmd.Transaction = realTransaction;
                return sqlCmd.ExecuteReader();
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Executes the query without returning a value
        /// </summary>
        /// <param name="command"></param>
        /// <returns>Affected row count as int</returns>
        public int ExecuteNonQuery(ICommand command)
        {
            MySqlConnection conn = null;
            try
            {
                conn = NewConnection();
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                command.Connection = conn;
                sqlCmd.Connection = conn;
                return sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                // A connection is created for each call and closed before the affected row count
                // reaches the caller.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Executes the query, within the selected transaction, without returning a value
        /// </summary>
        /// <param name="command"></param>
        /// <param name="transaction"></param>
        /// <returns>Affected row count as int</returns>
        public int ExecuteNonQuery(ICommand command, ITransaction transaction)
        {
            try
            {
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                MySqlTransaction realTransaction = (transaction as Transaction).SqlTransaction;
                if (realTransaction.Connection.State != ConnectionState.Open)
                    realTransaction.Connection.Open();
                command.Connection = realTransaction.Connection;
                // Nothing is committed or closed here. The caller ends the transaction through
                // CommitTransaction or RollbackTransaction.
                sqlCmd.Transaction = realTransaction;
                sqlCmd.Connection = realTransaction.Connection;
                return sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Executes the query, returning the first column of the first row in the result set returned by the query
        /// </summary>
        /// <param name="command"></param>
        /// <returns>Result of the query as object</returns>
        public object ExecuteScalar(ICommand command)
        {
            MySqlConnection conn = null;
            try
            {
                conn = NewConnection();
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                command.Connection = conn;
                sqlCmd.Connection = conn;
                return sqlCmd.ExecuteScalar();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                // The connection is closed before returning, so the scalar value is fully
                // materialized by this point.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Executes the query, within the selected transaction, returning the first column of the first row in the result set returned by the query
        /// </summary>
        /// <param name="command"></param>
        /// <param name="transaction"></param>
        /// <returns>Result of the query as object</returns>
        public object ExecuteScalar(ICommand command, ITransaction transaction)
        {
            try 
            {
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                MySqlTransaction realTransaction = (transaction as Transaction).SqlTransaction;
                if (realTransaction.Connection.State != ConnectionState.Open)
                    realTransaction.Connection.Open();
                command.Connection = realTransaction.Connection;
                // The transaction's connection is left open for later commands in the same
                // transaction.
                sqlCmd.Transaction = realTransaction;
                sqlCmd.Connection = realTransaction.Connection;
                return sqlCmd.ExecuteScalar();
            }
            catch (Exception ex)
            { throw ex; }
        }

        public int ExecuteCount(ICommand command)
        {
            MySqlConnection conn = null;
            try
            {
                conn = NewConnection();
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                command.Connection = conn;
                sqlCmd.Connection = conn;
                object result = sqlCmd.ExecuteScalar();

                // The scalar is parsed through its string form, so a numeric result of any type,
                // such as a long 42, becomes the int 42. A null result throws on ToString, and a
                // value above int.MaxValue makes int.Parse throw.
                return int.Parse(result.ToString());
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        public int ExecuteCount(ICommand command, ITransaction transaction)
        {
            try
            {
                MySqlCommand sqlCmd = (command as Command).SqlCommand;
                MySqlTransaction realTransaction = (transaction as Transaction).SqlTransaction;
                if (realTransaction.Connection.State != ConnectionState.Open)
                    realTransaction.Connection.Open();
                command.Connection = realTransaction.Connection;
                sqlCmd.Transaction = realTransaction;
                sqlCmd.Connection = realTransaction.Connection;
                object result = sqlCmd.ExecuteScalar();

                // This is parsed the same way as in the version without a transaction. The
                // transaction and its connection stay open whether parsing succeeds or fails.
                return int.Parse(result.ToString());
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Initializes procedure parameters after the query has been executed, so that output parameters can be get as values within the procedure. 
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="command"></param>
        public void FinalizeProcedureParameters(Procedure procedure, ICommand command)
        {
            // Only InputOutput, Output and ReturnValue parameters are copied back. Input
            // parameters keep the values the caller set.
            var parameters = procedure.Parameters.Where(param => param.Direction == ParameterDirection.InputOutput || param.Direction == ParameterDirection.Output || param.Direction == ParameterDirection.ReturnValue);
            MySqlCommand sqlCmd = (command as Command).SqlCommand;
            foreach (var item in parameters)
            {
                // Output values are read back by the name "@" plus the procedure parameter's name,
                // so each output parameter on the command must have been added under that prefixed
                // name, or the lookup finds nothing.
                item.Value = sqlCmd.Parameters[PARAM_IDENTIFIER + item.Name].Value;
            }
        }

        public virtual void Dispose()
        {

        }
        #endregion
    }
}
