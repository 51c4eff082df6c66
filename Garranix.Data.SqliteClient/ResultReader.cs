/*
 * Wraps an ADO.NET data reader with the connection it came from, forwarding value lookups, row
 * advances and result-set changes to the reader, so callers can close reader and connection
 * separately.
 */
using System.Data;

namespace Garranix.Data.SqliteClient
{
	class ResultReader: IResultReader
	{
		private IDataReader m_reader;
		public IDataReader SqlDataReader {
			get {
				return m_reader;
			}
		}

		private IDbConnection m_connection;
		public IDbConnection Connection {
			get {
				return m_connection;
			}
		}

		public object GetValue(string fieldName) {
			return SqlDataReader [fieldName];
		}

		public object GetValue(int index) {
			return SqlDataReader [index];
		}

		public bool Read() {
			return SqlDataReader.Read ();
		}

		/// <summary>
		/// The reader's result, which says whether another result set exists, is discarded.
		/// </summary>
		public void NextResult() {
			SqlDataReader.NextResult ();
		}

		public void CloseReader() {
			SqlDataReader.Close ();
		}

		/// <summary>
		/// A null connection, or one in any state other than Open, is left alone.
		/// </summary>
		public void CloseConnection() {
			if (Connection != null && Connection.State == ConnectionState.Open) {
				Connection.Close ();
			}
		}

		public ResultReader(IDataReader reader, IDbConnection connection) {
			m_reader = reader;
			m_connection = connection;
		}
	}
}
