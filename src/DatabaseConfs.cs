namespace Libs
{
    /// <summary>
    /// Connection settings read by RendanexDatabase.Initialize.
    /// </summary>
    public class DatabaseConfs
    {
        public string dbServer;
        public string dbName;
        public string dbUser;
        public string dbPasswd;
        public bool dbForceConn = true;
    }
}
