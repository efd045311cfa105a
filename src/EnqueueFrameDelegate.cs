using System;
using System.Runtime.InteropServices;

namespace Libs
{
    // Api Callback Prototypes
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EnqueueFrameDelegate(int channel, int deviceId, IntPtr pixels);
}
