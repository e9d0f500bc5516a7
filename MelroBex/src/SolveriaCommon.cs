/*
 * Binds managed code to one native library through P/Invoke. Most members are static extern
 * imports that managed code calls, and the rest are delegate types and callback structs that
 * native code calls back into. A typical flow creates an addon handle with AddonBase_Create,
 * passes that IntPtr to the other AddonBase_ calls, and registers groups of managed callbacks
 * (status, attributes, elements, custom data) that native code later invokes. Several void
 * callbacks carry an int id, and the Async Requests imports take such an int id together with a
 * result code. Native objects such as servers, configs, user data and IFC data appear only as
 * IntPtr handles; some have _Create/_Delete pairs and others only a _Delete. The class holds no
 * state beyond the library name constant, so callers manage handle lifetimes and keep registered
 * delegates referenced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MelroBex.Handlers;

namespace MelroBex
{
    using TBeamHandler_CB = SolveriaCommon.TBeamHandler_CB;
    using TColumnHandler_CB = SolveriaCommon.TColumnHandler_CB;
    using TDoorHandler_CB = SolveriaCommon.TDoorHandler_CB;
    using TLampHandler_CB = SolveriaCommon.TLampHandler_CB;
    using TObjectHandler_CB = SolveriaCommon.TObjectHandler_CB;
    using TOpeningHandler_CB = SolveriaCommon.TOpeningHandler_CB;
    using TRoofHandler_CB = SolveriaCommon.TRoofHandler_CB;
    using TShellHandler_CB = SolveriaCommon.TShellHandler_CB;
    using TSkylightHandler_CB = SolveriaCommon.TSkylightHandler_CB;
    using TSlabHandler_CB = SolveriaCommon.TSlabHandler_CB;
    using TWallHandler_CB = SolveriaCommon.TWallHandler_CB;
    using TWindowHandler_CB = SolveriaCommon.TWindowHandler_CB;


    /// <summary>
    /// Serves only as a container. Apart from the library name constant, every member is a static
    /// extern import or a nested delegate or struct type, so no instance of the class is ever
    /// needed.
    /// </summary>
    internal class SolveriaCommon
    {
        /// <summary>
        /// Every import in this class resolves against this one native library name, so a rename
        /// here moves all the bindings at once.
        /// </summary>
        internal const string KDLLImportName = "SolveRia_Common_Pelritor";

        #region Exceptions

        /// <summary>
        /// Registers the exception handling callback
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void RegisterExceptionHandler(Exception_Handler aHandler);

        /// <summary>
        /// The message goes as a null-terminated UTF-16 pointer that the marshaler builds for this
        /// call only, so native code must copy it if it keeps it. The int code is passed through
        /// unchanged.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void ThrowException([MarshalAs(UnmanagedType.LPWStr)] string aMessage, int aCode);
        /// <summary>
        /// Takes no arguments and returns nothing, so calling it yields no value on the managed
        /// side. Whatever it triggers can only surface through native behaviour or a registered
        /// callback.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void ExceptionTest();

        /// <summary>
        /// Declared Cdecl, which on 32-bit Windows differs from the platform default convention
        /// that applies to delegates without this attribute. The first string arrives as an ANSI
        /// pointer and the third as UTF-16, and the marshaler turns both into managed strings
        /// before the handler runs. The marshaler keeps an instance passed to
        /// RegisterExceptionHandler alive only for that call, so the caller must hold a reference
        /// for as long as native code may invoke it. Otherwise the garbage collector can reclaim it
        /// and leave native code with a dangling function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Exception_Handler([MarshalAs(UnmanagedType.LPStr)] string aMessage, int aCode, [MarshalAs(UnmanagedType.LPWStr)] string aFormattedException);

        #endregion

        #region AddonBase

        /// <summary>
        /// Creates a new instance of the addon C++ base class and registers the given
        /// interface to its events. The addon base handles all server processes and message
        /// handling including request parsing and proper thread synchronization.
        /// </summary>
        /// <param name="aExecuteRequestsInMainThread">Should execute requests of the main thread, eg. Editor calls requests from main thread. </param>
        /// <param name="aProcessDownloadInMainThread">Should process downloads in main thread</param>
        /// <param name="aPeriodicCheckIntervalS">will call ProcessDownloadInMainThread() every XX seconds</param>
        /// <param name="aVersion">version struct</param>
        /// <param name="aProcessCompleted">should be called after a ProcessFilesOfDirectory(..) call is completed.</param>
        /// <param name="aGetCredentialsForRealm">asks C# for the Login credentials associated with a Realm</param>
        /// <param name="aProcessFilesOfDirectory">Iterate all the files in a directory in main thread</param>
        /// <param name="aFinishedCallback">should return true when all actions should stop</param>
        /// <param name="aInitProgressWindow">should return the command handler of the progress window</param>
        /// <param name="aDoEvents">function to call to allow interrupt the main ui thread to allow aborting when executing long lasting operations</param>
        /// <returns>A handle for AddonBase that should be passed with all calls towards addon-base-exported-methods.</returns>
        [DllImport(KDLLImportName)]
        public static extern IntPtr AddonBase_Create(
            [MarshalAs(UnmanagedType.I1)] bool aExecuteRequestsInMainThread,
            [MarshalAs(UnmanagedType.I1)] bool aProcessDownloadInMainThread,
            int aPeriodicCheckIntervalS,
            BTVersion aVersion,
            AddonBaseCB_ProcessCompleted aProcessCompleted,
            AddonBaseCB_GetCredentialsForRealm aGetCredentialsForRealm,
            AddonBaseCB_ProcessFilesOfDirectory aProcessFilesOfDirectory,
            AddonBaseCB_HandleCustomUserMessage aHandleCustomUserMessage,
            AddonBaseCB_Finished aFinishedCallback,
            AddonBaseCB_InitProgressWindow aInitProgressWindow,
            AddonBaseCB_ShowApproval aShowApproval,
            AddonBaseCB_ShowAlert aShowAlert,
            AddonBaseCB_ShowWarning aShowWarning,
            AddonBaseCB_DoEvents aDoEvents,
          AddonBaseCB_UndoableOperation aOp
            );

        /// <summary>
        /// Destroys an existing instance of the addon C++ base class.
        /// </summary>
        /// <param name="aAddon"> Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_Delete(IntPtr aAddon);

        /// <summary>
        /// init the cef window
        /// </summary>
        /// <param name="aAddon"> Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_InitAddon(IntPtr aAddon, IntPtr aAddonServerWindow, [MarshalAs(UnmanagedType.LPStr)] string aAddonSoftware,
            [MarshalAs(UnmanagedType.LPStr)] string aBrand, [MarshalAs(UnmanagedType.LPStr)] string aServerAddress, [MarshalAs(UnmanagedType.I1)] bool aHideOnClose);

        /// <summary>
        /// init http server
        /// </summary>
        /// <param name="aAddon"> Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_InitServer(IntPtr aAddon, int aPort = 24000, int aPortRange = 100);

        /// <summary>
        /// Executes the given Addon command. It can be a major command (ARI_COMMAND_ADDON_EXECUTE) which runs
        /// the given laborious command in a new thread and answers with a final response. Minor commands are
        /// executed without thread synchronization and answers ("polled") by further major commands.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        /// <param name="aCommandID">A command defined in SolveriaAddonCommand </param>
        /// <param name="aData">JSON parameters for the command</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ExecuteAddonCommand(IntPtr aAddon, int aCommandID,
            [MarshalAs(UnmanagedType.LPWStr)] string aData = "", [MarshalAs(UnmanagedType.LPWStr)] string aDataType = "");

        /// <summary>
        /// Executes an Addon Custom Command.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        /// <param name="aCommandID">A command id (additional commands)</param>
        /// <param name="aData">data</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ExecuteAddonCustomCommand(
                        IntPtr aAddon,
            [MarshalAs(UnmanagedType.LPWStr)] string aCommandID,
            [MarshalAs(UnmanagedType.LPWStr)] string aData = "",
            [MarshalAs(UnmanagedType.LPWStr)] string aDataType = ""
        );

        /// <summary>
        /// Show an alert from C++ vie ShowAlert
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        /// <returns>Shows a Message dialog containing the given text</returns>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ShowAlert(IntPtr aAddon, int /* Localization code */ aTitle, [MarshalAs(UnmanagedType.LPWStr)] string aText);

        /// <summary>
        /// Show a warning from C++ via ShowAlert
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        /// <returns>Shows a Message dialog containing the given text</returns>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ShowWarning(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string aText);

        /// <summary>
        /// Show cef window(only for mac)
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ShowCefWindow(IntPtr aAddon);

        /// <summary>
        /// close cef window(only for mac)
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_CloseCefWindow(IntPtr aAddon);


        /// <summary>
        /// The URL is converted to ANSI with the current code page, so characters outside that page
        /// can be replaced during conversion. Nothing is returned, so any outcome has to reach
        /// managed code some other way.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_TestNetworkConnectivity(IntPtr aAddon, [MarshalAs(UnmanagedType.LPStr)] string aURL);

        /// <summary>
        /// SizeParamIndex = 4 is zero-based and points at aDataLength: aRequestCB is 0, aType 1,
        /// aModule 2, aDataToSet 3 and aDataLength 4. A native call passing length 512 therefore
        /// hands the callback a 512-byte managed array copied from the native pointer. As an in
        /// parameter by default, changes the callback makes to that array are not copied back. The
        /// I1 return matches a one-byte C++ bool rather than the four-byte Win32 BOOL that bool
        /// marshals to by default.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool CustomDataHandler_HandleProjectData(int aRequestCB,
            [MarshalAs(UnmanagedType.LPWStr)] String aType, [MarshalAs(UnmanagedType.LPWStr)] String aModule,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] Byte[] aDataToSet, int aDataLength);

        /// <summary>
        /// Has exactly the same signature as CustomDataHandler_HandleProjectData. Because it is a
        /// distinct delegate type, an instance of one cannot be passed where the other is expected,
        /// even though a method group converts to either. This keeps the project and addon handlers
        /// from being swapped at AddonBase_RegisterCustomDataHandler.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool CustomDataHandler_HandleAddonData(int aRequestCB,
            [MarshalAs(UnmanagedType.LPWStr)] String aType, [MarshalAs(UnmanagedType.LPWStr)] String aModule,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] Byte[] aDataToSet, int aDataLength);

        /// <summary>
        /// Registers the custom data handler callbacks for project and addon data.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_RegisterCustomDataHandler(
            IntPtr aAddon,
            CustomDataHandler_HandleProjectData aHandleProjectData,
            CustomDataHandler_HandleAddonData aHandleAddonData);

        /// <summary>
        /// The returned BSTR is copied into a managed string and then freed by the marshaler
        /// (SysFreeString on Windows), so the native side must hand over a freshly allocated BSTR.
        /// A null BSTR comes back as a null string.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String HTTPRequest_GetMethod(
                IntPtr aRequest
        );

        /// <summary>
        /// Same ownership rule as HTTPRequest_GetMethod: the marshaler frees the returned BSTR
        /// after copying it, and null maps to null.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String HTTPRequest_GetURI(IntPtr aRequest);

        /// <summary>
        /// The managed byte array is pinned and its address passed, so bytes the native side writes
        /// land directly in aOutputBuffer. Native code sees only that pointer and aBufferLength, so
        /// the length must not exceed aOutputBuffer.Length; for a 4096-byte array pass at most
        /// 4096. Check the Int32 result before deciding how much of the buffer holds data.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern Int32 HTTPRequest_GetBody(
            IntPtr aRequest,
            [MarshalAs(UnmanagedType.LPArray)] byte[] aOutputBuffer,
            Int32 aBufferLength
            );

        /// <summary>
        /// The I1 return is read as a single byte, matching a C++ bool; without it the marshaler
        /// would read four bytes.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HTTPRequest_IsShortRequest(
            IntPtr aRequest
        );

        /// <summary>
        /// The returned IntPtr is the only managed reference to the server and is what
        /// HTTPServer_Delete takes to release it. The string argument, named s, is converted to
        /// ANSI before the call.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr HTTPServer_Create([MarshalAs(UnmanagedType.LPStr)] String s);


        /// <summary>
        /// The managed IntPtr keeps its value after this call, so callers must drop or zero it
        /// themselves. Passing it to another HTTPServer_ import afterwards would hand native code a
        /// deleted server.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void HTTPServer_Delete(
                IntPtr aServer
        );


        /// <summary>
        /// Both defaults are zero: C# has no octal literals, so 000 is plain decimal 0. Default
        /// values are compiled into each calling assembly, so changing them here takes effect only
        /// once callers are rebuilt. They differ from the 24000 and 100 that AddonBase_InitServer
        /// uses as defaults.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void HTTPServer_StartServer(IntPtr aServer, Int32 aPort = 0, Int32 aRange = 000);

        /// <summary>
        /// The I1 return reads a one-byte C++ bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HTTPServer_IsRunning(IntPtr aServer);

        /// <summary>
        /// Stopping and releasing are separate imports, and this one takes nothing but the server
        /// handle.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void HTTPServer_StopServer(
                IntPtr aServer
        );

        /// <summary>
        /// The port comes back as a plain 32-bit int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int HTTPServer_GetPort(
                IntPtr aServer
        );

        /// <summary>
        /// The name goes over as ANSI while HTTPServer_GetServerName returns a UTF-16 BSTR. A name
        /// containing characters outside the current code page can therefore read back altered,
        /// because those characters are replaced before native code receives them.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void HTTPServer_SetServerName(IntPtr aServer, [MarshalAs(UnmanagedType.LPStr)] string aServerName);

        /// <summary>
        /// The BSTR result is copied and then freed by the marshaler.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String HTTPServer_GetServerName(IntPtr aServer);


        /// <summary>
        /// Has no UnmanagedFunctionPointer attribute, so callbacks of this type use the platform
        /// default convention; the Cdecl on HTTPServer_RegisterRequestHandler governs only that
        /// import itself. The HTTPRequest_ imports above take a request IntPtr under the same
        /// parameter name as aRequest.
        /// </summary>
        public delegate void HTTPServer_RequestCallback(IntPtr aRequest, int aCallbackId);

        /// <summary>
        /// Registers a user callback. If the request is made as HTTP call any other client
        /// in any language can use the implementation that is connected to this method.
        /// </summary>
        /// <param name="aAddress"></param>
        /// <returns>If the address was NULL then the pointer to the allocated conste char.
        /// Otherwise the same as aAddress.</returns>

        [DllImport(KDLLImportName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr HTTPServer_RegisterRequestHandler(
            IntPtr aServer, HTTPServer_RequestCallback aCallback,
            [MarshalAs(UnmanagedType.LPWStr)] String aAddress);

        /// <summary>
        /// Takes the server, an IntPtr handler and the UTF-16 address. The marshaler does not keep
        /// the registered delegate alive past the registering call, so the managed side must hold
        /// it for as long as native code may still call it.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void HTTPServer_UnregisterRequestHandler(IntPtr aServer, IntPtr aHandler, [MarshalAs(UnmanagedType.LPWStr)] String aAddress);

        /// <summary>
        /// The command arrives as a plain int, so any value can reach the handler, including ones
        /// it does not recognise. The int it returns goes straight back to native code.
        /// </summary>
        public delegate int ProgressWindowHandler_HandleCommand(ProgressWindowInfo aWindow, int /*TProgressWindowCommand*/ aCommand);

        /// <summary>
        /// Returns a delegate, which the marshaler converts into a native function pointer. Nothing
        /// keeps that delegate alive after the return, so the managed code returning it must also
        /// store a reference. Otherwise the garbage collector can reclaim it while native code
        /// still calls the pointer.
        /// </summary>
        public delegate ProgressWindowHandler_HandleCommand AddonBaseCB_InitProgressWindow(IntPtr aMainWindow);

        /// <summary>
        /// Carries no arguments, so the callback cannot tell from its parameters which processing
        /// run has finished.
        /// </summary>
        public delegate void AddonBaseCB_ProcessCompleted();

        /// <summary>
        /// Returns nothing, so any credentials the managed side finds cannot be handed back through
        /// this call; aCallable is the only value left to tie a later answer to this request. The
        /// resource URI and realm arrive as UTF-16, the proxy flag as a one-byte bool, and
        /// aLastError as a 32-bit integer.
        /// </summary>
        public delegate void AddonBaseCB_GetCredentialsForRealm(
                    [MarshalAs(UnmanagedType.LPWStr)] string aResoruceURI,
                    [MarshalAs(UnmanagedType.I1)] bool aIsProxy,
                    [MarshalAs(UnmanagedType.LPWStr)] string aRealm,
                    Int32 aLastError,
                    int aCallable
                );

        /// <summary>
        /// Returns nothing; the path arrives as UTF-16, and aCallable is again the only value that
        /// can link a later result to this call.
        /// </summary>
        public delegate void AddonBaseCB_ProcessFilesOfDirectory([MarshalAs(UnmanagedType.LPWStr)] String aPath, int aCallable);

        /// <summary>
        /// paramh is a 32-bit int while aParaml is pointer-sized, so aParaml is 4 bytes in a 32-bit
        /// process and 8 in a 64-bit one. The int result is handed back to native code.
        /// </summary>
        public delegate int AddonBaseCB_HandleCustomUserMessage(int aCommand, int paramh, IntPtr aParaml);

        /// <summary>
        /// The one-byte bool result matches a C++ bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_Finished();

        /// <summary>
        /// Text comes before title here, whereas the AddonBase_ShowAlert import takes the title
        /// first and as an int code rather than a string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_ShowAlert([MarshalAs(UnmanagedType.LPWStr)] String aText, [MarshalAs(UnmanagedType.LPWStr)] String aTitle);

        /// <summary>
        /// Returns an int instead of the bool used by the alert and warning callbacks, so the
        /// answer can carry more than two distinct values.
        /// </summary>
        public delegate int AddonBaseCB_ShowApproval([MarshalAs(UnmanagedType.LPWStr)] String aText, [MarshalAs(UnmanagedType.LPWStr)] String aTitle);

        /// <summary>
        /// Takes only the text, with no title, and reports back a one-byte bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_ShowWarning([MarshalAs(UnmanagedType.LPWStr)] String aText);

        /// <summary>
        /// Takes nothing and returns a one-byte bool, so its answer can depend only on managed
        /// state.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_DoEvents();

        /// <summary>
        /// Notifies addon base that the selection has changed. The addon base will propagate this
        /// information to the web interface if it is connected to it.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_SelectionChanged(IntPtr aAddon, IntPtr aData);

        /// <summary>
        /// Notifies addon base that the project settings have changed. The addon base will propagate this
        /// information to the web interface if it is connected to it.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ProjectSettingsChanged(IntPtr aAddon, [MarshalAs(UnmanagedType.I1)] bool aPossibly = true);

        /// <summary>
        /// Notifies addon base that a project has been opened. The addon base will propagate this
        /// information to the web interface if it is connected to it.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ProjectOpened(IntPtr aAddon);

        /// <summary>
        /// Notifies addon base that a project has been closed. The addon base will propagate this
        /// information to the web interface if it is connected to it.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_ProjectClosed(IntPtr aAddon);

        /// <summary>
        /// Returns the unique identifier of the connector as a GUID string with the following format:
        /// {32DIGITS}$9DIGITS, e.g.{128D2C52359F5D4DA3801A9F72FC99CAA60D0E5FF}
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        /// <returns>A string containing the VCS Object ID as a GUID string.</returns>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String AddonBase_GetUID(IntPtr aAddon);

        /// <summary>
        /// If the Addon support IFC, calls it after the export.
        /// </summary>
        /// <param name="aAddon">Addon C++ Base instance</param>
        /// <param name="aPath">Path for the IFC</param>
        /// <param name="aProgressTitle">Progress title</param>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String AddonBase_DecorateIfcExport(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] String aPath, [MarshalAs(UnmanagedType.LPWStr)] String aProgressTitle, [MarshalAs(UnmanagedType.I1)] bool aDeleteInputFile);

        #endregion

        #region Status Handler
        /// <summary>
        /// Takes no arguments, unlike LocalizationManager_ReloadLocalizations, which needs an
        /// only-if-changed flag.
        /// </summary>
        public delegate void StatusHandler_ReloadLocalizations();

        /// <summary>
        /// The ref BSTR parameter is in/out. Native code passes a BSTR pointer, the marshaler gives
        /// the callback a managed string, and whatever the callback assigns is marshaled back as a
        /// new BSTR for the native side. The one-byte bool result is reported separately from the
        /// string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetLocalizationInfo(
            [MarshalAs(UnmanagedType.BStr)] ref String aOutputValue);

        /// <summary>
        /// Uses the same in/out BSTR pattern as StatusHandler_DoGetLocalizationInfo, with
        /// withDetails arriving as a one-byte bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetSelection(
            [MarshalAs(UnmanagedType.BStr)] ref String aOutputValue, [MarshalAs(UnmanagedType.I1)] bool withDetails);

        /// <summary>
        /// Named as input, but the parameter is still a ref BSTR, so any assignment inside the
        /// callback is marshaled back to native code. The callback itself returns nothing.
        /// </summary>
        public delegate void StatusHandler_DoSetSelection(
            [MarshalAs(UnmanagedType.BStr)] ref String aInputValue);

        /// <summary>
        /// Uses the same ref BSTR output pattern as the other status getters, with a one-byte bool
        /// result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetPens(
            [MarshalAs(UnmanagedType.BStr)] ref String aOutputValue);

        /// <summary>
        /// Uses the same ref BSTR output pattern; the bool comes back separately from the string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetAddonInfo(
            [MarshalAs(UnmanagedType.BStr)] ref String aOutputValue);

        /// <summary>
        /// The delegates bind by position, so this order (get selection, set selection, pens, addon
        /// info, localization info, reload) must match the native declaration, which the compiler
        /// cannot check. Each delegate needs a managed reference for as long as native code may
        /// call it.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_RegisterStatusHandler(
            IntPtr aAddon,
            StatusHandler_DoGetSelection aGetSelection,
            StatusHandler_DoSetSelection aSetSelection,
            StatusHandler_DoGetPens aGetPens,
            StatusHandler_DoGetAddonInfo aGetAddonInfo,
            StatusHandler_DoGetLocalizationInfo aGetLocalizationInfo,
            StatusHandler_ReloadLocalizations aReloadLocalizations
            );
        #endregion

        #region Attribute Handler

        /// <summary>
        /// Takes nothing and returns an int straight to native code.
        /// </summary>
        public delegate int AttributeHandler_GetSupportedAttributes();

        /// <summary>
        /// The attribute id goes over as ANSI while the JSON is an in/out BSTR, so the callback can
        /// both read incoming JSON and replace it. aProperties and the int result are plain
        /// integers.
        /// </summary>
        public delegate int AttributeHandler_HandleAttribute(
            int aAttributeType,
            [MarshalAs(UnmanagedType.LPStr)] string attributeId,
            int aProperties,
            [MarshalAs(UnmanagedType.BStr)] ref string aSerialziedJson);

        /// <summary>
        /// Like AttributeHandler_HandleAttribute but without an attribute id; the JSON is again an
        /// in/out BSTR.
        /// </summary>
        public delegate int AttributeHandler_HandleAttributes(
            int attributeType,
            int aProperties,
            [MarshalAs(UnmanagedType.BStr)] ref string aSerialziedJson);

        /// <summary>
        /// Here the JSON is a plain UTF-16 input pointer rather than a ref BSTR, so nothing the
        /// callback does to it flows back to native code; only the int result does.
        /// </summary>
        public delegate int AttributeHandler_HandleSetAttribute(
            int attributeType,
            [MarshalAs(UnmanagedType.LPStr)] string attributeId,
            [MarshalAs(UnmanagedType.LPWStr)] string aSerialziedJson);

        /// <summary>
        /// The user data target is a raw IntPtr with no size or type attached. The callback can
        /// only fill it through native imports that accept such a pointer.
        /// </summary>
        public delegate int AttributeHandler_GetAttributeUserData(
            int attributeType,
            [MarshalAs(UnmanagedType.LPStr)] string attributeId,
            IntPtr aOutUserData);

        /// <summary>
        /// Mirrors the getter: the user data arrives as a raw pointer, and the int result is
        /// returned to native code.
        /// </summary>
        public delegate int AttributeHandler_SetAttributeUserData(
            int attributeType,
            [MarshalAs(UnmanagedType.LPStr)] string attributeId,
            IntPtr aUserData);

        /// <summary>
        /// The argument order (handle attribute, set attribute, handle attributes, supported
        /// attributes, get user data, set user data) differs from the declaration order of the
        /// delegate types above and binds by position. Distinct delegate types stop swapped
        /// arguments at compile time, but a mismatch with the native signature is not caught. Each
        /// delegate must stay referenced while native code may call it.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_RegisterAttributeHandler(
            IntPtr aAddon,
            AttributeHandler_HandleAttribute aHandleAttribute,
            AttributeHandler_HandleSetAttribute aHandleSetAttribute,
            AttributeHandler_HandleAttributes aHandleAttributes,
            AttributeHandler_GetSupportedAttributes aGetSupportedAttributes,
            AttributeHandler_GetAttributeUserData aGetAttributeUserData,
            AttributeHandler_SetAttributeUserData aSetAttributeUserData);

        #endregion

        #region Element Handler

        #region Structs

        /// <summary>
        /// Marshaled as five consecutive function pointers. Each delegate field becomes a native
        /// pointer and Pack = 1 removes padding, so the struct is 20 bytes in a 32-bit process and
        /// 40 in a 64-bit one. Field order must match the native struct exactly, and a field left
        /// null marshals as a null pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TBeamHandler_CB
        {
            /// <summary>
            /// First pointer in the native layout; its delegate receives a string vector pointer.
            /// </summary>
            internal IBeamHandler_ListBeams List;
            internal IBeamHandler_DeleteBeams Delete;
            internal IBeamHandler_GetBeamInfo GetInfo;
            internal IBeamHandler_SetBeamInfo SetInfo;
            /// <summary>
            /// The same IElementHandler_GetFeatures type sits last in each element struct, so one
            /// managed method can serve as the features callback for every kind. That delegate must
            /// be kept referenced like the other fields.
            /// </summary>
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Same five-pointer layout as TBeamHandler_CB, with column-specific delegate types in the
        /// first four fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TColumnHandler_CB
        {
            internal IColumnHandler_ListColumns List;
            internal IColumnHandler_DeleteColumns Delete;
            internal IColumnHandler_GetColumnInfo GetInfo;
            internal IColumnHandler_SetColumnInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Door version of the five-pointer table; the field order List, Delete, GetInfo, SetInfo,
        /// Features matches the other element structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TDoorHandler_CB
        {
            internal IDoorHandler_ListDoors List;
            internal IDoorHandler_DeleteDoors Delete;
            internal IDoorHandler_GetDoorInfo GetInfo;
            internal IDoorHandler_SetDoorInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Lamp version of the same table, 20 or 40 bytes depending on pointer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TLampHandler_CB
        {
            internal ILampHandler_ListLamps List;
            internal ILampHandler_DeleteLamps Delete;
            internal ILampHandler_GetLampInfo GetInfo;
            internal ILampHandler_SetLampInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Object version of the same table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TObjectHandler_CB
        {
            internal IObjectHandler_ListObjects List;
            internal IObjectHandler_DeleteObjects Delete;
            internal IObjectHandler_GetObjectInfo GetInfo;
            internal IObjectHandler_SetObjectInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Opening version of the same table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TOpeningHandler_CB
        {
            internal IOpeningHandler_ListOpenings List;
            internal IOpeningHandler_DeleteOpenings Delete;
            internal IOpeningHandler_GetOpeningInfo GetInfo;
            internal IOpeningHandler_SetOpeningInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Roof version of the same table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TRoofHandler_CB
        {
            internal IRoofHandler_ListRoofs List;
            internal IRoofHandler_DeleteRoofs Delete;
            internal IRoofHandler_GetRoofInfo GetInfo;
            internal IRoofHandler_SetRoofInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Shell version of the same table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TShellHandler_CB
        {
            internal IShellHandler_ListShells List;
            internal IShellHandler_DeleteShells Delete;
            internal IShellHandler_GetShellInfo GetInfo;
            internal IShellHandler_SetShellInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Skylight version of the same table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TSkylightHandler_CB
        {
            internal ISkylightHandler_ListSkylights List;
            internal ISkylightHandler_DeleteSkylights Delete;
            internal ISkylightHandler_GetSkylightInfo GetInfo;
            internal ISkylightHandler_SetSkylightInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Slab version of the same table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TSlabHandler_CB
        {
            internal ISlabHandler_ListSlabs List;
            internal ISlabHandler_DeleteSlabs Delete;
            internal ISlabHandler_GetSlabInfo GetInfo;
            internal ISlabHandler_SetSlabInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Wall version of the same table, handed to native code through
        /// ElementHandler_GetWallHandler.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TWallHandler_CB
        {
            internal IWallHandler_ListWalls List;
            internal IWallHandler_DeleteWalls Delete;
            internal IWallHandler_GetWallInfo GetInfo;
            internal IWallHandler_SetWallInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Window version of the same table, the last of the twelve element structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TWindowHandler_CB
        {
            internal IWindowHandler_ListWindows List;
            internal IWindowHandler_DeleteWindows Delete;
            internal IWindowHandler_GetWindowInfo GetInfo;
            internal IWindowHandler_SetWindowInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Takes an int type and returns an int. It is the only delegate type shared by all twelve
        /// element structs.
        /// </summary>
        public delegate int IElementHandler_GetFeatures(int aType);

        /// <summary>
        /// Receives a pointer to a string vector. With no return value, any ids the callback
        /// produces have to be written through that pointer, for example with StringVector_Append.
        /// </summary>
        public delegate void IBeamHandler_ListBeams(IntPtr aStringVectorIds);
        /// <summary>
        /// Receives the ids as a vector pointer; StringVector_GetSize and StringVector_Get are the
        /// imports in this class that read a vector pointer.
        /// </summary>
        public delegate void IBeamHandler_DeleteBeams(IntPtr aConstStringVectorIds);
        /// <summary>
        /// DetailsType is passed by value and info as a raw pointer. Nothing is returned, so any
        /// result has to go through info.
        /// </summary>
        public delegate void IBeamHandler_GetBeamInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IBeamHandler_SetBeamInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Column delegates match the beam ones signature for signature. Separate types keep a
        /// column delegate instance out of a beam struct field.
        /// </summary>
        public delegate void IColumnHandler_ListColumns(IntPtr aStringVectorIds);
        public delegate void IColumnHandler_DeleteColumns(IntPtr aConstStringVectorIds);
        public delegate void IColumnHandler_GetColumnInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IColumnHandler_SetColumnInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Door delegates repeat the list, delete, get and set shapes; the setter's BSTR result is
        /// again owned by native code once returned.
        /// </summary>
        public delegate void IDoorHandler_ListDoors(IntPtr aStringVectorIds);
        public delegate void IDoorHandler_DeleteDoors(IntPtr aConstStringVectorIds);
        public delegate void IDoorHandler_GetDoorInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IDoorHandler_SetDoorInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Lamp delegates with the same four shapes.
        /// </summary>
        public delegate void ILampHandler_ListLamps(IntPtr aStringVectorIds);
        public delegate void ILampHandler_DeleteLamps(IntPtr aConstStringVectorIds);
        public delegate void ILampHandler_GetLampInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String ILampHandler_SetLampInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Object delegates with the same four shapes.
        /// </summary>
        public delegate void IObjectHandler_ListObjects(IntPtr aStringVectorIds);
        public delegate void IObjectHandler_DeleteObjects(IntPtr aConstStringVectorIds);
        public delegate void IObjectHandler_GetObjectInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IObjectHandler_SetObjectInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Opening delegates with the same four shapes.
        /// </summary>
        public delegate void IOpeningHandler_ListOpenings(IntPtr aStringVectorIds);
        public delegate void IOpeningHandler_DeleteOpenings(IntPtr aConstStringVectorIds);
        public delegate void IOpeningHandler_GetOpeningInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IOpeningHandler_SetOpeningInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Roof delegates with the same four shapes.
        /// </summary>
        public delegate void IRoofHandler_ListRoofs(IntPtr aStringVectorIds);
        public delegate void IRoofHandler_DeleteRoofs(IntPtr aConstStringVectorIds);
        public delegate void IRoofHandler_GetRoofInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IRoofHandler_SetRoofInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Shell delegates with the same four shapes.
        /// </summary>
        public delegate void IShellHandler_ListShells(IntPtr aStringVectorIds);
        public delegate void IShellHandler_DeleteShells(IntPtr aConstStringVectorIds);
        public delegate void IShellHandler_GetShellInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IShellHandler_SetShellInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Skylight delegates with the same four shapes.
        /// </summary>
        public delegate void ISkylightHandler_ListSkylights(IntPtr aStringVectorIds);
        public delegate void ISkylightHandler_DeleteSkylights(IntPtr aConstStringVectorIds);
        public delegate void ISkylightHandler_GetSkylightInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String ISkylightHandler_SetSkylightInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Slab delegates with the same four shapes.
        /// </summary>
        public delegate void ISlabHandler_ListSlabs(IntPtr aStringVectorIds);
        public delegate void ISlabHandler_DeleteSlabs(IntPtr aConstStringVectorIds);
        public delegate void ISlabHandler_GetSlabInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String ISlabHandler_SetSlabInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Wall delegates with the same four shapes.
        /// </summary>
        public delegate void IWallHandler_ListWalls(IntPtr aStringVectorIds);
        public delegate void IWallHandler_DeleteWalls(IntPtr aConstStringVectorIds);
        public delegate void IWallHandler_GetWallInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IWallHandler_SetWallInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Window delegates with the same four shapes; like the others, they carry no
        /// UnmanagedFunctionPointer attribute and so use the platform default convention.
        /// </summary>
        public delegate void IWindowHandler_ListWindows(IntPtr aStringVectorIds);
        public delegate void IWindowHandler_DeleteWindows(IntPtr aConstStringVectorIds);
        public delegate void IWindowHandler_GetWindowInfo(DetailsType aDetails, IntPtr info);
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate String IWindowHandler_SetWindowInfo(DetailsType aDetails, IntPtr info);
        #endregion

        /// <summary>
        /// A generic list callback that takes the element type as an int in addition to the vector
        /// pointer. It is declared Cdecl, unlike the per-kind delegates, which use the platform
        /// default.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_ListElements(int aType, IntPtr aStringVectorIds);
        /// <summary>
        /// The Cdecl counterpart for deletion, again selecting the element kind by an int type.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_DeleteElements(int aType, IntPtr aConstStringVectorIds);

        /// <summary>
        /// Native code calls this to obtain the wall callback table. The managed method must assign
        /// the out struct, and on return the marshaler copies it to native memory, turning each
        /// delegate field into a function pointer. Assigning default leaves all five pointers null.
        /// The delegates stored in the struct need managed references of their own to stay alive
        /// after the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetWallHandler(out TWallHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for slabs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetSlabHandler(out TSlabHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for roofs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetRoofHandler(out TRoofHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for shells.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetShellHandler(out TShellHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for doors.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetDoorHandler(out TDoorHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for windows.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetWindowHandler(out TWindowHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for skylights.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetSkylightHandler(out TSkylightHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for lamps.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetLampHandler(out TLampHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for beams.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetBeamHandler(out TBeamHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for columns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetColumnHandler(out TColumnHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for objects.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetObjectHandler(out TObjectHandler_CB aCB);
        /// <summary>
        /// Same out-struct pattern for openings, the last of the twelve getters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ElementHandler_GetOpeningHandler(out TOpeningHandler_CB aCB);

        /// <summary>
        /// Has no UnmanagedFunctionPointer attribute and no I1 on its bool, so it uses the platform
        /// default convention and default bool marshaling. Its first two arguments have the same
        /// types and order as the parameters of ElementHandler_DefaultRequestHandle.
        /// </summary>
        public delegate bool ElementHandler_HandleRequest(IntPtr aElementHandler, IntPtr aRequest, int aRequestId);

        /// <summary>
        /// Takes the list and delete callbacks, then twelve per-kind getters (wall, slab, roof,
        /// shell, door, window, skylight, lamp, beam, column, object, opening), then the request
        /// callback. Each getter has its own delegate type, so swapping two at a call site fails to
        /// compile, but the order must still match the native declaration. All fifteen delegates
        /// need managed references for as long as native code may call them.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void AddonBase_RegisterElementHandler(IntPtr aAddon,
            ElementHandler_ListElements aListElements,
            ElementHandler_DeleteElements aDeleteElements,
            ElementHandler_GetWallHandler aWallCB,
            ElementHandler_GetSlabHandler aSlabCB,
            ElementHandler_GetRoofHandler aRoofCB,
            ElementHandler_GetShellHandler aShellCB,
            ElementHandler_GetDoorHandler aDoorCB,
            ElementHandler_GetWindowHandler aWindowCB,
            ElementHandler_GetSkylightHandler aSkylightCB,
            ElementHandler_GetLampHandler aLampCB,
            ElementHandler_GetBeamHandler aBeamCB,
            ElementHandler_GetColumnHandler aColumnCB,
            ElementHandler_GetObjectHandler aObjectCB,
            ElementHandler_GetOpeningHandler aOpeningCB,
            ElementHandler_HandleRequest aRequestCB
            );

        /// <summary>
        /// Takes a handler pointer and a request pointer and returns nothing.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void ElementHandler_DefaultRequestHandle(IntPtr handler, IntPtr request);

        #endregion

        #region Localization

        /// <summary>
        /// With CharSet.Unicode each ByValTStr is an inline UTF-16 array, and Pack = 1 removes
        /// padding. The native layout is 6 + 12 + 128 bytes of strings, a 4-byte int at offset 146,
        /// and 64 bytes at offset 150, 214 bytes in all. Reordering fields or changing a SizeConst
        /// shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct LangInfo
        {
            /// <summary>
            /// SizeConst counts characters including the terminator, so 3 leaves room for 2
            /// characters; longer values are truncated when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string iShortCode;
            /// <summary>
            /// Six characters including the terminator leaves five visible ones, so a
            /// five-character code such as en-US fills it exactly.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string iFullCode;
            /// <summary>
            /// Holds up to 63 characters plus the terminator, 128 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string iDisplayName;
            /// <summary>
            /// Sits at byte offset 146 with no alignment padding because of Pack = 1. It has the
            /// same int type that LocalizationManager_GetLangFromWindows takes.
            /// </summary>
            public int iWindowsId;
            /// <summary>
            /// Thirty-two UTF-16 characters including the terminator, starting at offset 150;
            /// LocalizationManager_GetLangFromOSX takes its id as ANSI instead.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string iOSXId;
        };

        /// <summary>
        /// Getter for localizations
        /// </summary>
        /// <param name="aCode"></param>
        /// <returns></returns>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String LocalizationManager_Get(int aCode);

        /// <summary>
        /// Getter for localizations
        /// </summary>
        /// <param name="aCode"></param>
        /// <returns></returns>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String LocalizationManager_GetCode([MarshalAs(UnmanagedType.LPStr)] string aCode);

        /// <summary>
        /// The flag travels as a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void LocalizationManager_ReloadLocalizations([MarshalAs(UnmanagedType.I1)] bool aOnlyIfChanged);

        /// <summary>
        /// The struct is passed by reference, so native code fills it in place. The null default
        /// sends a null pointer for the identifier, and how that is treated is up to native code.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void LocalizationManager_GetLang(ref LangInfo aInfo,
            [MarshalAs(UnmanagedType.LPWStr)] String aIdentificator = null);

        /// <summary>
        /// Fills the struct from an int code of the same type as the iWindowsId field.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void LocalizationManager_GetLangFromWindows(ref LangInfo aInfo, int aWindowsLangCode);

        /// <summary>
        /// The id is sent as ANSI, although LangInfo stores iOSXId as UTF-16.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void LocalizationManager_GetLangFromOSX(ref LangInfo aInfo, [MarshalAs(UnmanagedType.LPStr)] String aOSXId);

        /// <summary>
        /// Returns the number of languages, the bound against which LocalizationManager_GetLanguage
        /// indices are chosen.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern Int32 LocalizationManager_GetLanguagesCount();

        /// <summary>
        /// Fills the struct for one index and returns a one-byte bool; check that result before
        /// relying on the struct's contents.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool LocalizationManager_GetLanguage(ref LangInfo aOutLanguag, Int32 aLanguageIndex); 

        #endregion

        #region Project Settings

        /// <summary>
        /// Declared Cdecl; it returns nothing and receives only an int, so any result of the sync
        /// has to be reported later against that id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ProjectSettings_SyncFromSystem(int aStringCompletable);

        /// <summary>
        /// The serialized data arrives as UTF-16 along with an int id; InitProjectSettings binds
        /// this type to a parameter named aPropertyChangedCB.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ProjectSettings_SaveToSystem([MarshalAs(UnmanagedType.LPWStr)] string aSerializedData, int aIntCompletable);

        /// <summary>
        /// The managed method must assign aTarget before returning, and the marshaler then copies
        /// it to native memory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ProjectSettings_GetCoordinateSystemOffset(out TPoint3D aTarget);

        /// <summary>
        /// Takes no addon handle, unlike the AddonBase_Register imports. The three delegates bind
        /// by position and need managed references for as long as native code may call them.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void InitProjectSettings(
            ProjectSettings_SyncFromSystem aSyncFromSystemCB,
            ProjectSettings_SaveToSystem aPropertyChangedCB,
            ProjectSettings_GetCoordinateSystemOffset aGetOffset
        );

        #endregion

        #region Async Requests

        /// <summary>
        /// Reports an int result code for a completable id. The CompleteCallback_ imports differ
        /// only in how many UTF-16 strings accompany that code.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void CompleteCallback_Int(int aCompletableId, int aResultCode);

        /// <summary>
        /// One UTF-16 string accompanies the result code; it is marshaled only for the duration of
        /// this call.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void CompleteCallback_String(int aCompletableId, int aResultCode, [MarshalAs(UnmanagedType.LPWStr)] string aResult);

        /// <summary>
        /// Two UTF-16 strings accompany the result code.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void CompleteCallback_Strings(int aCompletableId, int aResultCode, [MarshalAs(UnmanagedType.LPWStr)] string aResult1, [MarshalAs(UnmanagedType.LPWStr)] string aResult2);

        /// <summary>
        /// The body is passed as a pinned byte array plus a separate length, so aDataLength must
        /// not exceed aData.Length. Content type and reason go as ANSI. For an empty body, an empty
        /// array with length 0 keeps to that rule.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void CompleteHTTPRequest(
            int aCompletableId,
            int aHTTPCode,
            [MarshalAs(UnmanagedType.LPArray)] byte[] aData,
            int aDataLength,
            [MarshalAs(UnmanagedType.LPStr)] string aContentType,
            [MarshalAs(UnmanagedType.LPStr)] string aResponseReason
        );

        /// <summary>
        /// Reports progress as two ints and a UTF-16 message; for example, 3 and 10 express three
        /// parts out of ten.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void ProgressHTTPRequest(
            int aCompletableId,
            int nominator,
            int denominator,
            [MarshalAs(UnmanagedType.LPWStr)] string aProgressMessage
        );


        #endregion

        #region Config

        /// <summary>
        /// Takes a UTF-16 file path and no config handle, unlike the other Config_ imports.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void Config_Initialize([MarshalAs(UnmanagedType.LPWStr)] string aConfigFile);

        /// <summary>
        /// The returned handle is the one Config_Delete releases.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr Config_Create();

        /// <summary>
        /// After this call the handle must not be passed to the other Config_ imports.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void Config_Delete(IntPtr aConfig);

        /// <summary>
        /// The property name goes as UTF-16; the BSTR result is copied and then freed by the
        /// marshaler.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String Config_GetProperty(IntPtr aConfig, [MarshalAs(UnmanagedType.LPWStr)] string aProperty);

        /// <summary>
        /// Unlike Config_GetProperty, the property name here is sent as ANSI. Both the default and
        /// the result are one-byte bools.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Config_GetBoolProperty(IntPtr aConfig, [MarshalAs(UnmanagedType.LPStr)] string aProperty, [MarshalAs(UnmanagedType.I1)] bool aDefaultValue);

        /// <summary>
        /// Name and value both go as UTF-16; the one-byte bool result is the only report of the
        /// outcome.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Config_SetProperty(IntPtr aConfig, [MarshalAs(UnmanagedType.LPWStr)] string aProperty, [MarshalAs(UnmanagedType.LPWStr)] string aValue);

        /// <summary>
        /// Looks up a setting by int code instead of by name; the result is a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String Config_GetSetting(IntPtr aConfig, int /* setting code */ aSetting);

        #endregion

        #region SolveriaUserData

        /// <summary>
        /// The returned handle must be released with SolveriaUserData_Delete.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaUserData_Create();

        /// <summary>
        /// Releases a handle obtained from SolveriaUserData_Create.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaUserData_Delete(IntPtr aUserData);

        /// <summary>
        /// The byte array is pinned and passed with its length, which must not exceed the array's
        /// size. The int result is the only synchronous report of how reading went.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int SolveriaUserData_ReadFromMemory(IntPtr aUserData, [MarshalAs(UnmanagedType.LPArray)] Byte[] zData, int aDataLength);

        /// <summary>
        /// An LPStr return is copied into a managed string and then released by the marshaler with
        /// the COM task allocator (CoTaskMemFree on Windows), so native code must return memory
        /// from that allocator.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern String SolveriaUserData_GetLastParseErrorMsg(IntPtr aUserData);

        /// <summary>
        /// Writes into a pinned caller buffer, like HTTPRequest_GetBody; aBufferLength must not
        /// exceed the array's length, and the Int32 result comes back separately.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern Int32 SolveriaUserData_Serialize(
            IntPtr aUserData,
            [MarshalAs(UnmanagedType.LPArray)] byte[] aOutputBuffer,
            Int32 aBufferLength
            );

        /// <summary>
        /// Returns a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaUserData_IsDefault(IntPtr aUserData);

        /// <summary>
        /// Takes only the user data handle and returns nothing.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaUserData_MakeDefault(IntPtr aUserData);

        /// <summary>
        /// This returns a raw pointer to the properties. Whether the caller owns it, and so whether
        /// SolveriaXMLProperties_Delete applies, is decided by the native side.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaUserData_GetProperties(IntPtr aUserData);

        /// <summary>
        /// Returns a raw pointer whose signature carries no ownership information.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaUserData_GetIfcProperties(IntPtr aUserData);

        /// <summary>
        /// Returns a raw pointer to property sets; the SolveriaXMLPropertySets_ imports below take
        /// a pointer under the parameter name aSets.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaUserData_GetPropertySets(IntPtr aUserData);

        /// <summary>
        /// The data name is sent as ANSI; the result is a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaUserData_HasData(IntPtr aUserData, [MarshalAs(UnmanagedType.LPStr)] string aDataName);

        /// <summary>
        /// Takes the same ANSI name and returns a raw pointer with no ownership information in its
        /// signature.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaUserData_GetData(IntPtr aUserData, [MarshalAs(UnmanagedType.LPStr)] string aDataName);

        /// <summary>
        /// Clears the named data; the name is again ANSI.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaUserData_ClearData(IntPtr aUserData, [MarshalAs(UnmanagedType.LPStr)] string aDataName);

        /// <summary>
        /// The JSON comes back as a BSTR that the marshaler frees after copying.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String SolveriaUserData_ToJson(IntPtr aUserData);

        /// <summary>
        /// Returns nothing, so this call gives the managed side no success flag.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaUserData_FromJson(IntPtr aUserData, [MarshalAs(UnmanagedType.LPWStr)] string aJson);

        #endregion

        #region SolveriaXMLProperties

        /// <summary>
        /// Releases a properties pointer held by the caller.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaXMLProperties_Delete(IntPtr aProperties);

        /// <summary>
        /// Returns a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_IsEmpty(IntPtr aProperties);

        /// <summary>
        /// Clears the whole set of properties, with no name argument.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaXMLProperties_Clear(IntPtr aProperties);

        /// <summary>
        /// The name is ANSI while the default value is UTF-16; the BSTR result is freed by the
        /// marshaler after copying.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String SolveriaXMLProperties_GetUniquePropertyValueOrDefault(IntPtr aProperties,
            [MarshalAs(UnmanagedType.LPStr)] string aPropertyName, [MarshalAs(UnmanagedType.LPWStr)] string aDefaultValue);

        /// <summary>
        /// Same ANSI name and BSTR result, without a default value.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String SolveriaXMLProperties_GetUniquePropertyValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName);

        /// <summary>
        /// Lets a caller test for a value before calling
        /// SolveriaXMLProperties_GetUniquePropertyValue.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_HasUniquePropertyValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName);

        /// <summary>
        /// The value goes as UTF-16 text, and a one-byte bool reports the outcome.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_SetUniquePropertyValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName, [MarshalAs(UnmanagedType.LPWStr)] string aValue);

        /// <summary>
        /// Takes raw bytes with an explicit length instead of text, so aValueLength must not exceed
        /// aValue.Length.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_SetUniquePropertyCDataValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName,
            [MarshalAs(UnmanagedType.LPArray)] byte[] aValue, int aValueLength);

        /// <summary>
        /// Clears one named property, unlike SolveriaXMLProperties_Clear, which takes no name.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_ClearUniqueProperty(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName);

        /// <summary>
        /// The JSON comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String SolveriaXMLProperties_ToJson(IntPtr aProperties);

        /// <summary>
        /// Returns a raw pointer to the first property; the signature says nothing about its
        /// lifetime.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaXMLProperties_GetFirstUniqueProperty(IntPtr aProperties);

        #endregion

        #region TiXmlElement

        /// <summary>
        /// Moves from one element pointer to another; each TiXmlElement_ import takes a single
        /// element pointer as its first argument.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr TiXmlElement_NextSibling(IntPtr aElement);

        /// <summary>
        /// The element name comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String TiXmlElement_Name(IntPtr aElement);

        /// <summary>
        /// The element's text comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String TiXmlElement_TextValue(IntPtr aElement);

        /// <summary>
        /// The attribute name goes as UTF-16, unlike the ANSI property names of the
        /// SolveriaXMLProperties_ imports.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String TiXmlElement_Attribute(IntPtr aElement, [MarshalAs(UnmanagedType.LPWStr)] string aAttributeName);

        /// <summary>
        /// Descends one level; together with TiXmlElement_NextSibling this allows walking a tree of
        /// elements.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr TiXmlElement_FirstChildElement(IntPtr aElement);

        #endregion

        #region SolveriaXMLPropertySets

        /// <summary>
        /// Releases a property sets pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void SolveriaXMLPropertySets_Delete(IntPtr aSets);

        /// <summary>
        /// This starts the iteration over sets, which continues with
        /// SolveriaXMLPropertySets_NextSet.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaXMLPropertySets_GetFirstSet(IntPtr aSets);

        /// <summary>
        /// Takes the current set pointer rather than the collection, so a loop carries its position
        /// in that pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaXMLPropertySets_NextSet(IntPtr aProperties);

        /// <summary>
        /// Looks a set up by UTF-16 name instead of walking the sets.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr SolveriaXMLPropertySets_GetSet(IntPtr aSets, [MarshalAs(UnmanagedType.LPWStr)] string aSetName);

        /// <summary>
        /// Returns a set's name as a BSTR. It takes a set pointer named aProperties, like the
        /// argument of SolveriaXMLPropertySets_NextSet.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String SolveriaXMLPropertySet_GetName(IntPtr aProperties);

        #endregion

        #region IFCUserData

        /// <summary>
        /// Returns a handle that IFCUserData_Delete releases.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserData_Create();

        /// <summary>
        /// Releases an IFC user data handle.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void IFCUserData_Delete(IntPtr aIFC);

        /// <summary>
        /// The JSON comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserData_ToJSON(IntPtr aIFC);

        /// <summary>
        /// Checks one property by set name and property name, both UTF-16, in a single call.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserData_HasProperty(IntPtr aIFC,
            [MarshalAs(UnmanagedType.LPWStr)] string aSetName,
            [MarshalAs(UnmanagedType.LPWStr)] string aPropertyName);

        /// <summary>
        /// Looks a set up by UTF-16 name.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserData_GetPropertySetByName(IntPtr aIFC, [MarshalAs(UnmanagedType.LPWStr)] string aSetName);

        /// <summary>
        /// Looks a set up by int index; IFCUserData_GetPropertySetsCount gives the count to loop
        /// against.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserData_GetPropertySet(IntPtr aIFC, int aIndex);

        /// <summary>
        /// Returns the set count as an int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserData_GetPropertySetsCount(IntPtr aIFC);

        #endregion

        #region IFCUserDataPropertySet

        /// <summary>
        /// Releases a property set pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void IFCUserDataPropertySet_Delete(IntPtr aSet);

        /// <summary>
        /// The JSON comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataPropertySet_ToJSON(IntPtr aSet);

        /// <summary>
        /// The name comes back as a BSTR, separate from the display name below.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataPropertySet_GetName(IntPtr aSet);

        /// <summary>
        /// The display name comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataPropertySet_GetDisplayName(IntPtr aSet);

        /// <summary>
        /// The entity name goes as UTF-16; the result is a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataPropertySet_IsApplicableOnEntity(IntPtr aSet, [MarshalAs(UnmanagedType.LPWStr)] string aEntity);

        /// <summary>
        /// The property name goes as UTF-16; the result is a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataPropertySet_HasProperty(IntPtr aSet, [MarshalAs(UnmanagedType.LPWStr)] string aProperty);

        /// <summary>
        /// Looks a property up by UTF-16 name.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataPropertySet_GetPropertyByName(IntPtr aSet, [MarshalAs(UnmanagedType.LPWStr)] string aName);

        /// <summary>
        /// Looks a property up by int index, bounded by IFCUserDataPropertySet_GetPropertiesCount.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataPropertySet_GetProperty(IntPtr aSet, int aIndex);

        /// <summary>
        /// Returns the property count as an int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserDataPropertySet_GetPropertiesCount(IntPtr aSet);

        #endregion

        #region IFCUserDataProperty

        /// <summary>
        /// Releases a property pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void IFCUserDataProperty_Delete(IntPtr aProperty);

        /// <summary>
        /// The JSON comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataProperty_ToJSON(IntPtr aProperty);

        /// <summary>
        /// The name comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataProperty_GetName(IntPtr aProperty);

        /// <summary>
        /// The display name comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataProperty_GetDisplayName(IntPtr aProperty);

        /// <summary>
        /// The description comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataProperty_GetDescription(IntPtr aProperty);

        /// <summary>
        /// Returns the property's type as a plain int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserDataProperty_GetTypeEnum(IntPtr aProperty);

        /// <summary>
        /// Returns the value as a BSTR string.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataProperty_GetValueAsString(IntPtr aProperty);

        /// <summary>
        /// Returns the display form of the value as a BSTR, separate from the plain string form.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataProperty_GetValueAsDisplayString(IntPtr aProperty);

        /// <summary>
        /// Takes a column index but no row, unlike IFCUserDataProperty_GetValue, which needs both.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataProperty_GetValueType(IntPtr aProperty, int aColumn);

        /// <summary>
        /// Addressed by a row index and a column. IFCUserDataProperty_GetValuesCount bounds the
        /// index, but its signature has no column, so it does not give the column range.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataProperty_GetValue(IntPtr aProperty, int aIndex, int aColumn);

        /// <summary>
        /// Returns the number of values as an int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserDataProperty_GetValuesCount(IntPtr aProperty);

        /// <summary>
        /// Returns a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataProperty_IsCustom(IntPtr aProperty);

        /// <summary>
        /// Changes the property's type from an int code and reports the outcome as a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataProperty_SetPropertyType(IntPtr aProperty, int aIFCPropertyType);

        #endregion

        #region IFCUserDataValue

        /// <summary>
        /// Releases a value pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void IFCUserDataValue_Delete(IntPtr aValue);

        /// <summary>
        /// The JSON comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValue_ToJSON(IntPtr aValue);

        /// <summary>
        /// Returns the value as a BSTR string.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValue_GetAsString(IntPtr aValue);

        /// <summary>
        /// Returns the display form as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValue_GetAsDisplayString(IntPtr aValue);

        /// <summary>
        /// Returns the definition as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValue_GetDefinition(IntPtr aValue);

        /// <summary>
        /// Returns the value as a double.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern double IFCUserDataValue_GetAsReal(IntPtr aValue);

        /// <summary>
        /// Returns a 64-bit long, so the native side must return a 64-bit integer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern long IFCUserDataValue_GetAsInt(IntPtr aValue);

        /// <summary>
        /// Returns the value as a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_GetAsBool(IntPtr aValue);

        /// <summary>
        /// Returns an int rather than a bool because an IFC LOGICAL value has three states: true,
        /// false and unknown.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserDataValue_GetAsLogical(IntPtr aValue);

        /// <summary>
        /// Returns a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_IsReferenced(IntPtr aValue);

        /// <summary>
        /// Returns a raw type pointer; the IFCUserDataValueType_ imports take a pointer under the
        /// parameter name aType.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataValue_GetDataType(IntPtr aValue);

        /// <summary>
        /// Returns a sub-value by int index as a raw pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataValue_GetSubValue(IntPtr aValue, int aIndex);

        /// <summary>
        /// Sets a double; a one-byte bool reports the outcome.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetDoubleValue(IntPtr aValue, double aDoubleValue);

        /// <summary>
        /// Sets a 64-bit integer, matching the long returned by IFCUserDataValue_GetAsInt.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetIntValue(IntPtr aValue, long aIntValue);

        /// <summary>
        /// Both the argument and the result are one-byte bools.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetBoolValue(IntPtr aValue, [MarshalAs(UnmanagedType.I1)] bool aBoolValue);

        /// <summary>
        /// Sets the three-state logical value from an int, mirroring IFCUserDataValue_GetAsLogical.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetLogicalValue(IntPtr aValue, int aIntValue);

        /// <summary>
        /// Sets the value from UTF-16 text and reports the outcome as a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetValue(IntPtr aValue, [MarshalAs(UnmanagedType.LPWStr)] string aStringValue);

        #endregion

        #region IFCUserDataValueType

        /// <summary>
        /// Releases a value type pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void IFCUserDataValueType_Delete(IntPtr aType);

        /// <summary>
        /// The JSON comes back as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValueType_ToJSON(IntPtr aType);

        /// <summary>
        /// Returns the IFC type name as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValueType_GetIfcType(IntPtr aType);

        /// <summary>
        /// Returns the primitive type as a plain int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserDataValueType_GetPrimitiveTypeEnum(IntPtr aType);

        /// <summary>
        /// Returns the display name as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValueType_GetDisplayName(IntPtr aType);

        /// <summary>
        /// Returns the definition as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValueType_GetDefinition(IntPtr aType);

        /// <summary>
        /// Returns the unit name as a BSTR, separate from IFCUserDataValueType_GetUnit.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValueType_GetUnitName(IntPtr aType);

        /// <summary>
        /// Returns the unit as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String IFCUserDataValueType_GetUnit(IntPtr aType);

        /// <summary>
        /// Returns a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValueType_IsDerived(IntPtr aType);

        /// <summary>
        /// Lets a caller test for a base type before calling IFCUserDataValueType_GetBaseType.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValueType_HasBaseType(IntPtr aType);

        /// <summary>
        /// Returns the base type as a raw pointer.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr IFCUserDataValueType_GetBaseType(IntPtr aType);

        /// <summary>
        /// Returns the number of complex components as an int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int IFCUserDataValueType_GetComplexComponentsCount(IntPtr aType);

        /// <summary>
        /// Sets both the IFC type and the primitive type from UTF-16 strings and returns a one-byte
        /// bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValueType_SetType(IntPtr aType, [MarshalAs(UnmanagedType.LPWStr)] string aIfcType,
            [MarshalAs(UnmanagedType.LPWStr)] string aPrimitiveType);

        #endregion

        #region MaterialFileParser

        /// <summary>
        /// Returns a parser handle that CMaterialXMLParser_Delete releases.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr CMaterialXMLParser_Create();

        /// <summary>
        /// Releases a parser handle.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void CMaterialXMLParser_Delete(IntPtr aParser);

        /// <summary>
        /// Takes the file name as UTF-16 and returns an int.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int CMaterialXMLParser_Parse(IntPtr aParser, [MarshalAs(UnmanagedType.LPWStr)] string aFileName);

        /// <summary>
        /// The result is written into a user data handle that the caller already created, for
        /// example with SolveriaUserData_Create.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CMaterialXMLParser_GetUserData(IntPtr aParser, [MarshalAs(UnmanagedType.LPWStr)] string aPath, IntPtr aSolveriaUserDataTarget);

        #endregion

        #region misc

        /// <summary>
        /// Converts the attribute type to string
        /// </summary>
        /// <param name="aType"></param>
        /// <returns>Attribute type its stringified value</returns>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern String AttributeTypeToString(int aType);

        /// <summary>
        /// Converts the attribute type from string
        /// </summary>
        /// <param name="aType"></param>
        /// <returns>The converted type of the attribute</returns>
        [DllImport(KDLLImportName)]
        public static extern int AttributeTypeFromString([MarshalAs(UnmanagedType.LPStr)] string aType);
        #endregion

        #region UndoableOperation

        /// <summary>
        /// Native code passes an operation pointer, and the one-byte bool result goes back to it.
        /// UndoableOperation_PeformAndDelete and UndoableOperation_GetName are the imports that
        /// take an operation pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_UndoableOperation(IntPtr undoableOp);

        #endregion

        /// <summary>
        /// The plugin name and data go as UTF-16; the result comes back as a BSTR that the
        /// marshaler frees after copying.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string AddonBase_ExecutePlugin(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] String plugin, [MarshalAs(UnmanagedType.LPWStr)] String data);

        /// <summary>
        /// The path goes as UTF-16, and the result is a one-byte bool.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddonBase_PreprocessDirectory(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string aPath);

        /// <summary>
        /// Returns the vector's size as an int; pair it with StringVector_Get to read entries.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern int StringVector_GetSize(IntPtr aStringVector);

        /// <summary>
        /// Returns one entry as a BSTR, copied and then freed by the marshaler.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string StringVector_Get(IntPtr aStringVector, int index);

        /// <summary>
        /// Appends a UTF-16 string. The marshaled copy lasts only for the call, so native code must
        /// copy it to keep it.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void StringVector_Append(IntPtr aStringVector, [MarshalAs(UnmanagedType.LPWStr)] string aVal);

        /// <summary>
        /// Takes only the operation pointer and returns nothing.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void UndoableOperation_PeformAndDelete(IntPtr aOperation);

        /// <summary>
        /// Returns the operation's name as a BSTR.
        /// </summary>
        [DllImport(KDLLImportName)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string UndoableOperation_GetName(IntPtr aOperation);

        /// <summary>
        /// bytes has no MarshalAs, so it gets the default for a byte array: pinned and passed as a
        /// pointer to element 0, not to element offset. offset and bytesLength travel as separate
        /// ints, so offset + bytesLength must stay within bytes.Length; writing 100 bytes starting
        /// at 20 needs an array of at least 120.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void OutputStream_Write(IntPtr aStream, byte[] bytes, int offset, int bytesLength);

        /// <summary>
        /// Takes only the stream pointer and returns nothing.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void OutputStream_Flush(IntPtr aStream);

        /// <summary>
        /// Takes only the stream pointer and returns nothing.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern void OutputStream_Close(IntPtr aStream);

        /// <summary>
        /// Unlike CompleteHTTPRequest, it takes no body and returns a pointer instead of nothing.
        /// The reason goes as ANSI.
        /// </summary>
        [DllImport(KDLLImportName)]
        public static extern IntPtr CompleteHTTPRequestDelayed(
            int aCompletableId,
            int aHTTPCode,
            [MarshalAs(UnmanagedType.LPStr)] string aReason
        );
    }
}
