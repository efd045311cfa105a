namespace Libs
{
	/// <summary>
	/// PLogFile level management
	/// </summary>
    public enum PLogFileLevel
    {
        /// <summary>
        /// Higher numbers mean more detailed log levels, with Trace at 4.
        /// </summary>
        PLogFileAll = 0,
        PLogFileRelease = 1,
        PLogFileNormal = 2,
        PLogFileTest = 3,
        PLogFileTrace = 4	//Flags a message as a trace log entry
    }
}
