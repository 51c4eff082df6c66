namespace Garranix.Data
{
    /// <summary>
    /// An object whose changes are tracked until they are accepted.
    /// </summary>
    public interface IDataObject
    {
        void AcceptChanges();
    }
}
