/*
 * Declares the managed entry points into the native TwinWater.dll engine as static extern P/Invoke
 * methods, along with two public length constants and one callback delegate type. Each call goes
 * straight into native code. Strings go out as ANSI char pointers. Results come back through out
 * parameters or caller-allocated StringBuilder buffers. All imports except the two EXaw_ ones
 * report status through an ErrorCode return value rather than by throwing. The class keeps no
 * state and records nothing about which calls have been made, so any order the engine requires
 * among its open, init, run and close calls is not checked on the managed side.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using CyneTra;
using CyneTra.Core.Water;

namespace CyneTra.Application.Engine
{
    /// <summary>
    /// On .NET Framework this attribute removes the runtime's security stack walk at each
    /// transition into the DLL. On .NET Core and later it has no effect.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class WaterEngineAPI
    {
        /// <summary>
        /// The library is located by the standard native search at the first call into any import,
        /// not when the class loads. If the file is missing, that call throws DllNotFoundException.
        /// A missing export throws EntryPointNotFoundException, but only for the method that binds
        /// to it.
        /// </summary>
        public const string EngineDll = "TwinWater.dll";

        /// <summary>
        /// Every import and the ViewProgCallback delegate use stdcall. On 64-bit Windows the
        /// setting is ignored because there is only one convention. On 32-bit it must match the
        /// DLL's exports, or the stack is left unbalanced after each call.
        /// </summary>
        private const CallingConvention CONVENTION = CallingConvention.StdCall;
        /// <summary>
        /// Ansi converts text through the system code page. ThrowOnUnmappableChar on, with
        /// BestFitMapping off, means a character that code page cannot represent throws at the call
        /// instead of being silently swapped for a look-alike or a question mark.
        /// </summary>
        private const CharSet CHARSET = CharSet.Ansi;
        /// <summary>
        /// Most string and StringBuilder parameters name this in MarshalAs, so text crosses as a
        /// null-terminated single-byte char pointer even on imports that set no CharSet.
        /// </summary>
        private const UnmanagedType STRING = UnmanagedType.LPStr;

        /// <summary>
        /// Nothing in this class reads MAXID or MAXMSG. Sizing the StringBuilder passed to getters
        /// such as ENgetnodeid, ENgetlinkid or ENgeterror is left to callers, and a buffer smaller
        /// than what the engine writes is not detected here.
        /// </summary>
        public const int MAXID = 31;
        public const int MAXMSG = 79;

        /// <summary>
        /// PreserveSig keeps the native return value as the ErrorCode result instead of treating it
        /// as an HRESULT to turn into an exception. With SetLastError off,
        /// Marshal.GetLastWin32Error tells nothing about these calls. The callback delegate is
        /// passed as a bare function pointer and kept alive only for the call itself. If the engine
        /// keeps the pointer after returning, the caller must hold a reference to the delegate.
        /// </summary>
        [DllImport(EngineDll,
             ExactSpelling = true,
             SetLastError = false,
             PreserveSig = true,
             CallingConvention = CONVENTION,
             CharSet = CHARSET,
             ThrowOnUnmappableChar = true,
             BestFitMapping = false)]
        public static extern ErrorCode epanet_fireflowrun([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report, [MarshalAs(STRING)] string fireflowInput, [MarshalAs(STRING)] string fireflowOutput, int flag, [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        /// <summary>
        /// Has the same parameter list as epanet_fireflowrun. ExactSpelling binds to the export
        /// with exactly this name, with no probing for A or W suffixed variants.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_fireflowrunext([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report, [MarshalAs(STRING)] string fireflowInput, [MarshalAs(STRING)] string fireflowOutput, int flag, [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        /// <summary>
        /// The three maxfireflow imports share one signature with the fireflow pair and differ only
        /// in the export they bind. The flag argument is a plain 32-bit int whose meaning is
        /// defined by the native side.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_maxfireflowrunp([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string fireflowInput, [MarshalAs(STRING)] string fireflowOutput, int flag,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_maxfireflowrunv([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string fireflowInput, [MarshalAs(STRING)] string fireflowOutput, int flag,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_maxfireflowrunpandv([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string fireflowInput, [MarshalAs(STRING)] string fireflowOutput, int flag,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        /// <summary>
        /// Takes no flag, so the callback is the fifth argument. P/Invoke cannot check a
        /// declaration against the DLL, so the declared count and order of parameters must match
        /// the export exactly, or arguments are corrupted without any error.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_outagerun([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string pipeOutageInput, [MarshalAs(STRING)] string pipeOutageOutput,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        /// <summary>
        /// Takes three ANSI strings and a cancellable progress callback. The file names are
        /// converted to the code page, so paths with unmappable characters throw before the engine
        /// is reached.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_surgerun([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string surgeOutput, [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer);

        /// <summary>
        /// The three calrun imports take a ProgressCallbackAutoCal instead of
        /// ProgressCallbackCancel. A delegate of another type will not compile against them even if
        /// its signature has the same shape.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_calrun([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string sOutput, [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackAutoCal callbackPointer);

        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_calruneps([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string sOutput, [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackAutoCal callbackPointer);

        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_calrunsteady([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string sOutput, [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackAutoCal callbackPointer);

        /// <summary>
        /// nAppendFlag crosses as a 32-bit int. The callback uses the plain ProgressCallback type,
        /// distinct from the Cancel and AutoCal delegates above.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode epanet_liverun([MarshalAs(STRING)] string input, [MarshalAs(STRING)] string report,
            [MarshalAs(STRING)] string sOutput, int nAppendFlag,
                [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallback callbackPointer);

    /// <summary>
    /// The ViewProgCallback parameter has no MarshalAs, but a delegate parameter marshals as a
    /// function pointer by default, so it behaves like the explicit FunctionPtr elsewhere. An
    /// omitted pviewprog passes a null pointer. Defaults for f3 and pviewprog are compiled into
    /// each call site, so changing them requires recompiling the callers.
    /// </summary>
    [DllImport(EngineDll,
             ExactSpelling = true,
             SetLastError = false,
             PreserveSig = true,
             CallingConvention = CONVENTION,
             CharSet = CHARSET,
             ThrowOnUnmappableChar = true,
             BestFitMapping = false)]
        public static extern ErrorCode ENepanet([MarshalAs(STRING)] string f1, [MarshalAs(STRING)] string f2, [MarshalAs(STRING)] string f3 = "",
            ViewProgCallback? pviewprog = null);

        /// <summary>
        /// f3 is optional through the Optional and DefaultParameterValue attributes, while
        /// callbackPointer and aquarun use ordinary C# defaults. Both forms are fixed into callers
        /// at compile time. aquarun defaults to 1 and crosses as a 32-bit int.
        /// </summary>
        [DllImport(EngineDll,
            ExactSpelling = true,
            SetLastError = false,
            PreserveSig = true,
            CallingConvention = CONVENTION,
            CharSet = CHARSET,
            ThrowOnUnmappableChar = true,
            BestFitMapping = false)]
        public static extern ErrorCode ENopen([MarshalAs(STRING)] string f1, [MarshalAs(STRING)] string f2,
            [Optional, DefaultParameterValue(""), MarshalAs(STRING)] string f3,
            [MarshalAs(UnmanagedType.FunctionPtr)] EngineCallback.ProgressCallbackCancel callbackPointer = null, int aquarun = 1);

        /// <summary>
        /// The file name is converted to the ANSI code page. A path containing characters the code
        /// page lacks throws instead of being written under an altered name.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsaveinpfile([MarshalAs(STRING)] string filename);

        /// <summary>
        /// The parameterless imports and the purely numeric ones omit the CharSet and mapping
        /// settings because they carry no text. Only the calling convention has to match.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENclose();

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsolveH();

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsaveH();

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENopenH();

        /// <summary>
        /// An enum argument crosses as its underlying integer, so the numeric values of SaveOptions
        /// must agree with what the native function expects.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENinitH(SaveOptions saveflag);

        /// <summary>
        /// The out int is passed as the address of a 32-bit slot that the native code fills. Check
        /// the returned ErrorCode before relying on t.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENrunH(out int t);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENnextH(out int tstep);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENcloseH();

        /// <summary>
        /// Takes an ANSI path, as ENusehydfile below does.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsavehydfile([MarshalAs(STRING)] string fileName);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENusehydfile([MarshalAs(STRING)] string fileName);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsolveQ();

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENopenQ();

        /// <summary>
        /// With no MarshalAs, bool marshals as a 4-byte Win32 BOOL carrying 1 or 0. ENinitH, by
        /// contrast, takes the SaveOptions enum. The native parameter must be int-sized for this to
        /// line up.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENinitQ(bool saveFlag);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENrunQ(out int t);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENnextQ(out int tstep);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENstepQ(out int tleft);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENcloseQ();

        /// <summary>
        /// The line is converted to the code page, with the same throwing behaviour for unmappable
        /// characters as the other string parameters.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENwriteline([MarshalAs(STRING)] string line);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENreport();

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENresetreport();

        /// <summary>
        /// Same ANSI conversion as ENwriteline: the whole text is passed as one null-terminated
        /// string.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetreport([MarshalAs(STRING)] string s);


        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetversion(out int v);

        /// <summary>
        /// The five results come back through pointers to caller locals. ctype is whatever integer
        /// the engine writes, cast to ControlType, so an unexpected number produces an undefined
        /// enum value rather than an error.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcontrol(int cindex, out ControlType ctype, out int lindex,
            out float setting, out int nindex, out float level);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcount(CountType code, out int count);

        /// <summary>
        /// Options come back as 4-byte floats, while ENgettimeparam below returns 4-byte ints.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetoption(MiscOption code, out float value);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgettimeparam(TimeParameter code, out int value);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetflowunits(out FlowUnit code);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetflowunits(FlowUnit units);

        /// <summary>
        /// The text id is converted to ANSI before the native lookup. The index returned through
        /// out is only meaningful when the result reports success.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetpatternindex([MarshalAs(STRING)] string id, out int index);

        /// <summary>
        /// A StringBuilder without an Out attribute marshals both ways. Its current contents are
        /// copied into the native buffer before the call and the native text copied back
        /// afterwards. Its Capacity fixes the buffer size, and no length travels with it.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetpatternid(int index, [MarshalAs(STRING)] StringBuilder id);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetpatternlen(int index, out int len);

        /// <summary>
        /// value is a 4-byte single, so about seven significant digits survive the crossing.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetpatternvalue(int index, int period, out float value);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetcurveindex([MarshalAs(STRING)] string id, out int index);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcurveid(int index, [MarshalAs(STRING)] StringBuilder id);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcurvelen(int index, out int len);

        /// <summary>
        /// Both coordinates of one curve point come back as floats through separate out parameters.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcurvevalue(int index, int pointIndex, out float x, out float y);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcurvetype(int index, out CurveType type);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetqualtype(out QualType qualcode, out int tracenode);

        /// <summary>
        /// Out StringBuilders skip the inbound copy, so only text written by native code comes
        /// back. Both chemname and chemunits need enough Capacity before the call.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetqualinfo(out QualType qualcode, [Out, MarshalAs(STRING)] StringBuilder chemname,
            [Out, MarshalAs(STRING)] StringBuilder chemunits, out int tracenode);

        /// <summary>
        /// This is the only text getter that also passes a length, n. n is a separate int and is
        /// not taken from errmsg, so the caller must keep it consistent with the buffer's Capacity.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgeterror(ErrorCode err, [Out, MarshalAs(STRING)] StringBuilder errmsg, int n);

        /// <summary>
        /// Node lookup by id follows the same ANSI conversion and out-index pattern as
        /// ENgetpatternindex.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetnodeindex([MarshalAs(STRING)] string id, out int index);

        /// <summary>
        /// Like ENgetlinkid, this fills a caller-sized Out buffer. The capacity is not passed, so
        /// the native side cannot tell how large the buffer is from this call.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetnodeid(int index, [Out, MarshalAs(STRING)] StringBuilder id);

        /// <summary>
        /// The node type is an integer cast to NodeType, so values outside the enum's defined
        /// members pass through unchecked.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetnodetype(int index, out NodeType code);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetnodevalue(int index, NodeProperty code, out float value);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetlinkindex([MarshalAs(STRING)] string id, out int index);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetlinkid(int index, [Out, MarshalAs(STRING)] StringBuilder id);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetlinktype(int index, out LinkType code);

        /// <summary>
        /// fnode and tnode are two 32-bit out values written by the native call.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetlinknodes(int index, out int fnode, out int tnode);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetlinkvalue(int index, LinkProperty code, out float value);

        /// <summary>
        /// Like the other typed getters, the result is cast from a native integer into PumpType
        /// without validation.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetpumptype(int linkIndex, out PumpType outType);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetheadcurveindex(int pumpIndex, out int curveIndex);

        /// <summary>
        /// Mirrors ENgetcontrol but passes every field by value.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetcontrol(int cindex, ControlType ctype, int lindex, float setting,
            int nindex, float level);

        /// <summary>
        /// The value is a 4-byte float. A caller holding a double must cast it, losing precision
        /// beyond about seven digits.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetnodevalue(int index, NodeProperty code, float v);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetlinkvalue(int index, LinkProperty code, float v);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
        ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENaddpattern([MarshalAs(STRING)] string id);

        /// <summary>
        /// The float array is blittable, so it is pinned and the address of its first element
        /// passed without copying. SizeParamIndex = 2 names n, zero-based, as the element count. n
        /// is supplied separately from f.Length, so it must not exceed the array length. For
        /// example, an array of 24 factors pairs with n = 24.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetpattern(int index, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeParamIndex = 2)] float[] f, int n);

        /// <summary>
        /// Sets a single period's factor rather than replacing the whole array as ENsetpattern
        /// does.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetpatternvalue(int index, int period, float value);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsettimeparam(TimeParameter code, int value);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetoption(MiscOption code, float v);

        /// <summary>
        /// StatusLevel crosses as its underlying integer.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetstatusreport(StatusLevel statuslevel);

        /// <summary>
        /// The three string defaults are compiled into callers, so a call passing only qualcode
        /// still sends three string arguments.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetqualtype(QualType qualcode, [MarshalAs(STRING)] string chemname = "",
            [MarshalAs(STRING)] string chemunits = "", [MarshalAs(STRING)] string tracenode = "");

        /// <summary>
        /// Declares CharSet and mapping settings even though every argument is numeric, so those
        /// settings have no effect here.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetdemandmodel(out DemandModel model, out float pmin, out float preq, out float pexp);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetdemandmodel(DemandModel model, float pmin, float preq, float pexp);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetnumdemands(int nodeIndex, out int numDemands);

        /// <summary>
        /// demandName has no MarshalAs, but CharSet.Ansi makes a string parameter marshal as an
        /// ANSI char pointer, matching the LPStr used elsewhere. ENsetdemandname relies on the same
        /// rule.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetdemandindex(int nodeIndex, string demandName, out int demandIndex);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetbasedemand(int nodeIndex, int demandIndex, out float baseDemand);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetbasedemand(int nodeIndex, int demandIndex, float baseDemand);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetdemandpattern(int nodeIndex, int demandIndex, out int pattIdx);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetdemandpattern(int nodeIndex, int demandIndex, int patIndex);

        /// <summary>
        /// The Out buffer returns only native text. Its capacity must be set before the call
        /// because no length is passed.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetdemandname(int nodeIndex, int demandIndex, [Out, MarshalAs(STRING)] StringBuilder demandName);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetdemandname(int nodeIndex, int demandIndex, string demandName);

        /// <summary>
        /// Fills three separate Out buffers in one call. Each needs its own Capacity, since none
        /// carries a length.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgettitle([Out, MarshalAs(STRING)] StringBuilder line1, [Out, MarshalAs(STRING)] StringBuilder line2,
            [Out, MarshalAs(STRING)] StringBuilder line3);

        /// <summary>
        /// Only line1 is required. Omitted lines are filled at compile time from the declared
        /// defaults.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsettitle([MarshalAs(STRING)] string line1, [MarshalAs(STRING)] string line2 = "",
            [MarshalAs(STRING)] string line3 = "");

        /// <summary>
        /// objectType crosses as an integer. The comment text comes back through an Out buffer
        /// sized by the caller.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENgetcomment(ObjectType objectType, int index, [Out, MarshalAs(STRING)] StringBuilder line1);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENsetcomment(ObjectType objectType, int index, [MarshalAs(STRING)] string line1);

        /// <summary>
        /// rptFile and outFile are optional by attribute but come before the required unitsType and
        /// headlossType. Callers can omit them only by naming the later arguments, as in
        /// ENinit(unitsType: u, headlossType: h).
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENinit([Optional, DefaultParameterValue(""), MarshalAs(STRING)] string rptFile,
            [Optional, DefaultParameterValue(""), MarshalAs(STRING)] string outFile,
            FlowUnit unitsType, HeadLossType headlossType);

        /// <summary>
        /// Coordinates come back as 8-byte doubles, whereas node and link values elsewhere are
        /// 4-byte floats.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENgetcoord(int index, out double x, out double y);

        /// <summary>
        /// The id is converted to ANSI, and the new index is written through out.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION, CharSet = CHARSET,
            ThrowOnUnmappableChar = true, BestFitMapping = false)]
        public static extern ErrorCode ENaddnode([MarshalAs(STRING)] string id, NodeType nodeType, out int index);

        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENclearreport();

        /// <summary>
        /// Returns a plain int rather than ErrorCode, so comparing it with ErrorCode members needs
        /// a cast. Results come back through three out ints and four out doubles.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern int EXaw_GetDisconnectionSummary(out int pDisconnectedDemandJunctionCount, out int pDisconnectedNonDemandJunctionCount,
            out int pDisconnectedTotalJunctionCount, out double pDisconnectTotalModelDemand, out double pDisconnectTotalServiceDemand, out double pDisconnectedTotalDemand,
            out double pResilenceIndex);

        /// <summary>
        /// Also returns a bare int and takes no arguments.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern int EXaw_CheckDisconnection();

        /// <summary>
        /// A double[] without MarshalAs crosses as a pinned pointer to its first element. No count
        /// is passed, so how many elements the native side reads is not set by this declaration.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetgrouproughness(double[] rValues);

        /// <summary>
        /// Uses the same array convention as ENsetgrouproughness, with no length argument.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetgrouppumpspeed(double[] rValues);

        /// <summary>
        /// Uses the same array convention again, with doubles rather than the floats taken by
        /// ENsetpattern.
        /// </summary>
        [DllImport(EngineDll, ExactSpelling = true, CallingConvention = CONVENTION)]
        public static extern ErrorCode ENsetgroupvalveloss(double[] rValues);

        /// <summary>
        /// Marks the delegate as stdcall so native code can call back through the pointer it
        /// receives. On each callback, message is copied from the native ANSI buffer into a new
        /// managed string, so a handler may keep the string after returning.
        /// </summary>
        [UnmanagedFunctionPointer(CONVENTION)]
        public delegate void ViewProgCallback([MarshalAs(UnmanagedType.LPStr)] string message);
    }
}
