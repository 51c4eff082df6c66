using System.Collections.Generic;

namespace Garranix.Data
{
    /// <summary>
    /// Base of the mapped entities: remembers which fields were set to a new value until
    /// AcceptChanges.
    /// </summary>
    public abstract class BaseEntity : IDataObject
    {
        private HashSet<string> m_changedFields = new HashSet<string>();

        protected ISession Session { get; private set; }

        /// <summary>
        /// The names of the fields changed since the last AcceptChanges.
        /// </summary>
        public ICollection<string> ChangedFields
        {
            get { return m_changedFields; }
        }

        protected BaseEntity()
        {
        }

        protected BaseEntity(ISession session)
        {
            this.Session = session;
        }

        protected void SetField<T>(string fieldName, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            m_changedFields.Add(fieldName);
        }

        public void AcceptChanges()
        {
            m_changedFields.Clear();
        }
    }
}
