/*
 * Reads database and log settings from an INI file and creates the database with sample rows when
 * it does not exist. It then loads the registered POS and wires each one to the log, a console
 * event queue and its database configuration. After that it replays a binary file of
 * length-prefixed terminal messages. Each message is decoded into a MessageData, routed to the POS
 * with the same number and turned by Feed into a person check, an event start, a detail or an
 * event end. Events the POS hand to ConsoleQueue are printed with their details. The four setup
 * calls on each POS run before any message is fed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Libs;

namespace Example
{
    /// <summary>
    /// Uses the library as the system's programs do: settings from an INI file, the native log,
    /// the registered POS from the database, then terminal messages decoded and fed to their POS,
    /// each finished event printed by the event queue.
    /// Usage: mono Example.exe settings.ini messages.bin
    /// </summary>
    public static class Program
    {
        /// <summary>The event queue: prints each event the POS hand over.</summary>
        private class ConsoleQueue : IEventQueue
        {
            public void AddEventToExtract(Event evt)
            {
                Console.WriteLine("Event {0} code {1} on POS {2}, operator {3}", evt.evtType, evt.code, evt.posId, evt.oper.name);
                foreach (Detail d in evt.detailLst)
                    Console.WriteLine("  {0} #{1} {2} {3}", d.detailType, d.seq, d.name, d.description);
            }
        }

        public static int Main(string[] args)
        {
            // Exit code 2 means wrong usage and 0 means the file was read to its end. Exceptions
            // are not caught, so a failure ends the program with the runtime's error.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono Example.exe settings.ini messages.bin");
                return 2;
            }
            // The INI path is made absolute first, so a relative argument is resolved against the
            // current directory.
            IniFile ini = new IniFile(Path.GetFullPath(args[0]));
            DatabaseConfs confs = new DatabaseConfs
            {
                dbServer = ini.ReadString(GlobalConst.DATABASE_MODULE_SECTION, GlobalConst.DATABASE_SERVER_FIELD, GlobalConst.DATABASE_SERVER_CONST),
                dbName = ini.ReadString(GlobalConst.DATABASE_MODULE_SECTION, GlobalConst.DATABASE_NAME_FIELD, GlobalConst.DATABASE_NAME_CONST),
                dbUser = ini.ReadString(GlobalConst.DATABASE_MODULE_SECTION, GlobalConst.DATABASE_USER_FIELD, GlobalConst.DATABASE_USER_CONST),
                dbPasswd = ini.ReadString(GlobalConst.DATABASE_MODULE_SECTION, GlobalConst.DATABASE_PASSWORD_FIELD, GlobalConst.DATABASE_PASSWORD_CONST),
                dbForceConn = ini.ReadBool(GlobalConst.DATABASE_MODULE_SECTION, GlobalConst.DATABASE_FORCECONN_FIELD, GlobalConst.DATABASE_FORCECONN_CONST)
            };
            string logFolder = ini.ReadString(GlobalConst.LOGFILE_MODULE_SECTION, GlobalConst.LOGFILE_FILEPATH_FIELD, GlobalConst.LOGFILE_FILEPATH_CONST);
            // The stored integer is cast without a check, so a number with no PLogFileLevel member
            // still becomes a level value.
            PLogFileLevel level = (PLogFileLevel)ini.ReadInt(GlobalConst.LOGFILE_MODULE_SECTION, GlobalConst.LOGFILE_LOGLEVEL_FIELD, GlobalConst.LOGFILE_LOGLEVEL_CONST);

            // Creates the folder and any missing parents, and does nothing when it already exists,
            // so the log can write into it.
            Directory.CreateDirectory(logFolder);
            // Disposing the log at the end of this block closes it only after every message has
            // been processed.
            using (LogModuleIntegrate log = new LogModuleIntegrate(LogModuleIntegrate.LogModuleDllName))
            {
                log.InitializeLog(Path.Combine(logFolder, "example-.log"), level, true);
                log.LogMessage("Example starting", PLogFileLevel.PLogFileRelease);

                // Runs before RendanexDatabase is initialized, so the named database already
                // exists and holds the POS rows read below.
                InstallDatabaseIfMissing(confs);
                RendanexDatabase db = new RendanexDatabase();
                db.Initialize(confs);
                ConsoleQueue queue = new ConsoleQueue();
                List<POS> posList = db.GetRegisteredPos();
                foreach (POS pos in posList)
                {
                    pos.InitializeInternalModules(log);
                    pos.InitializeEventManaer(queue);
                    pos.FillCoreConfigs(db);
                    pos.FillInterfaces(log, null);
                }
                Console.WriteLine("{0} registered POS", posList.Count);

                // Each record is a little-endian Int32 length followed by that many bytes. For
                // example, 05 00 00 00 then five bytes make one five-byte message. If fewer than
                // four bytes remain, ReadInt32 throws. A short body yields fewer bytes than
                // announced.
                using (BinaryReader messages = new BinaryReader(File.OpenRead(args[1])))
                {
                    while (messages.BaseStream.Position < messages.BaseStream.Length)
                    {
                        MessageData md = new MessageData(messages.ReadBytes(messages.ReadInt32()));
                        // With duplicate PosNo values the first POS in the list gets the message.
                        // An unknown number is only logged, and the record is skipped.
                        POS pos = posList.FirstOrDefault(p => p.PosNo == md.posNo);
                        if (pos == null)
                            log.LogMessage("Message for an unknown POS " + md.posNo, PLogFileLevel.PLogFileRelease);
                        else
                            Feed(pos, md);
                    }
                }
            }
            return 0;
        }

        /// <summary>Hands one decoded message to its POS, as the capture program does.</summary>
        private static void Feed(POS pos, MessageData md)
        {
            // Person messages never become details: they go to CheckPerson, stamped with the
            // current time.
            if (md.macroType == MacroEventTypes.Person)
            {
                pos.CheckPerson(new Person(md.name, md.strCode, DateTime.Now, md.detailType));
                return;
            }
            // The opening message adds no detail. It starts the event with the message's type and
            // code, then binds the operator and the customer to it.
            if (md.detailType == DetailTypes.OpenTicket)
            {
                pos.StartEvent(md.macroType, md.code, DateTime.Now);
                pos.BindPersonWithOpenedEvent(PersonType.Operator);
                pos.BindPersonWithOpenedEvent(PersonType.Customer);
                return;
            }
            // A missing code gives sequence 0, and the product ID is kept as the description.
            Detail detail = new Detail { detailType = md.detailType, seq = md.code ?? 0, name = md.name, description = md.productId, when = DateTime.Now };
            bool ahead;
            // Only sale items are checked, and only while an event is started. An item whose
            // sequence is not part of that event is dropped.
            if (md.detailType == DetailTypes.SellItem && pos.IsCurrentEventStarted() && !pos.SeqBelongsToCurrentEvent(md.code, out ahead))
                return;
            pos.AddDetailToCurrentEvent(detail);
            // The closing detail is added before EndEvent, so it belongs to the event that ends.
            if (md.detailType == DetailTypes.CloseDocumentOrTicket)
                pos.EndEvent();
        }

        /// <summary>Creates the database with its schema and a few sample rows, as an installer would.</summary>
        private static void InstallDatabaseIfMissing(DatabaseConfs confs)
        {
            // This first connection names no database, so it can check for and create the target
            // database. The cast throws InvalidCastException if NewInstance returns another DbBase
            // type.
            DbSqlServer master = (DbSqlServer)DbBase.NewInstance("DBSQLSERVER");
            if (!master.Initialize(confs.dbServer, "", confs.dbUser, confs.dbPasswd))
                throw new Exception("Cannot reach the database server: " + master.GetLastError());
            // An existing database is left as it is, so the sample rows are written only when the
            // database is first created.
            if (master.CheckDatabaseExistance(confs.dbName))
                return;
            master.Execute("CREATE DATABASE " + confs.dbName);
            DbBase db = DbBase.NewInstance("DBSQLSERVER");
            // A second connection is opened on the new database, because the first one does not
            // point at it.
            db.Initialize(confs.dbServer, confs.dbName, confs.dbUser, confs.dbPasswd);
            // The schema script must sit next to the executable and is sent in a single Execute.
            db.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GCDataV2.sql")));
            db.Execute("INSERT INTO Store (StoreName) VALUES ('Loja Centro')");
            // StoreId 1 here and StationId 1 in the POS row refer to the first rows inserted into
            // these fresh tables.
            db.Execute("INSERT INTO Station (StationCode, InstallCode, StoreId) VALUES ('EST-01', '', 1)");

            RendanexDatabase rdb = new RendanexDatabase();
            rdb.Initialize(confs);
            // The device goes in through RendanexDatabase. Its ID is then looked up by serial for
            // the POS row.
            rdb.TryInsertDevice(DeviceTypes.DVR, "DVR-0001", "DVR da frente", true, "127.0.0.1", "admin", "admin", 8000);
            db.Execute(string.Format("INSERT INTO POS (Name, Channel, PosNo, DeviceId, StationId) VALUES ('Caixa 1', 1, 1, {0}, 1)", rdb.FindDevice("DVR-0001")));
            Console.WriteLine("Database {0} created with sample rows", confs.dbName);
        }
    }
}
