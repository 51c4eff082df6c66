/*
 * Grants access only when the session holds an authorized IxririoUser under the key set at login.
 */
using System.Web;
using System.Web.Mvc;
using Ixririo.Authentication;

namespace Ixririo.Web.Controller
{
    public class Authorize : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            // A missing entry or another type becomes null, which denies access.
            IxririoUser ixririoUser = httpContext.Session["BD6C0BC7-38B0-4FA1-8F13-6F2C854D5526"] as IxririoUser;
            return ixririoUser != null && ixririoUser.IsAuthorized;
        }
    }
}
