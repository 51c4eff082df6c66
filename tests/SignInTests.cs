/*
 * Drives AuthenticationController.Login with a fake HTTP context whose session is a dictionary,
 * against the account the static constructor inserts once for the class. RecordingHandler collects
 * login success and failure events; the instance constructor calls GlobalEvents.RegisterAll and
 * empties the static list so each test sees only its own events. The tests check what lands in the
 * session under USER_KEY, which event is raised, that the shared MD5 provider hashes alike under
 * parallel use, and that Authorize passes only an authorized user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Ixririo.Authentication;
using Ixririo.Base.Business.Events.Global;
using Ixririo.Base.Data.Entities;
using Ixririo.Base.Framework;
using Ixririo.GlobalHandling;
using Ixririo.Web.Controller;
using Xunit;

namespace Backend.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Session key the tests read the signed-in user from and seed earlier values under.
        /// </summary>
        private const string USER_KEY = "BD6C0BC7-38B0-4FA1-8F13-6F2C854D5526";
        // md5("secret"), as the schema stores a password
        private const string SECRET_HASH = "5eb65d433a752f20d1da4eb86c784c8a";

        public class TestSession : HttpSessionStateBase
        {
            private Dictionary<string, object> m_items = new Dictionary<string, object>();

            public override object this[string name]
            {
                // A missing name returns null, since TryGetValue leaves value at its default.
                get { object value; m_items.TryGetValue(name, out value); return value; }
                set { m_items[name] = value; }
            }
        }

        public class TestContext : HttpContextBase
        {
            /// <summary>
            /// One session per context, so what Login writes is readable through the returned
            /// context.
            /// </summary>
            private HttpSessionStateBase m_session = new TestSession();

            public override HttpSessionStateBase Session
            {
                get { return m_session; }
            }
        }

        /// <summary>
        /// A plug-in of the test's own: keeps each sign-in event it receives.
        /// </summary>
        public class RecordingHandler : GlobalEventHandler
        {
            /// <summary>
            /// Static and shared by all instances; the constructor clears it before each test.
            /// </summary>
            public static List<KeyValuePair<string, UserAuthenticationEventArgs>> Received = new List<KeyValuePair<string, UserAuthenticationEventArgs>>();

            public override void RegisterEventHandlers()
            {
                // Each event's args are cast to UserAuthenticationEventArgs and tagged success or
                // failed by which event fired.
                GlobalEvents.Register("authentication_login_success", (sender, e) => Received.Add(new KeyValuePair<string, UserAuthenticationEventArgs>("success", (UserAuthenticationEventArgs)e)));
                GlobalEvents.Register("authentication_login_failed", (sender, e) => Received.Add(new KeyValuePair<string, UserAuthenticationEventArgs>("failed", (UserAuthenticationEventArgs)e)));
            }
        }

        public class TestAuthorize : Authorize
        {
            /// <summary>
            /// Exposes the protected AuthorizeCore so a test can call it with a context directly.
            /// </summary>
            public bool Allows(HttpContextBase context)
            {
                return AuthorizeCore(context);
            }
        }

        static SignInTests()
        {
            // Runs once, before the class's first test, so account 201 is inserted a single time.
            DataSessionTests.AddAccount(201, "dana", SECRET_HASH);
        }

        public SignInTests()
        {
            GlobalEvents.RegisterAll();
            RecordingHandler.Received.Clear();
        }

        private static HttpContextBase Login(object sessionUser, string loginName, string password)
        {
            TestContext context = new TestContext();
            // Seeds the session with a prior value so a failed login can be shown to leave it in
            // place.
            context.Session[USER_KEY] = sessionUser;
            AuthenticationController controller = new AuthenticationController();
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            controller.Login(loginName, password, "192.0.2.7");
            return context;
        }

        [Fact]
        public void TheRightPasswordPutsAnAuthorizedUserInTheSession()
        {
            IxririoUser user = (IxririoUser)Login(null, "dana", "secret").Session[USER_KEY];

            Assert.True(user.IsAuthorized);
            Assert.Equal("dana", user.Account.LoginName);
            KeyValuePair<string, UserAuthenticationEventArgs> received = Assert.Single(RecordingHandler.Received);
            Assert.Equal("success", received.Key);
            Assert.Equal("dana", received.Value.LoginName);
            // The event carries the password as typed, not its hash.
            Assert.Equal("secret", received.Value.Password);
            Assert.Equal("192.0.2.7", received.Value.IPAddress);
            Assert.NotNull(received.Value.DataSession);
        }

        [Theory]
        [InlineData("dana", "wrong")]
        [InlineData("nobody", "secret")]
        [InlineData(null, "secret")]
        public void AWrongPasswordOrUnknownNameLeavesTheSessionAsItWas(string loginName, string password)
        {
            object earlier = new object();

            // Same, not just Equal: the failed login neither replaced nor cleared the earlier
            // object.
            Assert.Same(earlier, Login(earlier, loginName, password).Session[USER_KEY]);
            KeyValuePair<string, UserAuthenticationEventArgs> received = Assert.Single(RecordingHandler.Received);
            Assert.Equal("failed", received.Key);
            // The login name in the event is the one given, including null.
            Assert.Equal(loginName, received.Value.LoginName);
            Assert.Equal("192.0.2.7", received.Value.IPAddress);
        }

        [Fact]
        public void PasswordsHashAlikeWhenSeveralSignInsHashAtOnce()
        {
            byte[] secret = Encoding.UTF8.GetBytes("secret");
            int wrong = 0;
            // The 20000 iterations hash through the one shared provider on several threads;
            // mismatches are counted with Interlocked because the lambda runs concurrently.
            Parallel.For(0, 20000, i =>
            {
                // BitConverter gives upper-case hex pairs joined by dashes, so dashes are removed
                // and the text lowercased to match SECRET_HASH.
                if (BitConverter.ToString(Crypto.MD5ServiceProvider.ComputeHash(secret)).Replace("-", "").ToLowerInvariant() != SECRET_HASH)
                    Interlocked.Increment(ref wrong);
            });
            Assert.Equal(0, wrong);
        }

        [Fact]
        public void AuthorizeLetsThroughOnlyAnAuthorizedUser()
        {
            TestContext context = new TestContext();
            TestAuthorize authorize = new TestAuthorize();
            // With no user in the session access is refused; a user built with false is refused
            // too, and only one built with true passes.
            Assert.False(authorize.Allows(context));

            context.Session[USER_KEY] = new IxririoUser(new UserAccount(), false);
            Assert.False(authorize.Allows(context));

            context.Session[USER_KEY] = new IxririoUser(new UserAccount(), true);
            Assert.True(authorize.Allows(context));
        }
    }
}
