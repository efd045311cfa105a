/*
 * Three port numbers stored as enum values; for example, (int)ViewerPort is 9940.
 */
namespace Libs
{
    public enum RendanexPorts
    {
        CapturePort = 9950,
        ViewerPort = 9940,
        FrontPort = 9960
    }
}
