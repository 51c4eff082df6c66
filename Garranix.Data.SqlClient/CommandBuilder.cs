using System;
using System.Linq;
using System.Linq.Expressions;
using Garranix.Data.MySqlClient;

namespace Garranix.Data.SqlClient
{
    /// <summary>
    /// Builds SQL Server commands from LINQ predicates through the Translator.
    /// </summary>
    public class CommandBuilder : ICommandBuilder
    {
        private Translator m_translator;

        public CommandBuilder(IProvider provider)
        {
            m_translator = new Translator(provider);
        }

        public ICommand BuildSelect<T>(Expression<Func<T, bool>> predicate)
        {
            // Queryable.Where over an empty source of T: the Translator writes the source as the
            // SELECT of T's view and the predicate as its WHERE.
            Expression query = new T[0].AsQueryable().Where(predicate).Expression;
            return new Command(m_translator.Translate(query));
        }
    }
}
