/*
 * Gathers program-wide settings into one struct of static members: localized message-box and
 * button labels exposed as properties, and compile-time constants for assembly names, service
 * endpoints and ports, tracking thresholds, timeouts, and configuration sections, keys and
 * defaults. The module regions repeat one layout: a _SECTION name, key names ending in _FIELD, and
 * defaults ending in _CONST that share the key's prefix. Const values are copied into each
 * assembly that uses them when that assembly is compiled, so editing one here takes effect in
 * dependents only after they are rebuilt; the label properties are read at run time instead.
 */
namespace Libs
{
    /// <summary>
    /// The struct holds no instance data, so every member is reached through the type name and a
    /// GlobalConst value carries nothing.
    /// </summary>
    public struct GlobalConst
    {
        #region message boxes texts
        /// <summary>
        /// These labels are properties rather than const because their text is fetched from
        /// ResourceLabels.CommonLabelsMessages on each read, and a const must be fixed at compile
        /// time.
        /// </summary>
        public static string LBL_WARNING
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.lblWarning;
            }
        }

        public static string LBL_INFORMATION
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.lblInformation;
            }
        }

        public static string LBL_ERROR
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.lblError;
            }
        }

        public static string LBL_SUCCESS
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.lblSuccess;
            }
        }

        /// <summary>
        /// Button captions follow the same pattern as the titles above: each getter returns the
        /// resource string directly, with nothing cached here.
        /// </summary>
        public static string BTN_YES
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.btnYes;
            }
        }

        public static string BTN_NO
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.btnNo;
            }
        }

        public static string BTN_CANCEL
        {
            get
            {
                return ResourceLabels.CommonLabelsMessages.btnCancel;
            }
        }
        #endregion
        #region Application Name Constants
        // VERSIONING Points: Libs.GlobalConst.APPLICATION_NAME
        public const string APPLICATION_NAME = "Rendanex";
        public const string ASSEMBLY_GENERATED_DATE = "2017-02-06";
        #endregion
        #region file name constants
        /// <summary>
        /// Assembly names here have no file extension, unlike the DLL-path constants further down,
        /// which end in .dll.
        /// </summary>
        public const string CAPTURE_ASSEMBLY_NAME = "Rendanex Capture";
        public const string VIEWER_ASSEMBLY_NAME = "FenraRen";
        public const string CONFIG_ASSEMBLY_NAME = "Rendanex Config";
        public const string FRONT_ASSEMBLY_NAME = "Rendanex Front";
        public const string INITIALCONFIGS_ASSEMBLY_NAME = "Rendanex InitialConfigs";
        public const string MARKUP_TASK_ASSEMBLY_NAME = "SetPendingEvent";
        public const string CENTRALIZER_SERVER_ASSEMBLY_NAME = "CentralizationServerTask";
        public const string CENTRALIZER_CLIENT_ASSEMBLY_NAME = "CentralizationClientTask";
        public const string CENTRALIZER_CLEANUP_ASSSEMBLY_NAME = "CleanUpVideosTask";
        // all the exceptions happening on the listener thread are saved to a unhandled log. The following
        // variable defines the name of this log file
        public const string UNHANDLED_LOG = @"C:\Rendanex\RendanexUnhandledErrors.log";
        #endregion

        #region WCF - registration service
        public const string REGISTRATION_WCF_SERVICE = "net.tcp://{0}:{1}/Registration";
        /// <summary>
        /// Same shape as the registration endpoint, differing only in the last path segment.
        /// </summary>
        public const string NOTIFICATION_WCF_SERVICE = "net.tcp://{0}:{1}/Notification";

        /// <summary>
        /// WCF_ALIVE_TIMEOUT is computed from this value, so changing it moves the timeout too: 30
        /// gives 60, and 45 would give 90.
        /// </summary>
        public const int WCF_ALIVE_TIME = 30;
        // since clients may not necessarily notify about closing, the server must get
        // rid of connections after 2 * WCF_ALIVE_TIME seg.
        public const int WCF_ALIVE_TIMEOUT = 2 * WCF_ALIVE_TIME;
        #endregion 
        /// <summary>
        /// HIST_MID_COEF and HIST_PROJ_COEF hold the same value but are separate constants, so
        /// either can be tuned alone.
        /// </summary>
        public const double HIST_MID_COEF = 1.5;
        public const double HIST_PROJ_COEF = 1.5;
        public const int MULT_COEF = 1000;
        // minimum independency when multiplying the projected frame and when multiplying the 
        // next frame in the future for join classification
        public const double PROJECTION_JOIN_COEF = 0.50;
        // no significant change coefficient when considering the amount of area intersected
        public const double NEAR_JOIN_COEF = 0.2;
        // timeout for registry creation
        public const int REGISTRY_MOVEMENT_WEIGHT_TIMEOUT = 15 * 1000;      // 15 seconds
        // timeout until a person is considered off camera
        public const int PERSON_TIMEOUT = 60;

        // WCF
        // Server
        public const int BOOTSTRAP_SERVER_PORT = 9940;
        /// <summary>
        /// The five WCF ports, from 9940 to 9980, are each ten apart and all distinct.
        /// </summary>
        public const int NOTIFICATION_SERVER_PORT = 9950;
        // server sends notification to front
        public const int NOTIFICATION_FRONT_PORT = 9960;

        public const int UPDATER_BOOTSTRAP_PORT = 9970;
        public const int UPDATER_COMM_PORT = 9980;

        public const int MAX_PROC_CORES = 20;

        // max timeout for a complex query
        public const int QUERY_TIMEOUT = 360;
        // operator's alive time (in seconds)
        public const int REMOTE_OP_ALIVE_TIME = 20;
        /// <summary>
        /// A literal, not computed from REMOTE_OP_ALIVE_TIME, so changing the operator alive time
        /// leaves this at 40.
        /// </summary>
        public const int REMOTE_ALERT_ALIVE_TIME = 40;

        // number of entries when deleting videos
        public const int MAX_DELETE_VIDEOS_ITER = 1000;


        // accepted delay between a movement and the next movement
        public const int ACCEPTED_MOVEMENT_DELAY = 15 * 60 ;    // 15min

        // name of the folder where temporaty videos are stored
        public const string TEMP_VIDEO_FOLDER = "TempVideos";

        // Top number of operator's customers
        public const int TOP_OPERATOR_CUSTOMERS = 10;

        #region UDP Receiver
        /// <summary>
        /// Only a section name is defined for this receiver; no keys or defaults go with it here.
        /// </summary>
        public const string UDPRECEIVER_MODULE_SECTION = "UDPReceiver";
        #endregion
        #region network module
        /// <summary>
        /// A bare file name with no folder; if it is passed to LoadLibrary, Windows resolves it
        /// through its DLL search order.
        /// </summary>
        public const string NETWORK_DLLPATH_CONST = "NetworkModule.dll";
        public const string NETWORK_UDPPORT_FIELD = "UDPPort";
        /// <summary>
        /// Defaults keep their natural types, an int here and a bool below, while the matching
        /// _FIELD constants are strings naming the key.
        /// </summary>
        public const int NETWORK_UDPPORT_CONST = 23457;
        public const string NETWORK_USESERVERTIME_FIELD = "MustUseServerTime";
        public const bool NETWORK_USESERVERTIME_CONST = true;
        #endregion
        #region LogFile module
        public const string LOGFILE_MODULE_SECTION = "LogFileModule";
        public const string LOGFILE_FILEPATH_FIELD = "LogFilePath";
        /// <summary>
        /// A verbatim string with no drive or root, so it names a relative folder, unlike the
        /// absolute UNHANDLED_LOG path.
        /// </summary>
        public const string LOGFILE_FILEPATH_CONST = @"Capture Logs";
        public const string LOGFILE_LOGLEVEL_FIELD = "LogLevel";
        public const int LOGFILE_LOGLEVEL_CONST = 2;
        #endregion
        #region database module
        public const string DATABASE_MODULE_SECTION = "DatabaseModule";
        public const string DATABASE_SERVER_FIELD = "Server";
        /// <summary>
        /// A verbatim string, so the backslash stays one literal character separating the machine
        /// from the instance name.
        /// </summary>
        public const string DATABASE_SERVER_CONST = @"Localhost\SqlExpress";
        public const string DATABASE_NAME_FIELD = "Name";
        public const string DATABASE_NAME_CONST = "GCDataV2";
        public const string DATABASE_USER_FIELD = "User";
        public const string DATABASE_USER_CONST = "sa";
        public const string DATABASE_PASSWORD_FIELD = "Password";
        public const string DATABASE_PASSWORD_CONST = "DATABASE_PASSWORD_PLACEHOLDER";
        public const string DATABASE_FORCECONN_FIELD = "MustForceConn";
        public const bool DATABASE_FORCECONN_CONST = true;
        #endregion
        #region recorders module
        /// <summary>
        /// Two DLL names share this section: RECORDER_DLLPATH_CONST and RECORDERDVR_DLLPATH_CONST.
        /// </summary>
        public const string RECORDER_MODULE_SECTION = "RecorderModule";
        public const string RECORDER_DLLPATH_CONST = "BoardManager.dll";
        public const string RECORDERDVR_DLLPATH_CONST = "DVRManager.dll";
        public const string RECORDER_VIDEOPATH_FIELD = "VideoPath";
        public const string RECORDER_VIDEOPATH_CONST = "Videos";
        /// <summary>
        /// Unlike its neighbours, this default has no matching _FIELD key name.
        /// </summary>
        public const bool RECORDER_RECONECTONPROBLEM_CONST = true;
        public const string RECORDER_VIDEOENCODE_FIELD = "VideoEncode";
        public const string RECORDER_VIDEOENCODE_CONST = "NTSC";
        #endregion
        #region editor module
        public const string EDITOR_MODULE_SECTION = "EditorModule";
        public const string EDITOR_DLLPATH_CONST = "VideoManipulation.dll";
        /// <summary>
        /// Also a default with no matching _FIELD key.
        /// </summary>
        public const int EDITOR_MINIMUMSIZE_CONST = 5;
        /// <summary>
        /// The * 1000 keeps this value in milliseconds (3000), while the video-delete values below
        /// use * 60 and are in seconds (14400 and 3600); confusing the two is off by a factor of a
        /// thousand.
        /// </summary>
        public const int EDITOR_TIMEBTWVIDEOS_CONST = 3 * 1000;      // 3 seconds

        public const string EDITOR_DVRDELAY_FIELD = "DVRDelay";
        public const int EDITOR_DVRDELAY_CONST = 2;
        /// <summary>
        /// The key text is DeltaDVRMultiplicator, while the constant names drop the Delta.
        /// </summary>
        public const string EDITOR_DVRMULTIPLICATOR_FIELD = "DeltaDVRMultiplicator";
        public const int EDITOR_DVRMULTIPLICATOR_CONST = 2;
        public const string EDITOR_DVRHARDTIMEOUT_FIELD = "DVRHardTimeout";
        public const int EDITOR_DVRHARDTIMEOUT_CONST = 300;

        public const string EDITOR_STARTDVR_FIELD = "StartDVR";
        /// <summary>
        /// Time-of-day defaults are stored as HH:mm:ss text rather than TimeSpan; these two span
        /// 08:00 to 23:00, fifteen hours.
        /// </summary>
        public const string EDITOR_STARTDVR_CONST = "08:00:00";
        public const string EDITOR_STOPDVR_FIELD = "StopDVR";
        public const string EDITOR_STOPDVR_CONST = "23:00:00";
        public const string EDITOR_ACTIVEDVR_FIELD = "ActiveDVR";
        public const bool EDITOR_ACTIVEDVR_CONST = true;

        public const string EDITOR_VIDEODELETETIME_FIELD = "VideoDeleteTimeout";
        /// <summary>
        /// 240 * 60 = 14400 seconds; the sleep below is 60 * 60 = 3600, so with the defaults the
        /// deletion timeout is four times the sleep interval.
        /// </summary>
        public const int EDITOR_VIDEODELETETIME_CONST = 240 * 60;  // 240min - 4h
        public const string EDITOR_VIDEODELETESLEEP_FIELD = "VideoThreadSleep";
        public const int EDITOR_VIDEODELETESLEEP_CONST = 60 * 60;  // 60 min - 1h
        #endregion
        #region listen module
        public const string LISTENER_MODULE_SECTION = "ListenerModule";
        public const string LISTENER_INITIALDELAY_FIELD = "InitialDelayTime";
        public const int LISTENER_INITIALDELAY_CONST = 10;
        public const string LISTENER_LOGRECVMSGS_FIELD = "MustLogRecvMsgs";
        public const bool LISTENER_LOGRECVMSGS_CONST = false;
        #endregion
        #region front module
        /// <summary>
        /// These defaults carry no unit comments, so the unit of each number must be read from
        /// where the value is consumed.
        /// </summary>
        public const string FRONT_MODULE_SECTION = "FrontModule";
        public const string FRONT_SERVERADDRESS_FIELD = "ServerAddress";
        public const string FRONT_SERVERADDRESS_CONST = "127.0.0.1";
        public const string FRONT_ALIVETIME_FIELD = "AliveTime";
        public const int FRONT_ALIVETIME_CONST = 120;
        public const string FRONT_IPADDRESS_FIELD = "LocalIP";
        public const string FRONT_IPADDRESS_CONST = "127.0.0.1";
        public const string FRONT_MONITORTIME_FIELD = "MonitorTime";
        public const int FRONT_MONITORTIME_CONST = 250;
        public const string FRONT_ALERTALIVETIME_FIELD = "AlertAliveTime";
        public const int FRONT_ALERTALIVETIME_CONST = 90;
        public const string FRONT_TIMEBEFORE_FIELD = "FrontTimeBefore";
        public const int FRONT_TIMEBEFORE_CONST = 30;
        public const string FRONT_DAYSWARNLICENSE_FIELD = "DaysWarnLicense";
        public const int FRONT_DAYSWARNLICENSE_CONST = 15;
        public const string FRONT_CLOSINGVERIFICATIONTYPE_FIELD = "CloseVerificationType";
        public const int FRONT_CLOSINGVERIFICATIONTYPE_CONST = 0;
        #endregion
        #region config module
        public const string CONFIG_MODULE_SECTION = "ConfigModule";
        public const string CONFIG_MUSTREWRITECONFIG_FIELD = "MustRewriteConfig";
        public const bool CONFIG_MUSTREWRITECONFIG_CONST = true;
        public const string CONFIG_LOGNAME_FIELD = "LogName";
        public const string CONFIG_LOGNAME_CONST = "config-.log";
        /// <summary>
        /// Same key text as LOGFILE_LOGLEVEL_FIELD; the two are told apart only by their sections,
        /// LogFileModule and ConfigModule.
        /// </summary>
        public const string CONFIG_LOGLEVEL_FIELD = "LogLevel";
        public const int CONFIG_LOGLEVEL_CONST = 2;
        #endregion
        #region versions
        /// <summary>
        /// Capture and viewer versions sit in different sections, and the viewer's section name
        /// starts with '#', as PREFERENCES_SECTION does.
        /// </summary>
        public const string SYSTEM_VERSION_SECTION = "SystemVersion";
        public const string CAPTURE_VERSION_FIELD = "CaptureVersion";

        public const string VIEWER_VERSION_SECTION = "#SystemVersion";
        public const string VIEWER_VERSION_FIELD = "ViewerVersion";
        #endregion
        #region encryption
        public const string ENCRYPT_PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        #endregion

        #region tasks
        /// <summary>
        /// Only TASKS_MODULE_SECTION names a section here; the other strings in this block are key
        /// names even though they lack the _FIELD suffix.
        /// </summary>
        public const string TASKS_MODULE_SECTION = "TaskConfig";
        public const string TASKS_RELATIVE_PATH = "Tasks";
        public const string TASKS_MAIN_INI_PATH = "MainIni";
        public const string TASKS_CURRENT_STATION = "StationCode";
        public const string TASKS_INTER_FILTER_SLEEP = "InterFilterSleep";
        public const string TASKS_INTER_LOOP_SLEEP = "InterLoopSleep";
        public const string TASKS_INTER_POS_LOOP_SLEEP = "InterPosLoopSleep";
        public const string TASKS_INTER_EVENT_LOOP_SLEEP = "InterEventLoopSleep";
        public const string TASKS_TOTAL_ATTEMPTS = "TotalAttempts";
        public const string TASKS_DISK_MIN_AVAILABLE_PERCENTAGE = "DiskMinAvailablePercentage";

        /// <summary>
        /// From here on, each task option comes as a triple: a key in Portuguese, a default, and an
        /// _ENUM_FIELD name held apart from the key.
        /// </summary>
        public const string TASKS_REPORTYPE_FIELD = "Tipo_de_Tarefa";
        /// <summary>
        /// An enum value is a compile-time constant, so it may be declared const like the strings
        /// and ints.
        /// </summary>
        public const ReportClass TASKS_REPORTYPE_CONST = ReportClass.Statistical;
        public const string TASKS_REPORTTYPE_ENUM_FIELD = "ReportTypeEnum";

        public const string TASKS_REPORTPERIOD_FIELD = "Periodo_de_Tarefa";
        public const ReportPeriod TASKS_REPORTPERIOD_CONST = ReportPeriod.Daily;
        public const string TASKS_REPORTPERIOD_ENUM_FIELD = "ReportPeriodEnum";

        public const string TASKS_DISKDRIVE_FIELD = "DiskDrive";
        public const string TASKS_DISKDRIVE_CONST = ""; // e.g C:\
        public const string TASKS_DISKDRIVE_ENUM_FIELD = "DiskDriveEnumField";

        public const string TASKS_BACKUPFOLDER_FIELD = "Pasta_de_Backup";
        public const string TASKS_BACKUPFOLDER_CONST = @"C:\Rendanex";    
        public const string TASKS_BACKUPFOLDER_ENUM_FIELD = "BackupFolderEnumField";

        public const string TASKS_BACKUP_BASEFILENAME_FIELD = "Nome_Base";
        public const string TASKS_BACKUP_BASEFILENAME_CONST = "Backup";
        public const string TASKS_BACKUP_BASEFILENAME_ENUM_FIELD = "BaseFileNameEnumField";

        public const string TAKS_TEXTBOX_FIELDDESC = "TextBox";

        /// <summary>
        /// Start-time defaults use the same HH:mm:ss text form as the DVR times; pending-event
        /// marking defaults to 23:00 and system restart to 06:00.
        /// </summary>
        public const string TASKS_SETPENDINGEVENT_DEFAULT_START_TIME_FIELD = "SetPendingEventStartTime";
        public const string TASKS_SETPENDINGEVENT_DEFAULT_START_TIME_CONST = "23:00:00";

        public const string TASKS_RESTARTSYSTEM_DEFAULT_START_TIME_FIELD = "RestartSystemStartTime";
        public const string TASKS_RESTARTSYSTEM_DEFAULT_START_TIME_CONST = "06:00:00";
        #endregion

        #region preferences
        /// <summary>
        /// The section name starts with '#', like VIEWER_VERSION_SECTION.
        /// </summary>
        public const string PREFERENCES_SECTION = "#Preferences";
        public const string PREFERENCES_LANGUAGE_KEY = "Language";
        #endregion
    }
}
