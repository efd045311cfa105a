/*
 * Imitates a SQL Server session on SQLite. Master lives in memory, and every other database is one
 * .db file in the data folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs T-SQL batches on one SQLite connection: control flow (IF/ELSE, BEGIN/END) is carried
    /// out here, each statement is rewritten where T-SQL and SQLite differ and then run by SQLite,
    /// and the results are written as TDS tokens.
    /// </summary>
    public class SqlEngine : IDisposable
    {
        public const string MasterName = "master";
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };

        private readonly string dataFolder;
        private readonly SqliteConnection conn;
        public readonly string DatabaseName;

        /// <summary>A finished statement: its result set (if any) and its DONE values.</summary>
        private class Output
        {
            public List<string> Names;
            public List<ColumnType> Types;
            public List<object[]> Rows;
            public ushort Status, Command;
            public long Count;
        }

        public SqlEngine(string dataFolder, string database)
        {
            this.dataFolder = dataFolder;
            string source;
            if (database.Equals(MasterName, StringComparison.OrdinalIgnoreCase))
            {
                DatabaseName = MasterName;
                // Master is in-memory here, so anything created in it is lost when this connection
                // is disposed. SQL Server keeps master on disk.
                source = ":memory:";
            }
            else
            {
                string file = FindDatabaseFile(database);
                if (file == null)
                    throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                DatabaseName = Path.GetFileNameWithoutExtension(file);
                source = file;
            }
            conn = new SqliteConnection("Data Source=" + source + ";Default Timeout=30");
            conn.Open();
            conn.CreateFunction("tsql_datetime", (object value) => value == null || value is DBNull ? null : ToDateText(value));
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        private string FindDatabaseFile(string name)
        {
            return Directory.GetFiles(dataFolder, "*.db")
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>CONVERT(datetime, x, 120): x as yyyy-mm-dd hh:mi:ss, stored as sortable text.</summary>
        private static string ToDateText(object value)
        {
            string s = System.Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            DateTime d;
            if (!DateTime.TryParseExact(s, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                int year, month;
                if (s.Length >= 7 && int.TryParse(s.Substring(0, 4), out year) && int.TryParse(s.Substring(5, 2), out month) && (month < 1 || month > 12))
                    throw new SqlError(242, "The conversion of a varchar data type to a datetime data type resulted in an out-of-range value.");
                throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            }
            if (d.Year < 1753)
                throw new SqlError(242, "The conversion of a varchar data type to a datetime data type resulted in an out-of-range value.");
            return d.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Runs a batch (or an sp_executesql statement) and writes its tokens.</summary>
        public void Run(string sql, Dictionary<string, object> parms, TokenWriter reply, bool rpc)
        {
            List<Output> outputs = new List<Output>();
            SqlError error = null;
            try
            {
                foreach (Node n in new TSqlScript(sql).Parse())
                    Execute(n, parms, outputs);
            }
            catch (SqlError e)
            {
                error = e;
            }
            catch (SqliteException e)
            {
                // Every SQLite constraint failure, including NOT NULL and foreign key failures,
                // becomes 2627 here, while SQL Server reports 515 and 547 for those. Unrecognized
                // failures are reported as syntax error 102.
                error = new SqlError(e.SqliteErrorCode == 19 ? 2627 : e.Message.Contains("no such table") ? 208 : e.Message.Contains("out-of-range") ? 242
                    : e.Message.Contains("Conversion failed") ? 241 : 102, e.Message);
            }

            int doneToken = rpc ? 0xFF : 0xFD;
            for (int i = 0; i < outputs.Count; i++)
            {
                Output o = outputs[i];
                if (o.Names != null)
                {
                    reply.ColumnMetadata(o.Names, o.Types);
                    foreach (object[] row in o.Rows)
                        reply.Row(row, o.Types);
                }
                bool last = i == outputs.Count - 1 && error == null && !rpc;
                reply.Done((ushort)(o.Status | (last ? 0 : TokenWriter.DoneMore)), o.Command, o.Count, doneToken);
            }
            if (error != null)
                reply.Error(error.Number, 16, error.Message);
            if (rpc)
                reply.ReturnStatus(error == null ? 0 : -6).Done((ushort)(error == null ? 0 : TokenWriter.DoneError), 0, 0, 0xFE);
            else if (error != null || outputs.Count == 0)
                reply.Done((ushort)(error == null ? 0 : TokenWriter.DoneError), 0, 0);
        }

        private void Execute(Node node, Dictionary<string, object> parms, List<Output> outputs)
        {
            if (node is BlockNode)
            {
                foreach (Node n in ((BlockNode)node).Items)
                    Execute(n, parms, outputs);
            }
            else if (node is IfNode)
            {
                IfNode f = (IfNode)node;
                string cond = Translate(f.Condition);
                object v = Command("SELECT CASE WHEN " + cond + " THEN 1 ELSE 0 END", f.Condition, parms).ExecuteScalar();
                Node branch = System.Convert.ToInt64(v) == 1 ? f.Then : f.Else;
                if (branch != null)
                    Execute(branch, parms, outputs);
            }
            else
            {
                outputs.Add(RunStatement(((StatementNode)node).Toks, parms));
            }
        }

        private Output RunStatement(List<Tok> toks, Dictionary<string, object> parms)
        {
            List<Tok> words = toks.Where(t => t.Kind != TokKind.Space).ToList();
            string verb = words[0].Upper ?? "";
            string second = words.Count > 1 ? words[1].Upper : null;
            Output o = new Output();

            if (verb == "CREATE" && second == "DATABASE")
            {
                CreateDatabase(words[2].Text.Trim('[', ']', '"'));
                return o;
            }
            if (verb == "SET" || verb == "USE" || verb == "PRINT")
                return o; // session settings (IDENTITY_INSERT, NOCOUNT ...) need nothing here

            if (toks.Any(t => t.Is("sys")))
                RefreshDatabaseList();
            string sql = Translate(toks);
            SqliteCommand cmd = Command(sql, toks, parms);
            if (verb == "SELECT")
            {
                ReadResult(cmd, o);
                o.Status = TokenWriter.DoneCount;
                o.Command = TokenWriter.CmdSelect;
                o.Count = o.Rows.Count;
            }
            else if (verb == "INSERT" || verb == "UPDATE" || verb == "DELETE")
            {
                o.Count = cmd.ExecuteNonQuery();
                o.Status = TokenWriter.DoneCount;
                o.Command = verb == "INSERT" ? TokenWriter.CmdInsert : verb == "UPDATE" ? TokenWriter.CmdUpdate : TokenWriter.CmdDelete;
            }
            else
            {
                cmd.ExecuteNonQuery();
            }
            return o;
        }

        private SqliteCommand Command(string sql, List<Tok> toks, Dictionary<string, object> parms)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (string name in toks.Where(t => t.Kind == TokKind.Param && !t.Text.StartsWith("@@")).Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                object value;
                if (!parms.TryGetValue(name, out value))
                    throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                foreach (string spelling in toks.Where(t => t.Kind == TokKind.Param && t.Text.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(t => t.Text).Distinct())
                    cmd.Parameters.AddWithValue(spelling, ToSqlite(value));
            }
            return cmd;
        }

        private static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            // A decimal reaches SQLite as a double, so digits beyond a double's precision are
            // lost, unlike SQL Server's exact decimal.
            if (value is decimal) return (double)(decimal)value;
            return value;
        }

        private void ReadResult(SqliteCommand cmd, Output o)
        {
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                o.Names = new List<string>();
                string[] declared = new string[n];
                for (int i = 0; i < n; i++)
                {
                    o.Names.Add(r.GetName(i));
                    declared[i] = r.GetDataTypeName(i).ToUpperInvariant();
                }
                List<object[]> raw = new List<object[]>();
                while (r.Read())
                {
                    object[] row = new object[n];
                    for (int i = 0; i < n; i++)
                        row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    raw.Add(row);
                }
                o.Types = new List<ColumnType>();
                for (int i = 0; i < n; i++)
                    o.Types.Add(TypeOf(declared[i], raw.Select(row => row[i]).Where(v => v != null)));
                o.Rows = raw.Select(row => row.Select((v, i) => Convert(v, o.Types[i])).ToArray()).ToList();
            }
        }

        /// <summary>SQL Server's type for a column: from its declared type, else from its values.</summary>
        private static ColumnType TypeOf(string declared, IEnumerable<object> values)
        {
            switch (declared)
            {
                case "INT": case "INTEGER": case "SMALLINT": case "TINYINT":
                    return values.Any(v => v is long && ((long)v > int.MaxValue || (long)v < int.MinValue)) ? ColumnType.BigInt : ColumnType.Int;
                case "BIGINT": return ColumnType.BigInt;
                case "BIT": return ColumnType.Bit;
                case "DATETIME": case "DATE": case "DATETIME2": case "SMALLDATETIME": return ColumnType.DateTime;
                case "DECIMAL": case "NUMERIC": case "MONEY": return ColumnType.Decimal;
                case "FLOAT": case "REAL": case "DOUBLE": return ColumnType.Float;
                case "VARBINARY": case "BINARY": case "IMAGE": return ColumnType.VarBinary;
                case "BLOB": return values.Any() ? ColumnType.VarBinary : ColumnType.NVarChar;
                default: return ColumnType.NVarChar;
            }
        }

        private static object Convert(object v, ColumnType t)
        {
            if (v == null) return null;
            IFormatProvider inv = CultureInfo.InvariantCulture;
            switch (t)
            {
                case ColumnType.Int: return System.Convert.ToInt32(v, inv);
                case ColumnType.BigInt: return System.Convert.ToInt64(v, inv);
                case ColumnType.Bit: return v is string ? bool.Parse((string)v) : System.Convert.ToInt64(v, inv) != 0;
                case ColumnType.Float: return System.Convert.ToDouble(v, inv);
                case ColumnType.Decimal: return System.Convert.ToDecimal(v, inv);
                case ColumnType.DateTime: return DateTime.Parse(System.Convert.ToString(v, inv), inv);
                case ColumnType.VarBinary: return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(v, inv));
                default: return v is double ? ((double)v).ToString(inv) : System.Convert.ToString(v, inv);
            }
        }

        private void CreateDatabase(string name)
        {
            if (FindDatabaseFile(name) != null || SystemDatabases.Contains(name, StringComparer.OrdinalIgnoreCase))
                throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, name + ".db")))
            {
                c.Open();
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA journal_mode=WAL";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>sys.databases (name, database_id): the system databases, then the data folder's files.</summary>
        private void RefreshDatabaseList()
        {
            // Only name and database_id exist here. IDs follow alphabetical file order, so adding
            // a database can renumber others, unlike SQL Server's fixed IDs.
            List<string> names = SystemDatabases.Concat(Directory.GetFiles(dataFolder, "*.db")
                .Select(Path.GetFileNameWithoutExtension).OrderBy(x => x, StringComparer.OrdinalIgnoreCase)).ToList();
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DROP TABLE IF EXISTS temp.sys_databases; CREATE TEMP TABLE sys_databases (name TEXT COLLATE NOCASE, database_id INT)";
                cmd.ExecuteNonQuery();
                for (int i = 0; i < names.Count; i++)
                {
                    cmd.CommandText = "INSERT INTO temp.sys_databases VALUES ($n, $i)";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("$n", names[i]);
                    cmd.Parameters.AddWithValue("$i", i + 1);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Rewrites one T-SQL statement or condition into SQLite's dialect.</summary>
        private string Translate(List<Tok> input)
        {
            List<Tok> t = input.Where((x, i) => !(x.Is("N") && i + 1 < input.Count && input[i + 1].Kind == TokKind.Str)).ToList();
            for (int i = 0; i < t.Count; i++)
            {
                int open;
                if (t[i].Is("CONVERT") && (open = TSqlScript.NextSignificant(t, i + 1)) >= 0 && t[open].IsSym("("))
                {
                    int close;
                    List<List<Tok>> args = TSqlScript.Arguments(t, open, out close);
                    // A third CONVERT argument (the style) is ignored here. Every date type goes
                    // through tsql_datetime's fixed formats, whatever style SQL Server would
                    // apply.
                    string type = TSqlScript.Join(args[0]).ToUpperInvariant();
                    string expr = Translate(args[1]);
                    string replacement = type.StartsWith("DATE") ? "tsql_datetime(" + expr + ")" : "CAST(" + expr + " AS " + type + ")";
                    t.RemoveRange(i, close - i + 1);
                    t.Insert(i, new Tok(TokKind.Word, replacement));
                }
                else if (t[i].Kind == TokKind.Param && t[i].Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    t[i] = new Tok(TokKind.Word, "last_insert_rowid()");
                }
                else if (t[i].Is("sys") && i + 2 < t.Count && t[i + 1].IsSym(".") && t[i + 2].Is("databases"))
                {
                    t.RemoveRange(i, 3);
                    t.Insert(i, new Tok(TokKind.Word, "temp.sys_databases"));
                }
                else if (t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED"))
                {
                    // Index kind is dropped, so SQLite stores no clustered order.
                    t[i] = new Tok(TokKind.Space, " ");
                }
            }

            List<Tok> words = t.Where(x => x.Kind != TokKind.Space).ToList();
            if (words.Count == 0)
                return "";
            string verb = words[0].Upper;
            if (verb == "DELETE" && words.Count > 1 && !words[1].Is("FROM"))
                t.Insert(t.IndexOf(words[0]) + 1, new Tok(TokKind.Word, " FROM"));
            if (verb == "INSERT")
                CompleteInsert(t, words);
            if (verb == "CREATE" && words.Count > 1 && words[1].Is("TABLE"))
                return TranslateCreateTable(t);
            return TSqlScript.Join(t);
        }

        /// <summary>INSERT [INTO] t VALUES (...): adds INTO, and the columns other than the identity.</summary>
        private void CompleteInsert(List<Tok> t, List<Tok> words)
        {
            int w = 1;
            if (!words[1].Is("INTO"))
                t.Insert(t.IndexOf(words[1]), new Tok(TokKind.Word, "INTO "));
            else
                w = 2;
            if (words.Count > w + 1 && words[w + 1].Is("VALUES"))
            {
                string table = words[w].Text.Trim('[', ']', '"');
                List<string> cols = new List<string>();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT name, type, pk FROM pragma_table_info($t)";
                    cmd.Parameters.AddWithValue("$t", table);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            if (!(r.GetInt64(2) == 1 && r.GetString(1).Equals("INTEGER", StringComparison.OrdinalIgnoreCase)))
                                cols.Add("[" + r.GetString(0) + "]");
                }
                t.Insert(t.IndexOf(words[w + 1]), new Tok(TokKind.Word, "(" + string.Join(", ", cols) + ") "));
            }
        }

        /// <summary>
        /// CREATE TABLE: an IDENTITY column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, and
        /// text columns compare case-blind (COLLATE NOCASE), as under SQL Server's default collation.
        /// </summary>
        private static string TranslateCreateTable(List<Tok> t)
        {
            int open = t.FindIndex(x => x.IsSym("("));
            int close;
            List<List<Tok>> defs = TSqlScript.Arguments(t, open, out close);
            List<string> result = new List<string>();
            bool hasIdentity = defs.Any(d => d.Any(x => x.Is("IDENTITY")));
            foreach (List<Tok> def in defs)
            {
                List<Tok> words = def.Where(x => x.Kind != TokKind.Space).ToList();
                if (words.Count == 0)
                    continue;
                if (hasIdentity && (words[0].Is("PRIMARY") || (words[0].Is("CONSTRAINT") && words.Any(x => x.Is("PRIMARY")))))
                    continue;
                if (words.Any(x => x.Is("IDENTITY")))
                {
                    result.Add(words[0].Text + " INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                List<Tok> d = new List<Tok>(def);
                int typeAt = d.IndexOf(words.Count > 1 ? words[1] : words[0]);
                string type = d[typeAt].Upper;
                int end = typeAt;
                int p = TSqlScript.NextSignificant(d, typeAt + 1);
                if (p >= 0 && d[p].IsSym("("))
                {
                    end = TSqlScript.Closing(d, p);
                    if (d.Skip(p).Take(end - p).Any(x => x.Is("MAX")))
                    {
                        // Other declared lengths stay, but SQLite does not enforce them. An
                        // over-long string is stored where SQL Server would raise a truncation
                        // error.
                        d.RemoveRange(p, end - p + 1);
                        end = typeAt;
                    }
                }
                if (type != null && (type.EndsWith("CHAR") || type.EndsWith("TEXT")))
                    d.Insert(end + 1, new Tok(TokKind.Word, " COLLATE NOCASE"));
                result.Add(TSqlScript.Join(d));
            }
            return TSqlScript.Join(t.Take(open)) + " (" + string.Join(", ", result) + ")";
        }
    }
}
