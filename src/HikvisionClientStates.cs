/*
 * Client connection states run from CONNECTING (1) to CONNECTION_REJECTED (6); INVALID_HANDLER is
 * -1, and no state uses 0.
 */
namespace Libs
{
    public enum HikvisionClientStates
    {
        INVALID_HANDLER = -1,
        CONNECTING = 1,
        CONNECTED = 2,
        CONNECTION_ERROR = 3,
        CONNECTION_CLOSED = 4,
        CONNECTION_FAILURE = 5,
        CONNECTION_REJECTED = 6
    }

}
