namespace Ixririo.Web.Controller
{
    /// <summary>
    /// Base of the controllers: each holds one logic object of type T, made on first use.
    /// </summary>
    public abstract class BaseController<T> : System.Web.Mvc.Controller
    {
        private T m_logic;

        protected abstract T NewControllerLogic();

        protected T Logic
        {
            get
            {
                if (m_logic == null)
                    m_logic = NewControllerLogic();
                return m_logic;
            }
        }
    }
}
