/*
 * Port numbers stored as enum values; casting to int gives 5050 or 6050.
 */
namespace Libs
{
    public enum RemoteServerPort
    {
        ServerPort = 5050,
        ClientPort = 6050
    }
}
