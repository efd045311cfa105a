/*
 * Moves data between a SQL Server schema and the application's objects through one shared
 * DbSqlServer connection. The tables include POS, Device, Station, Filter, Store, Operator, Event,
 * Detail and Video. Initialize must run first: it keeps the configuration, then builds and opens
 * the connection that every other method reads and writes through. Read methods run a query, check
 * the returned DataSet and copy columns row by row into POS, Device, FilterRestrictions and
 * similar objects, often calling other read methods to fill nested parts. Write methods build SQL
 * text, bind values through dictionaries of DbData keyed by parameter name, and compare the
 * returned count or id with an expected value, throwing when they differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace Libs
{
    /// <summary>
    /// Every public method assumes Initialize has already succeeded, because each one dereferences
    /// globalDbConn; none of them opens or reopens the connection itself.
    /// </summary>
    public class RendanexDatabase
    {
        #region "Constantes para Database"

        /// <summary>
        /// Column names used as DataRow indexers by the POS readers (GetRegisteredPos, GetPosById,
        /// GetPosByNo). scrText also indexes the Name column of PosType and Evaluation, is the
        /// column handed to the insert builders, and is the parameter name in the
        /// ArgumentNullException messages, so renaming it affects all of these at once.
        /// </summary>
        private const string id = "PosId";
        private const string scrText = "Name";
        private const string timeBef = "TimeBefore";
        private const string timeAfter = "TimeAfter";
        private const string resol = "VideoResolution";
        private const string freqVideo = "VideoFrequency";
        private const string channel = "Channel";
        private const string posNo = "PosNo";
        private const string isActive = "IsActive";
        private const string isProc = "IsProcessing";
        private const string saveDebImg = "MustSaveAllImages";
        private const string skippedFrames = "SkippedFrames";
        private const string discardTime = "MovementTimeout";

        /// <summary>
        /// deviceId indexes both POS.DeviceId and the Device table's own id column (FindDevice,
        /// GetDeviceIdByName, GetDevicesFromDB). posTypeId is the POS column for the type and also
        /// the table name AddPosType passes to SqlHelper.InsertBuilder.
        /// </summary>
        private const string deviceId = "DeviceId";
        private const string posTypeId = "PosType";
        #endregion

        #region "Global Conns and Configs"
        /// <summary>
        /// Set only by Initialize and returned as the same reference by GetDatabaseConfs; null
        /// until Initialize has run.
        /// </summary>
        private DatabaseConfs configs;
        /// <summary>
        /// The single connection every query and command goes through, protected so a derived class
        /// shares the same object; replaced by a new instance each time Initialize is called.
        /// </summary>
        protected DbSqlServer globalDbConn;
        #endregion

        /// <summary>
        /// Hands back the configuration object exactly as Initialize received it, or null before
        /// Initialize.
        /// </summary>
        public DatabaseConfs GetDatabaseConfs()
        {
            return configs;
        }

        /// <summary>
        /// Returns true only when the Evaluation query yields at least one row. An empty Evaluation
        /// table gives false just as an unreachable server does, and any exception from the query
        /// is swallowed into false, so the result cannot tell the two cases apart.
        /// </summary>
        public bool TestServerConnection(){
            string sqlQuery = "Select * from Evaluation";
            
            try
            {
                DataSet ds = globalDbConn.Query(sqlQuery);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    return true;
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Keeps the configuration, creates a new DbSqlServer and initializes it with server,
        /// database, user and password. If that reports failure, a DataException carries the
        /// connection's last error and Open is never reached. The force-connection flag is copied
        /// onto the connection before Open is called.
        /// </summary>
        public void Initialize(DatabaseConfs dbConfs)
        {
            configs = dbConfs;

            // Replaces any connection object left over from an earlier Initialize call; this
            // method makes no other call on the previous one.
            globalDbConn = new DbSqlServer();
            if (!globalDbConn.Initialize(dbConfs.dbServer, dbConfs.dbName, dbConfs.dbUser, dbConfs.dbPasswd))
                throw new DataException(String.Format("Error initializing Database, LastError = {0}", globalDbConn.GetLastError()));

            globalDbConn.forceConnection = dbConfs.dbForceConn;
            globalDbConn.Open();
        }
        /// <summary>
        /// Turns a raw column value into a usable default: DBNull becomes String.Empty for string,
        /// and a boxed int 0 for both int and decimal. Because the decimal case also yields an int,
        /// callers pass decimals through Convert.ToDecimal and only unbox the int case with (int).
        /// For bool every value goes through Convert.ToInt32 and only 1 yields true. Other types,
        /// and non-null values of string, int or decimal, are returned unchanged.
        /// </summary>
        public object AtributeValueDB(object value, Type tp)
        {
            //if the operation will be with a string and the value is null, then it will return a emptystring that will be treated
            //OR if the operation is with an int or decimal that return 0;

            if (tp.Equals(typeof(string)) && value == DBNull.Value)
                return String.Empty;
            else if (tp.Equals(typeof(int)) && value == DBNull.Value)
                return 0;
            else if (tp.Equals(typeof(decimal)) && value == DBNull.Value)
                return 0;
            else if (tp.Equals(typeof(bool)))
            {
                // Example: a bit column read as true converts to 1 and gives true; 0 or 2 gives
                // false. A DBNull here reaches Convert.ToInt32, which throws InvalidCastException
                // for DBNull.
                if (Convert.ToInt32(value) == 1)
                    return true;

                return false;
            }

            // A non-null int column is returned as it came from the reader, so callers that unbox
            // with (int) depend on the column arriving as a 32-bit integer.
            return value;
        }

        /// <summary>
        /// Returns the PosId values linked to a filter in FilterPos, in the order the query returns
        /// them; a filter with no links gives an empty list. A null DataSet throws DataException
        /// carrying the connection's last error. The integer filter id is formatted straight into
        /// the SQL text.
        /// </summary>
        private List<int> GetRelatedPosList(int filterId)
        {
            string sqlQuery = string.Format("Select PosId as ID from FilterPos where FilterId = {0}", filterId);
            DataSet ds = globalDbConn.Query(sqlQuery);

            if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count < 0)
                throw new DataException(String.Format("Error querying FilterPos for FilterId - FilterId : [{0}] Message : [{1}]", filterId, globalDbConn.GetLastError()));

            List<int> posIds = new List<int>();
            foreach (DataRow drow in ds.Tables[0].Rows)
                posIds.Add(Convert.ToInt32(drow["ID"]));

            return posIds;
        }

        /// <summary>
        /// Builds one ProductInfo per FilterProduct row of the filter: code, name and whether the
        /// product is marked as contained. A null DataSet throws DataException with the
        /// connection's last error text.
        /// </summary>
        private List<ProductInfo> GetRelatedProductList(int filterId)
        {
            string sqlQuery = string.Format("Select * from FilterProduct where FilterId = {0}", filterId);
            DataSet ds = globalDbConn.Query(sqlQuery);

            if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count < 0)
                throw new DataException(String.Format("Error querying FilterPos for FilterId - FilterId : [{0}] Message : [{1}]", filterId, globalDbConn.GetLastError()));

            List<ProductInfo> pinfoList = new List<ProductInfo>();

            foreach (DataRow drow in ds.Tables[0].Rows)
            {
                ProductInfo prod = new ProductInfo();

                // ToString is applied to the column before AtributeValueDB sees it, and
                // DBNull.ToString gives an empty string, so Code and Name hold "" rather than null
                // when the column is NULL.
                string code = AtributeValueDB(drow["ProductCode"].ToString(), typeof(string)).ToString();
                prod.Code = code;

                string productName = AtributeValueDB(drow["ProductName"].ToString(), typeof(string)).ToString();
                prod.Name = productName;

                if (prod.Code != null || prod.Name != null)
                {
                    // Contained goes through the bool path of AtributeValueDB, so only a stored
                    // value of 1 marks the product as contained, and a NULL Contained throws from
                    // Convert.ToInt32.
                    prod.IsContained = Convert.ToBoolean(AtributeValueDB(drow["Contained"], typeof(bool)));
                    pinfoList.Add(prod);
                }
            }


            return pinfoList;
        }

        /// <summary>
        /// Inserts a PosType row with the given name and returns its TypeId.
        /// SqlHelper.InsertBuilder builds the SQL and the parameter dictionary for table "PosType"
        /// from the single Name column description, and an empty SQL or null dictionary stops
        /// before anything runs. Any execute result other than 1 throws DataException with the
        /// result and last error.
        /// </summary>
        public int AddPosType(string typeName)
        {
            List<SqlParameterDescription> lst = new List<SqlParameterDescription>();
            DbData dtName = new DbData(typeName, DbType.AnsiString);
            lst.Add(new SqlParameterDescription(scrText, dtName, String.Empty, String.Empty));

            string sql;
            Dictionary<string, DbData> ps;

            SqlHelper.InsertBuilder(posTypeId, lst, out sql, out ps);
            if (String.IsNullOrWhiteSpace(sql) || ps == null)
                    throw new Exception("Coudn't load query or parameters");
                
            int ios = globalDbConn.SafeExecute(sql, ps, null, true);

            if (ios != 1 )
                throw new DataException("Safe Execute returned [" + ios + "] [" + globalDbConn.GetLastError() + "]");
            
            // The new id is found by reloading the whole PosType table and taking the first key
            // whose name equals typeName exactly; with duplicate names this is whichever matching
            // entry the dictionary enumerates first, and no match throws InvalidOperationException
            // from First.
            return (from x in GetPosTypeDictFromDb() where x.Value == typeName select x.Key).First();
        }

        /// <summary>
        /// Maps TypeId to Name for every PosType row; a null DataSet gives an empty dictionary.
        /// Dictionary.Add throws ArgumentException if two rows share a TypeId, and a NULL name
        /// becomes an empty string through ToString.
        /// </summary>
        public Dictionary<int, string> GetPosTypeDictFromDb()
        {
            string query= "Select * from PosType";
            
            DataSet ds = globalDbConn.Query(query);
            Dictionary<int, string> dict = new Dictionary<int, string>();
            
            if (ds != null && ds.Tables[0] != null)
            {
                foreach (DataRow drow in ds.Tables[0].Rows)
                {
                    dict.Add(Convert.ToInt32(drow["TypeId"]), drow[scrText].ToString());
                }
            }

            return dict;
        }

        /// <summary>
        /// Loads one PosType by TypeId from the first row returned; no row throws a plain Exception
        /// that names the id. Both GetRegisteredPos and GetPosById call this once per POS that has
        /// a type.
        /// </summary>
        public PosType GetPosType(int id)
        {
            string query = string.Format("Select * from [PosType] where TypeId = {0}",id.ToString());
            DataSet ds = globalDbConn.Query(query);

            if (ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                return new PosType(Convert.ToInt32(ds.Tables[0].Rows[0]["TypeId"]), (ds.Tables[0].Rows[0][scrText]).ToString());

            else
                throw new Exception(String.Format("Error querying PosType. Id [{0}]", id.ToString()));
        }

        /// <summary>
        /// Returns the number of Station rows from COUNT(*), or -1 when the DataSet is null or
        /// anything inside the try throws. The Query call sits outside the try, so an exception
        /// raised by the query itself reaches the caller instead of becoming -1.
        /// </summary>
        public int CheckRegisteredStationNo()
        {
            string sql = "Select COUNT(*) from Station";

            DataSet ds = globalDbConn.Query(sql);

            try
            {
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count < 0)
                    return -1;

                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
            catch 
            {
                return -1;
            }
        }

        /// <summary>
        /// Loads one filter and requires exactly one Filter row; zero or several rows throw
        /// DataException with the id and last error. The row is turned into a FilterRestrictions by
        /// GetFilterFromDataRow, which runs two more queries for its POS list and product list.
        /// </summary>
        public FilterRestrictions GetFilterById(int filterId)
        {
            FilterRestrictions flt;
            
            string sqlQuery = String.Format("Select * from Filter where FilterId = {0}", filterId);
            DataSet ds = globalDbConn.Query(sqlQuery);

            if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count != 1)
                throw new DataException(String.Format("Error querying for FilterId - FilterId : [{0}] Message : [{1}]", filterId, globalDbConn.GetLastError()));


            flt = GetFilterFromDataRow(ds.Tables[0].Rows[0]);

            return flt;
        }

        /// <summary>
        /// Writes the license enum's integer value into LastValidatedVersion of every Configuration
        /// row, since the statement has no WHERE; VerifyLicenseVersion reads the value back from
        /// the first row.
        /// </summary>
        public void UpdateLastLoadedLicense(LicenseType appType)
        {
            string insertSql = String.Format("Update [Configuration] set [LastValidatedVersion] = {0}", (int)appType);
            globalDbConn.Execute(insertSql);
        }

        /// <summary>
        /// Inserts a device unless a row with the same type and serial already exists, then, for a
        /// board with a station serial, folds a placeholder station into the real one. Name, IP,
        /// user and password are bound as parameters with null turned into an empty string; type,
        /// port and the active flag are formatted into the SQL as numbers, active written as 1 or
        /// 0.
        /// </summary>
        public void TryInsertDevice(DeviceTypes devType, string serialNo, string deviceLabel, 
            bool active, string ip = null, string user = null, string passw = null, 
            int? port = null, string stationSer = null)
        {
            string sqlInsert = string.Empty;
            Dictionary<string, DbData> devParms = new Dictionary<string, DbData>();

            // A blank serial is rejected before any SQL runs, because the serial is the key of the
            // existence check in both insert forms.
            if ( string.IsNullOrWhiteSpace(serialNo) )
                throw new ArgumentException("Error while trying to inser Device.");

            devParms["@devSerial"] = new DbData(serialNo, DbType.AnsiString);
            devParms["@devName"] = new DbData(deviceLabel ?? string.Empty, DbType.AnsiString);
      
            if (devType == DeviceTypes.Board)
            {
                // A board is stored with only serial, type, name and active flag. The existence
                // check keys on type plus serial, so the same serial may exist once per device
                // type.
                sqlInsert = String.Format("If not exists (select deviceId from [Device] where DeviceType={0} and SerialNumber=@devSerial) insert into [Device] (SerialNumber, DeviceType, DeviceName,Active) Values(@devSerial,{0},@devName,{1})", ((int)devType).ToString(), Convert.ToInt32(active));
            }
            else
            {
                devParms["@devIp"] = new DbData(ip ?? string.Empty, DbType.AnsiString);
                devParms["@devUser"] = new DbData(user ?? string.Empty, DbType.AnsiString);
                devParms["@devPassw"] = new DbData(passw ?? string.Empty, DbType.AnsiString);
                // This insert names no columns, so the values must follow the Device table's
                // column order: serial, type, IP, user, password, name, port, active. A null port
                // is written as NULL.
                sqlInsert = String.Format("If not exists (select deviceId from [Device] where DeviceType={0} and SerialNumber=@devSerial) insert into [Device] Values(@devSerial,{0},@devIp,@devUser,@devPassw,@devName,{1},{2})", ((int)devType).ToString(), port?.ToString() ?? "NULL", Convert.ToInt32(active));
            }

            // Success is judged only by lastId leaving its starting value of -1; the count
            // returned into val is not used afterwards.
            int lastId = -1;
            int val = globalDbConn.SafeExecuteAndGetLastId(sqlInsert, devParms, out lastId);

            if (lastId == -1)
            {
                throw new Exception("Error inserting Device");
            }

            // Only a board with a known station serial triggers the station merge below.
            if (devType == DeviceTypes.Board && !string.IsNullOrWhiteSpace(stationSer)) {
                //inserido o device da estação (cam), se esta estação tem algum pos dummy, adicione na station e faça update no device id do pos.
                UInt32 code;
                // Derives an install code from the board serial through SoftKey and writes it as
                // lowercase hexadecimal with format "x", for example 255 becomes "ff"; the merge
                // below matches this text against Station.InstallCode.
                SoftKey.GetInstCode("Rendanex", serialNo, out code);
                String install = code.ToString("x");

                // Runs only when a station exists with this install code and no StationCode. It
                // moves that station's POS rows to the station registered under the serial with an
                // empty InstallCode, copies the install code onto that station, deletes the
                // placeholder, then points every POS of the merged station at the new device. The
                // order matters: POS rows must move before the placeholder is deleted, and the
                // last update finds the station only after its InstallCode has been set.
                sqlInsert = @"IF EXISTS (Select * from Station where StationCode IS NULL and InstallCode = @iCode)
                            BEGIN
                               Update POS Set StationId = (Select StationId from Station where StationCode = @stCode and InstallCode = '') where StationId = (Select StationId from Station where InstallCode = @iCode and StationCode is null);
                               Update Station Set InstallCode = @iCode where StationCode = @stCode and InstallCode = '';
                               Delete Station Where InstallCode = @iCode and StationCode is null;
                               UPDATE POS Set DeviceId = @devId where StationId = (Select StationId from Station where StationCode = @stCode and InstallCode = @iCode);
                            END";
                Dictionary<String,DbData> parms = new Dictionary<string,DbData>();
                DbData iCode = new DbData(install, DbType.AnsiString);
                DbData stCode = new DbData(stationSer, DbType.AnsiString);
                DbData deviceId = new DbData(lastId, DbType.Int32);
                parms["iCode"] = iCode;
                parms["stCode"] = stCode;
                parms["devId"] = deviceId;

                // The result is not inspected, so when no placeholder station exists the batch
                // does nothing and the method returns normally.
                globalDbConn.SafeExecute(sqlInsert, parms, null, false);
            }

        }

        /// <summary>
        /// Sets Active to 1 or 0 for one device and returns whatever Execute returns; both values
        /// are formatted into the SQL as integers.
        /// </summary>
        public int ActivateOrDeactivateDevice(int deviceId, bool active)
        {
            string insertSql = String.Format("Update [Device] set Active={0} where DeviceId = {1}", Convert.ToInt32(active), deviceId);
            return globalDbConn.Execute(insertSql);
        }

        /// <summary>
        /// Returns the DeviceId of the first device whose SerialNumber matches, or -1 when none
        /// does. The type is not part of the search, so a serial stored under two device types
        /// (which TryInsertDevice permits) yields whichever row comes first. A null serial is
        /// searched as an empty string, and a null DataSet throws.
        /// </summary>
        public int FindDevice(string serialNo)
        {
            string sqlInsert = "Select deviceId from device where SerialNumber = @devSerial";
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@devSerial"] = new DbData(serialNo ?? string.Empty, DbType.AnsiString);
            DataSet ds = globalDbConn.SafeQuery(sqlInsert, parms);

            if (ds == null)
                throw new Exception("Error checking if device exists. SQL: " + sqlInsert);

            if (ds.Tables[0].Rows.Count > 0)
                return Convert.ToInt32(ds.Tables[0].Rows[0][deviceId]);

            return -1;
        }

        /// <summary>
        /// Overwrites every editable column of one device and returns SafeExecute's result. Text
        /// values are parameters with null turned into an empty string, while port, id and active
        /// are formatted into the SQL; the placeholders are out of order, with {0} the port, {1}
        /// the device id and {2} the active flag.
        /// </summary>
        public int UpdateDevice(int devId, string devName, string devIp, string devUser, string devPassw, string serial, int port, bool active)
        {
            string insertSql = String.Format("Update [Device] set DeviceName=@devName,DeviceIP = @devIp, DeviceUser= @devUser, DevicePassword = @devPassw, SerialNumber = @devSerial, DevicePort={0}, Active = {2} where DeviceId = {1}",
                port, devId, Convert.ToInt32(active));
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@devName"] = new DbData(devName ?? string.Empty, DbType.AnsiString);
            parms["@devIp"] = new DbData(devIp ?? string.Empty, DbType.AnsiString);
            parms["@devUser"] = new DbData(devUser ?? string.Empty, DbType.AnsiString);
            parms["@devPassw"] = new DbData(devPassw ?? string.Empty, DbType.AnsiString);
            parms["@devSerial"] = new DbData(serial ?? string.Empty, DbType.AnsiString);
           return globalDbConn.SafeExecute(insertSql, parms);
        }

        /// <summary>
        /// Returns the id of the first device with exactly this DeviceName; no match throws
        /// DataException, unlike FindDevice, which returns -1 for an unknown serial.
        /// </summary>
        public int GetDeviceIdByName(string devName)
        {
            string query = "Select DeviceId from device where DeviceName=@devName";
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@devName"] = new DbData(devName ?? string.Empty, DbType.AnsiString);
            DataSet ds = globalDbConn.SafeQuery(query, parms);

            if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count < 1)
                throw new DataException(String.Format("Error querying device by name. Device Name: {0} -  Message : [{1}]", devName, globalDbConn.GetLastError()));


            return Convert.ToInt32(ds.Tables[0].Rows[0][deviceId]);
        }

        /// <summary>
        /// Builds a Device from the first matching row. A NULL DevicePort becomes -1, and NULL text
        /// columns become empty strings through ToString, whereas GetDevicesFromDB keeps them as
        /// null. Active is passed straight to Convert.ToBoolean, so a NULL there throws
        /// InvalidCastException; no row at all throws DataException with the id and last error.
        /// </summary>
        public Device GetDeviceById(int devId)
        {
            string query = "Select * from device where DeviceID = " + devId.ToString();
            DataSet ds = globalDbConn.Query(query);

            if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count < 1)
                throw new DataException(String.Format("Error querying specific devices. Device ID: {0} -  Message : [{1}]", devId.ToString(), globalDbConn.GetLastError()));

            DataRow dr = ds.Tables[0].Rows[0];

            int devPort = -1;
            if (!(dr["DevicePort"] is DBNull))
                    devPort = Convert.ToInt32(dr["DevicePort"]);

            return   new Device(devId, (DeviceTypes)Convert.ToInt32(dr["DeviceType"]), dr["SerialNumber"].ToString(), dr["DeviceIP"].ToString(), 
                                    dr["DeviceUser"].ToString(), dr["DevicePassword"].ToString(), dr["DeviceName"].ToString(), devPort, Convert.ToBoolean(dr["Active"]) );

        }

        /// <summary>
        /// Builds a hardware signature string: the board serial when it is not blank, then the
        /// serial of each active device whose type value is not 0, in ascending DeviceId order so
        /// the result does not depend on query order, then SoftKey's hardware signature. Example:
        /// board "B1" plus active devices 3 ("S3", type 1) and 7 ("S7", type 2) gives "B1S3S7"
        /// followed by the machine signature. A blank serial with no qualifying device returns the
        /// empty string without the machine signature.
        /// </summary>
        public string GetLicenseHardwareNumber(String boardSerial) {
            List<Device> devices = GetDevicesFromDB().OrderBy(x => x.deviceId).ToList();
            String sig = String.Empty;
            if ( !String.IsNullOrWhiteSpace(boardSerial))
                sig = boardSerial;

            foreach (Device d in devices)
            {
                if ((int)d.type != 0 && d.isActive)
                    sig += d.serial;
            }

            if (!String.IsNullOrWhiteSpace(sig))
                sig += SoftKey.GetHardwareSignature();

            return sig;
        }

        /// <summary>
        /// Loads every Device row. NULL IP, user and password stay null and a NULL port becomes -1.
        /// DeviceId and DeviceType are unboxed with direct casts, so both columns must arrive as
        /// non-null 32-bit integers, and a NULL Active throws from Convert.ToBoolean. A null
        /// DataSet throws DataException.
        /// </summary>
        public List<Device> GetDevicesFromDB()
        {
            string query = "Select * from device";
            DataSet ds = globalDbConn.Query(query);

            if (ds == null || ds.Tables[0] == null)
                throw new DataException(String.Format("Error querying devices. Message : [{0}]", globalDbConn.GetLastError()));

            List<Device> devs = new List<Device>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string devIp,devUser,devPass;
                if (dr["DeviceIP"] is DBNull)
                    devIp = null;
                else
                    devIp = dr["DeviceIP"].ToString();

                if (dr["DeviceUser"] is DBNull)
                    devUser = null;
                else
                    devUser = dr["DeviceUser"].ToString();

                if (dr["DevicePassword"] is DBNull)
                    devPass = null;
                else
                    devPass = dr["DevicePassword"].ToString();

                int devPort = -1;
                if (!(dr["DevicePort"] is DBNull))
                    devPort = Convert.ToInt32(dr["DevicePort"]);

                Device dev = new Device((int)dr[deviceId], (DeviceTypes)dr["DeviceType"], dr["SerialNumber"].ToString(), devIp,
                                    devUser, devPass, dr["DeviceName"].ToString(), devPort,Convert.ToBoolean(dr["Active"]));
                devs.Add(dev);
            }

            return devs;
        }


        /// <summary>
        /// Converts one Filter row into a FilterRestrictions, then fills its POS and product lists
        /// with two further queries keyed by FilterId, so loading N filters costs 2N extra round
        /// trips. Nullable int, decimal and string columns go through AtributeValueDB and default
        /// to 0 or empty. IsActive, LastMarkedDate, the two Possible... flags and every Only...
        /// flag are converted directly and throw on NULL.
        /// </summary>
        public FilterRestrictions GetFilterFromDataRow(DataRow workingDr)
        {
            FilterRestrictions workingFlt =  new FilterRestrictions(workingDr["FilterName"].ToString(), Convert.ToBoolean(workingDr[isActive]),
                                        Convert.ToDateTime(workingDr["LastMarkedDate"]));

                    workingFlt.MinimumTime = (int)AtributeValueDB(workingDr["MinimumTime"], typeof(int));
                    workingFlt.MaximumTime = (int)AtributeValueDB(workingDr["MaximumTime"], typeof(int));
                    workingFlt.ItemTime = (int)AtributeValueDB(workingDr["ItemTime"], typeof(int));
                    workingFlt.Comments = AtributeValueDB(workingDr["Comment"], typeof(string)).ToString();
                    workingFlt.OperName = AtributeValueDB(workingDr["OperatorName"], typeof(string)).ToString();
                    workingFlt.OperCode = AtributeValueDB(workingDr["OperatorCode"], typeof(string)).ToString();
                    workingFlt.CustName = AtributeValueDB(workingDr["CustomerName"], typeof(string)).ToString();
                    workingFlt.CustCode = AtributeValueDB(workingDr["CustomerCode"], typeof(string)).ToString();
                    workingFlt.SupName = AtributeValueDB(workingDr["SupervisorName"], typeof(string)).ToString();
                    workingFlt.SupCode = AtributeValueDB(workingDr["SupervisorCode"], typeof(string)).ToString();
                    workingFlt.MinimumValue = Convert.ToDecimal(AtributeValueDB(workingDr["MinimumPaymentValue"], typeof(decimal)));
                    workingFlt.MaximumValue = Convert.ToDecimal(AtributeValueDB(workingDr["MaximumPaymentValue"], typeof(decimal)));
                    // PaymentNameList is handed to ParsePersistedPaymentMethods only when it has
                    // non-blank text; a NULL or empty column leaves the filter's payment methods
                    // as FilterRestrictions initializes them.
                    string paymentNames = AtributeValueDB(workingDr["PaymentNameList"], typeof(string)).ToString();

                    if (!String.IsNullOrWhiteSpace(paymentNames))
                        workingFlt.ParsePersistedPaymentMethods(paymentNames);

                    workingFlt.MinimumItemRepetition = (int)AtributeValueDB(workingDr["MinimumItemRepetition"], typeof(int));
                    workingFlt.MaximumItemRepetition = (int)AtributeValueDB(workingDr["MaximumItemRepetition"], typeof(int));

                    // These two flags are assigned only when non-null, so a NULL column leaves the
                    // value FilterRestrictions already holds.
                    if (!(workingDr["TypedRegistries"] is DBNull))
                        workingFlt.TypedRegistries = Convert.ToBoolean(workingDr["TypedRegistries"]);
                    if (!(workingDr["FractionatedItems"] is DBNull))
                        workingFlt.FractionatedItems = Convert.ToBoolean(workingDr["FractionatedItems"]);

                    workingFlt.DiffReason = AtributeValueDB(workingDr["DiffReason"], typeof(string)).ToString();

                    bool possItWoutOpenTr = Convert.ToBoolean(workingDr["PossibleItemWithoutOpenedTicket"]);
                    bool possItNoReg = Convert.ToBoolean(workingDr["PossibleItemNotRegistered"]);
                    // FilterType and Priority are unboxed straight into their enums, so the
                    // columns must be non-null 32-bit integers whose values match enum members.
                    FilterType fType = (FilterType)workingDr["FilterType"];
                    FilterPriority pri = (FilterPriority)workingDr["Priority"];

                    // Type, the two Possible... flags and priority are handed to SetManagement
                    // together rather than set one by one.
                    workingFlt.SetManagement(fType, possItWoutOpenTr, possItNoReg, pri);

                    // GetRelatedPosList returns a list or throws, so a filter with no FilterPos
                    // rows gets an empty PosList here rather than an exception.
                    workingFlt.PosList = GetRelatedPosList(Convert.ToInt32(workingDr["FilterId"]));

                    if (workingFlt.PosList == null)
                        throw new Exception("Error querying for the POS's registered for a filter.");

                    workingFlt.ProductLst = GetRelatedProductList(Convert.ToInt32(workingDr["FilterId"]));

                    if (workingFlt.ProductLst == null)
                        throw new Exception("Error querying for the POS's registered for a filter.");

                    workingFlt.OnlyCanceledItems = Convert.ToBoolean(workingDr["OnlyCanceledItems"]);
                    workingFlt.OnlyDiffTickets = Convert.ToBoolean(workingDr["OnlyDiffTickets"]);
                    workingFlt.OnlyCanceledTickets = Convert.ToBoolean(workingDr["OnlyCanceledTickets"]);
                    workingFlt.Demagnetize = Convert.ToBoolean(workingDr["OnlyDemagnetize"]);
                    workingFlt.OnlyReturnedPayments = Convert.ToBoolean(workingDr["OnlyReturnedPayments"]);
                    // filterId is read through the int path of AtributeValueDB, so it must arrive
                    // as a 32-bit integer to survive the (int) unbox.
                    workingFlt.filterId = (int)AtributeValueDB(workingDr["FilterId"], typeof(int));
                    workingFlt.OnlyDiffItems = Convert.ToBoolean(workingDr["OnlyDiffItems"]);
                    workingFlt.OnlyPriceQueries = Convert.ToBoolean(workingDr["OnlyPriceQueries"]);
                    workingFlt.NonStandardItems = Convert.ToBoolean(workingDr["OnlyNonStandardItems"]);

                    return workingFlt;
        }

        /// <summary>
        /// Returns the shared connection's last error text, which reflects whichever call last ran
        /// on that connection.
        /// </summary>
        public string GetLastError()
        {
            return globalDbConn.GetLastError();
        }

        /// <summary>
        /// Reads LastValidatedVersion from the first Configuration row and casts the integer to
        /// LicenseType; a null DataSet, no table or no row gives Not_Loaded. A NULL value in the
        /// column throws from Convert.ToInt32.
        /// </summary>
        public LicenseType VerifyLicenseVersion()
        {
            string sqlLoad = String.Format("Select [LastValidatedVersion] from Configuration");
            DataSet ds = globalDbConn.Query(sqlLoad);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return (LicenseType)Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            else
                return LicenseType.Not_Loaded;
        }

        /// <summary>
        /// Lists POS rows, optionally only active ones and only those of one station. A station
        /// given by code is looked up and overrides stId; with neither, stationId stays -1 and no
        /// station clause is added. onlyEnabledDevices only has effect together with a station
        /// filter, and mustFillDevice decides whether each POS loads its Device with one more query
        /// per row.
        /// </summary>
        public List<POS> GetRegisteredPos(bool onlyActive = true, string StationCode = null, int? stId = null, bool onlyEnabledDevices = true, bool mustFillDevice = true)
        {
            try
            {
                string sql;
                int stationId = (stId == null) ? -1 : stId.Value;
                List<POS> pos = new List<POS>();
                DataSet ds;

                // An unknown code, or one whose StationId is NULL, throws rather than falling back
                // to all stations.
                if (!string.IsNullOrWhiteSpace(StationCode)) {
                    sql = "Select StationId from Station where StationCode = @stCode";
                    Dictionary<string, DbData> stParms = new Dictionary<string, DbData>();
                    stParms["@stCode"] = new DbData(StationCode, DbType.AnsiString);
                    ds = globalDbConn.SafeQuery(sql, stParms);

                    if (ds == null || ds.Tables.Count <= 0)
                    {
                        throw new Exception(globalDbConn.GetLastError());
                    }

                    if (ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0][0] == DBNull.Value)
                    {
                        throw new Exception("The current station IS NOT REGISTERED INTO THE DATABASE.");
                    }

                    stationId = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                }

                // Example: onlyActive true, station 4 and onlyEnabledDevices true build "Select *
                // from [POS] where IsActive = 1 and stationId = 4  and deviceId in (select
                // deviceId from device where Active=1) ". With onlyActive false and no station,
                // the query stays "Select * from [POS]".
                sql = "Select * from [POS]";
                // "where" is emitted when the active clause or the station clause follows.
                if (onlyActive || stationId != -1)
                    sql = string.Format("{0} where", sql);

                if (onlyActive)
                {
                    sql = string.Format("{0} IsActive = 1", sql);
                    if (stationId != -1)
                        sql = string.Format("{0} and", sql);

                }
                
                if (stationId != -1)
                {
                    string tmpStr = string.Empty;
                    if (onlyEnabledDevices)
                    {
                        tmpStr = " and deviceId in (select deviceId from device where Active=1)";
                    }

                    sql = string.Format("{0} stationId = {1} {2} ", sql, stationId, tmpStr);
                }
                
                ds = globalDbConn.Query(sql);

                if (ds == null || ds.Tables.Count <= 0)
                {
                    throw new Exception(globalDbConn.GetLastError());
                }

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    POS p = new POS();
                    p.PosId = Convert.ToInt32(dr[id]);
                    p.ScreenText = dr[scrText].ToString();
                    p.Channel = Convert.ToInt32(dr[channel]);
                    p.VideoFrequency = Convert.ToInt32(dr[freqVideo]);
                    p.TimeBefore = Convert.ToInt32(dr[timeBef]);
                    p.TimeAfter = Convert.ToInt32(dr[timeAfter]);
                    p.VideoResolution = Convert.ToInt32(dr[resol]);
                    p.PosNo = Convert.ToInt32(dr[posNo]);
                    p.IsActive = Convert.ToBoolean(dr[isActive]);
                    // IsLicensed and IsOnline are not read from the row; every POS in the list
                    // starts with both set to false.
                    p.IsLicensed = false;
                    p.IsOnline = false;
                    p.IsProcessing = Convert.ToBoolean(dr[isProc]);

                    // GetDeviceById throws when the POS points at a DeviceId with no Device row,
                    // which aborts the whole list rather than skipping that POS.
                    if ( mustFillDevice )
                        p.Device = GetDeviceById(Convert.ToInt32(dr[deviceId]));

                    // PosType is loaded only when the column is not NULL; otherwise the POS keeps
                    // its default PosType.
                    if(!(dr[posTypeId] is DBNull))
                        p.PosType = GetPosType(Convert.ToInt32(dr[posTypeId]));

                    pos.Add(p);

                }

                return pos;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Produces a SQL fragment, not a parameter: the value is written as year-month-day and
        /// 24-hour time, quoted inside Convert(Datetime, ..., 120), and fractional seconds are
        /// dropped.
        /// </summary>
        public String DateTimeToSql(DateTime dt)
        {
            return String.Format("Convert(Datetime,'{0}', 120)", dt.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Returns the filters linked through FilterPos to any POS of the station with this code.
        /// The nested IN subqueries mean a filter attached to several of that station's POS appears
        /// once. An unknown code gives an empty list, while a null DataSet or one without tables
        /// throws with the SQL text.
        /// </summary>
        public List<FilterRestrictions> GetFiltersByStationCode(string stationCode)
        {

            string sql = @"SELECT * 
                                        FROM Filter
                                        WHERE FilterId IN (
                                            SELECT FilterId 
                                            FROM FilterPos
                                            WHERE PosId IN (
                                                SELECT PosId 
                                                FROM Pos 
                                                WHERE StationId IN (
                                                    SELECT StationId 
                                                    FROM Station 
                                                    WHERE StationCode = @stCode
                                                )
                                            )
                                        )";
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@stCode"] = new DbData(stationCode ?? string.Empty, DbType.AnsiString);
            DataSet ds = globalDbConn.SafeQuery(sql, parms);

            List<FilterRestrictions> filterList = new List<FilterRestrictions>();

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow workingDr in ds.Tables[0].Rows)
                {
                    FilterRestrictions temp = GetFilterFromDataRow(workingDr);
                    filterList.Add(temp);

                }
            }
            else
            {
                throw new Exception(string.Format("Error getting filters by stationCode. Sql = [{0}]", sql));
            }

            return filterList;
        }

        /// <summary>
        /// Returns filters of one type, or of every type when AllFilters is passed, optionally only
        /// active ones, and in every case only filters with at least one FilterPos row. "where 1 =
        /// 1" lets each following clause start with "and". Example: type value 2 with onlyActive
        /// builds "... where FilterType = 2 and IsActive = 1 and FilterId in (select FilterId from
        /// FilterPos)". Empty results and a null DataSet both give an empty list.
        /// </summary>
        public List<FilterRestrictions> GetFilterList(FilterType ft, bool onlyActive = false)
        {
            string sql;
            if (ft == FilterType.AllFilters)
                sql = "Select * from Filter where 1 = 1";
            else
                sql = String.Format("Select * from Filter where FilterType = {0}", (int)ft);

            if (onlyActive)
                sql += String.Format(" and IsActive = {0}", Convert.ToInt32(onlyActive));

            sql += " and FilterId in (select FilterId from FilterPos)";
                
            DataSet ds = globalDbConn.Query(sql);
            List<FilterRestrictions> filterList = new List<FilterRestrictions>();

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow workingDr in ds.Tables[0].Rows)
                {
                    FilterRestrictions temp = GetFilterFromDataRow(workingDr);
                    filterList.Add(temp);

                }
            }
            return filterList;
        }

        /// <summary>
        /// Loads one POS by id, together with its Device and, when the PosType column is not NULL,
        /// its PosType; no row throws. IsProcessing is compared with 1 through Convert.ToInt32,
        /// which accepts the boolean a bit column returns. IsOnline is left at the POS default.
        /// </summary>
        public POS GetPosById(int posId)
        {
            string sqlQuery = string.Format("select * from POS where PosId = {0}", posId.ToString());
            DataSet ds = globalDbConn.Query(sqlQuery);

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                throw new Exception(String.Format("Error querying for POS with id {0}", posId.ToString()));

            DataRow dr = ds.Tables[0].Rows[0];
            POS p = new POS();
            p.PosId = Convert.ToInt32(dr[id]);
            p.ScreenText = dr[scrText].ToString();
            p.Channel = Convert.ToInt32(dr[channel]);
            p.VideoFrequency = Convert.ToInt32(dr[freqVideo]);
            p.TimeBefore = Convert.ToInt32(dr[timeBef]);
            p.TimeAfter = Convert.ToInt32(dr[timeAfter]);
            p.VideoResolution = Convert.ToInt32(dr[resol]);
            p.PosNo = Convert.ToInt32(dr[posNo]);
            p.IsActive = Convert.ToBoolean(dr[isActive]);
            p.IsLicensed = false;
            p.IsProcessing = Convert.ToInt32(dr[isProc]) == 1;
            p.Device = GetDeviceById(Convert.ToInt32(dr[deviceId]));

            if (dr[posTypeId] is DBNull)
                p.PosType = null;
            else
                p.PosType = GetPosType(Convert.ToInt32(dr[posTypeId]));


            return p;
        }
        /// <summary>
        /// Same mapping as GetPosById but keyed by PosNo: when several POS share a number the first
        /// row returned wins, and PosType is not loaded.
        /// </summary>
        public POS GetPosByNo(int posNumber)
        {
            string sqlQuery = string.Format("select * from POS where PosNo = {0}", posNumber.ToString());
            DataSet ds = globalDbConn.Query(sqlQuery);

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                throw new Exception(String.Format("Error querying for POS with Number {0}", posNumber.ToString()));

            DataRow dr = ds.Tables[0].Rows[0];
            POS p = new POS();
            p.PosId = Convert.ToInt32(dr[id]);
            p.ScreenText = dr[scrText].ToString();
            p.Channel = Convert.ToInt32(dr[channel]);
            p.VideoFrequency = Convert.ToInt32(dr[freqVideo]);
            p.TimeBefore = Convert.ToInt32(dr[timeBef]);
            p.TimeAfter = Convert.ToInt32(dr[timeAfter]);
            p.VideoResolution = Convert.ToInt32(dr[resol]);
            p.PosNo = Convert.ToInt32(dr[posNo]);
            p.IsActive = Convert.ToBoolean(dr[isActive]);
            p.IsLicensed = false;
            p.IsProcessing = Convert.ToInt32(dr[isProc]) == 1;
            p.Device = GetDeviceById(Convert.ToInt32(dr[deviceId]));

            return p;
        }
        /// <summary>
        /// Registers a station serial: a Station row with an empty InstallCode is inserted only
        /// when no row already has that StationCode. The second batch runs only when no POS row has
        /// a StationId present in Station, and in that case assigns every POS to the station with
        /// this code. Neither result is inspected.
        /// </summary>
        public void CheckAndAddSerial(string stationSerial)
        {
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@stCode"] = new DbData(stationSerial ?? string.Empty, DbType.AnsiString);

            string sql = @"IF NOT EXISTS(SELECT * from Station WHERE StationCode = @stCode)
                                         BEGIN
                                         INSERT INTO Station (InstallCode, StationCode) Values ('', @stCode);
                                         END";

            globalDbConn.SafeExecute(sql, parms, null, false);
            sql = @"IF NOT EXISTS (SELECT * from POS where StationId in (SELECT StationId from Station))
                                         BEGIN
                                         Update POS set StationID = (SELECT StationId from Station WHERE StationCode = @stCode);
                                         END";

            globalDbConn.SafeExecute(sql, parms, null, false);
        }
        
        /// <summary>
        /// Counts Station rows by loading them all and iterating; a null DataSet or no table gives
        /// 0.
        /// </summary>
        public int GetStationsCount()
        {
            string sql = "Select * from Station";
            DataSet ds = globalDbConn.Query(sql);

            int counter = 0;

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    counter++;
                }
            }

            return counter;

        }

        /// <summary>
        /// Sets the station's code to this machine's hardware signature from SoftKey. Only a
        /// negative SafeExecute result throws, so an id that matches no row returns normally.
        /// </summary>
        public void UpdateStationCode(int stationId)
        {
            string sql = String.Format("Update Station set StationCode = @stCode where stationId = {0}", stationId.ToString());
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@stCode"] = new DbData(SoftKey.GetHardwareSignature(), DbType.AnsiString);
            if (globalDbConn.SafeExecute(sql, parms) < 0)
                throw new Exception("Error on UpdateStationCode().");
        }

        /// <summary>
        /// Returns every station with its id and code; a NULL StationCode becomes an empty string
        /// through ToString, and a null DataSet gives an empty list.
        /// </summary>
        public List<Station> GetStations()
        {
            string sql = "Select * from Station";
            DataSet ds = globalDbConn.Query(sql);

            List<Station> stations = new List<Station>();

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {

                    Station st = new Station(Convert.ToInt32(dr["StationId"]), dr["StationCode"].ToString());
                    stations.Add(st);
                }
            }

            return stations;
            
        }

        /// <summary>
        /// Returns the station with this id, or null when there is no row or no DataSet.
        /// </summary>
        public Station GetStationFromId(int stationId)
        {
            string sql = String.Format("Select * from station where stationId = {0}", stationId.ToString());
            DataSet ds = globalDbConn.Query(sql);
            

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return new Station(Convert.ToInt32(ds.Tables[0].Rows[0]["StationId"]), ds.Tables[0].Rows[0]["StationCode"].ToString());
            }
            else
                return null;
        }
        /// <summary>
        /// Looks a station up by code as a bound parameter, with a null code searched as an empty
        /// string; returns null when nothing matches.
        /// </summary>
        public Station GetStationFromCode(string stationCode)
        {
            string sql = "Select * from station where stationCode = @stCode";
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@stCode"] = new DbData(stationCode ?? string.Empty, DbType.AnsiString);
            DataSet ds = globalDbConn.SafeQuery(sql, parms);

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return new Station(Convert.ToInt32(ds.Tables[0].Rows[0]["StationId"]), ds.Tables[0].Rows[0]["StationCode"].ToString());
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the POS's StationId. Rows[0] is read without a row check, so an unknown POS id
        /// throws IndexOutOfRangeException instead of the method's own message, and a NULL
        /// StationId throws from Convert.ToInt32.
        /// </summary>
        public int GetStationFromPosId(int posId)
        {
            string sql = String.Format( "Select StationId From POS where PosId={0}", posId);
            DataSet ds = globalDbConn.Query(sql);

            if (ds != null && ds.Tables.Count > 0)
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            else
                throw new Exception(String.Format("Error querying database. SQL=[{0}]", sql));

        }

        /// <summary>
        /// Returns the text of a StationCode column read from the POS row itself, an empty string
        /// for NULL; an unknown POS id throws from the Rows[0] access.
        /// </summary>
        public String GetStationCodeFromPosId(int posId)
        {
            string sql = String.Format("Select StationCode From POS where PosId={0}", posId);
            DataSet ds = globalDbConn.Query(sql);

            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0].Rows[0][0].ToString();
            else
                throw new Exception(String.Format("Error querying database. SQL=[{0}]", sql));
        }


        /// <summary>
        /// Copies one POS row's processing settings into the caller's ProcCoreConfigs. Integers go
        /// through int.TryParse and flags through bool.TryParse on the column's text, so a value
        /// that does not parse throws with that value; NULL fails too, because its text is empty.
        /// Since coreConfs is passed by ref, fields assigned before a failure keep their new
        /// values.
        /// </summary>
        public void GetProcConfigs(int posId, ref ProcCoreConfigs coreConfs)
        {
            string sql = string.Format(@"Select SkippedFrames, MoveRange, HandRadius, ClearanceRadius, MustDrawLines, 
                                         MustDrawLocatedPoints, MustDrawTracking, GrabbingLine, CountingLine, AreaPolygon, 
                                         MaxTrackPointCount, MinimumAlertInterval, DetailInnerRadius,
                                         DetailOuterRadius, MinimumDistance, MinPointQuality, MustSaveAllImages, RegistryMovementTimeout, MovementRegistryTimeout, 
                                         RegistryMovementTimeoutWeight, MaxFramesToDiscardPoint, MovementWithoutTicketTimeout, ShouldVerifyBeforePayments, ShouldVerifyBeforeClose From POS where PosId = {0}", posId);
            DataSet ds = globalDbConn.Query(sql);

            // A POS id with no row throws here with the connection's last error, before any field
            // of coreConfs is touched.
            if (ds == null || (ds.Tables.Count <= 0 || ds.Tables[0].Rows.Count <= 0))
                throw new Exception(String.Format("Query returned null, Last Error = [{0}]", globalDbConn.GetLastError()));


            #region "Tryparse"
            int tmpVal = 0;
            if (!int.TryParse((ds.Tables[0].Rows[0]["MovementWithoutTicketTimeout"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MovementWithoutTicketTimeout"]).ToString()));
            
            coreConfs.movementWithoutTicketTimeout = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0][skippedFrames]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0][skippedFrames]).ToString()));
            
            coreConfs.skippedFrames = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MoveRange"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MoveRange"]).ToString()));
            
            coreConfs.moveRange = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["HandRadius"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["HandRadius"]).ToString()));
            
            coreConfs.handRadius = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["ClearanceRadius"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["ClearanceRadius"]).ToString()));
            
            coreConfs.clearanceRadius = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MaxFramesToDiscardPoint"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MaxFramesToDiscardPoint"]).ToString()));
            
            coreConfs.maxFramesToDiscardPoint = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MovementWithoutTicketTimeout"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MovementWithoutTicketTimeout"]).ToString()));

            coreConfs.movementWithoutTicketTimeout = tmpVal;


            if (!int.TryParse((ds.Tables[0].Rows[0]["RegistryMovementTimeout"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["RegistryMovementTimeout"]).ToString()));

            coreConfs.registryMovementTimeout = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MovementRegistryTimeout"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MovementRegistryTimeout"]).ToString()));

            coreConfs.movementRegistryTimeout = tmpVal;

            if (!int.TryParse((ds.Tables[0].Rows[0]["RegistryMovementTimeoutWeight"]).ToString(), out tmpVal))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["RegistryMovementTimeoutWeight"]).ToString()));

            coreConfs.registryMovementTimeoutWeightItems = tmpVal;

            // bool.TryParse accepts "True" or "False" in any case, which is the text a bit
            // column's boolean value gives through ToString; 0 or 1 stored as an integer column
            // would not parse.
            bool tmpBool = false;
            if (!bool.TryParse((ds.Tables[0].Rows[0]["MustDrawLines"]).ToString(), out tmpBool))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MustDrawLines"]).ToString()));
            
            coreConfs.mustDrawLines = tmpBool;

            if (!bool.TryParse((ds.Tables[0].Rows[0]["MustDrawLocatedPoints"]).ToString(), out tmpBool))
                throw new Exception(String.Format("Error parsing the value {0} to a Boolean", (ds.Tables[0].Rows[0]["MustDrawLocatedPoints"]).ToString()));
            
            coreConfs.mustDrawLocatedPoints = tmpBool;

            if (!bool.TryParse((ds.Tables[0].Rows[0]["MustDrawTracking"]).ToString(), out tmpBool))
                throw new Exception(String.Format("Error parsing the value {0} to a Boolean", (ds.Tables[0].Rows[0]["MustDrawTracking"]).ToString()));

            coreConfs.mustDrawTracking = tmpBool;

            if (!bool.TryParse((ds.Tables[0].Rows[0]["ShouldVerifyBeforePayments"]).ToString(), out tmpBool))
                throw new Exception(String.Format("Error parsing the value {0} to a Boolean", (ds.Tables[0].Rows[0]["ShouldVerifyBeforePayments"]).ToString()));

            coreConfs.shouldVerifyBeforePayments = tmpBool;

            if (!bool.TryParse((ds.Tables[0].Rows[0]["ShouldVerifyBeforeClose"]).ToString(), out tmpBool))
                throw new Exception(String.Format("Error parsing the value {0} to a Boolean", (ds.Tables[0].Rows[0]["ShouldVerifyBeforeClose"]).ToString()));

            coreConfs.shouldVerifyBeforeClose = tmpBool;

            // The grabbing line, counting line and area polygon are kept as raw text, with NULL
            // becoming an empty string; this method does not parse them into geometry.
            coreConfs.strGrabbingLine = ds.Tables[0].Rows[0]["GrabbingLine"].ToString();
            coreConfs.strCountingLine = ds.Tables[0].Rows[0]["CountingLine"].ToString();
            coreConfs.strAreaPolygon = ds.Tables[0].Rows[0]["AreaPolygon"].ToString();
            
            int tmp = 0;
            if (!int.TryParse((ds.Tables[0].Rows[0]["MaxFramesToDiscardPoint"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MaxFramesToDiscardPoint"]).ToString()));

            coreConfs.maxFramesToDiscardPoint = tmp;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MaxTrackPointCount"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MaxTrackPointCount"]).ToString()));

            coreConfs.maxTrackPointCount = tmp;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MinimumAlertInterval"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MinimumAlertInterval"]).ToString()));

            coreConfs.minimumAlertInterval = tmp;

            if (!int.TryParse((ds.Tables[0].Rows[0]["DetailInnerRadius"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["DetailInnerRadius"]).ToString()));

            coreConfs.detailInnerRadius = tmp;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MinimumDistance"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MinimumDistance"]).ToString()));

            coreConfs.minimumDistance = tmp;

            if (!int.TryParse((ds.Tables[0].Rows[0]["DetailOuterRadius"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["DetailOuterRadius"]).ToString()));

            coreConfs.detailOuterRadius = tmp;

            if (!int.TryParse((ds.Tables[0].Rows[0]["MinPointQuality"]).ToString(), out tmp))
                throw new Exception(String.Format("Error parsing the value {0} to an integer", (ds.Tables[0].Rows[0]["MinPointQuality"]).ToString()));

            coreConfs.minPointQuality = tmp;

            bool bTemp = false;
            // MustSaveAllImages is read through the saveDebImg constant and stored in
            // mustSaveImages.
            if (!Boolean.TryParse((ds.Tables[0].Rows[0][saveDebImg]).ToString(), out bTemp))
                throw new Exception(String.Format("Error parsing the value {0} to a Boolean", (ds.Tables[0].Rows[0][saveDebImg]).ToString()));

            coreConfs.mustSaveImages = bTemp;
            #endregion


        }

        /// <summary>
        /// Returns the PosNo of every POS, or only of one station's POS when id has a value; the
        /// parameter shadows the class constant id inside this method. A null DataSet gives an
        /// empty list.
        /// </summary>
        public List<int> GetPosNoList(int? id)
        {
            string sql;

            List<int> lst = new List<int>();
            if (id != null)
                sql = String.Format("Select PosNo from POS where StationId = {0}", id.Value);
            else
                sql = "Select PosNo from POS";

            DataSet ds = globalDbConn.Query(sql);

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    lst.Add(Convert.ToInt32(dr[0])); 
                }
            }

            return lst;
        }

        /// <summary>
        /// Reads stores by position, column 0 as the id and column 1 as the name, so the Store
        /// table's column order matters. With onlyWithPos true, only stores that have a station
        /// with at least one POS are returned; null or false returns every store.
        /// </summary>
        public List<Store> GetStoreList(bool? onlyWithPos = null)
        {
            string sql = "Select * from Store";

            if ( onlyWithPos != null && onlyWithPos.Value == true)
                sql += " where storeid in (select storeid from station where stationId in (select stationid from pos))";

            List<Store> lstStore = new List<Store>();
            DataSet ds = globalDbConn.Query(sql);

            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Store s = new Store(Convert.ToInt32(dr[0]), dr[1].ToString());
                    lstStore.Add(s);
                }
            }

            return lstStore;
        }

        /// <summary>
        /// Callback for timing and diagnostic text; the persist methods wrap it in a
        /// DbBase.LogDelegate before handing it to the connection.
        /// </summary>
        public delegate void LogDelegate(string logMsg);

        /// <summary>
        /// Inserts one Detail row and returns the id that SafeExecuteAndGetLastId reports. Optional
        /// fields become SQL NULL when null, or when empty for strings, and superId -1 also counts
        /// as none. Any result other than 1 throws with the SQL, the first ten parameter values and
        /// the last error. The stopwatch covers the whole call, and the finally block reports it
        /// when it exceeds 1000 ms and a logger is given.
        /// </summary>
        public int PersistDetail(DetailData dt, LogDelegate delLog = null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                string sqlInsert = "Insert into [Detail] ([EventId], [DetailType], [When], [Seq], [ProductId], [Name], [Quant], [Value], [Description], [ExtraId], [SupervisorId], [IsUnit], [IsScanned], [MustIgnore]) values (@v1, @v2, Convert(datetime, @v3, 120), @v4, @v5, @v6, @v7, @v8, @v9, @v10, @v11, @v12, @v13, @v14);";
                Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
                DbData v1 = new DbData(dt.eventId, DbType.Int32);
                DbData v2 = new DbData(dt.detailType, DbType.Int32);
                // The date is sent as text in the year-month-day 24-hour form that the
                // Convert(datetime, @v3, 120) in the SQL expects.
                DbData v3 = new DbData(FormatDatetimeToInsert(dt.when), DbType.DateTime);

                DbData v4;
                if (dt.seq == null)
                    v4 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v4 = new DbData(dt.seq, DbType.Int32);


                DbData v5;
                // An empty productId is stored as NULL just like a null one, so an empty product
                // code cannot be told apart from a missing one.
                if (string.IsNullOrEmpty(dt.productId))
                    v5 = new DbData(DBNull.Value, DbType.AnsiStringFixedLength);
                else
                    v5 = new DbData(dt.productId, DbType.AnsiStringFixedLength);

                DbData v6;
                if (string.IsNullOrEmpty(dt.name))
                    v6 = new DbData(DBNull.Value, DbType.AnsiString);
                else
                    v6 = new DbData(dt.name, DbType.AnsiString);

                DbData v7;
                if (dt.quant == null)
                    v7 = new DbData(DBNull.Value, DbType.Decimal);
                else
                    v7 = new DbData(dt.quant, DbType.Decimal);

                DbData v8;
                if (dt.value == null)
                    v8 = new DbData(DBNull.Value, DbType.Decimal);
                else
                    v8 = new DbData(dt.value, DbType.Decimal);

                DbData v9;
                if (string.IsNullOrEmpty(dt.desc))
                    v9 = new DbData(DBNull.Value, DbType.AnsiString);
                else
                    v9 = new DbData(dt.desc, DbType.AnsiString);

                DbData v10;
                if (dt.extraId == null)
                    v10 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v10 = new DbData(dt.extraId, DbType.Int32);

                DbData v11;
                // -1 is treated as "no supervisor" as well as null, matching the -1 sentinel the
                // centralized event insert uses.
                if (dt.superId == null || dt.superId == -1)
                    v11 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v11 = new DbData(dt.superId, DbType.Int32);

                DbData v12;
                if (dt.isUnit == null)
                    v12 = new DbData(DBNull.Value, DbType.Boolean);
                else
                    v12 = new DbData(dt.isUnit, DbType.Boolean);

                DbData v13;
                if (dt.isScanned == null)
                    v13 = new DbData(DBNull.Value, DbType.Boolean);
                else
                    v13 = new DbData(dt.isScanned, DbType.Boolean);

                DbData v14;
                if (dt.mustIgnore == null)
                    v14 = new DbData(DBNull.Value, DbType.Boolean);
                else
                    v14 = new DbData(dt.mustIgnore, DbType.Boolean);

                parms["@v1"] = v1;
                parms["@v2"] = v2;
                parms["@v3"] = v3;
                parms["@v4"] = v4;
                parms["@v5"] = v5;
                parms["@v6"] = v6;
                parms["@v7"] = v7;
                parms["@v8"] = v8;
                parms["@v9"] = v9;
                parms["@v10"] = v10;
                parms["@v11"] = v11;
                parms["@v12"] = v12;
                parms["@v13"] = v13;
                parms["@v14"] = v14;

                int ret = -1;
                int val = -1;

                // The caller's LogDelegate is wrapped in the connection's own delegate type;
                // without a logger the overload without a callback is used.
                if (delLog != null)
                    ret = globalDbConn.SafeExecuteAndGetLastId(sqlInsert, parms, out val, new DbBase.LogDelegate((x) => { delLog(x); }));
                else
                    ret = globalDbConn.SafeExecuteAndGetLastId(sqlInsert, parms, out val);

                if (ret != 1)
                    throw new Exception(string.Format(@"Error on sql at method [{0}]. Value expected is 1 
                                                                and returned [{1}]. SQL = [{2}]
                                                                Parameters = [EventId {3}], [DetailType {4}],[When {5}], [Seq {6}], [ProductId {7}], [Name {8}], [Quant {9}], [Value {10}], [Description {11}], [ExtraId {12}]
                                                                LastError = [{13}]",
                                            System.Reflection.MethodBase.GetCurrentMethod().Name, ret, sqlInsert, v1.param, v2.param, v3.param, v4.param, v5.param, v6.param, v7.param, v8.param, v9.param, v10.param, globalDbConn.GetLastError()));

                return val;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Elapsed time is read before Stop, and the finally block runs on success and on
                // failure alike. Example: 2500 ms logs "2500ms or 2s", since seconds use integer
                // division; exactly 1000 ms logs nothing.
                var t = sw.ElapsedMilliseconds;
                sw.Stop();

                if (t > 1000 && delLog != null)
                    delLog(string.Format("[DETAIL] Time to Persist: {0}ms or {1}s", t, t/1000));
            }
            
        }

        /// <summary>
        /// Records a video file for an event unless a Video row with the same FilePath exists; the
        /// path alone is the key, so the same file for a different event is skipped. Start and end
        /// go in as style-120 text, the result is not inspected, and slow calls are timed and
        /// logged as in PersistDetail.
        /// </summary>
        public void PersistVideo(string filePath, int eventId, DateTime videoStart, DateTime videoEnd, LogDelegate delLog = null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                string sqlInsert = @"IF NOT EXISTS(SELECT [VideoID] from Video where [FilePath] = @v4)
                            BEGIN
                                Insert into [Video] ([EventId], [VideoStart], [VideoEnd], [FilePath]) 
                                values (@v1, Convert(datetime, @v2, 120), Convert(datetime, @v3, 120), @v4)
                            END";
                Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
                DbData v1 = new DbData(eventId, DbType.Int32);
                DbData v2 = new DbData(FormatDatetimeToInsert(videoStart), DbType.DateTime);
                DbData v3 = new DbData(FormatDatetimeToInsert(videoEnd), DbType.DateTime);
                DbData v4 = new DbData(filePath, DbType.AnsiStringFixedLength);

                parms["@v1"] = v1;
                parms["@v2"] = v2;
                parms["@v3"] = v3;
                parms["@v4"] = v4;

                if (delLog != null)
                    globalDbConn.SafeExecute(sqlInsert, parms, new DbBase.LogDelegate((x) => { delLog(x); }), false);
                else
                    globalDbConn.SafeExecute(sqlInsert, parms, null, false);
            }
            catch
            {
                throw;
            }
            finally
            {
                var t = sw.ElapsedMilliseconds;
                sw.Stop();

                if (t > 1000 && delLog != null)
                    delLog(string.Format("[VIDEO] Time to Persist: {0}ms or {1}s", t, t/1000));
            }
        }

        /// <summary>
        /// Returns the PositionId of the job position with exactly this name, inserting it first
        /// when missing, in one batch whose final SELECT supplies the scalar. The scalar is unboxed
        /// with (int), so PositionId must be an Int32 column; a null result throws DataException.
        /// </summary>
        public int AddPosition(string positionName)
        {
            List<SqlParameterDescription> lst = new List<SqlParameterDescription>();
            DbData dtName = new DbData(positionName, DbType.AnsiString);
            lst.Add(new SqlParameterDescription(scrText, dtName, string.Empty, string.Empty));

            string sql = @"
                IF NOT EXISTS (SELECT POSITIONID FROM JOBPOSITION WHERE NAME = @V1)
                BEGIN
                INSERT INTO JOBPOSITION (NAME) VALUES (@V1)
                END
                SELECT POSITIONID FROM JOBPOSITION WHERE NAME = @V1";

            Dictionary<string, DbData> ps = new Dictionary<string, DbData>();
            ps["@V1"] = dtName;

            if (String.IsNullOrWhiteSpace(sql) || ps == null)
                throw new Exception("Coudn't load query or parameters");

            object ret = globalDbConn.SafeExecuteScalar(sql, ps);

            if (ret == null) 
                throw new DataException("Could not load job position id");

            return (int)ret;
        }

        /// <summary>
        /// Inserts or updates an operator keyed by name, code and store, then returns its
        /// OperatorId from the batch's final SELECT. On update only the personal fields and
        /// position change; the key columns stay as they are. A position is resolved to its id
        /// through AddPosition, which may insert it, before the main batch runs. A blank name
        /// throws before any SQL runs.
        /// </summary>
        public int InsertOrUpdateOperator(Operator op, int storeId = -1)
        {
            if(string.IsNullOrWhiteSpace(op.name))
                throw new ArgumentNullException(scrText, "The name of the operator is null, empty or white space.");

            // A blank code is matched with IS NULL, since "= @V2" with a NULL parameter matches no
            // row under standard NULL comparison; the code is then stored as NULL.
            string where = string.IsNullOrWhiteSpace(op.code) ? " IS NULL" : " = @V2";
            // The same holds for a negative storeId, stored as NULL below.
            string storeWhere = storeId < 0 ? " IS NULL" : " = @V3";

            // Example: code "" and storeId -1 produce "Name = @V1 and Code IS NULL and StoreId IS
            // NULL" in all three places the key appears, so the IF, the UPDATE and the final
            // SELECT always address the same row set.
            string sql = string.Format(@"IF NOT EXISTS (Select operatorid from OPERATOR where Name = @V1 and Code{0} and StoreId{1})
			                        BEGIN
		                                INSERT INTO OPERATOR (Name, Code, StoreId, Gender, MaritalStatus, AgeRange, ChildrenNumber, StartDate, AdmissionDate, Position) Values (@V1, @V2, @V3, @V4, @V5, @V6, @V7, @V8, @V9, @V10);
			                        END
                                 ELSE
                            BEGIN 
                                UPDATE OPERATOR SET Gender = @V4, MaritalStatus = @V5, AgeRange = @V6, ChildrenNumber = @V7, StartDate = @V8, AdmissionDate = @V9, Position = @V10
                                where Name = @V1 and Code{0} and StoreId{1}
                            END
                                Select operatorId from OPERATOR WHERE Name = @V1 and Code{0} and StoreId{1}", where, storeWhere);

            Dictionary<string, DbData> ps = new Dictionary<string, DbData>();

            DbData name = new DbData(op.name, DbType.AnsiString);
            DbData code;
            if (string.IsNullOrWhiteSpace(op.code))
                code = new DbData(DBNull.Value, DbType.AnsiString);
            else
                code = new DbData(op.code, DbType.AnsiString);

            ps["@V1"] = name;
            ps["@V2"] = code;

            DbData storeid;
            if (storeId < 0)
                storeid = new DbData(DBNull.Value, DbType.Int32);
            else
                storeid = new DbData(storeId, DbType.Int32);

            ps["@V3"] = storeid;

            DbData gender;
            // Gender, marital status and age range are stored as the integer values of their
            // enums; a null one is stored as NULL.
            if (op.gender != null)
                gender = new DbData((int)op.gender.Value, DbType.Int32);
            else
                gender = new DbData(DBNull.Value, DbType.Int32);

            ps["@V4"] = gender;

            DbData marita;
            if (op.maritalStatus != null)
                marita = new DbData((int)op.maritalStatus.Value, DbType.Int32);
            else
                marita = new DbData(DBNull.Value, DbType.Int32);

            ps["@V5"] = marita;

            DbData age;
            if (op.ageRange != null)
                age = new DbData((int)op.ageRange.Value, DbType.Int32);
            else
                age = new DbData(DBNull.Value, DbType.Int32);

            ps["@V6"] = age;

            DbData childNum;
            if (op.childrenNumber != null)
                childNum = new DbData(op.childrenNumber, DbType.Int32);
            else
                childNum = new DbData(DBNull.Value, DbType.Int32);

            ps["@V7"] = childNum;

            DbData startDate;
            if (op.startDate != null)
                startDate = new DbData(op.startDate.Value, DbType.DateTime);
            else
                startDate = new DbData(DBNull.Value, DbType.DateTime);

            ps["@V8"] = startDate;

            DbData adDate;
            if (op.admissionDate != null)
                adDate = new DbData(op.admissionDate.Value, DbType.DateTime);
            else
                adDate = new DbData(DBNull.Value, DbType.DateTime);

            ps["V9"] = adDate;

            DbData position;
            // Resolving the position here runs a separate round trip before the operator batch, so
            // a new position row is created even if the operator batch later fails.
            if (op.position != null)
                position = new DbData(AddPosition(op.position.name), DbType.Int32);
            else
                position = new DbData(DBNull.Value, DbType.Int32);

            ps["V10"] = position;


            // The scalar is unboxed with (int), so OperatorId must come back as a 32-bit integer;
            // a null result throws.
            object ret = globalDbConn.SafeExecuteScalar(sql, ps);

            if (ret == null)
                throw new Exception("Failure retrieving person id.");

            return (int)ret;
        }

        public int InsertPersonAndGetId(string name, string code, DetailTypes dtType, int storeid = -1)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(scrText, "The name of the person is null, empty or white space.");

            string where = string.IsNullOrWhiteSpace(code) ? " IS NULL" : " = @V2";
            string storeWhere = storeid < 0 ? " IS NULL" : " = @V3";

            // Example: DetailTypes.Customer gives table Customer and column CustomerId; Operator
            // gives Operator and OperatorId; every other value gives Supervisor and SupervisorId.
            string tableName = dtType == DetailTypes.Customer ? "Customer" : (dtType == DetailTypes.Operator ? "Operator" : "Supervisor");
            string columnname = dtType == DetailTypes.Customer ? "CustomerId" : (dtType == DetailTypes.Operator ? "OperatorId" : "SupervisorId");

            string sql;

            if (dtType == DetailTypes.Operator)
            {
                sql = string.Format(@"IF NOT EXISTS (Select {1} from {2} where Name = @V1 and Code{0} and StoreId{3})
			                            BEGIN
		                                    INSERT INTO {2} (Name, Code, StoreId) Values (@V1, @V2, @V3);
			                            END
                                SELECT {1} from {2} where Name = @V1 and Code{0} and StoreId{3}", where, columnname, tableName, storeWhere);
            }
            else
            {
                sql = string.Format(@"IF NOT EXISTS (Select {1} from {2} where Name = @V1 and Code{0})
			                            BEGIN
		                                    INSERT INTO {2} (Name, Code) Values (@V1, @V2);
			                            END
                                SELECT {1} from {2} where Name = @V1 and Code{0}", where, columnname, tableName);

            }
           
            Dictionary<string, DbData> ps = new Dictionary<string, DbData>();

            DbData dtName = new DbData(name, DbType.AnsiString);
            DbData dtCode;
            if (string.IsNullOrWhiteSpace(code))
                dtCode = new DbData(DBNull.Value, DbType.AnsiString);
            else
                dtCode = new DbData(code, DbType.AnsiString);

            ps["@V1"] = dtName;
            ps["@V2"] = dtCode;

            if (dtType == DetailTypes.Operator)
            {
                DbData storeDb;
                if (storeid < 0)
                    storeDb = new DbData(DBNull.Value, DbType.Int32);
                else
                    storeDb = new DbData(storeid, DbType.Int32);

                ps["@V3"] = storeDb;
            }

            object ret = globalDbConn.SafeExecuteScalar(sql, ps);
            
            if (ret == null)
                throw new Exception("Failure retrieving person id.");

            return (int)ret;
        }

        /// <summary>
        /// Rejects a store name that already exists by loading every store and comparing names with
        /// exact, case-sensitive string equality, throwing RegisteredStoreException. Otherwise it
        /// inserts through SqlHelper.InsertBuilder and returns the new id; a row count or id of 0
        /// or below throws.
        /// </summary>
        internal int PersistNewStore(string storeName)
        {

            List<SqlParameterDescription> lst = new List<SqlParameterDescription>();
            DbData dtstoreName = new DbData(storeName, DbType.AnsiString);
            lst.Add(new SqlParameterDescription("StoreName", dtstoreName, String.Empty, String.Empty));

            List<Store> stList = GetStoreList();
            if (stList.Where(x => x.Name == storeName).FirstOrDefault() != null)
                throw new RegisteredStoreException("Store Already Exists");

            string insertSql;
            Dictionary<string, DbData> ps;

            SqlHelper.InsertBuilder("Store", lst, out insertSql, out ps);
            int val = -1;
            int rowCount = globalDbConn.SafeExecuteAndGetLastId(insertSql, ps, out val);

            if (rowCount <= 0 || val <= 0)
                throw new Exception("Error persisting new store.");

            return val;
        }

        /// <summary>
        /// Text form used for every datetime parameter that the SQL wraps in Convert(datetime, ...,
        /// 120); fractional seconds are dropped.
        /// </summary>
        public string FormatDatetimeToInsert(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Links an event to the warning's filter, then sets that event's EvaluationId to -1. Any
        /// SafeExecute result other than 1, which the message treats as the link already existing,
        /// stops before Event is updated. Every failure is rethrown wrapped with the SQL current at
        /// that moment, so the message shows which of the two statements failed.
        /// </summary>
        public void RelateEventWithRealTimeFilter(RealTimeWarning wData)
        {
            String sqlInsert = "";

            try
            {
                sqlInsert = @"IF NOT EXISTS (Select * from [FilterEvent] Where FilterId = @V1 and EventId = @V2)
                                        BEGIN
                                            Insert into [FilterEvent] (FilterId, EventId) values (@V1, @V2)
                                        END";
                Dictionary<string, DbData> ps = new Dictionary<string, DbData>();
                DbData v1 = new DbData(wData.flt.filterId, DbType.Int32);
                DbData v2 = new DbData(wData.evtId, DbType.Int32);

                ps["@V1"] = v1;
                ps["@V2"] = v2;

                if( globalDbConn.SafeExecute(sqlInsert, ps) != 1)
                    throw new Exception("Already has a filter with this classification registered");

                sqlInsert = string.Format("Update [Event] set EvaluationId = {0} where [EventId] = {1}", -1, wData.evtId);
  
                if (globalDbConn.Execute(sqlInsert)!= 1)
                    throw new Exception("Error updating Event.");


            }
            catch ( Exception ex )
            {
                throw new Exception(String.Format("SQL = [{0}]", sqlInsert), ex);
            }


        }

        /// <summary>
        /// Looks up the local PosId for a POS mirrored from another machine, matched on
        /// ExternalPosId and the station with this code. It returns true with the id when a row
        /// exists and false with -1 when the table is empty. A null DataSet or one without tables
        /// throws with the method name, SQL and last error.
        /// </summary>
        public bool CheckCentralizedPos(LeanPOS pos, string stationCode, out int posId)
        {
            //Vai buscar o posid da maquina atraves do id passado
            string sqlQuery = string.Format(@"SELECT PosId from Pos where ExternalPosId = {0} and 
                                         StationId = (SELECT StationId from Station WHERE StationCode = @stCode)", pos.PosId);
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@stCode"] = new DbData(stationCode ?? string.Empty, DbType.AnsiString);

            DataSet ds = globalDbConn.SafeQuery(sqlQuery, parms);
            posId = -1;
            string msgErr = String.Empty;

            if (ds == null)
            {
                msgErr = "DS Table is null";
                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                                Parameters = [PosNo {2}]
                                                                Last Error = [{3}]
                                                                DS Value = [{4}]",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                            globalDbConn.GetLastError(), msgErr));

            }

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                posId = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                return true;
            }
            else if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count <= 0)
            {
                posId = -1;
                return false;
            }
            else
            {

                msgErr = "Unknown error";

                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                                Parameters = [PosNo {2}]
                                                                Last Error = [{3}]
                                                                DS Value = [{4}]",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                            globalDbConn.GetLastError(), msgErr));
            }
        }

        /// <summary>
        /// Looks up the local EventId for a mirrored event by its external id and local POS id. It
        /// returns true with the id when found and false with -1 when the table is empty; a null
        /// DataSet or no table throws. Both ids are formatted into the SQL as integers.
        /// </summary>
        public bool CheckCentralizedEvent(int evtId, int centralizedPosId, out int centralizedEventId)
        {
            string sqlQuery = string.Format(@"SELECT EventId from Event
                                            where ExternalEventId = {0} and 
                                            PosId = {1}", evtId, centralizedPosId);
            centralizedEventId = -1;
            DataSet ds = globalDbConn.Query(sqlQuery);

            string msgErr = String.Empty;

            if (ds == null)
            {
                msgErr = "DS Table is null";
                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                                Parameters = [PosNo {2}]
                                                                Last Error = [{3}]
                                                                DS Value = [{4}]",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                            globalDbConn.GetLastError(), msgErr));

            }

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                centralizedEventId = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                return true;
            }
            else if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count <= 0)
            {
                return false;
            }
            else
            {

                msgErr = "Unknown error";

                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                                Parameters = [PosNo {2}]
                                                                Last Error = [{3}]
                                                                DS Value = [{4}]",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                            globalDbConn.GetLastError(), msgErr));
            }
        }

        /// <summary>
        /// Like CheckCentralizedPos, but it matches only active POS rows, requires a non-blank
        /// station code, and throws instead of returning false when nothing matches. The error text
        /// records whether the table or the row was missing.
        /// </summary>
        public int GetCentralizedPosId(int externalPosId, string stationCode)
        {
            //Vai buscar o posid da maquina atraves do id passado
            string sqlQuery;

            if (String.IsNullOrWhiteSpace(stationCode))
                throw new ArgumentNullException("StationCode", "StationCode parameter is null, empty or white space.");

            sqlQuery = String.Format(@"Select [PosId] from [POS] where [ExternalPosId] = {0} and [IsActive] = 1 and 
                                            [StationId] = (Select [StationId] From [Station] where [StationCode] = @stCode)", externalPosId);
            Dictionary<string, DbData> parms = new Dictionary<string, DbData>();
            parms["@stCode"] = new DbData(stationCode, DbType.AnsiString);

            DataSet ds = globalDbConn.SafeQuery(sqlQuery, parms);

            if(ds == null)
                throw new Exception(globalDbConn.GetLastError());

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
            else 
            {
                string msgErr = "Unknown error";
                if (ds == null)
                    msgErr = "DS is null";
                else if (ds.Tables.Count <= 0)
                    msgErr = string.Format("DS Table Count is {0}", ds.Tables.Count);

                else if (ds.Tables[0].Rows.Count <= 0)
                    msgErr = string.Format("DS Row Count is {0}", ds.Tables[0].Rows.Count);

                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                            Parameters = [PosNo {2}]
                                                            Last Error = [{3}]
                                                            DS Value = [{4}]",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                            globalDbConn.GetLastError(), msgErr));
            }
        }

        /// <summary>
        /// Returns the local EventId for an external event id on a local POS; an empty result
        /// throws "Event not found" with both ids, and a missing DataSet or table throws with the
        /// SQL and last error.
        /// </summary>
        public int GetCentralizedEventId(int externalEventId, int centralizedPosId)
        {
            string sqlQuery = String.Format(@"SELECT EventId from Event 
                                            where ExternalEventId = {0} and 
                                            PosId = {1}", externalEventId, centralizedPosId);

            DataSet ds = globalDbConn.Query(sqlQuery);

            string msgErr = String.Empty;

            if (ds == null)
            {
                msgErr = "DS Table is null";
                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                                Parameters = [PosNo {2}]
                                                                Last Error = [{3}]
                                                                DS Value = [{4}]",
                           System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                           globalDbConn.GetLastError(), msgErr));

            }

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
            else if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count <= 0)
            {
                throw new Exception(string.Format(@"Event not found. EventExternalId: {0} PosId: {1}", externalEventId, centralizedPosId));
            }
            else
            {

                msgErr = "Unknown error";

                throw new Exception(String.Format(@"Error on sql at method [{0}]. SQL = [{1}]
                                                                Parameters = [PosNo {2}]
                                                                Last Error = [{3}]
                                                                DS Value = [{4}]",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, sqlQuery, posNo,
                            globalDbConn.GetLastError(), msgErr));
            }
        }

        /// <summary>
        /// Inserts an event mirrored from another machine. evtId is stored as ExternalEventId,
        /// which is what CheckCentralizedEvent and GetCentralizedEventId later match, and
        /// EvaluationId is fixed to FixedDatabaseIDs.DatabaseAdminId. Operator, supervisor,
        /// customer and code treat null and -1 as NULL. Slow calls are timed and logged as in
        /// PersistDetail.
        /// </summary>
        public int PersistCentralizedEvent(int evtId, int posId, DateTime start, int evtType, int? code = null, int? oper = null, int? super = null, int? custId = null, LogDelegate logDel = null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                string sqlInsert = @"Insert into [Event] ([PosId], [Start], [EventType], [OperatorId], [SupervisorId], [CustomerId], [Code], [EvaluationId], [ExternalEventId]) 
                    Values (@V1, Convert(datetime, @V2, 120), @V3, @V4, @V5, @V6, @V7, @V8, @V9);";
                Dictionary<string, DbData> ps = new Dictionary<string, DbData>();
                DbData v1 = new DbData(posId, DbType.Int32);
                DbData v2 = new DbData(FormatDatetimeToInsert(start), DbType.DateTime);
                DbData v3 = new DbData(evtType, DbType.Int32);

                DbData v4;
                if (oper == null || oper == -1)
                    v4 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v4 = new DbData(oper, DbType.Int32);

                DbData v5;
                if (super == null || super == -1)
                    v5 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v5 = new DbData(super, DbType.Int32);

                DbData v6;
                if (custId == null || custId == -1)
                    v6 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v6 = new DbData(custId, DbType.Int32);

                DbData v7;
                if (code == null || code == -1)
                    v7 = new DbData(DBNull.Value, DbType.Int32);
                else
                    v7 = new DbData(code, DbType.Int32);

                DbData v8 = new DbData(FixedDatabaseIDs.DatabaseAdminId, DbType.Int32);
                DbData v9 = new DbData(evtId, DbType.Int32);

                ps["@V1"] = v1;
                ps["@V2"] = v2;
                ps["@V3"] = v3;
                ps["@V4"] = v4;
                ps["@V5"] = v5;
                ps["@V6"] = v6;
                ps["@V7"] = v7;
                ps["@V8"] = v8;
                ps["@V9"] = v9;

                // Here the out argument retCode receives the new id and retVal receives the count
                // checked against 1; the method returns retCode.
                int retCode = -1;
                int retVal = -1;

                if (logDel != null)
                    retVal = globalDbConn.SafeExecuteAndGetLastId(sqlInsert, ps, out retCode, new DbBase.LogDelegate((x) => { logDel(x); }));
                else
                    retVal = globalDbConn.SafeExecuteAndGetLastId(sqlInsert, ps, out retCode);

                if (retVal != 1)
                    throw new Exception(String.Format(@"Error on sql at method [{0}]. Value expected is 1 
                                                                and returned [{1}]. SQL = [{2}]
                                                                Parameters = [PosId {3}], [Start {4}], [EventType {5}], [Operator {6}], [Code {7}], [EvaluationId {8}]
                                                                Last Error = [{9}]",
                                            System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, sqlInsert, v1.param, v2.param, v3.param, v4.param, v6.param, v7.param,
                                            globalDbConn.GetLastError()));

                return retCode;
            }
            catch
            {
                throw;
            }
            finally
            {
                var t = sw.ElapsedMilliseconds;
                sw.Stop();

                if (t > 1000 && logDel != null)
                    logDel(string.Format("[EVENT] Time to Persist: {0}ms or {1}s", t, t/1000));
            }
            
        }

        /// <summary>
        /// Creates a POS mirrored from another machine. It first makes sure a placeholder Device
        /// with id -1 exists, switching IDENTITY_INSERT on around that insert so an explicit value
        /// can go into the identity column. The POS then points at device -1 and at the station
        /// found by code; the scalar subquery gives NULL when the code is unknown. Returns the new
        /// id, and any count other than 1 throws.
        /// </summary>
        public int InsertCentralizedPOS(LeanPOS pos, string stationCode)
        {
            string sql = @"IF NOT EXISTS(SELECT DeviceId from Device where DeviceId = -1)
                                         BEGIN
                                            SET IDENTITY_INSERT Device ON
                                            insert into device(deviceId, SerialNumber,DeviceType, DeviceName, Active) values (-1, '', -1, 'Dummy', 0)
                                            SET IDENTITY_INSERT Device OFF
                                         END";

            globalDbConn.Execute(sql);
            //Se a estação já foi criada no banco de dados, insira o POS associado ao station id.
             sql = @"Insert into POS (
                                        Name, 
                                        Channel, 
                                        PosNo, 
                                        ExternalPosId,
                                        DeviceId,
                                        PosType,
                                        StationId) 
                                    values(
                                        @v1,
                                        @v2,
                                        @v3,
                                        @v4,
                                        -1,
                                        @v5,
                                    (SELECT StationId from Station WHERE StationCode = @stCode))";

            Dictionary<string, DbData> ps = new Dictionary<string, DbData>();
            DbData v1 = new DbData(pos.ScreenText, DbType.AnsiStringFixedLength);
            DbData v2 = new DbData(pos.Channel, DbType.Int32);
            DbData v3 = new DbData(pos.PosNo, DbType.Int32);
            DbData v4 = new DbData(pos.PosId, DbType.Int32);
            DbData v5;

            // The POS type is matched by name, or created, before the insert, so the stored value
            // is a local TypeId rather than the id used on the other machine.
            if (pos.PosType != null)
                v5 = new DbData(PersistOrGetPosTypeForCentralizer(pos.PosType), DbType.Int32);
            else
                v5 = new DbData(DBNull.Value, DbType.Int32);

            ps["@v1"] = v1;
            ps["@v2"] = v2;
            ps["@v3"] = v3;
            ps["@v4"] = v4;
            ps["@v5"] = v5;
            ps["@stCode"] = new DbData(stationCode ?? string.Empty, DbType.AnsiString);
            int retVal = -1;
            int ios = globalDbConn.SafeExecuteAndGetLastId(sql, ps, out retVal);

            if (ios != 1)
                throw new Exception("Error executing the insert sqlquery. Return value is [" + ios + "] instead of 1");

            return retVal;
        }

        /// <summary>
        /// Returns the TypeId of an existing type whose name matches after lowercasing and trimming
        /// both sides, otherwise creates it through AddPosType. When nothing matches,
        /// FirstOrDefault yields the default KeyValuePair (key 0, null value), and the Equals test
        /// detects exactly that case.
        /// </summary>
        public int PersistOrGetPosTypeForCentralizer(PosType pType)
        {
            var existingType = (from x in GetPosTypeDictFromDb() where x.Value.ToLower().Trim() == pType.name.ToLower().Trim() select x).FirstOrDefault();
            if (!existingType.Equals(default(KeyValuePair<int, string>)))
                        return existingType.Key;
            
            else
                return AddPosType(pType.name);
        }
        /// <summary>
        /// Rewrites the mirrored fields of an existing local POS and moves it to the station with
        /// this code; an unknown code sets StationId to NULL through the scalar subquery. The POS
        /// type is resolved or created first, and any result other than 1 throws.
        /// </summary>
        public void UpdateCentralizedPOS(LeanPOS pos, int posId, string stationCode)
        {
            string sql = @"Update POS set 
                                           Name = @v1, 
                                           Channel = @v2, 
                                           PosNo = @v3, 
                                           ExternalPosId = @v4,
                                           PosType = @v6,
                                           StationId = (SELECT StationId from Station WHERE StationCode = @stCode) 
                                           where PosId = @v5";

            Dictionary<string, DbData> ps = new Dictionary<string, DbData>();
            DbData v1 = new DbData(pos.ScreenText, DbType.AnsiStringFixedLength);
            DbData v2 = new DbData(pos.Channel, DbType.Int32);
            DbData v3 = new DbData(pos.PosNo, DbType.Int32);
            DbData v4 = new DbData(pos.PosId, DbType.Int32);
            DbData v5 = new DbData(posId, DbType.Int32);
            DbData v6;
            
            if(pos.PosType != null)
                v6 = new DbData(PersistOrGetPosTypeForCentralizer(pos.PosType), DbType.Int32);
            else
                v6 = new DbData(DBNull.Value, DbType.Int32);
            

            ps["v1"] = v1;
            ps["v2"] = v2;
            ps["v3"] = v3;
            ps["v4"] = v4;
            ps["v5"] = v5;
            ps["v6"] = v6;
            ps["stCode"] = new DbData(stationCode ?? string.Empty, DbType.AnsiString);

            int ios = globalDbConn.SafeExecute(sql, ps, null, true);

            if (ios != 1)
                throw new Exception("Error executing the update sqlquery. Return value is [" + ios + "] instead of 1");
        }

        /// <summary>
        /// Returns DatabaseVersion from the first Configuration row converted to DateTime; a
        /// missing DataSet, table or row throws, and a NULL value throws from Convert.ToDateTime.
        /// </summary>
        public DateTime GetSystemVersion()
        {
            string sqlLoad = "Select DatabaseVersion from Configuration";
            DataSet ds = globalDbConn.Query(sqlLoad);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return Convert.ToDateTime(ds.Tables[0].Rows[0][0]);
            else
                throw new Exception("Cant fetch DatabaseVersion from Database");
        }

        /// <summary>
        /// Returns null rather than an empty list when the query yields no DataSet or no tables;
        /// otherwise one Evaluation per row, which may be an empty list. LifeTime and IsActive are
        /// converted directly and throw on NULL.
        /// </summary>
        public List<Evaluation> GetEvaluationList()
        {
            string sql = "Select EvaluationId, Name, LifeTime, IsActive from Evaluation";
            DataSet ds = globalDbConn.Query(sql);

            if (ds == null || ds.Tables == null || ds.Tables.Count <= 0)
                return null;

            List<Evaluation> evalList = new List<Evaluation>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                evalList.Add(new Evaluation(Convert.ToInt32(dr["EvaluationId"]), dr[scrText].ToString(), 
                            Convert.ToInt32(dr["LifeTime"]), Convert.ToBoolean(dr[isActive])));
            }

            return evalList;
        }

    }
}
