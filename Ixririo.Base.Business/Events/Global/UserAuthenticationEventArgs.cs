using Ixririo.GlobalHandling;

namespace Ixririo.Base.Business.Events.Global
{
    /// <summary>
    /// Raised on each sign-in attempt, with what the user entered.
    /// </summary>
    public class UserAuthenticationEventArgs : GlobalEventArgs
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string IPAddress { get; set; }

        public UserAuthenticationEventArgs(string loginName)
        {
            this.LoginName = loginName;
        }
    }
}
