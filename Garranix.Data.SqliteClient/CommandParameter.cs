/*
 * Wraps one SQLiteParameter that is created and added to the given command's Parameters collection
 * in the constructor, so the command and this wrapper share that one object. Name reads from it,
 * and Value reads and writes through to it, so a value set here later reaches the command before
 * it runs.
 */
using System;
using System.Data.SQLite;

namespace Garranix.Data.SqliteClient
{
    public class CommandParameter : ICommandParameter
    {
        private SQLiteParameter m_parameter;

        public String Name
        {
            get
            {
                return m_parameter.ParameterName;
            }
        }

        public Object Value
        {
            get
            {
                return m_parameter.Value;
            }
            set
            {
                m_parameter.Value = value;
            }
        }

        public SQLiteParameter SqlParameter
        {
            get
            {
                return m_parameter;
            }
        }

        public CommandParameter(ref SQLiteCommand command, String parameterName)
        {
            // The parameter starts with a null value and is already attached to the command, so
            // Value should be set before the command executes.
            m_parameter = new SQLiteParameter(parameterName, null);
            command.Parameters.Add(m_parameter);
        }

        public CommandParameter(ref SQLiteCommand command, String parameterName, Object value)
        {
            m_parameter = new SQLiteParameter(parameterName, value);
            command.Parameters.Add(m_parameter);
        }
    }
}
