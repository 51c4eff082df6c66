/*
 * Checks that a SQLite CommandParameter created against a command by name writes its Value through
 * to that command's parameter of the same name, and that a value given to the constructor lands
 * there too.
 */
using System.Data.SQLite;
using Garranix.Data.SqliteClient;
using Xunit;

namespace Backend.Tests
{
    public class SqliteCommandParameterTests
    {
        [Fact]
        public void AParameterIsBoundToItsCommandByName()
        {
            SQLiteCommand command = new SQLiteCommand("SELECT @name, @age");
            CommandParameter name = new CommandParameter(ref command, "@name");
            CommandParameter age = new CommandParameter(ref command, "@age", 7);

            name.Value = "ann";

            Assert.Equal("@name", name.Name);
            Assert.Equal("ann", command.Parameters["@name"].Value);
            Assert.Equal(7, command.Parameters["@age"].Value);
        }
    }
}
