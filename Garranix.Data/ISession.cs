using System;
using System.Linq.Expressions;

namespace Garranix.Data
{
    /// <summary>
    /// A unit of work against one provider.
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// The first entity that matches the predicate, or null when none does.
        /// </summary>
        T Get<T>(Expression<Func<T, bool>> predicate);
    }
}
