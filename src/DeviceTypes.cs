namespace Libs
{
    /// <summary>
    /// Device Type
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>
        /// Board is 0 and is the default.
        /// </summary>
        Board = 0,
        DVR = 1,
        IPCam = 2
    };
}
