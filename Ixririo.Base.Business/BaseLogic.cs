using Ixririo.Base.Data;
using Ixririo.Configuration;
using Ixririo.GlobalHandling;

namespace Ixririo.Base.Business
{
    /// <summary>
    /// A business logic object.
    /// </summary>
    public interface ILogic
    {
    }

    /// <summary>
    /// Base of the logic classes: the application's default data session and the global events.
    /// </summary>
    public abstract class BaseLogic : ILogic
    {
        private DataSession m_dataSession;

        /// <summary>
        /// The default session of the application's configuration, opened on first use.
        /// </summary>
        protected DataSession DataSession
        {
            get
            {
                if (m_dataSession == null)
                    m_dataSession = (DataSession)ConfigurationSingleton.GetDefaultSession();
                return m_dataSession;
            }
        }

        protected void RaiseEvent(string eventName, GlobalEventArgs e)
        {
            GlobalEvents.Raise(eventName, this, e);
        }
    }
}
