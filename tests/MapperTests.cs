/*
 * Checks the provider's mapper, which builds delegates that fill an object from the row a data
 * reader is positioned on. Rows come from an in-memory DataTable, so no database is needed, and
 * each test calls Read before invoking the delegate. One test maps an entity and checks it reports
 * no changes; the other maps a plain class whose member types differ from the column types.
 */
using System;
using System.Data;
using Garranix.Data;
using Garranix.Data.Mapping;
using Garranix.Data.SqlClient;
using Ixririo.Base.Data.Entities;
using Xunit;

namespace Backend.Tests
{
    public class MapperTests
    {
        /// <summary>
        /// Member types differ from the columns on purpose: Level and Total are nullable, Total is
        /// long over an int column, Ratio is double over a float column, and Key is a non-nullable
        /// Guid.
        /// </summary>
        public class Reading
        {
            [DataField(FieldName = "Level")]
            public byte? Level { get; set; }
            [DataField(FieldName = "Total")]
            public long? Total { get; set; }
            [DataField(FieldName = "Name")]
            public string Name { get; set; }
            [DataField(FieldName = "Ratio")]
            public double Ratio { get; set; }
            [DataField(FieldName = "Key")]
            public Guid Key { get; set; }
        }

        [Fact]
        public void EntitiesAreFilledFromIntAndBitColumnsWithChangesAccepted()
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "ID", "UserRole", "Controller", "ReplacementLogic" })
                table.Columns.Add(column, typeof(int));
            table.Columns.Add("IsLogicReplaced", typeof(bool));
            table.Columns.Add("IsActive", typeof(bool));
            table.Rows.Add(3, 4, 5, 6, true, false);
            DataTableReader reader = table.CreateDataReader();
            reader.Read();

            // The data-object mapping method takes the reader plus a second argument, passed null
            // here.
            WebUserController controller = new SqlProvider().Mapper.GetDataObjectMappingMethod<WebUserController>()(reader, null);

            Assert.Equal(new object[] { 3, 4, 5, 6, true, false },
                new object[] { controller.ID, controller.UserRole, controller.Controller, controller.ReplacementLogic, controller.IsLogicReplaced, controller.IsActive });
            // Setting fields while mapping must not count as changes.
            Assert.Empty(controller.ChangedFields);
        }

        [Fact]
        public void PlainClassesTakeNullableMembersFromDbNullAndFromValues()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Level", typeof(byte));
            table.Columns.Add("Total", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Ratio", typeof(float));
            table.Columns.Add("Key", typeof(Guid));
            Guid key = Guid.NewGuid();
            // First row: DBNull in every column but Ratio, so Key shows what a non-nullable member
            // gets from DBNull.
            table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, 0.5f, DBNull.Value);
            table.Rows.Add((byte)7, 42, "x", 2f, key);
            DataTableReader reader = table.CreateDataReader();
            // One delegate is built and reused for both rows.
            ToTDelegate<Reading> map = new SqlProvider().Mapper.GetTMappingMethod<Reading>();

            reader.Read();
            Reading empty = map(reader);
            Assert.Null(empty.Level);
            Assert.Null(empty.Total);
            Assert.Null(empty.Name);
            Assert.Equal(0.5, empty.Ratio);
            // A DBNull in the non-nullable Guid member leaves its default, Guid.Empty.
            Assert.Equal(Guid.Empty, empty.Key);

            reader.Read();
            Reading full = map(reader);
            Assert.Equal((byte)7, full.Level);
            // The int 42 is widened to long; the float 2 becomes exactly 2.0 as double.
            Assert.Equal(42L, full.Total);
            Assert.Equal("x", full.Name);
            Assert.Equal(2.0, full.Ratio);
            Assert.Equal(key, full.Key);
        }
    }
}
