namespace Garranix.Data
{
    /// <summary>
    /// Represents a DataReader
    /// </summary>
    public interface IResultReader
    {
        /// <summary>
        /// Moves to the next record in the reader
        /// </summary>
        /// <returns>true: if next record exists; otherwise, false</returns>
        bool Read();

        /// <summary>
        /// Moves to the next result set in the reader/dataset
        /// </summary>
        void NextResult();

        /// <summary>
        /// Gets the value of a field in the current record.
        /// </summary>
        /// <param name="fieldName">name of the field</param>
        /// <returns>the value of the field in the current record</returns>
        object GetValue(string fieldName);

        /// <summary>
        /// Gets the value of a field in the current record.
        /// </summary>
        /// <param name="index">index of the field</param>
        /// <returns>the value of the field in the current record</returns>
        object GetValue(int index);

        /// <summary>
        /// Closes and disposes the reader.
        /// </summary>
        /// <remarks>DataReader: .DataReader.Close();</remarks>
        void CloseReader();

        /// <summary>
        /// Closes and disposes the dataset/reader and releases database connection.
        /// </summary>
        void CloseConnection();
    }
}
