/*
 * Wraps a native logging library, loaded at run time, behind managed delegates and the ILogMethods
 * interface. The constructor loads the library and binds its InitializeLog, Log and LogContext
 * exports to Cdecl delegates. It then points the public delegate fields at private wrappers. The
 * caller must invoke InitializeLog first: the native call writes a log id into a shared field.
 * Each later message or context call forwards that id. Dispose frees the library handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Libs
{
    public class LogModuleIntegrate : IDisposable, ILogMethods
    {
        public const string LogModuleDllName = "LogModule.dll";
        /// <summary>
        /// Stays -1 until loaded; the constructor treats any value of zero or below as a failed
        /// load, and Dispose skips freeing it.
        /// </summary>
        private long hModule = -1;

        private InternalInitializeLogDelegate InternalInitializeLog;
        private InternalLogMessageDelegate InternalLogMessage;
        private InternalLogContextDelegate InternalLogContext;

        /// <summary>
        /// These fields are set only once all three exports are bound, so they are never null after
        /// construction succeeded. Because they are public fields, callers can replace them, and
        /// the ILogMethods members call whatever is stored.
        /// </summary>
        public InitializeLogDelegate InitializeLog;
        public LogMessageDelegate LogMessage;
        public LogContextDelegate LogContext;

        /// <summary>
        /// Written by the native InitializeLog through ref; the logging wrappers forward only when
        /// it is above -1.
        /// </summary>
        private int id = -1;

        #region IDisposable Members

        public LogModuleIntegrate(string dll)
        {
            hModule = NativeMethods.LoadLibraryCS(dll);

            if (hModule <= 0)
                throw new Exception("Falha ao carregar módulo '" + dll + "'");
            
            // Each export must be present, or the constructor frees the library, throws and exposes
            // no delegate.
            IntPtr proc = NativeMethods.GetProcAddressCS(hModule, "InitializeLog");
            if (proc != IntPtr.Zero)
                InternalInitializeLog = (InternalInitializeLogDelegate)Marshal.GetDelegateForFunctionPointer(proc, typeof(InternalInitializeLogDelegate));
            else
            {
                NativeMethods.FreeLibraryCS(hModule);
                throw new Exception("Falha ao carregar delegates, função: InitializeLog");
            }


            // The managed LogMessage path binds to the export named "Log", not "LogMessage".
            proc = NativeMethods.GetProcAddressCS(hModule, "Log");
            if (proc != IntPtr.Zero)
                InternalLogMessage = (InternalLogMessageDelegate)Marshal.GetDelegateForFunctionPointer(proc, typeof(InternalLogMessageDelegate));
            else
            {
                NativeMethods.FreeLibraryCS(hModule);
                throw new Exception("Falha ao carregar delegates, função: Log");
            }


            proc = NativeMethods.GetProcAddressCS(hModule, "LogContext");
            if (proc != IntPtr.Zero)
                InternalLogContext = (InternalLogContextDelegate)Marshal.GetDelegateForFunctionPointer(proc, typeof(InternalLogContextDelegate));
            else
            {
                NativeMethods.FreeLibraryCS(hModule);
                throw new Exception("Falha ao carregar delegates, função: LogContext");
            }


            InitializeLog = PrivInitializeLog;
            LogMessage = PrivLogMessage;
            LogContext = PrivLogContext;
        }

        /// <summary>
        /// Faz a destruição do objeto
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Frees only on the disposing path; with disposing false nothing is released.
            if (disposing && hModule > 0)
            {
                NativeMethods.FreeLibraryCS(hModule);
            }
        }

        #endregion

        #region Funções Internas

        /// <summary>
        /// Passing id by ref lets the native side assign the handle that later logging calls use.
        /// The bool result comes from the native call, marshalled as a single byte.
        /// </summary>
        private bool PrivInitializeLog(string logName, PLogFileLevel level, bool isByDay)
        {
            return InternalInitializeLog(logName, level, isByDay, ref id);
        }

        /// <summary>
        /// Bools cross as one byte (I1 return, U1 argument) and strings as ANSI LPStr, under the
        /// Cdecl convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool InternalInitializeLogDelegate(
            [MarshalAs(UnmanagedType.LPStr)] string logFileName,
            PLogFileLevel level,
            [MarshalAs(UnmanagedType.U1)] bool isByDay,
            ref int id);

        /// <summary>
        /// Before a successful InitializeLog, id is still -1, so the message is dropped and the
        /// thread sleeps 1 ms instead.
        /// </summary>
        public void PrivLogMessage(string msg, PLogFileLevel level)
        {
            if (id > -1)
                InternalLogMessage(id, msg, level);
            else
                System.Threading.Thread.Sleep(1);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InternalLogMessageDelegate(int id, [MarshalAs(UnmanagedType.LPStr)] string msg, PLogFileLevel logLevel);

        /// <summary>
        /// Same id gate as PrivLogMessage: without an id &gt;= 0 the message and context are
        /// discarded after a 1 ms sleep.
        /// </summary>
        public void PrivLogContext(string msg, string ctx, PLogFileLevel level)
        {
            if (id > -1)
                InternalLogContext(id, msg, ctx, level);
            else
                System.Threading.Thread.Sleep(1);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InternalLogContextDelegate(int id, [MarshalAs(UnmanagedType.LPStr)] string msg, [MarshalAs(UnmanagedType.LPStr)]string ctx, PLogFileLevel logLevel);

        #endregion

        #region Delegates Públicos

        /// <summary>
        /// The public signatures match the internal ones minus the id, which the wrappers supply.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool InitializeLogDelegate([MarshalAs(UnmanagedType.LPStr)] string logFileName, PLogFileLevel level, [MarshalAs(UnmanagedType.U1)] bool isByDay);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogMessageDelegate([MarshalAs(UnmanagedType.LPStr)] string msg, PLogFileLevel logLevel);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogContextDelegate([MarshalAs(UnmanagedType.LPStr)] string msg, [MarshalAs(UnmanagedType.LPStr)]string ctx, PLogFileLevel logLevel);

        #endregion

        /// <summary>
        /// Explicit interface members route through the delegate fields, so a replaced field also
        /// changes interface behaviour.
        /// </summary>
        void ILogMethods.LogContext(string msg, string ctx, PLogFileLevel logLevel)
        {
            LogContext(msg, ctx, logLevel);
        }

        void ILogMethods.LogMessage(string msg, PLogFileLevel logLevel)
        {
            LogMessage(msg, logLevel);
        }
    }
}
