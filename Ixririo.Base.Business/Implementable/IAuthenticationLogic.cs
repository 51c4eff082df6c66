/*
 * Contract for logic classes that sign a user in from the web.
 */
using Ixririo.Base.Data;
using Ixririo.Authentication;

namespace Ixririo.Base.Business.Implementable
{
    public interface IAuthenticationLogic : ILogic
    {
        IxririoUser WebSignIn(string loginName, string password, string ipAddress);
    }
}
