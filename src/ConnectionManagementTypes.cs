using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;

namespace Libs
{
    /// <summary>
    /// Allow extending functions calls to IPCManager from other modules that are not CollectorServer.
    /// This was done due to ACME installer lacking of shared variables between our apps. This way
    /// each app do not create instances of a class in a DLL, but connects to a single RPC IPCManager.
    /// </summary>
    public interface IIPCManagerPubMethods
    {
        /// <summary>
        /// Callers go through this interface to one RPC IPCManager instead of making their own
        /// instances.
        /// </summary>
        void AddNotification(POS pos, string _text);
        /// <summary>
        /// The notifier passed here is the object IPCManager later calls, replacing anonymous pipes
        /// not allowed by WCF IPC.
        /// </summary>
        void SetProcCoreNotifier(IProcManagerPubMethods notifier);
    }

    /// <summary>
    /// Define a shared interface implemented by ProcManager and called by IPCManager.
    /// This allow methods like NotifyProcManager to be called by IPCManager so our
    /// system won't need anonymous pipes for failover, what is not allowed by WCF IPC.
    /// </summary>
    public interface IProcManagerPubMethods
    {
        /// <summary>
        /// Called across processes by IPCManager.
        /// </summary>
        void NotifyProcManager(NotificationObject nObj);
    }


}
