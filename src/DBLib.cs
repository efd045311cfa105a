/*
 * Database access layer: DbData carries a parameter value and type, DbBase holds the settings and
 * shared query and execute logic, and DbSqlServer supplies the SQL Server connection, adapter and
 * identity lookup. Initialize must run first; it builds the connection string and test-opens the
 * connection. With forceConnection set, each later call runs Open, which keeps an already open
 * connection or makes a new one. Query, Execute and their relatives report failure by returning
 * null or -1 and setting lastError, while the Safe* methods and QueryWithTimeout throw. Commands
 * run under lockObj are serialized per instance; Query and QueryWithTimeout take no lock.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;

namespace Libs
{
    public class DbData
    {
        public object param;
        public DbType type;

        /// <summary>
        /// A null or empty string becomes DBNull; a whitespace string is kept as given. With
        /// nullValue 0, new DbData(0, DbType.Int32, 0) sends NULL.
        /// </summary>
        public DbData(object param, DbType type, object nullValue = null)
            : this(type)
        {
            // A value equal to nullValue, boxed value types included, is sent as DBNull.
            if (nullValue != null && nullValue.Equals(param))
            {
                this.param = System.DBNull.Value;
            }
            else if (param == null)
            {
                this.param = System.DBNull.Value;
            }
            else if (param is string && string.IsNullOrEmpty((string)param))
            {
                this.param = System.DBNull.Value;
            }
            else
            {
                this.param = param;
            }
        }
        /// <summary>
        /// Leaves param null rather than DBNull.
        /// </summary>
        public DbData(DbType type)
        {
            this.type = type;
        }
    }

    public abstract class DbBase
    {
        /// <summary>
        /// Replaced by each Open that finds no open connection, and set to null after a failed open
        /// or a successful close.
        /// </summary>
        public DbConnection conn;
        public delegate void LogDelegate(string logMsg);
        /// <summary>
        /// When true, every query and execute method first calls Open, which returns true at once
        /// if the connection is already open.
        /// </summary>
        public bool forceConnection = true;

        // SQL Server
        protected string dbServer = "";
        protected string dbName = "";
        protected string dbUser = "";
        protected string dbPassword = "";
        protected string dbType = "";

        protected string lastError;
        protected string connectionString;
        /// <summary>
        /// Total attempts in the Query loops, not extra retries: 2 means at most two tries.
        /// </summary>
        protected int retryNo = 2;
        protected abstract DbConnection MakeConnection(string connStr);
        protected abstract DbDataAdapter MakeAdapter(string sql, DbConnection conn);
        protected abstract void MakeConnectionString();
        protected abstract int GetLastId(object cmd);
        public abstract string MakeSqlDateTime(System.DateTime dateTime);
        public abstract DbParameter MakeImageParam(string paramName, System.Drawing.Image img);
        public abstract string MakeSqlParamName(string name);
        /// <summary>
        /// Created by Initialize. Locking on null throws ArgumentNullException, so the locking
        /// methods need Initialize to have run once.
        /// </summary>
        protected object lockObj;

        /// <summary>
        /// The match ignores case; any other name returns null, and a null name throws.
        /// </summary>
        public static DbBase NewInstance(string dbType)
        {
            if (dbType.ToUpper() == "DBSQLSERVER")
                return new DbSqlServer();
            return null;
        }

        protected DbBase()
        {
        }

        public string GetLastError()
        {
            return lastError;
        }

        public string GetConnectionString()
        {
            return connectionString;
        }

        public bool IsInitialized()
        {
            return (connectionString != null);
        }

        /// <summary>
        /// Finish runs first, and when conn is null its Close fails inside its own catch and
        /// returns false, which is ignored here. Returns true only if the test open succeeded; the
        /// connection is then closed again.
        /// </summary>
        public bool Initialize(string server, string database, string user, string password)
        {
            Finish();
            if (lockObj == null)
                lockObj = new object();

            dbServer = server;
            dbName = database;
            dbUser = user;
            dbPassword = password;
            connectionString = null;
            MakeConnectionString();
            if (!Open())
            {
                // Open left conn null and its own message in lastError.
                connectionString = null;
            }
            else
            {
                Close();
            }
            return IsInitialized();
        }
        
        public void Finish()
        {
            Close();
            dbServer = "";
            dbName = "";
            dbUser = "";
            dbPassword = "";
            connectionString = null;
        }

        public bool IsOpen()
        {
            if (conn == null || conn.State != System.Data.ConnectionState.Open)
                return false;
            return true;
        }

        /// <summary>
        /// If the connection is already open it returns true but leaves "Already open." in
        /// lastError. Otherwise a new connection is made, and the result is IsOpen, so an opened
        /// connection not in the Open state counts as failure.
        /// </summary>
        public bool Open()
        {
            lastError = null;
            try
            {
                if (connectionString == null)
                {
                    conn = null;
                    lastError = "Not initialized at Open().";
                    return false;
                }
                if (IsOpen())
                {
                    lastError = "Already open.";
                    return true;
                }
                conn = MakeConnection(connectionString);
                conn.Open();
            }
            catch (System.Exception e)
            {
                lastError = "Open() exception: " + e.Message;
                conn = null;
                return false;
            }
            return IsOpen();
        }

        /// <summary>
        /// conn is cleared only after a successful Close. With conn null, the call throws inside
        /// the try and Close returns false with the message.
        /// </summary>
        public bool Close()
        {
            lastError = null;
            try
            {
                conn.Close();
                conn = null;
            }
            catch (System.Exception e)
            {
                lastError = "Close() exception: " + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Execute catches its own exceptions, so failures show up here as -1 and lastError, not as
        /// exceptions.
        /// </summary>
        public int ExecuteAndProvideTimeout(string sql, int timeout)
        {
            try
            {
                return Execute(sql, null, timeout);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a SqlCommand and casts conn to SqlConnection, so it works only with DbSqlServer
        /// connections. Unlike Query, it rethrows the last failure after the retries instead of
        /// setting lastError.
        /// </summary>
        public DataSet QueryWithTimeout(string sql, int timeOut)
        {
            lastError = null;
            if (forceConnection && !Open())
                return null;
            if (!IsOpen())
            {
                lastError = "DB not open at Query().";
                return null;
            }
            int retry = retryNo;
            bool success = false;
            System.Exception exceptionFind = null;
            DataSet dataSet = null;
            while (retry > 0 && !success)
            {
                retry--;
                try
                {

                    DbDataAdapter a = DbSqlServer.MakeAdapterCommand(new SqlCommand(sql, (SqlConnection)conn) { CommandTimeout = timeOut });
                    dataSet = new DataSet();
                    a.Fill(dataSet);
                    // Cleared on success so an earlier failed attempt is not thrown.
                    exceptionFind = null;
                    success = true;
                }
                catch (SqlException e)
                {
                    // SqlClient reports a command timeout as error number -2; it is rethrown at
                    // once with no second attempt.
                    if (e.Errors[0].Number == -2)
                    {                        
                        throw;
                    }
                    success = false;
                    dataSet = null;
                    exceptionFind = e;
                }
                catch (System.Exception e)
                {
                    success = false;
                    dataSet = null;
                    exceptionFind = e;
                }
            }
            // Non-null only when the final attempt failed.
            if (exceptionFind != null)
            {
                throw exceptionFind;
            }
            return dataSet;
        }

        /// <summary>
        /// Runs the SQL through the subclass adapter with up to retryNo attempts. It returns the
        /// filled DataSet, or null with the message and SQL in lastError.
        /// </summary>
        public DataSet Query(string sql)
        {
            lastError = null;

            if (forceConnection && !Open())
                return null;
            if (!IsOpen())
            {
                lastError = "DB not open at Query().";
                return null;
            }

            int retry = retryNo;
            bool success = false;
            System.Exception exceptionFind = null;
            DataSet dataSet = null;
            while (retry > 0 && !success)
            {
                retry--;
                try
                {
                    DbDataAdapter dataAdapter = MakeAdapter(sql, conn);
                    dataSet = new DataSet();
                    dataAdapter.Fill(dataSet);
                    exceptionFind = null;
                    success = true;
                }
                catch (System.Exception e)
                {
                    success = false;
                    dataSet = null;
                    exceptionFind = e;
                }
            }
            if (exceptionFind != null)
            {
                lastError = string.Format("Exception on Query [Message: {0}] [SQL: {1}]", exceptionFind.Message, sql);
            }
            return dataSet;
        }

        /// <summary>
        /// Query with its parameters bound as the other Safe* methods bind them; on failure
        /// lastError is set and null is returned.
        /// </summary>
        public DataSet SafeQuery(string sql, Dictionary<string, DbData> param)
        {
            lastError = null;
            if (forceConnection && !Open())
                return null;
            if (!IsOpen())
            {
                lastError = "DB not open at SafeQuery().";
                return null;
            }
            try
            {
                DbDataAdapter dataAdapter = MakeAdapter(sql, conn);
                // A null dictionary throws here; the catch turns that into a null result.
                foreach (var p in param)
                {
                    DbParameter dbParam = dataAdapter.SelectCommand.CreateParameter();
                    dbParam.ParameterName = p.Key;
                    dbParam.DbType = p.Value.type;
                    dbParam.Value = p.Value.param;
                    dataAdapter.SelectCommand.Parameters.Add(dbParam);
                }
                DataSet dataSet = new DataSet();
                lock (lockObj)
                {
                    dataAdapter.Fill(dataSet);
                }
                return dataSet;
            }
            catch (System.Exception e)
            {
                lastError = string.Format("Exception on SafeQuery [Message: {0}] [SQL: {1}]", e.Message, sql);
                return null;
            }
        }

        /// <summary>
        /// Throws on every failure instead of using lastError. With checkRes it requires exactly
        /// one affected row: an update that touches 0 or 3 rows throws, with the SQL and parameter
        /// values in the message.
        /// </summary>
        public int SafeExecute(string sql, Dictionary<string, DbData> param, LogDelegate delLog = null, bool checkRes=true)
        {
            if (forceConnection && !Open())
                throw new System.Exception("Cannot reonpen Connection.");
            if (!IsOpen())
                throw new System.Exception("Connection is closed.");

            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // Seconds; the provider stops the command after 30 s.
            cmd.CommandTimeout = 30;

            foreach (var p in param)
            {
                DbParameter dbParam = cmd.CreateParameter();               
                dbParam.ParameterName = p.Key;
                dbParam.DbType = p.Value.type;
                dbParam.Value = p.Value.param;
                cmd.Parameters.Add(dbParam);
            }

            int res = 0;
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                stopwatch.Start();
                lock (lockObj)
                {
                    res = cmd.ExecuteNonQuery();
                }
            }
            catch
            {
                // The finally block below still runs after this rethrow, so slow failures are
                // logged as well.
                cmd.Dispose();
                throw;
            }
            finally
            {
                stopwatch.Stop();
                // Fires only for runs longer than 30000 ms.
                if (delLog != null && stopwatch.ElapsedMilliseconds > 30000)
                {
                    delLog(string.Format("Timeout executing safeExec. Time [{0}] SQL [{1}]", stopwatch.ElapsedMilliseconds, sql));
                }
            }
            if (checkRes && res != 1)
            {
                string SQL = string.Format("SQL = [{0}]", cmd.CommandText);
                string PRMs = "Parameters = ";
                foreach (DbParameter cmdpar in cmd.Parameters)
                {
                    PRMs += string.Format(" [{0}] ", cmdpar.Value);
                }
                cmd.Dispose();
                throw new System.Exception(string.Format("Error res != 1 -- {0} {1}", SQL, PRMs));
            }
            cmd.Dispose();
            return res;
        }

        /// <summary>
        /// The caller owns the returned reader and must close it. MultipleActiveResultSets in the
        /// connection string lets other commands share the connection while it is open.
        /// </summary>
        public DbDataReader SafeExecuteReader(string sql, Dictionary<string, DbData> param, LogDelegate delLog = null)
        {
            if (forceConnection && !Open())
                throw new System.Exception("Cannot reonpen Connection.");
            if (!IsOpen())
                throw new System.Exception("Connection is closed.");

            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = 30;

            foreach (var p in param)
            {
                DbParameter dbParam = cmd.CreateParameter();
                dbParam.ParameterName = p.Key;
                dbParam.DbType = p.Value.type;
                dbParam.Value = p.Value.param;
                cmd.Parameters.Add(dbParam);
            }
            
            DbDataReader res = null;
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                stopwatch.Start();
                lock (lockObj)
                {
                    res = cmd.ExecuteReader();
                }
            }
            catch
            {
                cmd.Dispose();
                throw;
            }
            finally
            {
                stopwatch.Stop();
                if (delLog != null && stopwatch.ElapsedMilliseconds > 30000)
                {
                    delLog(string.Format("Timeout executing safeExec. Time [{0}] SQL [{1}]", stopwatch.ElapsedMilliseconds, sql));
                }
            }
            cmd.Dispose();
            return res;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the result has no rows.
        /// </summary>
        public object SafeExecuteScalar(string sql, Dictionary<string, DbData> param, LogDelegate delLog = null)
        {
            if (forceConnection && !Open())
                throw new System.Exception("Cannot reonpen Connection.");
            if (!IsOpen())
                throw new System.Exception("Connection is closed.");

            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = 30;

            foreach (var p in param)
            {
                DbParameter dbParam = cmd.CreateParameter();
                dbParam.ParameterName = p.Key;
                dbParam.DbType = p.Value.type;
                dbParam.Value = p.Value.param;
                cmd.Parameters.Add(dbParam);
            }
            

            object res = null;
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                stopwatch.Start();
                lock (lockObj)
                {

                    res = cmd.ExecuteScalar();
                }
            }
            catch
            {
                cmd.Dispose();
                throw;
            }
            finally
            {
                stopwatch.Stop();
                if (delLog != null && stopwatch.ElapsedMilliseconds > 30000)
                {
                    delLog(string.Format("Timeout executing safeExec. Time [{0}] SQL [{1}]", stopwatch.ElapsedMilliseconds, sql));
                }
            }
            cmd.Dispose();
            return res;
        }

        /// <summary>
        /// Uses a 300 s command timeout. The insert and GetLastId run inside the same lock, and
        /// Monitor locks are reentrant, so GetLastId's Query on the same open connection can follow
        /// with no other locked command on this instance in between.
        /// </summary>
        public int SafeExecuteAndGetLastId(string sql, Dictionary<string, DbData> param, out int lastId, LogDelegate delLog = null)
        {
            int res = -1;
            lastId = -1;
            
            if (forceConnection && !Open())
                throw new System.Exception("Cannot reonpen Connection.");
            if (!IsOpen())            
                throw new System.Exception("Connection is closed.");
            
            
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 300;
                foreach (var p in param)
                {
                    DbParameter dbParam = cmd.CreateParameter();
                    dbParam.ParameterName = p.Key;
                    dbParam.DbType = p.Value.type;
                    dbParam.Value = p.Value.param;

                    cmd.Parameters.Add(dbParam);
                }
                lock (lockObj)
                {
                    try
                    {
                        stopwatch.Start();
                        res = cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        stopwatch.Stop();
                    }
                    stopwatch.Reset();
                    try
                    {
                        stopwatch.Start();
                        lastId = GetLastId(cmd);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        stopwatch.Stop();
                    }
                }

                // Any count other than one row throws, listing the SQL and the parameter values.
                if (res != 1)
                {
                    string SQL = string.Format("SQL = [{0}]", cmd.CommandText);
                    string PRMs = "Parameters = ";
                    foreach (DbParameter cmdpar in cmd.Parameters)
                    {
                        PRMs += string.Format(" [{0}] ", cmdpar.Value);
                    }
                    throw new System.Exception(string.Format("Error res != 1 -- {0} {1}", SQL, PRMs));
                }
                cmd.Dispose();
            }
            catch
            {
                throw;
            }

            return res;
        }

        public int Execute(string sql)
        {
            return Execute(sql, null);
        }

        /// <summary>
        /// paramList must hold provider DbParameter objects for AddRange. A null timeout keeps the
        /// provider default. Returns the affected-row count, or -1 on failure; ExecuteNonQuery
        /// itself also returns -1 for statements that count no rows.
        /// </summary>
        public int Execute(string sql, System.Array paramList, int? timeout = null)
        {
            lastError = null;

            if (forceConnection && !Open())
                return -1;
            if (!IsOpen())
            {
                lastError = "DB not open at Execute().";
                return -1;
            }
            try
            {
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                if (timeout.HasValue)
                    cmd.CommandTimeout = timeout.Value;
                if (paramList != null)
                    cmd.Parameters.AddRange(paramList);
                lock(lockObj)
                    return cmd.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                lastError = "Execute() exception: " + e.Message;
                return -1;
            }
        }

        /// <summary>
        /// Returns the new identity, not a row count, or -1 on failure with lastError set.
        /// </summary>
        public int ExecuteAndGetLastId(string sql, System.Array paramList, out int lastId)
        {
            lastId = -1;
            lastError = null;

            if (forceConnection && !Open())
                return -1;
            if (!IsOpen())
            {
                lastError = "DB not open at Execute().";
                return -1;
            }
            try
            {
                lock (lockObj)
                {
                    DbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    if (paramList != null)
                        cmd.Parameters.AddRange(paramList);

                    cmd.ExecuteNonQuery();
                    lastId = GetLastId(cmd);
                }
                return lastId;
            }
            catch (System.Exception e)
            {
                lastError = "Execute() exception: " + e.Message;
                return -1;
            }
        }

        /// <summary>
        /// For an enum {A = 0, B = 1}, column c and alias x, this gives "(CASE c WHEN '0' THEN 'A'
        /// WHEN '1' THEN 'B'  END) as 'x'". Unboxing to int throws for enums whose underlying type
        /// is not int.
        /// </summary>
        public static string MakeSqlEnumCase(System.Type t, string column, string alias)
        {
            string select = "(CASE " + column;
            var enumNames = System.Enum.GetNames(t);
            foreach (string s in enumNames)
            {
                var value = (int)System.Enum.Parse(t, s);
                select += " WHEN '" + value + "' THEN '" + s + "' ";
            }
            select += " END) as '" + alias + "'";
            return select;
        }
    }

    public class DbSqlServer : DbBase
    {
        public DbSqlServer()
        {
        }

        protected override DbConnection MakeConnection(string connStr)
        {
            return new SqlConnection(connStr);
        }

        protected override DbDataAdapter MakeAdapter(string sql, DbConnection dbConn)
        {
            return new SqlDataAdapter(sql, (SqlConnection)dbConn);
        }

        public static DbDataAdapter MakeAdapterCommand(SqlCommand selectCmd)
        {
            return new SqlDataAdapter(selectCmd);
        }

        /// <summary>
        /// The database clause is omitted when dbName is blank, leaving the login's default
        /// database.
        /// </summary>
        protected override void MakeConnectionString()
        {
            if (!string.IsNullOrWhiteSpace(dbName))
            {
                connectionString = "server=" + dbServer + "; database=" + dbName + "; user id=" + dbUser + "; password=" + dbPassword + "; MultipleActiveResultSets = True";
            }
            else
            {
                connectionString = "server=" + dbServer + "; user id=" + dbUser + "; password=" + dbPassword + "; MultipleActiveResultSets = True";
            }
        }

        protected override int GetLastId(object cmd)
        {
            DataSet dataSet = Query("SELECT @@IDENTITY");
            if (dataSet == null)
                throw new System.Exception(GetLastError());
            return System.Convert.ToInt32(dataSet.Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Yields SQL text for embedding in a statement, not a parameter, with whole seconds only.
        /// </summary>
        public override string MakeSqlDateTime(System.DateTime dateTime)
        {
            // Style 120 is the ODBC canonical yyyy-mm-dd hh:mi:ss.
            return "CONVERT(DATETIME,'" + dateTime.ToString("yyyy-MM-dd HH:mm:ss") + "',120)";
        }

        /// <summary>
        /// Always encodes as JPEG, and adds the "@" prefix itself, so paramName is given without
        /// it.
        /// </summary>
        public override DbParameter MakeImageParam(string paramName, System.Drawing.Image bitmap)
        {
            byte[] data = null;
            if (bitmap != null)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                data = stream.ToArray();
            }
            // A null image gives a parameter whose Value is DBNull, so it is sent as NULL.
            return new SqlParameter("@" + paramName, SqlDbType.Image) { Value = (object)data ?? System.DBNull.Value };
        }

        public override string MakeSqlParamName(string name)
        {
            return "@" + name;
        }

        /// <summary>
        /// Quotes are doubled, so a'b is searched as 'a''b'. Query returns null rather than
        /// throwing on failure, and that case yields false; other exceptions become
        /// CannotQueryException.
        /// </summary>
        public bool CheckDatabaseExistance(string name)
        {
            bool exists = false;
            try
            {
                string sql = string.Format("SELECT database_id FROM sys.databases WHERE Name = '{0}'", (name ?? "").Replace("'", "''"));
                DataSet dataSet = Query(sql);
                int id = -1;
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && int.TryParse(dataSet.Tables[0].Rows[0][0].ToString(), out id))
                {
                    exists = id > 0;
                }
            }
            catch
            {
                throw new CannotQueryException("Cannot Query Rendanex Database");
            }
            return exists;
        }
    }
}
