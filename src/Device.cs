/*
 * Holds one device row in public mutable fields. The constructor copies each argument into the
 * same-named field, in the order deviceId, type, serial, ip, user, password, name, port, isActive.
 * Swapping adjacent string arguments still compiles.
 */
namespace Libs
{
    /// <summary>
    /// A registered device (board, DVR, camera) as stored in the Device table.
    /// </summary>
    public class Device
    {
        public int deviceId;
        public DeviceTypes type;
        public string serial;
        public string ip;
        public string user;
        public string password;
        public string name;
        public int port;
        public bool isActive;

        public Device(int deviceId, DeviceTypes type, string serial, string ip, string user, string password, string name, int port, bool isActive)
        {
            this.deviceId = deviceId;
            this.type = type;
            this.serial = serial;
            this.ip = ip;
            this.user = user;
            this.password = password;
            this.name = name;
            this.port = port;
            this.isActive = isActive;
        }
    }
}
