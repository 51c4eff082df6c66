/*
 * Signs users in through an AuthenticationLogic instance and keeps the returned user in session
 * state, where the Authorize attribute later looks it up.
 */
using System;
using System.Web.Mvc;

using Ixririo.Base.Business.Implementable;
using Ixririo.Authentication;
using Ixririo.Base.Business;

namespace Ixririo.Web.Controller
{
    [HandleError]
    public class AuthenticationController : BaseController<IAuthenticationLogic>
    {
        protected override IAuthenticationLogic NewControllerLogic()
        {
            return new AuthenticationLogic();
        }

        public virtual void Login(String loginname, String password, String ipAddress)
        {
            IxririoUser ixririoUser = Logic.WebSignIn(loginname, password, ipAddress);
            // A failed sign-in leaves the session untouched, so any user stored earlier stays
            // signed in.
            if (ixririoUser != null)
            {
                Session["BD6C0BC7-38B0-4FA1-8F13-6F2C854D5526"] = ixririoUser;
            }
        }
    }
}
