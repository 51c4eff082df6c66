using Garranix.Data;
using System.Data;

namespace Garranix.Data.SqlClient
{
    /// <summary>
    /// SQLCommand execution result
    /// </summary>
    internal class ResultReader : IResultReader
    {
        /// <summary>
        /// Both are supplied by the caller and never null-checked, except the connection on close.
        /// </summary>
        System.Data.IDataReader m_reader = null;
        System.Data.IDbConnection m_connection = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResultReader(System.Data.IDataReader reader, System.Data.IDbConnection connection)
        {
            m_reader = reader;
            m_connection = connection;
        }

        /// <summary>
        /// SQLCommand execution result
        /// </summary>
        public System.Data.IDataReader SqlDataReader { get { return m_reader; } }

        /// <summary>
        /// Connection. 
        /// </summary>
        public System.Data.IDbConnection Connection { get { return m_connection; } }

        /// <summary>
        /// Get value of field in current data row.
        /// </summary>
        /// <param name="fieldName">Name of field to retrieve value for.</param>
        /// <returns>Value of field from current data row.</returns>
        public object GetValue(string fieldName)
        {
            // Throws if no field has this name; values stay readable only after Read returned
            // true.
            return SqlDataReader[fieldName];
        }

        /// <summary>
        /// Get value of field in current data row.
        /// </summary>
        /// <param name="index">Index of the field to retrieve value for.</param>
        /// <returns>Value of field from current data row.</returns>
        public object GetValue(int index)
        {
            return SqlDataReader[index];
        }

        /// <summary>
        /// Does next data row exist in the current data set?
        /// </summary>
        public bool Read()
        {
            return SqlDataReader.Read();
        }

        /// <summary>
        /// Advance data reader to the next result set.
        /// </summary>
        public void NextResult()
        {
            // The bool from NextResult is discarded, so callers cannot tell here whether another
            // result set exists; Read on the new set returns false if none does.
            SqlDataReader.NextResult();
        }

        /// <summary>
        /// Close the data reader.
        /// </summary>
        public void CloseReader()
        {
            // Closing the reader leaves the connection open; call CloseConnection as well to
            // release it.
            SqlDataReader.Close();
        }

        /// <summary>
        /// Close the connection.
        /// </summary>
        public void CloseConnection()
        {
            // Closes only when both present and Open; a null connection or one already closed,
            // broken or still connecting is left alone, so repeated calls do nothing after the
            // first close.
            if(Connection != null && Connection.State == ConnectionState.Open) Connection.Close();
        }
    }
}
