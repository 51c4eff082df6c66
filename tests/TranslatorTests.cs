/*
 * Checks the SQL text the SQL Server provider's command builder produces from a LINQ predicate: a
 * fixed column list from the entity's mapped fields, FROM the source with alias T, then WHERE and
 * the translated tree. Each binary node is wrapped in parentheses, so nesting follows the
 * expression tree. One test feeds whole Queryable expressions to the MySqlClient Translator built
 * over an SqlProvider, and the last shows which nodes are refused.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Garranix.Data.Mapping;
using Garranix.Data.SqlClient;
using Ixririo.Base.Data.Entities;
using Xunit;

namespace Backend.Tests
{
    public class TranslatorTests
    {
        /// <summary>
        /// Source names the view written after FROM, Payment here.
        /// </summary>
        [Source(View = "Payment")]
        public class Payment
        {
            [DataField(FieldName = "Amount")]
            public decimal Amount { get; set; }
            [DataField(FieldName = "PaidAt")]
            public DateTime PaidAt { get; set; }
        }

        private const string SELECT_ACCOUNTS = "SELECT ID, LoginName, Password FROM UserAccount AS T WHERE ";
        private const string SELECT_CONTROLLERS = "SELECT ID, UserRole, Controller, IsLogicReplaced, ReplacementLogic, IsActive FROM WebUserController AS T WHERE ";

        private static string Select<T>(Expression<Func<T, bool>> predicate)
        {
            return ((Command)new SqlProvider().CommandBuilder.BuildSelect(predicate)).SqlCommand.CommandText;
        }

        [Fact]
        public void LogicalOperatorsAndComparisonsNestAsTheTreeDoes()
        {
            // NOT is written with a leading space, so after OR there are two spaces; chained &&
            // groups from the left, as ((a AND b) AND c).
            Assert.Equal(SELECT_CONTROLLERS + "((ID = 1) AND ((UserRole <> 2) OR  NOT (Controller < 3)))",
                Select<WebUserController>(x => x.ID == 1 && (x.UserRole != 2 || !(x.Controller < 3))));
            Assert.Equal(SELECT_CONTROLLERS + "(((ID <= 1) AND (UserRole > 2)) AND (Controller >= 3))",
                Select<WebUserController>(x => x.ID <= 1 && x.UserRole > 2 && x.Controller >= 3));
        }

        [Fact]
        public void ConstantsAndCapturedValuesAreWrittenAsLiterals()
        {
            string loginName = "o'brien";
            UserAccount other = new UserAccount { ID = 5 };
            // Captured variables and members of captured objects are evaluated to values, and the
            // single quote in o'brien is doubled.
            Assert.Equal(SELECT_ACCOUNTS + "((LoginName = 'o''brien') OR (ID = 5))",
                Select<UserAccount>(x => x.LoginName == loginName || x.ID == other.ID));
            // true and false are written as 1 and 0.
            Assert.Equal(SELECT_CONTROLLERS + "((IsActive = 1) AND (IsLogicReplaced = 0))",
                Select<WebUserController>(x => x.IsActive == true && x.IsLogicReplaced == false));
        }

        [Fact]
        public void NullIsComparedWithIsAndOtherValuesAreWrittenAsSqlLiteralsInAnyCulture()
        {
            string none = null;
            // Comparing with null, whether a captured null or the literal, becomes IS NULL or IS
            // NOT NULL.
            Assert.Equal(SELECT_ACCOUNTS + "((LoginName IS NULL) OR (Password IS NOT NULL))",
                Select<UserAccount>(x => x.LoginName == none || x.Password != null));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator, so this checks that 1.5m stays 1.5 and the
            // DateTime is written as yyyy-MM-ddTHH:mm:ss.fff, not in the German form.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DateTime paidAt = new DateTime(2026, 12, 14, 9, 30, 5);
                Assert.Equal("SELECT Amount, PaidAt FROM Payment AS T WHERE ((Amount > 1.5) AND (PaidAt < '2026-12-14T09:30:05.000'))",
                    Select<Payment>(x => x.Amount > 1.5m && x.PaidAt < paidAt));
            }
            finally
            {
                // Restored in finally so later tests on this thread run under the earlier culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AFilteredSourceAddsTheNextFilterWithAndAndSingleNeedsNoPredicate()
        {
            // The empty array is never read; only the expression tree of the two Where calls is
            // translated.
            IQueryable<UserAccount> filtered = new UserAccount[0].AsQueryable().Where(x => x.ID > 1).Where(x => x.ID < 9);
            Garranix.Data.MySqlClient.Translator translator = new Garranix.Data.MySqlClient.Translator(new SqlProvider());

            // The second Where is joined with AND, with no parentheses around the pair.
            Assert.Equal(SELECT_ACCOUNTS + "(ID > 1) AND (ID < 9)", translator.Translate(filtered.Expression));
            // Single with no predicate adds nothing to the SQL.
            Assert.Equal(SELECT_ACCOUNTS + "(ID > 1) AND (ID < 9)",
                translator.Translate(Expression.Call(typeof(Queryable), "Single", new[] { typeof(UserAccount) }, filtered.Expression)));
        }

        [Fact]
        public void UntranslatableNodesRaiseNotSupportedException()
        {
            // An arithmetic node and a method call such as StartsWith cannot be translated.
            Assert.Throws<NotSupportedException>(() => Select<WebUserController>(x => x.ID + 1 == 2));
            Assert.Throws<NotSupportedException>(() => Select<UserAccount>(x => x.LoginName.StartsWith("a")));
        }
    }
}
