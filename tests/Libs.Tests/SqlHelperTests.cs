/*
 * Checks SqlHelper's insert, update and insert-if-missing builders, which turn column descriptions
 * into parameterized SQL. It also checks DbData's mapping of empty values to DBNull and the SQL
 * Server date literal. As Params shows, each description gives a column, a value and type, an
 * optional SQL expression around the parameter, and an optional parameter-name prefix. The private
 * Builder method is reached through reflection to confirm it rejects an unsupported builder kind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class SqlHelperTests
    {
        private static List<SqlParameterDescription> Params()
        {
            return new List<SqlParameterDescription>
            {
                new SqlParameterDescription("Name", new DbData("Ana", DbType.String)),
                new SqlParameterDescription("Start", new DbData(new DateTime(2024, 1, 2), DbType.DateTime), "CONVERT(datetime, @Start, 120)"),
                new SqlParameterDescription("Code", new DbData("", DbType.String), "", "p")
            };
        }

        [Fact]
        public void InsertUpdateAndInsertIfMissingBuildParameterizedSql()
        {
            string sql;
            Dictionary<string, DbData> prms;

            SqlHelper.InsertBuilder("[Operator]", Params(), out sql, out prms);
            // The prefix "p" turns the Code parameter into @pCode, and its empty string value is
            // bound as DBNull.
            Assert.Equal("Insert into [Operator] ([Name], [Start], [Code]) values (@Name, CONVERT(datetime, @Start, 120), @pCode)", sql);
            Assert.Equal(new[] { "@Name", "@Start", "@pCode" }, prms.Keys);
            Assert.Equal("Ana", prms["@Name"].param);
            Assert.Equal(DBNull.Value, prms["@pCode"].param);

            SqlHelper.UpdateBuilder("[Operator]", Params(), out sql, out prms, "OperatorId", 7);
            // The key column and id are appended as a literal where clause.
            Assert.Equal("Update [Operator] set [Name] = @Name, [Start] = CONVERT(datetime, @Start, 120), [Code] = @pCode where OperatorId = 7", sql);

            SqlHelper.InsertIfNotExists("[Operator]", Params(), out sql, out prms, "OperatorId");
            // The existence check compares every column. A DBNull value is tested with IS NULL,
            // since "= NULL" never matches in SQL.
            Assert.StartsWith("IF NOT EXISTS (SELECT OperatorId FROM [Operator] WHERE [Name] = @Name AND [Start] = CONVERT(datetime, @Start, 120) AND [Code] IS NULL) BEGIN", sql);
            Assert.EndsWith("INSERT INTO [Operator] ([Name], [Start], [Code]) values (@Name, CONVERT(datetime, @Start, 120), @pCode); END", sql);
            Assert.Equal(3, prms.Count);
        }

        [Fact]
        public void InsertIfMissingWithOneParameterClosesTheSubquery()
        {
            string sql;
            Dictionary<string, DbData> prms;
            var one = new List<SqlParameterDescription> { new SqlParameterDescription("Name", new DbData(null, DbType.String)) };

            SqlHelper.InsertIfNotExists("[Store]", one, out sql, out prms, "StoreId");

            // With one column there is no AND, and the subquery still closes before BEGIN.
            Assert.StartsWith("IF NOT EXISTS (SELECT StoreId FROM [Store] WHERE [Name] IS NULL) BEGIN", sql);
            Assert.Contains("INSERT INTO [Store] ([Name]) values (@Name); END", sql);
        }

        [Fact]
        public void DbDataNullRules()
        {
            object marker = "none";
            // Null and empty strings become DBNull, but a single space is kept. A value equal to
            // the third argument is also DBNull, so 0 against 0 is null while 5 stays 5.
            Assert.Equal(DBNull.Value, new DbData(null, DbType.Int32).param);
            Assert.Equal(DBNull.Value, new DbData("", DbType.String).param);
            Assert.Equal(" ", new DbData(" ", DbType.String).param);
            Assert.Equal(DBNull.Value, new DbData(marker, DbType.String, marker).param);
            Assert.Equal(DBNull.Value, new DbData(0, DbType.Int32, 0).param);
            Assert.Equal(5, new DbData(5, DbType.Int32, 0).param);
        }

        [Fact]
        public void SqlDateTimeIsWrittenInStyle120Order()
        {
            // Style 120 writes year-month-day and 24-hour time with zero-padded fields.
            Assert.Equal("CONVERT(DATETIME,'2024-01-22 03:04:05',120)", new DbSqlServer().MakeSqlDateTime(new DateTime(2024, 1, 22, 3, 4, 5)));
        }

        [Fact]
        public void UnsupportedBuilderTypeThrows()
        {
            MethodInfo builder = typeof(SqlHelper).GetMethod("Builder", BindingFlags.NonPublic | BindingFlags.Static);
            // The array follows Builder's parameter order, with null for the two out slots and 9
            // as an unsupported builder kind. Reflection wraps the thrown exception in
            // TargetInvocationException.
            object[] args = { "[T]", Params(), null, null, (SqlHelperBuilderType)9, "", -1 };

            TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => builder.Invoke(null, args));
            Assert.Contains("isn't supported", ex.InnerException.Message);
        }
    }
}
