/*
 * Exposes P/Invoke bindings to a native engine library, using stdcall and, where strings cross the
 * boundary, ANSI marshalling. Each import returns an MSXErrorCode, where Ok is zero and any other
 * value is the native integer passed straight through; MSXgeterror turns such a code into text in
 * a caller-supplied buffer. Object lookups take an MSXObjectType whose integer values are exactly
 * what native code receives. Progress and cancellation reach managed code through the
 * ProgressCallbackCancel delegate handed to MSXopen.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace CyneTra.Application.Engine
{
    /// <summary>
    /// The integer values go to native code unchanged, so they must stay in step with the numbering
    /// it expects.
    /// </summary>
    public enum MSXObjectType
    {
         MSX_SPECIES   = 0,
         MSX_CONSTANT  = 1,
         MSX_PARAMETER = 2,
         MSX_PATTERN   = 3
    }
    /// <summary>
    /// Native return values are cast straight to this enum, so a code not listed here still arrives
    /// as an unnamed MSXErrorCode value rather than throwing.
    /// </summary>
    public enum MSXErrorCode
    {
        Ok = 0,
        Err200 = 200,
        Err501 = 501,
        Err502 = 502,
        Err503 = 503,
        Err504 = 504,
        Err505 = 505,
        Err506 = 506,
        Err507 = 507,
        Err508 = 508,
        Err509 = 509,
        Err510 = 510,
        Err511 = 511,
        Err512 = 512,
        Err513 = 513,
        Err514 = 514,
        Err515 = 515,
        Err516 = 516,
        Err517 = 517,
        Err518 = 518,
        Err519 = 519,
        Err520 = 520,
        Err521 = 521,
        Err522 = 522,
        Err523 = 523,
        Err524 = 524
    }

    /// <summary>
    /// Skips the runtime security stack walk on each transition into native code, where the runtime
    /// honours this attribute.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class MSXEngineAPI
    {
        #region  Dll import constant values
        /// <summary>
        /// The runtime loader resolves this file at the first call to any import, so a missing
        /// library surfaces then as DllNotFoundException, not at startup.
        /// </summary>
        public const string EngineDll = "TwinMSX.dll";
        const CallingConvention CONVENTION = CallingConvention.StdCall;
        const CharSet CHARSET = CharSet.Ansi;
        const UnmanagedType STRING = UnmanagedType.LPStr;
        /// <summary>
        /// These length limits exclude the terminating null. For example, a name of 31 characters
        /// needs a 32-character buffer.
        /// </summary>
        public const int MAXID = 31;
        public const int MAXMSG = 79;
        #endregion
        #region  Dll method imports
               /// <summary>
               /// The delegate is marshalled as a bare function pointer. The caller must keep the
               /// delegate instance referenced for as long as native code may call it, or the
               /// garbage collector can reclaim it.
               /// </summary>
               [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXopen
        (
            string sInput,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer
        );
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXclose();
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXsolveH();
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXsolveQ();
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXusehydfile(string sHydFile);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXinit(int saveFlag);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXstep(out double elapsedTime, out double leftTime);
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXsaveoutfile(string sOutputFile);
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXsavemsxfile(string sMsxFile);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXreport();
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXgetindex(MSXObjectType objType, 
            [MarshalAs(UnmanagedType.LPStr)] string name, int nIndex);
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXgetIDlen(MSXObjectType objType, 
            int nIndex, out int nLength);
        /// <summary>
        /// The caller supplies a StringBuilder of at least MAXID + 1 characters to receive the
        /// name.
        /// </summary>
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXgetID(MSXObjectType objType, 
            int nIndex, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder name, out int nLength);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXgetcount(MSXObjectType objType, out int nCount);
        /// <summary>
        /// A StringBuilder is marshalled as an ANSI buffer sized by its Capacity, so msgLen should
        /// not exceed that Capacity.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern MSXErrorCode MSXgeterror(int nCode,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder errMsg, int msgLen);
        #endregion
    }
    
}
