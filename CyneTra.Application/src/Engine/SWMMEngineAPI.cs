/*
 * Binds managed code to a native simulation library through P/Invoke, mostly stdcall with ANSI
 * strings, and adds helpers that translate the editor's XsectType into the native shape numbering.
 * The whole-run entry points (swmm_run, swmm_peakrun, swmm_2drun) take file paths and a cancelable
 * progress delegate. Finer-grained imports such as swmm_open, swmm_start, swmm_step and swmm_close
 * report status as SWMMErrorCode. GetConduitFullArea is the only way in to the private
 * swmm_getfullarea import, and it maps the shape before the call.
 */
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace CyneTra.Application.Engine
{
    [SuppressUnmanagedCodeSecurity]
    public static class SWMMEngineAPI
    {
        #region  Dll import constant values
        /// <summary>
        /// The loader resolves this library lazily, at the first call to any import below.
        /// </summary>
        public const string EngineDll = "TwinSWMM.dll";
        const CallingConvention CONVENTION = CallingConvention.StdCall;
        const CharSet CHARSET = CharSet.Ansi;
        const UnmanagedType STRING = UnmanagedType.LPStr;
        public const int MAXID = 31;
        public const int MAXMSG = 79;
        #endregion
        #region  Dll method imports
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern int swmm_getVersion();
        /// <summary>
        /// The three paths are marshalled as ANSI strings, so characters outside the system code
        /// page are altered before native code sees them.
        /// </summary>
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_run
        (
            string sInput, string sReport, string sOutput,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer
        );
 
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_peakrun
        (
            string sInput, string sReport, string sOutput,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer
        );

        /// <summary>
        /// The mesh directory is a fourth ANSI string, and nRainOnMesh crosses the boundary as a
        /// plain 32-bit integer.
        /// </summary>
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_2drun
        (
            string sInput, string sReport, string sOutput,string s2DDirectory,int nRainOnMesh,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer
        );

        /// <summary>
        /// Unlike the other run entry points, this one takes no progress delegate, so the call can
        /// neither report progress nor be cancelled through a callback.
        /// </summary>
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_rdiidataprocessing
        (
            string sInput, string sReport, string sOutput
        );

        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_open
        (
            string sInput, string sReport, string sOutput,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer
        );

        /// <summary>
        /// The enum crosses the boundary as its underlying integer value.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_start(SWMMSaveFlag saveFlag);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_solve();
        /// <summary>
        /// Only a pointer to the first element reaches native code, valid for the duration of the
        /// call, and no length is passed. The array must therefore hold at least as many values as
        /// the native side reads.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_setSubcatchValue(double[] rValues);
        /// <summary>
        /// The same pointer-only rule applies to rValues here; rAreaPercent is passed by value.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_setRTKValues(double[] rValues, double rAreaPercent);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_step(out double elapsedTime);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_stride(int strideStep, out double elapsedTime);
        /// <summary>
        /// Returns a plain int rather than SWMMErrorCode, so callers must interpret the value
        /// numerically.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern int swmm_end();
        /// <summary>
        /// All three results come back as 32-bit floats through out parameters.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_getMassBalErr
        (
        out float runoff,
        out float flow,
        out float qual
        );
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_report();
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_close();
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_getWarnings();
        /// <summary>
        /// This import has no CharSet; the LPStr override from STRING is what makes the text ANSI.
        /// msgLen should not exceed the builder's Capacity.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern SWMMErrorCode swmm_getError(
        [MarshalAs(STRING)] StringBuilder errMsg, int msgLen);
        /// <summary>
        /// The count is returned directly, with no separate error code.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern int swmm_getCount(SWMMObjectType objectType);
        /// <summary>
        /// The StringBuilder's Capacity must be at least size, because native code writes up to
        /// size characters into it.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern void swmm_getName(SWMMObjectType objType, int index,
        [MarshalAs(STRING)] StringBuilder errMsg, int size);
        /// <summary>
        /// The index comes back as a plain int, not as an error code.
        /// </summary>
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern int swmm_getIndex(
        SWMMObjectType objType,
        [MarshalAs(STRING)] string id);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern double swmm_getValue(SWMMProperty property, int index);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern double swmm_getSavedValue
            (SWMMProperty property, int index, int period);
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern void swmm_setValue(SWMMProperty property, int index, double value);
        /// <summary>
        /// The default "" is compiled into each call site that omits the argument, so such calls
        /// pass an empty string.
        /// </summary>
        [DllImport(EngineDll, CharSet = CHARSET, CallingConvention = CONVENTION)]
        public static extern void swmm_writeLine([MarshalAs(STRING)] string line = "");
        /// <summary>
        /// Splits one date value into seven integer parts, all returned through out parameters.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern void swmm_decodeDate(double date,
        out int year, out int month, out int day,
        out int hour, out int minute, out int second,
        out int dayOfWeek);
        /// <summary>
        /// This import is private and is reached only through GetConduitFullArea, which converts an
        /// XsectType first, so callers cannot pass an unmapped shape number.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        static extern double swmm_getfullarea(int nShapeType,
            double p0, double p1, double p2, double p3);
        /// <summary>
        /// Takes the raw engine shape number, so callers holding an XsectType must first convert it
        /// with GetEngineShapeType, as GetConduitFullArea does.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CONVENTION)]
        public static extern void swmm_getfullvalues(int nShapeType,
           double p0, double p1, double p2, double p3,
           out double rFullArea, out double rHydR);
        #endregion
        #region  Callback delegate type definitions
        /// <summary>
        /// The single text argument is marshalled as an ANSI LPStr for a stdcall caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ViewProgCallback([MarshalAs(UnmanagedType.LPStr)] string message);
        #endregion
        #region Utility methods
        /// <summary>
        /// Get engine shape type for drawing
        /// </summary>
        /// <param name="nShapeType">xsection shape type index</param>
        /// <returns></returns>
        public static int GetEngineShapeType(XsectType nShapeType)
        {
            // This starting value of 1 is never used, because every branch below assigns nTemp.
            int nTemp = 1;
            // Shapes not listed below shift up by one, so an enum value of 3 is sent as 4. CUSTOM
            // becomes 0, and RECT_ROUND, HORIZ_ELLIPSE and VERT_ELLIPSE all map to 26, so those
            // three arrive at native code as the same number.
            if (nShapeType == XsectType.CUSTOM)   // CUSTOM = 25
                nTemp = 0;
            else if (nShapeType == XsectType.TRIANGULAR)  // TRIANGULAR = 21
                nTemp = 24;
            else if (nShapeType == XsectType.IRREGULAR)  // IRREGULAR = 22
                nTemp = 22;
            else if (nShapeType == XsectType.FORCE_MAIN)   // FORCE_MAIN = 23
                nTemp = 25;
            else if (nShapeType == XsectType.FILLED_CIRCULAR)   // FILLED_CIRCULAR = 24
                nTemp = 23;
            else if (nShapeType == XsectType.RECT_ROUND)   // RECT_ROUND = 26
                nTemp = 26;
            else if (nShapeType == XsectType.HORIZ_ELLIPSE)   // HORIZ_ELLIPSE = 27
                nTemp = 26;
            else if (nShapeType == XsectType.VERT_ELLIPSE)   // VERT_ELLIPSE = 28
                nTemp = 26;
            else
                nTemp = (int)nShapeType + 1;   // SWMM engine shape types are 1 apart of TSWMM's

            return nTemp;
        }
        /// <summary>
        /// Compute full area of conduit
        /// </summary>
        /// <param name="nShapeType">Xsection shape type index</param>
        /// <param name="p0">Xsection geometric property index 0</param>
        /// <param name="p1">Xsection geometric property index 1</param>
        /// <param name="p2">Xsection geometric property index 2</param>
        /// <param name="p3">Xsection geometric property index 3</param>
        /// <returns></returns>
        public static double GetConduitFullArea(XsectType nShapeType, double p0, double p1, double p2, double p3)
        {
            // The conversion is needed because swmm_getfullarea expects the engine's shape
            // numbering, not XsectType values.
            int nEngShapeType = GetEngineShapeType(nShapeType);
            // The native result is returned unchanged, with no range or error check on the way.
            return swmm_getfullarea(nEngShapeType, p0, p1, p2, p3);
        }
        #endregion
    }
}
