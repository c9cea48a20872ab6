using System;
using System.Runtime.InteropServices;

namespace RalveVik
{
    /// <summary>
    /// Entry points of ST's DfuSe protocol library STDFUPRT.dll, which upgrades the CT210A over
    /// USB DFU. The DLL is a 32-bit (x86) native library and needs the Visual C++ 2013 x86
    /// runtime; when it or its runtime is missing, or the process is not 32-bit, a call throws
    /// (DllNotFoundException or BadImageFormatException), which callers use to test that it loads.
    /// </summary>
    public static class ST_DFU
    {
        /// <summary>
        /// DWORD STDFUPRT_GetOperationStatus(DWORD OperationCode, PDFUThreadContext pLastContext):
        /// fills the context of the DfuSe operation with the given code and returns a STDFUPRT
        /// status code.
        /// </summary>
        [DllImport("STDFUPRT.dll", EntryPoint = "STDFUPRT_GetOperationStatus", CallingConvention = CallingConvention.StdCall)]
        public static extern uint STDFUPRT_GetOperationStatus(uint OperationCode, IntPtr pLastContext);
    }
}
