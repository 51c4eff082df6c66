using Ixririo.Base.Data.Entities;

namespace Ixririo.Authentication
{
    /// <summary>
    /// The signed-in user that the web session holds.
    /// </summary>
    public class IxririoUser
    {
        public UserAccount Account { get; private set; }
        public bool IsAuthorized { get; private set; }

        public IxririoUser(UserAccount account, bool isAuthorized)
        {
            this.Account = account;
            this.IsAuthorized = isAuthorized;
        }
    }
}
