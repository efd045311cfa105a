/*
 * Integration tests that run RendanexDatabase against a real SQL Server database and check what it
 * reads and writes. For each test, the constructor asks the shared fixture for a new database and
 * points two connections at it. One is the library under test; the other is a plain DbSqlServer
 * used to seed rows the library cannot insert and to read back columns it does not expose. Each
 * test seeds rows through the Insert, Pos, Device and Filter helpers, or through library calls. It
 * then compares what the library returns with what the raw connection sees, so both connections
 * must target the same database name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Libs;
using Xunit;

namespace Libs.Tests
{
    /// <summary>
    /// Joining the "SqlServer" collection lets xUnit inject the shared SqlServerFixture and keeps
    /// these tests from running in parallel with other classes in that collection.
    /// </summary>
    [Collection("SqlServer")]
    public class DatabaseJobsTests
    {
        private readonly SqlServerFixture fx;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own library object and
        /// its own database.
        /// </summary>
        private readonly RendanexDatabase db = new RendanexDatabase();
        /// <summary>
        /// Second connection to the same database, used to seed rows directly and to query columns
        /// such as Event.EvaluationId that no library call returns.
        /// </summary>
        private readonly DbSqlServer raw = new DbSqlServer();

        /// <summary>
        /// The order matters: the database must exist before either connection initializes. If the
        /// raw connection cannot open, the assertion fails the test before any seeding runs.
        /// </summary>
        public DatabaseJobsTests(SqlServerFixture fx)
        {
            this.fx = fx;
            string name = fx.NewDatabase();
            db.Initialize(fx.Confs(name));
            Assert.True(raw.Initialize(fx.Server, name, "sa", "x"));
        }

        /// <summary>Plain SQL for the rows the library has no call for; returns the new id.</summary>
        private int Insert(string sql)
        {
            int id;
            // A non-positive result means the insert failed; the raw connection's last error is
            // passed as the assertion message so the SQL problem shows in the test output.
            Assert.True(raw.ExecuteAndGetLastId(sql, null, out id) > 0, raw.GetLastError());
            return id;
        }

        /// <summary>
        /// The nullable station and type are written as SQL NULL when absent, and active becomes 1
        /// or 0. TimeBefore 7, HandRadius 15, MustDrawLines 1 and the grabbing line are fixed here,
        /// and later tests assert exactly these values. Example: Pos(4, dev, null) stores PosNo 4
        /// with StationId NULL and PosType NULL.
        /// </summary>
        private int Pos(int posNo, int deviceId, int? stationId, bool active = true, int? posType = null)
        {
            return Insert(string.Format("INSERT INTO POS (Name, Channel, PosNo, DeviceId, StationId, IsActive, PosType, TimeBefore, HandRadius, MustDrawLines, GrabbingLine) VALUES ('Caixa {0}', 2, {0}, {1}, {2}, {3}, {4}, 7, 15, 1, '0,0;5,5')",
                posNo, deviceId, stationId.HasValue ? stationId.ToString() : "NULL", active ? 1 : 0, posType.HasValue ? posType.ToString() : "NULL"));
        }

        /// <summary>
        /// Inserts through the library with fixed address, credentials and port 8000, then looks
        /// the id up by serial. Calling it twice with one serial throws, as the devices test
        /// asserts.
        /// </summary>
        private int Device(string serial, DeviceTypes type = DeviceTypes.DVR, bool active = true)
        {
            db.TryInsertDevice(type, serial, "dev " + serial, active, "10.0.0.9", "admin", "pw", 8000);
            return db.FindDevice(serial);
        }

        /// <summary>
        /// No-op logger; tests only check that the same instance is handed on.
        /// </summary>
        private class Log : ILogMethods
        {
            public void LogContext(string msg, string ctx, PLogFileLevel logLevel) { }
            public void LogMessage(string msg, PLogFileLevel logLevel) { }
        }

        // ---- registered POS and settings ----

        [Fact]
        public void RegisteredPosOfAStationAreLoadedWithDeviceAndType()
        {
            // The code is stored upper case but queried below as "st1", so station lookup by code
            // ignores case.
            int station = Insert("INSERT INTO Station (StationCode, InstallCode) VALUES ('ST1', '')");
            int type = db.AddPosType("Mercado");
            int dev = Device("D1");
            int off = Device("D2", active: false);
            // Seeds four POS: 1 is fully valid with a type, 2 uses an inactive device, 3 is itself
            // inactive, and 4 has no station.
            Pos(1, dev, station, posType: type);
            Pos(2, off, station);
            Pos(3, dev, station, active: false);
            Pos(4, dev, null);

            // The call without arguments returns 1, 2 and 4. The inactive POS 3 is left out, while
            // the POS on an inactive device and the POS without a station stay in.
            List<POS> all = db.GetRegisteredPos();
            // Filtering by station code returns only POS 1: POS 3 is inactive, POS 2's device is
            // inactive and POS 4 has no station.
            List<POS> ofStation = db.GetRegisteredPos(true, "st1");

            Assert.Equal(new[] { 1, 2, 4 }, all.Select(p => p.PosNo));
            POS first = Assert.Single(ofStation);
            Assert.Equal("Caixa 1", first.ScreenText);
            Assert.Equal(7, first.TimeBefore);
            // TimeAfter is not part of the seed insert, so the 10 read here comes from outside
            // what Pos writes.
            Assert.Equal(10, first.TimeAfter);
            Assert.True(first.IsActive);
            Assert.Equal("D1", first.Device.serial);
            Assert.Equal("Mercado", first.PosType.name);
            // Passing false as the fourth argument brings back POS 2 despite its inactive device,
            // while inactive POS 3 stays out.
            Assert.Equal(new[] { 1, 2 }, db.GetRegisteredPos(true, null, station, false).Select(p => p.PosNo));
            // With false as the first argument, the inactive POS 3 is returned, but POS 2 on the
            // inactive device is not.
            Assert.Equal(new[] { 1, 3 }, db.GetRegisteredPos(false, null, station).Select(p => p.PosNo));
            // This combination returns all four rows, and with false as the fifth argument no
            // Device is attached (next line).
            Assert.Equal(4, db.GetRegisteredPos(false, null, null, true, false).Count);
            Assert.Null(db.GetRegisteredPos(false, null, null, true, false)[0].Device);
            // An unknown station code throws rather than giving an empty list.
            Assert.Throws<Exception>(() => db.GetRegisteredPos(true, "unknown"));
        }

        [Fact]
        public void PosByIdNumberAndListRules()
        {
            int station = Insert("INSERT INTO Station (StationCode, InstallCode) VALUES ('ST1', '')");
            int dev = Device("D1");
            int id = Pos(5, dev, station, posType: db.AddPosType("Posto"));
            Pos(6, dev, null);

            Assert.Equal(5, db.GetPosById(id).PosNo);
            Assert.Equal("Posto", db.GetPosById(id).PosType.name);
            Assert.Equal(id, db.GetPosByNo(5).PosId);
            Assert.Null(db.GetPosByNo(5).PosType);
            // Both lookups throw for a missing id or number instead of returning null.
            Assert.Throws<Exception>(() => db.GetPosById(99));
            Assert.Throws<Exception>(() => db.GetPosByNo(99));
            // A null station lists every POS number; a station id keeps only the POS assigned to
            // it, so 6 (no station) drops out.
            Assert.Equal(new[] { 5, 6 }, db.GetPosNoList(null));
            Assert.Equal(new[] { 5 }, db.GetPosNoList(station));
        }

        [Fact]
        public void CoreConfigsAndInterfacesFillAPos()
        {
            POS pos = db.GetPosById(Pos(1, Device("D1"), null));
            Log log = new Log();

            // Core configs come from the POS row seeded by Pos: radius 15, draw lines on, and the
            // grabbing line. Columns the seed leaves empty read back as false and an empty string.
            pos.FillCoreConfigs(db);
            // Passing a logger stores the same instance both in coreConfigs and as currentLog.
            pos.FillInterfaces(log, null);

            Assert.Equal(15, pos.coreConfigs.handRadius);
            Assert.True(pos.coreConfigs.mustDrawLines);
            Assert.False(pos.coreConfigs.mustSaveImages);
            Assert.Equal("0,0;5,5", pos.coreConfigs.strGrabbingLine);
            Assert.Equal("", pos.coreConfigs.strCountingLine);
            Assert.Same(log, pos.coreConfigs.logMethods);
            Assert.Same(log, pos.currentLog);
            // A null logger does not overwrite the one already set; both references stay on the
            // earlier instance.
            pos.FillInterfaces(null, null);
            Assert.Same(log, pos.coreConfigs.logMethods);
            Assert.Same(log, pos.currentLog);
            ProcCoreConfigs none = new ProcCoreConfigs();
            // Asking for the processing configs of a POS id that does not exist throws.
            Assert.Throws<Exception>(() => db.GetProcConfigs(99, ref none));
        }

        [Fact]
        public void PosTypesAreAddedAndRead()
        {
            int a = db.AddPosType("Farmacia");
            int b = db.AddPosType("Posto");

            // The dictionary maps each id returned by AddPosType to its name, and an unknown id
            // throws on single lookup.
            Assert.Equal(new Dictionary<int, string> { { a, "Farmacia" }, { b, "Posto" } }, db.GetPosTypeDictFromDb());
            Assert.Equal("Posto", db.GetPosType(b).name);
            Assert.Throws<Exception>(() => db.GetPosType(77));
        }

        // ---- devices ----

        [Fact]
        public void DevicesAreRegisteredFoundAndUpdated()
        {
            // The board is inserted without address or port; read by id it comes back with port -1
            // and address "".
            db.TryInsertDevice(DeviceTypes.Board, "B1", "placa", true);
            int dvr = Device("D1");

            Device board = db.GetDeviceById(db.FindDevice("B1"));
            Assert.Equal(DeviceTypes.Board, board.type);
            Assert.Equal(-1, board.port);
            Assert.Equal("", board.ip);
            Device d = db.GetDeviceById(dvr);
            Assert.Equal(8000, d.port);
            Assert.Equal("admin", d.user);
            // FindDevice signals a missing serial with -1, but GetDeviceIdByName throws
            // DataException for a missing or null name, as does GetDeviceById for an unknown id.
            Assert.Equal(-1, db.FindDevice("nope"));
            Assert.Equal(dvr, db.GetDeviceIdByName("dev D1"));
            Assert.Throws<DataException>(() => db.GetDeviceIdByName("nope"));
            Assert.Throws<DataException>(() => db.GetDeviceIdByName(null));
            Assert.Throws<DataException>(() => db.GetDeviceById(99));
            // A second insert with an existing serial throws, and a whitespace-only serial is
            // rejected with ArgumentException.
            Assert.Throws<Exception>(() => Device("D1"));
            Assert.Throws<ArgumentException>(() => db.TryInsertDevice(DeviceTypes.DVR, " ", "x", true));

            // Arguments are id, name, address, user, password, serial, port and active. The return
            // value is the affected row count, and the null user reads back as "".
            Assert.Equal(1, db.UpdateDevice(dvr, "novo", "10.0.0.1", null, "p2", "D1b", 9000, false));
            d = db.GetDeviceById(dvr);
            Assert.Equal("D1b", d.serial);
            Assert.Equal("", d.user);
            Assert.False(d.isActive);
            // Activation also returns the affected row count: 1 for an existing device, 0 for id
            // 99.
            Assert.Equal(1, db.ActivateOrDeactivateDevice(dvr, true));
            Assert.Equal(0, db.ActivateOrDeactivateDevice(99, true));

            // Port omitted on an IP camera also reads back as -1.
            db.TryInsertDevice(DeviceTypes.IPCam, "CAM-700", "Corredor", true, "10.0.0.7", "u", "p");
            Assert.Equal(-1, db.GetDeviceById(db.FindDevice("CAM-700")).port);

            List<Device> all = db.GetDevicesFromDB();
            // Three devices exist: B1, the renamed D1b and CAM-700. The list reader gives the
            // board's address as null, while GetDeviceById gave "".
            Assert.Equal(3, all.Count);
            Assert.Null(all.Single(x => x.serial == "B1").ip);
        }

        [Fact]
        public void LicenseHardwareNumberJoinsBoardAndActiveDeviceSerials()
        {
            // With no devices registered and a null board serial the number is an empty string.
            Assert.Equal("", db.GetLicenseHardwareNumber(null));
            Device("S2");
            Device("S3");
            Device("S4", active: false);
            db.TryInsertDevice(DeviceTypes.Board, "B9", "placa", true);

            // The result is the board serial passed in, then the serials of active non-board
            // devices in insertion order, then the hardware signature. Example: "B1" + "S2" + "S3"
            // + signature; inactive S4 and the registered board B9 add nothing.
            string number = db.GetLicenseHardwareNumber("B1");

            Assert.Equal("B1S2S3" + SoftKey.GetHardwareSignature(), number);
        }

        [Fact]
        public void BoardWithStationSerialMergesThePlaceholderStation()
        {
            // The licence stand-in refuses GetInstCode, leaving code 0: install code "0".
            int real = Insert("INSERT INTO Station (StationCode, InstallCode) VALUES ('ST1', '')");
            // Placeholder station with no code and install code "0", holding the only POS.
            int placeholder = Insert("INSERT INTO Station (StationCode, InstallCode) VALUES (NULL, '0')");
            int pos = Pos(1, Device("D1"), placeholder);

            // Inserting a board with a station serial moves the placeholder's POS to the real
            // station ST1, gives that POS the board as its device, and removes the placeholder.
            db.TryInsertDevice(DeviceTypes.Board, "B7", "placa", true, stationSer: "ST1");

            int board = db.FindDevice("B7");
            Assert.Equal(real, db.GetStationFromPosId(pos));
            Assert.Equal(board, db.GetPosById(pos).Device.deviceId);
            Assert.Null(db.GetStationFromId(placeholder));
            // The real station takes over the install code "0" from the merge.
            Assert.Equal("0", raw.Query("SELECT InstallCode FROM Station WHERE StationId = " + real).Tables[0].Rows[0][0]);
        }

        // ---- stations and stores ----

        [Fact]
        public void FirstRegistrationCreatesTheStationAndAttachesThePos()
        {
            // The POS starts without a station so the first registration can claim it.
            int pos = Pos(1, Device("D1"), null);

            // The first serial creates station ST-A and attaches every station-less POS to it.
            db.CheckAndAddSerial("ST-A");

            Station st = Assert.Single(db.GetStations());
            Assert.Equal("ST-A", st.code);
            Assert.Equal(st.id, db.GetStationFromPosId(pos));
            Assert.Equal(1, db.GetStationsCount());
            // CheckRegisteredStationNo reports the one registered station, the same as
            // GetStationsCount.
            Assert.Equal(1, db.CheckRegisteredStationNo());
            // Lookup by code ignores case; an unknown code gives null rather than throwing.
            Assert.Equal(st.id, db.GetStationFromCode("st-a").id);
            Assert.Null(db.GetStationFromCode("none"));
            Assert.Equal("ST-A", db.GetStationFromId(st.id).code);

            // Repeating ST-A adds nothing. ST-B is created, but the POS stays with ST-A because it
            // no longer lacks a station.
            db.CheckAndAddSerial("ST-A");
            db.CheckAndAddSerial("ST-B");
            Assert.Equal(new[] { "ST-A", "ST-B" }, db.GetStations().Select(s => s.code));
            Assert.Equal(st.id, db.GetStationFromPosId(pos));
        }

        [Fact]
        public void StationCodesAndStores()
        {
            int store = Insert("INSERT INTO Store (StoreName) VALUES ('Centro')");
            Insert("INSERT INTO Store (StoreName) VALUES ('Vazia')");
            // Station with a NULL code under the first store; the second store gets no station.
            int station = Insert("INSERT INTO Station (StationCode, InstallCode, StoreId) VALUES (NULL, '', " + store + ")");
            int pos = Pos(1, Device("D1"), station);

            // The NULL code reads back as an empty string, both through the POS and through the
            // station list.
            Assert.Equal("", db.GetStationCodeFromPosId(pos));
            Assert.Equal("", db.GetStations()[0].code);
            // UpdateStationCode writes the hardware signature as the station's code, so looking
            // the station up by that signature finds it.
            db.UpdateStationCode(station);
            Assert.Equal(station, db.GetStationFromCode(SoftKey.GetHardwareSignature()).id);
            // An unknown POS id throws IndexOutOfRangeException rather than returning a sentinel.
            Assert.Throws<IndexOutOfRangeException>(() => db.GetStationFromPosId(99));

            Assert.Equal(new[] { "Centro", "Vazia" }, db.GetStoreList().Select(s => s.Name));
            // With true only Centro, the store that has a station, is returned; the empty store is
            // left out.
            Store only = Assert.Single(db.GetStoreList(true));
            Assert.Equal(store, only.Id);
        }

        // ---- filters ----

        private int Filter(string name, FilterType type, bool active, params int[] posIds)
        {
            // Every filter gets the same fixed row: priority 2, minimum time 30, operator name,
            // minimum value 12.5, payment list "CASH;CARD" and all three flags set. One FilterPos
            // row is then added per POS id.
            int id = Insert(string.Format("INSERT INTO Filter (FilterName, IsActive, LastMarkedDate, FilterType, Priority, MinimumTime, OperatorName, MinimumPaymentValue, PaymentNameList, TypedRegistries, PossibleItemWithoutOpenedTicket, OnlyDiffItems) " +
                "VALUES ('{0}', {1}, '2024-02-03 04:05:06', {2}, 2, 30, 'Ana', 12.5, 'CASH;CARD', 1, 1, 1)", name, active ? 1 : 0, (int)type));
            foreach (int p in posIds)
                raw.Execute(string.Format("INSERT INTO FilterPos (FilterId, PosId) VALUES ({0}, {1})", id, p));
            return id;
        }

        [Fact]
        public void StoredFilterIsReadBackWhole()
        {
            int pos = Pos(1, Device("D1"), null);
            int id = Filter("Valor", FilterType.RealTimeFilter, true, pos);
            // Product with a NULL name and Contained 0, to check how both are mapped.
            raw.Execute("INSERT INTO FilterProduct (FilterId, ProductCode, ProductName, Contained) VALUES (" + id + ", '789', NULL, 0)");

            FilterRestrictions f = db.GetFilterById(id);

            Assert.Equal("Valor", f.Name);
            Assert.True(f.IsActive);
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6), f.Since);
            Assert.Equal(FilterType.RealTimeFilter, f.FilterType);
            // The stored priority 2 maps to FilterPriority.High.
            Assert.Equal(FilterPriority.High, f.priority);
            Assert.Equal(id, f.filterId);
            Assert.Equal(30, f.MinimumTime);
            // Columns not seeded come back as defaults: MaximumTime 0, CustName "",
            // FractionatedItems null.
            Assert.Equal(0, f.MaximumTime);
            Assert.Equal("Ana", f.OperName);
            Assert.Equal("", f.CustName);
            Assert.Equal(12.5m, f.MinimumValue);
            // The payment list is split on ";" into its two names.
            Assert.Equal(new[] { "CASH", "CARD" }, f.PaymentMethods);
            Assert.True(f.TypedRegistries);
            Assert.Null(f.FractionatedItems);
            Assert.True(f.PossibleItemWithoutOpenedTicket);
            Assert.True(f.OnlyDiffItems);
            Assert.Equal(new[] { pos }, f.PosList);
            ProductInfo product = Assert.Single(f.ProductLst);
            Assert.Equal("789", product.Code);
            // A NULL product name reads as "" and Contained 0 as false.
            Assert.Equal("", product.Name);
            Assert.False(product.IsContained);
            Assert.Throws<DataException>(() => db.GetFilterById(99));
        }

        [Fact]
        public void FilterListsByTypeActivityPosAndStation()
        {
            int station = Insert("INSERT INTO Station (StationCode, InstallCode) VALUES ('ST1', '')");
            int pos = Pos(1, Device("D1"), station);
            int other = Pos(2, Device("D2"), null);
            // A is active and regular on two POS, B is inactive real-time on one POS, and C is
            // active real-time with no POS at all.
            Filter("A", FilterType.RegularFilter, true, pos, other);
            Filter("B", FilterType.RealTimeFilter, false, other);
            Filter("C", FilterType.RealTimeFilter, true);

            // C never shows up in these lists, so a filter without any linked POS is not listed.
            Assert.Equal(new[] { "A", "B" }, db.GetFilterList(FilterType.AllFilters).Select(f => f.Name));
            Assert.Equal(new[] { "B" }, db.GetFilterList(FilterType.RealTimeFilter).Select(f => f.Name));
            // With true, nothing remains: B is inactive and C has no POS.
            Assert.Empty(db.GetFilterList(FilterType.RealTimeFilter, true));
            // Only POS 1 belongs to ST1, and only A is linked to it.
            Assert.Equal(new[] { "A" }, db.GetFiltersByStationCode("ST1").Select(f => f.Name));
            Assert.Empty(db.GetFiltersByStationCode("none"));
        }

        [Fact]
        public void RealTimeFilterIsRelatedToAnEventOnce()
        {
            // Event created through the centralizer call, so there is a real Event row to relate.
            int evt = db.PersistCentralizedEvent(11, 1, DateTime.Now, 8);
            // The filter is never stored; relating only uses its id 3.
            FilterRestrictions f = new FilterRestrictions("F", true, DateTime.Now) { filterId = 3 };

            // Relating sets the event's EvaluationId to -1 and adds one FilterEvent row, as the
            // next two checks read back.
            db.RelateEventWithRealTimeFilter(new RealTimeWarning(1, f, evt));

            Assert.Equal(-1, raw.Query("SELECT EvaluationId FROM Event WHERE EventId = " + evt).Tables[0].Rows[0][0]);
            Assert.Equal(1, raw.Query("SELECT COUNT(*) FROM FilterEvent").Tables[0].Rows[0][0]);
            // A second relation of the same event fails; the outer exception carries the cause in
            // InnerException.
            Exception again = Assert.Throws<Exception>(() => db.RelateEventWithRealTimeFilter(new RealTimeWarning(1, f, evt)));
            Assert.StartsWith("Error res != 1", again.InnerException.Message);
            // An event id with no Event row fails at the update step, again wrapped.
            Exception noEvent = Assert.Throws<Exception>(() => db.RelateEventWithRealTimeFilter(new RealTimeWarning(1, f, 999)));
            Assert.Contains("Error updating Event", noEvent.InnerException.Message);
        }

        // ---- operators, customers, supervisors ----

        [Fact]
        public void OperatorIsInsertedOnceThenUpdated()
        {
            Operator op = new Operator(0, "Ana", true, "10", Gender.Female, new JobPosition(0, "Caixa"));

            // Inserted with store id 1; the second call with the same operator returns the same id
            // and updates gender and admission date instead of adding a row.
            int id = db.InsertOrUpdateOperator(op, 1);
            op.gender = Gender.Other;
            op.admissionDate = new DateTime(2020, 5, 6);
            int again = db.InsertOrUpdateOperator(op, 1);

            Assert.Equal(id, again);
            DataRow row = raw.Query("SELECT * FROM Operator").Tables[0].Rows[0];
            Assert.Equal((int)Gender.Other, row["Gender"]);
            Assert.Equal(new DateTime(2020, 5, 6), row["AdmissionDate"]);
            // AddPosition returns the existing id for "Caixa" and matches names without regard to
            // case, while a new name gets a different id.
            Assert.Equal(db.AddPosition("Caixa"), row["Position"]);
            Assert.Equal(db.AddPosition("Caixa"), db.AddPosition("caixa"));
            Assert.NotEqual(db.AddPosition("Fiscal"), db.AddPosition("Caixa"));
            // A whitespace-only name is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => db.InsertOrUpdateOperator(new Operator(0, " ", true), 1));

            Operator noStore = new Operator(0, "Eva", true, "104");
            // An operator without a store is also found again on repeat, so the table ends with
            // two rows: Ana and Eva.
            Assert.Equal(db.InsertOrUpdateOperator(noStore), db.InsertOrUpdateOperator(noStore));
            Assert.Equal(2, raw.Query("SELECT COUNT(*) FROM Operator").Tables[0].Rows[0][0]);
        }

        [Fact]
        public void PeopleAreFoundOrInsertedByNameAndCode()
        {
            int customer = db.InsertPersonAndGetId("Joao", "77", DetailTypes.Customer);
            int supervisor = db.InsertPersonAndGetId("Chefe", " ", DetailTypes.Supervisor);
            int oper = db.InsertPersonAndGetId("Ana", "10", DetailTypes.Operator, 2);

            Assert.Equal(customer, db.InsertPersonAndGetId("Joao", "77", DetailTypes.Customer));
            Assert.Equal(supervisor, db.InsertPersonAndGetId("Chefe", null, DetailTypes.Supervisor));
            Assert.Equal(oper, db.InsertPersonAndGetId("Ana", "10", DetailTypes.Operator, 2));
            // Same name with a different code counts as a new person.
            Assert.NotEqual(customer, db.InsertPersonAndGetId("Joao", "78", DetailTypes.Customer));
            Assert.Equal(DBNull.Value, raw.Query("SELECT Code FROM Supervisor").Tables[0].Rows[0][0]);
            int noStore = db.InsertPersonAndGetId("Eva", "104", DetailTypes.Operator);
            Assert.Equal(noStore, db.InsertPersonAndGetId("Eva", "104", DetailTypes.Operator));
            // Ana with store 2 and Eva without a store are each found again, leaving two operator
            // rows.
            Assert.Equal(2, raw.Query("SELECT COUNT(*) FROM Operator").Tables[0].Rows[0][0]);
            Assert.Throws<ArgumentNullException>(() => db.InsertPersonAndGetId("", "1", DetailTypes.Customer));
        }

        // ---- details and videos ----

        [Fact]
        public void DetailsAndVideosArePersisted()
        {
            DateTime when = new DateTime(2024, 7, 8, 9, 10, 11);
            // Full sell-item detail; the float value 4.5 is stored in a decimal column and read
            // back as 4.5m.
            int first = db.PersistDetail(new DetailData(5, (int)DetailTypes.SellItem, when, 1, "789", "Arroz", "", 2f, 4.5f, -1, null, true));
            // Payment detail with only POS, type and time; its product columns must be NULL.
            int second = db.PersistDetail(new DetailData(5, (int)DetailTypes.Payment, when));

            // Consecutive inserts return consecutive identity ids.
            Assert.Equal(first + 1, second);
            DataTable rows = raw.Query("SELECT * FROM Detail ORDER BY DetailId").Tables[0];
            Assert.Equal(when, rows.Rows[0]["When"]);
            Assert.Equal("789", rows.Rows[0]["ProductId"]);
            Assert.Equal(4.5m, rows.Rows[0]["Value"]);
            Assert.Equal(true, rows.Rows[0]["IsUnit"]);
            // The empty, negative and null optional arguments of the first detail end up as NULL
            // in these columns.
            foreach (string col in new[] { "Description", "SupervisorId", "IsScanned" })
                Assert.Equal(DBNull.Value, rows.Rows[0][col]);
            foreach (string col in new[] { "Seq", "ProductId", "Name", "Quant", "Value" })
                Assert.Equal(DBNull.Value, rows.Rows[1][col]);

            db.PersistVideo("/videos/a.mp4", 5, when, when.AddSeconds(30));
            // Persisting the same path, POS and times twice leaves a single Video row.
            db.PersistVideo("/videos/a.mp4", 5, when, when.AddSeconds(30));
            DataRow video = Assert.Single(raw.Query("SELECT * FROM Video").Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(when.AddSeconds(30), video["VideoEnd"]);
        }

        // ---- centralizer ----

        [Fact]
        public void PosAndEventsAreCentralized()
        {
            Insert("INSERT INTO Station (StationCode, InstallCode) VALUES ('ST9', '')");
            int fuel = db.AddPosType("Fuel");
            LeanPOS remote = new LeanPOS { PosId = 40, PosNo = 4, Channel = 3, ScreenText = "Caixa 4", PosType = new PosType(0, " fuel ") };
            int ignored;

            // Before insertion the check is false; afterwards it is true even with a lower-case
            // station code, and it returns the central id through its out argument.
            Assert.False(db.CheckCentralizedPos(remote, "ST9", out ignored));
            int central = db.InsertCentralizedPOS(remote, "ST9");
            Assert.True(db.CheckCentralizedPos(remote, "st9", out ignored));
            Assert.Equal(central, ignored);
            Assert.Equal(central, db.GetCentralizedPosId(40, "ST9"));
            Assert.Equal(fuel, db.GetPosById(central).PosType.id);
            // Id -1 gives a device object with id -1 instead of throwing, unlike the unknown id 99
            // earlier.
            Assert.Equal(-1, db.GetDeviceById(-1).deviceId);

            remote.ScreenText = "Caixa 4b";
            // "Loja" does not exist yet; after the update the POS reads back with that type name.
            remote.PosType = new PosType(0, "Loja");
            db.UpdateCentralizedPOS(remote, central, "ST9");
            Assert.Equal("Caixa 4b", db.GetPosById(central).ScreenText);
            Assert.Equal("Loja", db.GetPosById(central).PosType.name);
            // Updating an unknown central id, or looking up an unknown remote id, throws; a blank
            // station code throws ArgumentNullException.
            Assert.Throws<Exception>(() => db.UpdateCentralizedPOS(remote, 999, "ST9"));
            Assert.Throws<Exception>(() => db.GetCentralizedPosId(41, "ST9"));
            Assert.Throws<ArgumentNullException>(() => db.GetCentralizedPosId(40, " "));
            // A remote POS with no type is accepted and gets the next id.
            Assert.Equal(central + 1, db.InsertCentralizedPOS(new LeanPOS { PosId = 41, PosNo = 5, ScreenText = "Caixa 5" }, "ST9"));

            // Remote event id 77 on the central POS with operator 3. The stored row has a NULL
            // Code and the database-admin evaluation id, unlike the -1 written when a filter is
            // related.
            int evt = db.PersistCentralizedEvent(77, central, new DateTime(2024, 1, 2, 3, 4, 5), (int)MacroEventTypes.PosOpen, -1, 3);
            int found;
            Assert.True(db.CheckCentralizedEvent(77, central, out found));
            Assert.Equal(evt, found);
            // An unknown remote event id returns false from the check but throws from the id
            // lookup.
            Assert.False(db.CheckCentralizedEvent(78, central, out found));
            Assert.Equal(evt, db.GetCentralizedEventId(77, central));
            Assert.Throws<Exception>(() => db.GetCentralizedEventId(78, central));
            DataRow row = raw.Query("SELECT * FROM Event").Tables[0].Rows[0];
            Assert.Equal(DBNull.Value, row["Code"]);
            Assert.Equal(3, row["OperatorId"]);
            Assert.Equal((int)FixedDatabaseIDs.DatabaseAdminId, row["EvaluationId"]);
        }

        // ---- configuration and evaluations ----

        [Fact]
        public void ConfigurationAndEvaluations()
        {
            Assert.True(db.TestServerConnection());
            // The licence starts as Not_Loaded and reads back whatever UpdateLastLoadedLicense
            // stored.
            Assert.Equal(LicenseType.Not_Loaded, db.VerifyLicenseVersion());
            db.UpdateLastLoadedLicense(LicenseType.Rendanex2_0);
            Assert.Equal(LicenseType.Rendanex2_0, db.VerifyLicenseVersion());
            Assert.Equal(new DateTime(2016, 3, 1), db.GetSystemVersion());
            List<Evaluation> evals = db.GetEvaluationList();
            // A new database already holds evaluations -1 and 0.
            Assert.Equal(new[] { -1, 0 }, evals.Select(e => e.id).OrderBy(x => x));
            // Milliseconds are dropped and the value is wrapped in a SQL Server Convert with style
            // 120, the yyyy-mm-dd hh:mi:ss form.
            Assert.Equal("Convert(Datetime,'2024-01-02 03:04:05', 120)", db.DateTimeToSql(new DateTime(2024, 1, 2, 3, 4, 5, 600)));
            Assert.Equal("2024-01-02 03:04:05", db.FormatDatetimeToInsert(new DateTime(2024, 1, 2, 3, 4, 5)));

            raw.Execute("DELETE Evaluation");
            Assert.False(db.TestServerConnection());
            raw.Execute("DELETE FROM Configuration");
            // With Configuration emptied the licence falls back to Not_Loaded, while the system
            // version throws.
            Assert.Equal(LicenseType.Not_Loaded, db.VerifyLicenseVersion());
            Assert.Throws<Exception>(() => db.GetSystemVersion());
        }

        [Fact]
        public void AtributeValueDbMapsNullsAndBits()
        {
            // DBNull maps to "" for strings and to zero for numeric types.
            Assert.Equal("", db.AtributeValueDB(DBNull.Value, typeof(string)));
            Assert.Equal(0, db.AtributeValueDB(DBNull.Value, typeof(int)));
            Assert.Equal(0, db.AtributeValueDB(DBNull.Value, typeof(decimal)));
            // Only 1 counts as true for bool; 2 gives false.
            Assert.Equal(true, db.AtributeValueDB(1, typeof(bool)));
            Assert.Equal(false, db.AtributeValueDB(2, typeof(bool)));
            // Values that are not DBNull and not bool are passed through unchanged.
            Assert.Equal(7, db.AtributeValueDB(7, typeof(int)));
            Assert.Equal("x", db.AtributeValueDB("x", typeof(string)));
        }
    }
}
