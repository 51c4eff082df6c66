/*
 * Pairs an already-open data reader with the connection it reads from. Row reads, value lookups
 * and result-set advances are passed straight to the reader. The caller closes the reader and the
 * connection separately.
 */
using System.Data;


namespace Garranix.Data.MySqlClient
{
    class ResultReader : IResultReader
    {
        #region fields

        private IDataReader m_reader;
        private IDbConnection m_connection;

        #endregion

        #region properties implementation of IResultReader

        public System.Data.IDataReader SqlDataReader
        {
            get { return m_reader; }
        }

        public System.Data.IDbConnection Connection
        {
            get { return m_connection; }
        }

        #endregion

        #region methods implementation of IResultReader

        public object GetValue(string fieldName)
        {
            return this.SqlDataReader[fieldName];
        }
        public object GetValue(int index)
        {
            return this.SqlDataReader[index];
        }

        public bool Read()
        {
            return this.SqlDataReader.Read();
        }

        /// <summary>
        /// The bool from NextResult is dropped, so callers learn whether another result set exists
        /// only by calling Read.
        /// </summary>
        public void NextResult()
        {
            this.SqlDataReader.NextResult();
        }

        public void CloseReader()
        {
            this.SqlDataReader.Close();
        }

        public void CloseConnection()
        {
            // Closes only an open connection, so repeated calls, or a null connection, do nothing.
            if (this.Connection != null && this.Connection.State == ConnectionState.Open)
            {
                this.Connection.Close();
            }
        }

        #endregion


        #region constructors

        /// <summary>
        /// Neither argument is checked; with a null reader every forwarding member throws.
        /// </summary>
        public ResultReader(IDataReader reader, IDbConnection connection)
        {
            m_reader = reader;
            m_connection = connection;
        }

        #endregion
    }
}
