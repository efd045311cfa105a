/*
 * Runs DbSqlServer against the server endpoint that the shared fixture provides. Each test builds
 * a connection through the DbBase factory, most of them on a new database from fx.NewDatabase,
 * then checks counts, result sets and the text left in GetLastError. The plain methods signal
 * failure with -1 or null, while the Safe methods bind a name-to-DbData map and may throw instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using Libs;
using Xunit;

namespace Libs.Tests
{
    /// <summary>
    /// xUnit gives every class in this collection the same fixture instance and runs those classes
    /// one after another, not in parallel.
    /// </summary>
    [Collection("SqlServer")]
    public class DbTests
    {
        private readonly SqlServerFixture fx;

        public DbTests(SqlServerFixture fx)
        {
            this.fx = fx;
        }

        private DbSqlServer Open(string name)
        {
            DbSqlServer db = (DbSqlServer)DbBase.NewInstance("DBSQLSERVER");
            Assert.True(db.Initialize(fx.Server, name, "sa", "x"));
            return db;
        }

        private static Dictionary<string, DbData> Params(params object[] nameTypeValue)
        {
            var d = new Dictionary<string, DbData>();
            for (int i = 0; i < nameTypeValue.Length; i += 3)
                d[(string)nameTypeValue[i]] = new DbData(nameTypeValue[i + 2], (DbType)nameTypeValue[i + 1]);
            return d;
        }

        [Fact]
        public void DatabaseIsCreatedAndFoundThroughTheServer()
        {
            DbSqlServer master = Open("");
            Assert.False(master.CheckDatabaseExistance("Fresh1"));
            // CREATE DATABASE returns -1 both when it succeeds and when the name is taken, so only
            // GetLastError tells the two calls apart; the lower-case lookup shows existence is
            // matched without regard to case.
            Assert.Equal(-1, master.Execute("CREATE DATABASE Fresh1"));
            Assert.True(master.CheckDatabaseExistance("fresh1"));
            Assert.Equal(-1, master.Execute("CREATE DATABASE Fresh1"));
            Assert.Contains("already exists", master.GetLastError());
            Assert.Null(DbBase.NewInstance("ORACLE"));
        }

        [Fact]
        public void InitializeFailsWhenNothingListens()
        {
            // The lower-case name still resolves, so factory names ignore case; FreePort gives a
            // port with nothing listening, so the open fails.
            DbBase db = DbBase.NewInstance("dbsqlserver");

            Assert.False(db.Initialize("127.0.0.1," + SqlServerFixture.FreePort(), "x", "sa", "x"));
            Assert.False(db.IsInitialized());
            Assert.StartsWith("Open() exception", db.GetLastError());
        }

        [Fact]
        public void ExecuteQueryAndLastIdOnSchemaTables()
        {
            DbSqlServer db = Open(fx.NewDatabase());
            int id;

            Assert.Equal(1, db.Execute("INSERT INTO Store (StoreName) VALUES ('Centro')"));
            Assert.Equal(2, db.ExecuteAndGetLastId("INSERT INTO Store (StoreName) VALUES ('Norte')", null, out id));
            Assert.Equal(2, id);
            Assert.Equal(2, db.ExecuteAndProvideTimeout("UPDATE Store SET StoreName = StoreName", 5));

            DataSet ds = db.Query("SELECT StoreId, StoreName FROM Store ORDER BY StoreId");
            Assert.Equal(typeof(int), ds.Tables[0].Columns[0].DataType);
            Assert.Equal("Norte", ds.Tables[0].Rows[1]["StoreName"]);
            DataTable eval = db.QueryWithTimeout("SELECT * FROM Evaluation ORDER BY EvaluationId", 5).Tables[0];
            // These Evaluation rows exist before any insert, so they come with each new database,
            // and the second row's name shows that accented text survives the round trip.
            Assert.Equal(-1, eval.Rows[0]["EvaluationId"]);
            Assert.Equal(true, eval.Rows[1]["IsActive"]);
            Assert.Equal("Não classificado", eval.Rows[1]["Name"]);

            Assert.Null(db.Query("SELECT * FROM NoSuchTable"));
            Assert.Contains("NoSuchTable", db.GetLastError());
            Assert.Equal(-1, db.Execute("INSERT INTO Nothing VALUES (1)"));
            Assert.StartsWith("Execute() exception", db.GetLastError());
        }

        [Fact]
        public void SafeMethodsBindParameters()
        {
            DbSqlServer db = Open(fx.NewDatabase());
            int id;

            Assert.Equal(1, db.SafeExecute("INSERT INTO Device (SerialNumber, DeviceType, DeviceName, DevicePort, Active) VALUES (@s, @t, @n, @p, @a)",
                Params("@s", DbType.AnsiString, "S-1", "@t", DbType.Int32, 1, "@n", DbType.AnsiString, null, "@p", DbType.Int32, 8000, "@a", DbType.Boolean, true)));
            // The name "s" without its @ still binds to @s; the null value above is stored as NULL
            // and read back as DBNull.Value, and "s-1" finds "S-1" because the comparison ignores
            // case.
            Assert.Equal(1, db.SafeExecuteAndGetLastId("INSERT INTO Device (SerialNumber, DeviceType) VALUES (@s, 2)", Params("s", DbType.AnsiString, "S-2"), out id));
            Assert.Equal(2, id);
            Assert.Equal(2, db.SafeExecuteScalar("SELECT COUNT(*) FROM Device WHERE DeviceType > @t", Params("@t", DbType.Int32, 0)));
            Assert.Equal(DBNull.Value, db.SafeQuery("SELECT DeviceName FROM Device WHERE SerialNumber = @s", Params("@s", DbType.AnsiString, "s-1")).Tables[0].Rows[0][0]);

            using (DbDataReader r = db.SafeExecuteReader("SELECT SerialNumber, Active FROM Device ORDER BY DeviceId", new Dictionary<string, DbData>()))
            {
                Assert.True(r.Read());
                Assert.Equal("S-1", r.GetString(0));
                Assert.True(r.GetBoolean(1));
                Assert.True(r.Read());
                Assert.False(r.Read());
            }
        }

        [Fact]
        public void SafeErrorPaths()
        {
            DbSqlServer db = Open(fx.NewDatabase());
            var none = Params("@id", DbType.Int32, 99);

            // No device 99 exists, so the UPDATE touches 0 rows and SafeExecute throws; with false
            // as the last argument it returns the count instead, and a batch whose UPDATE never
            // runs reports -1.
            Exception e = Assert.Throws<Exception>(() => db.SafeExecute("UPDATE Device SET Active = 0 WHERE DeviceId = @id", none));
            Assert.StartsWith("Error res != 1", e.Message);
            Assert.Equal(0, db.SafeExecute("UPDATE Device SET Active = 0 WHERE DeviceId = @id", none, null, false));
            Assert.Equal(-1, db.SafeExecute("IF EXISTS (SELECT * FROM Device WHERE DeviceId = @id) BEGIN UPDATE Device SET Active = 0 END", none, null, false));
            Assert.Throws<Exception>(() => db.SafeExecuteAndGetLastId("IF 1 = 0 INSERT INTO Store (StoreName) VALUES ('x')", new Dictionary<string, DbData>(), out int id));
            // SafeQuery returns null when a variable is not declared, while SafeExecuteScalar lets
            // the DbException from malformed SQL escape.
            Assert.Null(db.SafeQuery("SELECT * FROM Device WHERE DeviceId = @missing", none));
            Assert.Contains("@missing", db.GetLastError());
            Assert.ThrowsAny<DbException>(() => db.SafeExecuteScalar("SELEC 1", none));
        }

        [Fact]
        public void SqlHelpersRunOnTheServer()
        {
            DbSqlServer db = Open(fx.NewDatabase());
            DateTime when = new DateTime(2024, 1, 22, 13, 4, 5);
            // The timestamp has whole seconds, so it survives the server's datetime rounding and
            // compares equal when read back.
            db.Execute("INSERT INTO Event (PosId, Start, EventType) VALUES (1, " + db.MakeSqlDateTime(when) + ", 8)");

            // MakeSqlEnumCase yields an SQL expression that maps each stored EventType number to
            // its MacroEventTypes name under the alias TypeName, so 8 reads back as
            // "TicketOrDocumentOperation".
            DataRow row = db.Query("SELECT Start, " + DbBase.MakeSqlEnumCase(typeof(MacroEventTypes), "EventType", "TypeName") + " FROM Event").Tables[0].Rows[0];

            Assert.Equal(when, row["Start"]);
            Assert.Equal("TicketOrDocumentOperation", row["TypeName"]);
            Assert.Equal("@Foto", db.MakeImageParam("Foto", new Bitmap(2, 2)).ParameterName);
            Assert.True(((byte[])db.MakeImageParam("Foto", new Bitmap(2, 2)).Value).Length > 0);
            db.Execute("INSERT INTO Store (StoreName) VALUES ('Centro')");
            // With a null image the parameter is NULL on the server, so the WHERE clause matches
            // the single store row and 1 is returned.
            Assert.Equal(1, db.Execute("UPDATE Store SET StoreName = 'Sem foto' WHERE @Foto IS NULL", new[] { db.MakeImageParam("Foto", null) }));
        }
    }
}
