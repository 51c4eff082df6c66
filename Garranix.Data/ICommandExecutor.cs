using System;
using System.Data.Common;
using System.Linq.Expressions;

namespace Garranix.Data
{
    /// <summary>
    /// Runs a command on a new open connection, which the command's Connection then holds.
    /// </summary>
    public interface ICommandExecutor
    {
        DbDataReader ExecuteReader(ICommand command);
    }

    public interface ICommandBuilder
    {
        /// <summary>
        /// A command that selects the mapped columns of T's view for the rows the predicate keeps.
        /// </summary>
        ICommand BuildSelect<T>(Expression<Func<T, bool>> predicate);
    }
}
