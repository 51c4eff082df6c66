using System.Data.Common;

namespace Garranix.Data
{
    /// <summary>
    /// A provider's command; Connection is the one it last ran on.
    /// </summary>
    public interface ICommand
    {
        DbConnection Connection { get; set; }
    }

    /// <summary>
    /// A provider's transaction, ended through the executor that began it.
    /// </summary>
    public interface ITransaction
    {
    }

    public interface ICommandParameter
    {
        string Name { get; }
        object Value { get; set; }
    }
}
