/*
 * Checks that the default data session finds a UserAccount row by a predicate on its login name
 * and returns null when no row matches. AddAccount writes the row straight through ADO.NET on the
 * "Ixririo" connection string, so setup does not depend on the session under test; SignInTests
 * also calls it, from its static constructor.
 */
using System.Configuration;
using System.Data.SqlClient;
using Garranix.Data;
using Ixririo.Base.Data.Entities;
using Ixririo.Configuration;
using Xunit;

namespace Backend.Tests
{
    public class DataSessionTests
    {
        /// <summary>
        /// Adds a row to the stand-in that App.config names, with a parameterized command.
        /// </summary>
        internal static void AddAccount(int id, string loginName, string passwordHash)
        {
            // The connection is disposed when the using block ends, so each call opens and closes
            // its own.
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Ixririo"].ConnectionString))
            {
                connection.Open();
                // Values go in as parameters, so a quote in a login name such as o'brien needs no
                // escaping here.
                SqlCommand insert = new SqlCommand("INSERT INTO UserAccount (ID, LoginName, Password) VALUES (@id, @loginName, @password)", connection);
                insert.Parameters.AddWithValue("@id", id);
                insert.Parameters.AddWithValue("@loginName", loginName);
                insert.Parameters.AddWithValue("@password", passwordHash);
                insert.ExecuteNonQuery();
            }
        }

        [Fact]
        public void GetFindsAnInsertedAccountAndGivesNullForAnUnknownName()
        {
            AddAccount(101, "o'brien", "0123456789abcdef0123456789abcdef");
            ISession session = ConfigurationSingleton.GetDefaultSession();

            string loginName = "o'brien";
            UserAccount account = session.Get<UserAccount>(x => x.LoginName == loginName);
            Assert.Equal(101, account.ID);
            Assert.Equal("o'brien", account.LoginName);
            Assert.Equal("0123456789abcdef0123456789abcdef", account.Password);
            // An entity just read back must report no changed fields.
            Assert.Empty(account.ChangedFields);

            // A name that matches no row yields null rather than an exception.
            Assert.Null(session.Get<UserAccount>(x => x.LoginName == "nobody"));
        }
    }
}
