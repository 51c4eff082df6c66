/*
 * Checks a web sign-in against stored accounts and tells listeners the result. The account is
 * found by login name, the password hash is compared with the stored value, and a failure or
 * success event is raised before returning.
 */
using System;
using System.Text;
using Ixririo.Base.Data;
using Ixririo.Base.Data.Entities;
using Garranix.Data;
using Ixririo.Base.Business.Implementable;
using Ixririo.GlobalHandling;
using Ixririo.Base.Business.Events.Global;
using System.Security.Cryptography;
using Ixririo.Authentication;
using static Ixririo.Base.Framework.Crypto;

namespace Ixririo.Base.Business
{
    public class AuthenticationLogic : BaseLogic, IAuthenticationLogic
    {
        public virtual IxririoUser WebSignIn(string loginName, string password, string ipAddress)
        {
						// Null here means no account has this login name; that case still raises
						// the failure event, so listeners get every failed attempt.
						UserAccount u = DataSession.Get<UserAccount>(x => x.LoginName == loginName);
						UserAuthenticationEventArgs e;
            if (u == null)
            {
								//Supports plugins authentications
								e = new UserAuthenticationEventArgs("");
								e.DataSession = DataSession;
								e.LoginName = loginName;
								e.Password = password;
								e.IPAddress = ipAddress;
								RaiseEvent("authentication_login_failed", e);
                return null;
            }

						UTF8Encoding encoder = new UTF8Encoding();
						Byte[] hashedDataBytes = MD5ServiceProvider.ComputeHash(encoder.GetBytes(password));

						// Stored passwords match as lowercase hex without dashes, e.g. bytes AB 01
						// become "AB-01" from BitConverter, then "ab01".
						if (u.Password != BitConverter.ToString(hashedDataBytes).Replace("-", "").ToLowerInvariant())
            {
								e = new UserAuthenticationEventArgs("");
								e.DataSession = DataSession;
								e.LoginName = loginName;
								e.Password = password;
								e.IPAddress = ipAddress;
								RaiseEvent("authentication_login_failed", e);
								return null;
            }

						//Supports plugins authentications
						e = new UserAuthenticationEventArgs("");
						e.DataSession = DataSession;
						e.LoginName = loginName;
						e.Password = password;
						e.IPAddress = ipAddress;
						RaiseEvent("authentication_login_success", e);
						// Success wraps the account in a new IxririoUser; both failure paths
						// return null instead.
						return new IxririoUser(u, true);
        }

    }
}
