using System;
using System.Linq.Expressions;
using Garranix.Data.SqlClient;
using Ixririo.Base.Data.Entities;
using Xunit;

namespace Backend.Tests
{
    public class TranslatorTests
    {
        private const string SELECT_CONTROLLERS = "SELECT ID, UserRole, Controller, IsLogicReplaced, ReplacementLogic, IsActive FROM WebUserController AS T WHERE ";

        private static string Select<T>(Expression<Func<T, bool>> predicate)
        {
            return ((Command)new SqlProvider().CommandBuilder.BuildSelect(predicate)).SqlCommand.CommandText;
        }

        [Fact]
        public void LogicalOperatorsAndComparisonsNestAsTheTreeDoes()
        {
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
            Assert.Equal("SELECT ID, LoginName, Password FROM UserAccount AS T WHERE ((LoginName = 'o''brien') OR (ID = 5))",
                Select<UserAccount>(x => x.LoginName == loginName || x.ID == other.ID));
            Assert.Equal(SELECT_CONTROLLERS + "((IsActive = 1) AND (IsLogicReplaced = 0))",
                Select<WebUserController>(x => x.IsActive == true && x.IsLogicReplaced == false));
        }

        [Fact]
        public void UntranslatableNodesRaiseNotSupportedException()
        {
            Assert.Throws<NotSupportedException>(() => Select<WebUserController>(x => x.ID + 1 == 2));
            Assert.Throws<NotSupportedException>(() => Select<UserAccount>(x => x.LoginName.StartsWith("a")));
        }
    }
}
