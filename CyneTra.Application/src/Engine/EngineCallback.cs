/*
 * Declares three stdcall delegate shapes that native entry points receive as raw function
 * pointers. They carry progress values and text, and two of them hand a cancel flag back to the
 * native caller through an out parameter.
 */
using System.Runtime.InteropServices;

namespace CyneTra.Application.Engine
{
    public static class EngineCallback
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallback(int value, string sMessage);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackAutoCal(
           int nPercentage, int nGeneration, double rValue,
           string sMessage, out int nCancel);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackCancel(
           int value, string sMessage, out int nCancel);
    }
}
