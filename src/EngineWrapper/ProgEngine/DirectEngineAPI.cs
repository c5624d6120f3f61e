/*
 * Wraps the native engine library behind IEnginePlatformApi, so the rest of the program can drive
 * playback, recording, scanning, devices, teletext, audio processing and settings through managed
 * calls. Each public override turns its arguments into a matching P/Invoke call, converting
 * GraphID, DeviceID, enums and DateTime values into the plain integers the library takes. Most
 * string results are copied out of a returned pointer, and the pointer is then released through
 * FreeString. Engine-to-managed callbacks go through the static DirectEngineApiBackApi: the
 * constructor sets its Owner, and EnAPI_Preinit registers its delegates before the engine is
 * preinitialised. Many entry points first check GlobalCPC.IsProgDVBEnginePossible and swallow
 * exceptions, so an unusable library yields null, false, zero or an empty value instead of
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using CPC.Engines;
using CPC.Engines.ProgEngine;
using BaseTypes;
using BaseEngine;

namespace EngineWrapper.ProgEngine
{
    /// <summary>
    /// Keeps only a little per-instance state: the log settings, the one-shot log flag and the
    /// callback delegates. The owner and the start window handle are static and shared by every
    /// instance.
    /// </summary>
    public class DirectEngineAPI : IEnginePlatformApi
    {
        /// <summary>
        /// The owner goes into the static DirectEngineApiBackApi.Owner, so every instance shares
        /// it, and the most recently constructed instance decides who receives engine callbacks and
        /// start-up requests. The log path and mode are only stored here; they take effect later
        /// through PreinitAndEnableLogsBeforeUseNotStartedEngine.
        /// </summary>
        public DirectEngineAPI(IDirectEngineApiBackApiOwner o, string logpath, BaseEngine.ELogMode logMode)
        {
            DirectEngineApiBackApi.Owner = o;
            _LogMode = logMode;
            _LogPath = logpath;
        }



        #region

        /// <summary>
        /// Every import in the class uses these three constants, so the calling convention, string
        /// marshalling and library name must match the native exports for all entry points at once.
        /// With CharSet.Unicode, string arguments reach native code as UTF-16. The library name has
        /// no extension, so the runtime probes the platform's own file name for it.
        /// </summary>
        private const CallingConvention CALL_Convention = CallingConvention.Cdecl;
        private const CharSet API_CharSet = CharSet.Unicode;
        private const string ENGINE_DLL = "ProgDvbEngine";
        /// <summary>
        /// Releases a string pointer that the library returned. Every reader below copies the text
        /// into a managed string first and calls this only afterwards, because the memory must not
        /// be read once it is released.
        /// </summary>
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_FreeString", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern void FreeString(IntPtr str);
        /// <summary>
        /// Counterpart of FreeString for bitmap pointers. It is internal, so the callback side can
        /// release bitmaps it receives from the engine.
        /// </summary>
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_FreeBitmap", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern void FreeBitmap(IntPtr bmp);

        /// <summary>
        /// Imports that set EntryPoint give the managed method a shorter name than the native
        /// export. Imports without it, such as CPAPI_Preinit below, bind to an export with the
        /// method's own name, so renaming those methods breaks the binding.
        /// </summary>
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_EnableLog", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void EnableLog(string logPath, int loglevel);

        /// <summary>
        /// The bool parameters and results in these imports use the default interop marshalling of
        /// bool as a four-byte value. The native side must declare them the same way, or the
        /// arguments after them shift.
        /// </summary>
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Preinit(bool bNoGraphMode, string configPath, bool bRestartApplication, bool bEnableCrashReport, int customMode, string customParams, int androidSdkAPI, bool asyncThreadMode);



        /// <summary>
        /// Registers one managed callback per engine event. Delegates are matched to native
        /// parameters purely by position, so the order here must equal the native function's order
        /// exactly; a swap would send events to the wrong handler without any error.
        /// </summary>
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SetBackApi", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void SetBackApi(
          DirectEngineApiBackApi.OnAddEpgEventHandler addepg,
          DirectEngineApiBackApi.OnGraphEventHandler afterinit,
          DirectEngineApiBackApi.OnAfterScanTransponderHandler scantransponder,
          DirectEngineApiBackApi.OnChangeTunerStateHandler tunerstate,
          DirectEngineApiBackApi.OnMediaPropertiesHandler mediaprop,
          DirectEngineApiBackApi.OnNotSupportedChannelHandler notsupport,
          DirectEngineApiBackApi.OnTextSubtitlesHandler txtsubs,
          DirectEngineApiBackApi.OnBitmapSubtitlesHandler bmp,
          DirectEngineApiBackApi.OnUpdateDynamicUrlHandler dynurl,
          DirectEngineApiBackApi.OnUpdateRecordStateHandler recordstate,
          DirectEngineApiBackApi.OnVideoSizeHandler videosize,
          DirectEngineApiBackApi.UiCallHandler uicall,
          DirectEngineApiBackApi.OnMPOpenUrlHandler openUrl,
          DirectEngineApiBackApi.OnChangePlaybackModeHandler playmode,
          DirectEngineApiBackApi.OnChannelTextInfoHandler OnChannelTextInfo,
          DirectEngineApiBackApi.OnPlaybackFinishedHandler OnPlaybackFinished,
          DirectEngineApiBackApi.OnOnUiCommandHandler uicommand,
          DirectEngineApiBackApi.OnRemoteControlKeyHandler uirckey,
          DirectEngineApiBackApi.OnMosaicImageHandler uiOnMosaicImage,
          DirectEngineApiBackApi.OnRequestRecreateOfSurfaceHandler uiRequestRecreateOfSurface,
          DirectEngineApiBackApi.OnOnChangeSpdifOverPcmModeHandler uiOnOnChangeSpdifOverPcmMode,
          DirectEngineApiBackApi.OnUiRecordStartStopHandler uiRecordStartStop,
          DirectEngineApiBackApi.OnUiRecordTrafficHandler uiRecordTraffic
        );



        /// <summary>
        /// These instance fields hold the delegates handed to SetBackApi so they stay reachable
        /// while the engine may call them. A delegate passed to native code only as a temporary
        /// could be collected by the garbage collector, leaving the engine with a pointer to a
        /// freed thunk. Each field wraps the static handler of the same event in
        /// DirectEngineApiBackApi.
        /// </summary>
        private DirectEngineApiBackApi.OnAddEpgEventHandler _saveAddEpgEvent = new DirectEngineApiBackApi.OnAddEpgEventHandler(DirectEngineApiBackApi.OnAddEpgEvent);
        private DirectEngineApiBackApi.OnGraphEventHandler _saveGraphEvent = new DirectEngineApiBackApi.OnGraphEventHandler(DirectEngineApiBackApi.OnGraphEvent);
        private DirectEngineApiBackApi.OnAfterScanTransponderHandler _saveAfterScanTransponder = new DirectEngineApiBackApi.OnAfterScanTransponderHandler(DirectEngineApiBackApi.OnAfterScanTransponder);
        private DirectEngineApiBackApi.OnChangeTunerStateHandler _saveChangeTunerState = new DirectEngineApiBackApi.OnChangeTunerStateHandler(DirectEngineApiBackApi.OnChangeTunerState);
        private DirectEngineApiBackApi.OnMediaPropertiesHandler _saveMediaProperties = new DirectEngineApiBackApi.OnMediaPropertiesHandler(DirectEngineApiBackApi.OnMediaProperties);
        private DirectEngineApiBackApi.OnNotSupportedChannelHandler _saveNotSupportedChannel = new DirectEngineApiBackApi.OnNotSupportedChannelHandler(DirectEngineApiBackApi.OnNotSupportedChannel);
        private DirectEngineApiBackApi.OnTextSubtitlesHandler _saveTextSubtitles = new DirectEngineApiBackApi.OnTextSubtitlesHandler(DirectEngineApiBackApi.OnTextSubtitles);
        private DirectEngineApiBackApi.OnBitmapSubtitlesHandler _saveBitmapSubtitles = new DirectEngineApiBackApi.OnBitmapSubtitlesHandler(DirectEngineApiBackApi.OnBitmapSubtitles);
        private DirectEngineApiBackApi.OnUpdateDynamicUrlHandler _saveUpdateDynamicUrl = new DirectEngineApiBackApi.OnUpdateDynamicUrlHandler(DirectEngineApiBackApi.OnUpdateDynamicUrl);
        private DirectEngineApiBackApi.OnUpdateRecordStateHandler _saveUpdateRecordState = new DirectEngineApiBackApi.OnUpdateRecordStateHandler(DirectEngineApiBackApi.OnUpdateRecordState);
        private DirectEngineApiBackApi.OnVideoSizeHandler _saveVideoSize = new DirectEngineApiBackApi.OnVideoSizeHandler(DirectEngineApiBackApi.OnVideoSize);
        private DirectEngineApiBackApi.UiCallHandler _saveUiCall = new DirectEngineApiBackApi.UiCallHandler(DirectEngineApiBackApi.UiCall);
        private DirectEngineApiBackApi.OnMPOpenUrlHandler _saveMPOpenUrl = new DirectEngineApiBackApi.OnMPOpenUrlHandler(DirectEngineApiBackApi.OnMPOpenUrl);
        private DirectEngineApiBackApi.OnChangePlaybackModeHandler _saveChangePlaybackMode = new DirectEngineApiBackApi.OnChangePlaybackModeHandler(DirectEngineApiBackApi.OnChangePlaybackMode);
        private DirectEngineApiBackApi.OnChannelTextInfoHandler _saveChannelTextInfo = new DirectEngineApiBackApi.OnChannelTextInfoHandler(DirectEngineApiBackApi.OnChannelTextInfo);
        private DirectEngineApiBackApi.OnPlaybackFinishedHandler _savePlaybackFinished = new DirectEngineApiBackApi.OnPlaybackFinishedHandler(DirectEngineApiBackApi.OnPlaybackFinished);
        private DirectEngineApiBackApi.OnOnUiCommandHandler _saveOnUiCommand = new DirectEngineApiBackApi.OnOnUiCommandHandler(DirectEngineApiBackApi.OnOnUiCommand);
        private DirectEngineApiBackApi.OnRemoteControlKeyHandler _savOnRemoteControlKey = new DirectEngineApiBackApi.OnRemoteControlKeyHandler(DirectEngineApiBackApi.OnRemoteControlKey);
        private DirectEngineApiBackApi.OnMosaicImageHandler _savMosaicImage = new DirectEngineApiBackApi.OnMosaicImageHandler(DirectEngineApiBackApi.OnMosaicImage);
        private DirectEngineApiBackApi.OnRequestRecreateOfSurfaceHandler _savOnRequestRecreateOfSurface = new DirectEngineApiBackApi.OnRequestRecreateOfSurfaceHandler(DirectEngineApiBackApi.OnRequestRecreateOfSurface);
        private DirectEngineApiBackApi.OnOnChangeSpdifOverPcmModeHandler _savOnOnChangeSpdifOverPcmMode = new DirectEngineApiBackApi.OnOnChangeSpdifOverPcmModeHandler(DirectEngineApiBackApi.OnOnChangeSpdifOverPcmMode);
        private DirectEngineApiBackApi.OnUiRecordStartStopHandler _savOnUiRecordStartStop = new DirectEngineApiBackApi.OnUiRecordStartStopHandler(DirectEngineApiBackApi.OnUiRecordStartStop);
        private DirectEngineApiBackApi.OnUiRecordTrafficHandler _savOnUiRecordTraffic = new DirectEngineApiBackApi.OnUiRecordTrafficHandler(DirectEngineApiBackApi.OnUiRecordTraffic);

        
        /// <summary>
        /// Filled by the constructor and read only by
        /// PreinitAndEnableLogsBeforeUseNotStartedEngine.
        /// </summary>
        private string _LogPath;
        private BaseEngine.ELogMode _LogMode;
        /// <summary>
        /// Becomes true on the first EnAPI_EnableLog call, whoever makes it. After that,
        /// FirstEnableLogs never calls the library again for this instance.
        /// </summary>
        private bool _bLogInited = false;
        /// <summary>
        /// Enables native logging at most once per instance, and only while an owner is registered.
        /// If EnAPI_EnableLog was already called directly, this does nothing.
        /// </summary>
        protected void FirstEnableLogs(string path, BaseEngine.ELogMode logmode)
        {
            if (DirectEngineApiBackApi.Owner != null && !_bLogInited)
            {//Це потрібно для того, щоб додатки могли формувати свої логи передінітом двіжку
                //тобто перед внутрішнім EngineStart
                EnAPI_EnableLog(path, (int)logmode);
            }
        }


        /// <summary>
        /// Always reports true; the instance IsPossible override just forwards to it. The real
        /// availability gate used elsewhere is GlobalCPC.IsProgDVBEnginePossible.
        /// </summary>
        public static bool stIsPossible()
        {
            return true;
        }

        public override bool IsPossible()
        {
            return stIsPossible();
        }

        /// <summary>
        /// The flag is set before the availability check and before the native call. So even a
        /// skipped or failed attempt counts as done, and later FirstEnableLogs calls are blocked.
        /// </summary>
        public override void EnAPI_EnableLog(string logPath, int loglevel)
        {
            _bLogInited = true;
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible) return;
            try
            {
                // Exceptions from the import are swallowed, including DllNotFoundException or
                // EntryPointNotFoundException when the library cannot be loaded. A missing library
                // therefore only means there is no native log.
                EnableLog(logPath, loglevel);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Registers all callbacks first, then runs the native preinit and returns its result.
        /// bServiceMode and isProgDVB are accepted to satisfy the interface but are not passed on.
        /// Exceptions from either native call are not caught here.
        /// </summary>
        public override bool EnAPI_Preinit(bool bNoGraphMode, string configPath, bool bRestartApplication, bool bEnableCrashReport, bool bServiceMode, int customMode, string customParams, bool isProgDVB, bool asyncThreadMode)
        {
            SetBackApi(
              _saveAddEpgEvent,
              _saveGraphEvent,
              _saveAfterScanTransponder,
              _saveChangeTunerState,
              _saveMediaProperties,
              _saveNotSupportedChannel,
              _saveTextSubtitles,
              _saveBitmapSubtitles,
              _saveUpdateDynamicUrl,
              _saveUpdateRecordState,
              _saveVideoSize,
              _saveUiCall,
              _saveMPOpenUrl,
              _saveChangePlaybackMode,
              _saveChannelTextInfo,
              _savePlaybackFinished,
              _saveOnUiCommand,
              _savOnRemoteControlKey,
              _savMosaicImage,
              _savOnRequestRecreateOfSurface,
              _savOnOnChangeSpdifOverPcmMode,
              _savOnUiRecordStartStop,
              _savOnUiRecordTraffic
            );
            // The native androidSdkAPI argument is always 0 from this class.
            return CPAPI_Preinit( bNoGraphMode, configPath, bRestartApplication, bEnableCrashReport, customMode, customParams, 0, asyncThreadMode);
        }







        /// <summary>
        /// Static, so the handle captured by the latest EnAPI_Start is shared by all instances.
        /// </summary>
        static IntPtr _WndHandle = IntPtr.Zero;
        /// <summary>
        /// Gets the main window handle from the owner and gives it to the native start. Owner must
        /// already be set by the constructor, or this throws NullReferenceException. The handle may
        /// be zero, which the native parameter name allows for.
        /// </summary>
        public override bool EnAPI_Start(bool notBeforeSetChannel)
        {
            _WndHandle = DirectEngineApiBackApi.Owner.GetMainWinHandleForEngineStart();
            return CPAPI_Start(_WndHandle, notBeforeSetChannel);
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Start(IntPtr win32WndOrNull, bool notBeforeSetChannel);

        /// <summary>
        /// Returns the native result, or false if the import throws. A library that cannot be
        /// loaded therefore looks the same as a refused unregistration.
        /// </summary>
        public override bool EnAPI_UnregistrationBackApi()
        {
            try
            {
                return UnregistrationBackApi();
            }
            catch (Exception) { }
            return false;
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_UnregistrationBackApi", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool UnregistrationBackApi();



        /// <summary>
        /// Sends the text together with its length in UTF-16 code units, or 0 for null; for example
        /// "ok" sends a length of 2. The native side gets an explicit size as well as the pointer.
        /// </summary>
        public override void EnAPI_UiCommandResult(int cmd, string s)
        {
            CPAPI_UiCommandResult(cmd, s, s == null ? 0 : s.Length);
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void CPAPI_UiCommandResult(int cmd, string res, int lenght);







        /// <summary>
        /// Returns null without touching the library when the engine is not possible, and also
        /// returns null on any exception. Otherwise the returned text is copied and then released.
        /// </summary>
        public override string GetAboutEngineInfo()
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return null;
            try
            {
                IntPtr ptr = CPAPI_GetAboutEngineInfo();
                string s = DirectEngineAPIConvert.MyPtrToString(ptr);
                FreeString(ptr);
                return s;
            }
            catch (Exception) { }
            return null;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_AboutEngine", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_GetAboutEngineInfo();


        /// <summary>
        /// Stop failures are swallowed, so this method gives the caller no signal about whether the
        /// engine stopped.
        /// </summary>
        public override void EnAPI_Stop()
        {
            try
            {
                CPAPI_Stop();
            }
            catch (Exception) { }
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void CPAPI_Stop();



        /// <summary>
        /// Sends the enum's integer value, so the native side must number application states the
        /// same way as EApplicationState.
        /// </summary>
        public override void EnAPI_Engine_OnAppState(EApplicationState state)
        {
            CPAPI_OnAppState((int)state);
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void CPAPI_OnAppState(int appstate);

        /// <summary>
        /// Plain forward with no availability check or exception guard, so load failures reach the
        /// caller.
        /// </summary>
        public override void EnAPI_UIThreadCall()
        {
            UIThreadCall();
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_UIThreadCall", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void UIThreadCall();


        #region Graph

        /// <summary>
        /// Sends the wrapper's surface handle, or zero when the wrapper is null or holds no handle.
        /// The third argument is always zero from this method. The method returns whatever pointer
        /// the engine returns.
        /// </summary>
        public override IntPtr EnAPI_Graph_SetSurfaceOrParentWnd(GraphID id, BaseEngine.VideoSurface.VideoSurfaceWrapper v, string debugStr)
        {
            IntPtr resultAsWnd = IntPtr.Zero;
            {
                if (v == null)
                {
                    return CPAPI_Graph_SetSurfaceOrParentWnd(id.UnsafeID, IntPtr.Zero, resultAsWnd);
                }
                else
                {
                    return CPAPI_Graph_SetSurfaceOrParentWnd(id.UnsafeID, (v != null && v.SurfaceHandleValue != IntPtr.Zero) ? v.SurfaceHandleValue : IntPtr.Zero, resultAsWnd);
                }
            }
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern IntPtr CPAPI_Graph_SetSurfaceOrParentWnd(int graphID, IntPtr surface, IntPtr osDepended);

        /// <summary>
        /// Forwards the rectangle and the foreground flag unchanged, together with the graph's raw
        /// id.
        /// </summary>
        public override void EnAPI_Graph_Video_MoveWindow(GraphID id, int x, int y, int w, int h, bool needToForeground)
        {
            CPAPI_Graph_Video_MoveWindow(id.UnsafeID, x, y, w, h, needToForeground);
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern void CPAPI_Graph_Video_MoveWindow(int graphID, int x, int y, int w, int h, bool needToForeground);

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SetDisplaySize", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern void SetDisplaySize(int w, int h);
        /// <summary>
        /// Calls the library only when the engine is possible and ignores any exception. An
        /// unusable library therefore leaves the display size unset without an error.
        /// </summary>
        public override void EnAPI_SetDisplaySize(int w, int h)
        {
            if (CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
            {
                try
                {
                    SetDisplaySize(w, h);
                }
                catch { }
            }
        }
        #endregion


        /// <summary>
        /// The native result carries a flag inside the id. Values of 65536 and above mean the
        /// channel changed, and the real id is the value minus 65536. For example, 65539 gives
        /// isChannelChanged true with GraphID(3), while 3 gives false with GraphID(3). Any
        /// exception yields GraphID.Invalid() and false, so the out parameter is set on every path.
        /// </summary>
        public override GraphID EnAPI_SetChannel(GraphID graphID, string chParams, string provParams, string extFields, long utcStartTime, ESetChildChannelMode setmode, int forcePlaybackMode, int IDOfSetChannelOperation, out bool isChannelChanged)
        {
            try
            {
                int id = CPAPI_SetChannel(graphID.UnsafeID, chParams, provParams, extFields, utcStartTime, (int)setmode, forcePlaybackMode, IDOfSetChannelOperation);
                // The test includes 65536 itself, which becomes changed with id 0. Negative
                // results stay unchanged.
                isChannelChanged = id >= 65536;
                if (isChannelChanged)
                    id -= 65536;
                return new GraphID(id);
            }
            catch
            {
                isChannelChanged = false;
                return GraphID.Invalid();
            }
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int CPAPI_SetChannel(int graphID, string chParams, string provParams, string extFields, long utcStartTime, int setmode, int forcePlaybackMode, int IDOfSetChannelOperation);

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_PlaybackFile(string fname, bool bIsTest, int startPositionSeconds, int chapterStart, int chapterDuration);
        /// <summary>
        /// Each TimeSpan is cut to whole seconds by the int cast; for example, 90.7 seconds becomes
        /// 90. The native side never sees fractions of a second.
        /// </summary>
        public override bool EnAPI_PlaybackFile(string fname, bool isTest, TimeSpan startTime, TimeSpan chapterStart, TimeSpan chapterDuration)
        {
            return CPAPI_PlaybackFile(fname, isTest, (int)startTime.TotalSeconds, (int)chapterStart.TotalSeconds, (int)chapterDuration.TotalSeconds);
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int CPAPI_SetTransponder(string trInfo, string provParams, string EpgChannel);

        /// <summary>
        /// The native integer is read as milliseconds; for example, 1500 becomes a TimeSpan of 1.5
        /// seconds.
        /// </summary>
        public override TimeSpan EnAPI_SetTransponder(string trInfo, string provParams, string EpgChannel)
        {
            return TimeSpan.FromMilliseconds(CPAPI_SetTransponder(trInfo, provParams, EpgChannel));
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SetSubtitles", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool SetSubtitles(bool en, int pid, bool isTeletext);

        /// <summary>
        /// Unlike the audio pid setter below, this call takes no graph id. The pid and the teletext
        /// flag go through unchanged.
        /// </summary>
        public override bool EnAPI_SetSubtitles(bool en, int pid, bool isTeletext)
        {
            return SetSubtitles(en, pid, isTeletext);
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SetAudioPid", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool SetAudioPid(int graphID, int type, int pid);
        /// <summary>
        /// The audio type and pid are passed raw with the graph's unsafe id, and the native bool is
        /// returned.
        /// </summary>
        public override bool EnAPI_SetAudioPid(GraphID graphID, int type, int pid)
        {
            return SetAudioPid(graphID.UnsafeID, type, pid);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_GetChannel", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Graph_GetChannel(int graphID);
        /// <summary>
        /// A zero pointer returns null. Otherwise the text is copied with
        /// DirectEngineAPIConvert.MyPtrToString before FreeString runs. Most string readers below
        /// follow this same order.
        /// </summary>
        public override string EnAPI_Graph_GetChannel(GraphID graphID)
        {
            IntPtr ptr = Graph_GetChannel(graphID.UnsafeID);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_GetSubChannels", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Graph_GetSubChannels(int GraphID);
        /// <summary>
        /// Takes a raw int id rather than a GraphID. An exception from the import leaves ptr at
        /// zero, so a failed call and an empty answer both return null.
        /// </summary>
        public override string EnAPI_Graph_GetSubChannels(int graphID)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Graph_GetSubChannels(graphID);
            }
            catch { }
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_StopChannel", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void StopChannel(int graphID);
        public override void EnAPI_StopChannel(GraphID graphID)
        {
            StopChannel(graphID.UnsafeID);
        }




        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int CPAPI_Graph_Pause(int graphID);
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_IsPaused", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Graph_IsPaused(int graphID);
        /// <summary>
        /// The native int is cast straight into Graph.EPauseResult, so both sides must share the
        /// numbering.
        /// </summary>
        public override Graph.EPauseResult EnAPI_Graph_Pause(GraphID graphID)
        {
            return (Graph.EPauseResult)CPAPI_Graph_Pause(graphID.UnsafeID);
        }
        public override bool EnAPI_Graph_IsPaused(GraphID graphID)
        {
            return Graph_IsPaused(graphID.UnsafeID);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_CreateScreenShot", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Graph_CreateScreenShot(int grID, string graphID);
        /// <summary>
        /// The file name goes in as the second native argument, under the import's parameter name
        /// graphID. The engine's returned string is copied and released, or null is returned for a
        /// zero pointer.
        /// </summary>
        public override string EnAPI_Graph_CreateScreenShot(GraphID graphID, string fname)
        {
            IntPtr ptr = Graph_CreateScreenShot(graphID.UnsafeID, fname);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_Graph_GetTimeshiftIcon(int graphID, long utcTime);
        /// <summary>
        /// DateTime.MinValue is sent as 0. Any other time becomes a UTC FILETIME value, counted in
        /// 100-nanosecond intervals. If the conversion throws for a time FILETIME cannot hold, val
        /// stays 0. The graph id sent is always 0.
        /// </summary>
        public override IntPtr EnAPI_Graph_GetTimeshiftIconUtc(DateTime st)
        {
            long val = 0;
            try
            {
                val = (st == DateTime.MinValue) ? 0 : st.ToFileTimeUtc();
            }
            catch { }
            return CPAPI_Graph_GetTimeshiftIcon(0, val);
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void CPAPI_Graph_UpdatePmtAgain(int graphID);
        /// <summary>
        /// Plain forward of the graph's unsafe id.
        /// </summary>
        public override void EnAPI_Graph_UpdatePmtAgain(BaseEngine.GraphID graphID)
        {
            CPAPI_Graph_UpdatePmtAgain(graphID.UnsafeID);
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Graph_SetECMPid(int graphID, int pid);
        /// <summary>
        /// Forwards the ECM pid for the given graph and returns the native bool.
        /// </summary>
        public override bool EnAPI_Graph_SetECMPid(GraphID graphID, int pid)
        {
            return CPAPI_Graph_SetECMPid(graphID.UnsafeID, pid);
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_SetSyncRecordMode(bool en);
        /// <summary>
        /// Global switch with no graph id; the native bool is returned unchanged.
        /// </summary>
        public override bool EnAPI_SetSyncRecordMode(bool en)
        {
            return CPAPI_SetSyncRecordMode(en);
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_DebugGetMemoryReport", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr GetMemoryReport();
        /// <summary>
        /// Uses the usual read-then-free order and returns null for a zero pointer.
        /// </summary>
        public override string EnAPI_GetMemoryReport()
        {
            IntPtr ptr = GetMemoryReport();
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ThGetAllState", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr ThGetAllState();
        /// <summary>
        /// A zero pointer returns null. A null conversion or any exception returns "", so callers
        /// can tell "no pointer" apart from a failure. criticalMessage is not touched here.
        /// </summary>
        public override string EnAPI_ThGetAllState(ref string criticalMessage)
        {
            try
            {
                IntPtr ptr = ThGetAllState();
                if (ptr == IntPtr.Zero)
                    return null;
                string s = DirectEngineAPIConvert.MyPtrToString(ptr);
                FreeString(ptr);
                return (s == null) ? "" : s;
            }
            catch { }
            return "";
        }




        /// <summary>
        /// The struct is passed by reference for the engine to fill in. The field layout of
        /// NativeGraphPlaybackInfo must match the native structure exactly.
        /// </summary>
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_GetAllState2([MarshalAs(UnmanagedType.Struct)] ref NativeGraphPlaybackInfo info);

        private int g_DebugID = -1;
        /// <summary>
        /// Locked and quality start at -1 so that, when the native call fails, the returned info
        /// reads as unknown rather than as unlocked with zero quality.
        /// </summary>
        public override GraphPlaybackInfo EnAPI_ThGetAllState2(ref string criticalMessage)
        {
            GraphPlaybackInfo curPlaybackInfo = new GraphPlaybackInfo();
            curPlaybackInfo.Signal.m_bSignalLockedOrMinus = -1;
            curPlaybackInfo.Signal.m_QualityOrMinus = -1;
            if (g_DebugID < 0)
                g_DebugID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            NativeGraphPlaybackInfo info = new NativeGraphPlaybackInfo();
            // Fields are copied only when the native call returns true. Otherwise the default
            // object with its -1 markers is returned.
            if (CPAPI_GetAllState2(ref info))
            {
                // The tuner type is narrowed to a byte before FromOldIfNeed, so only its low 8
                // bits take part in the mapping.
                curPlaybackInfo.TunerType = TunerTypes.FromOldIfNeed((byte)info.TunerType);
                curPlaybackInfo.Signal.m_LevelOrBufferingPercent = info.m_SignalInfo_LevelOrBufferingPercent;
                curPlaybackInfo.Signal.m_LevelMDecibelOrMinus2 = info.m_SignalInfo_LevelMDecibelOrMinus;
                curPlaybackInfo.Signal.m_QualityOrMinus = info.m_SignalInfo_QualityOrMinus;
                curPlaybackInfo.Signal.m_bSignalLockedOrMinus = info.m_SignalInfo_bSignalLockedOrMinus;
                curPlaybackInfo.Signal.m_bSignalPresentOrMinus = info.m_SignalInfo_bSignalPresentOrMinus;
                curPlaybackInfo.Signal.m_bErrorMessagePresent = info.m_SignalInfo_bErrorMessagePresent;
                curPlaybackInfo.Signal.m_TrafficCounter = info.m_SignalInfo_TrafficCounter;
                curPlaybackInfo.Signal.m_NetworkStatus = (ENetworkConnectionStatus)info.m_SignalInfo_NetworkStatus;
                curPlaybackInfo.Signal.m_DroppedTraffic = info.m_SignalInfo_DroppedTraffic;
                curPlaybackInfo.Signal.m_TrafficSpeedCurrent = info.m_SignalInfo_TrafficSpeedCurrent;
                curPlaybackInfo.Signal.m_TrafficSpeedMiddle = info.m_SignalInfo_TrafficSpeedMiddle;
                curPlaybackInfo.Signal.m_SNR = info.m_DVB_SNR;
                curPlaybackInfo.Signal.m_BER = info.m_DVB_BER;
                curPlaybackInfo.Signal.m_MinSNR = info.m_DVB_MIN_SNR;
                curPlaybackInfo.Signal.m_Peers = info.m_SignalInfo_Peers;
                curPlaybackInfo.bIsPaused2 = info.bIsPaused;
                curPlaybackInfo.bIsCrypted2 = info.bIsCrypted2;
                curPlaybackInfo.bNoKey = info.bNoKey;
                curPlaybackInfo.IsMoreOneStream = info.IsMoreOneStream;
                curPlaybackInfo.EnginePlayBackMode = (BaseTypes.EPlayerWay)info.EnginePlayBackMode;
                curPlaybackInfo.bIsTS = info.bIsTS;
                curPlaybackInfo.VideoType = (BaseTypes.EVideoFormatType)info.VideoType;
                // Only when the snapshot reports an error message is a second native call made,
                // asking for engine and device critical messages with id 0. Otherwise
                // criticalMessage keeps whatever value the caller passed in.
                if (curPlaybackInfo.Signal.m_bErrorMessagePresent)
                {
                    criticalMessage = EnAPI_ThGetState(0, EStateMode.EngineAndDevicesCriticalMessages);
                }
            }
            return curPlaybackInfo;
        }






        /// <summary>
        /// Turns a native UTC FILETIME into a DateTime. Values too large for DateTime make
        /// FromFileTimeUtc throw, and the exception falls through to DateTime.MinValue. So 0,
        /// negative and out-of-range inputs all give MinValue.
        /// </summary>
        DateTime DateTimeFromInt64(long v)
        {
            try
            {
                if (v <= 0) return DateTime.MinValue;//not set
                return DateTime.FromFileTimeUtc(v);
            }
            catch { }
            return DateTime.MinValue;
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_GetTimeShiftState([MarshalAs(UnmanagedType.Struct)] ref NativeTimeShiftStatus info);

        /// <summary>
        /// When the native call returns false, a fresh TimeShiftStatus with default fields is
        /// returned. Only an exception returns null, so callers must handle both an empty status
        /// and null.
        /// </summary>
        public override TimeShiftStatus GetTimeShiftState()
        {
            try
            {
                TimeShiftStatus ret = new TimeShiftStatus();

                NativeTimeShiftStatus info = new NativeTimeShiftStatus();
                if (CPAPI_GetTimeShiftState(ref info))
                {
                    // All seven timestamps go through DateTimeFromInt64, so zero, negative or
                    // out-of-range native times become DateTime.MinValue instead of throwing.
                    ret.m_UtcBeginTime = DateTimeFromInt64(info.m_UtcBeginTime);
                    ret.m_UtcEndTime = DateTimeFromInt64(info.m_UtcEndTime);
                    ret.m_UtcViewTime = DateTimeFromInt64(info.m_UtcViewTime);
                    ret.m_UtcRecordTime = DateTimeFromInt64(info.m_UtcRecordTime);
                    ret.m_UtcStartRecordTime = DateTimeFromInt64(info.m_UtcStartRecordTime);
                    ret.m_UtcEngineStartTime = DateTimeFromInt64(info.m_UtcEngineStartTime);
                    ret.m_UtcProviderStartTime = DateTimeFromInt64(info.m_UtcProviderStartTime);
                    ret.m_BufferUsedPercent = info.m_BufferUsedInPercent;
                    ret.m_Generation = info.m_Generation;
                    ret.m_Type = (EPlaybackType)info.m_PlaybackType;
                }
                return ret;
            }
            catch { }
            return null;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_GetErrorMessageText([MarshalAs(UnmanagedType.Struct)] ref NativeGetErrorText info);

        /// <summary>
        /// The engine fills the struct and the text is taken from its m_ErrorText field. A false
        /// native result returns null. There is no exception guard here.
        /// </summary>
        public override string GetErrorMessageText()
        {
            NativeGetErrorText info = new NativeGetErrorText();
            if (CPAPI_GetErrorMessageText(ref info))
            {
                return info.m_ErrorText;
            }
            else
                return null;
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_ThGetState(uint GraphID, int statemode);
        /// <summary>
        /// The id may name a graph or a device, depending on the state mode. An exception leaves
        /// ptr at zero and returns null, while a null conversion returns "".
        /// </summary>
        public override string EnAPI_ThGetState(uint graphIDOrDeviceID, CPC.Engines.ProgEngine.IEnginePlatformApi.EStateMode sm)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = CPAPI_ThGetState(graphIDOrDeviceID, (int)sm);
            }
            catch { }
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return (s == null) ? "" : s;
        }





        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void CPAPI_SetNetworkConnectionStatusFromUI(uint devID, int state);
        /// <summary>
        /// Sends DeviceID.All and the status as an int, but only when the engine is possible. Any
        /// exception is ignored.
        /// </summary>
        public override void EnAPI_SetNetworkConnectionStatusFromUI(DeviceID devID, ENetworkConnectionStatus status)
        {
            try
            {
                if (CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                {
                    CPAPI_SetNetworkConnectionStatusFromUI(devID.All, (int)status);
                }
            }
            catch { }
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Graph_TimeShift_ChangePosition(int graphid, int seconds, bool isOffset, int generation);
        /// <summary>
        /// The seconds are sent as given, and isOffset tells the native side how to read them. The
        /// generation is forwarded unchanged.
        /// </summary>
        public override bool EnAPI_Graph_ChangePosition(GraphID graphID, int seconds, bool isOffset, int generation)
        {
            return CPAPI_Graph_TimeShift_ChangePosition(graphID.UnsafeID, seconds, isOffset, generation);
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_MediaPlayerPlusPlayState", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void MediaPlayerPlusPlayState(int bufferingOrMinusForPlay);
        /// <summary>
        /// Forwards the buffering value unchanged under the name the parameter gives it.
        /// </summary>
        public override void EnAPI_MediaPlayerPlusPlayState(int bufferingOrMinusForPlay)
        {
            MediaPlayerPlusPlayState(bufferingOrMinusForPlay);
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_ThRecordStart(int graphID, string filename, bool isManual, int durationSecondsOrMinus, int finishAction, bool useUiReceiver);
        /// <summary>
        /// Returns the engine's string for the started recording, or null for a zero pointer. The
        /// duration, finish action and receiver flag are forwarded raw.
        /// </summary>
        public override string EnAPI_Record_ThStart(GraphID graphID, string filename, bool isManual, int durationSecondsOrMinus, int finishAction, bool useUiReceiver)
        {
            IntPtr ptr = CPAPI_ThRecordStart(graphID.UnsafeID, filename, isManual, durationSecondsOrMinus, finishAction, useUiReceiver);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ThRecordStop", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void Record_ThStop(int graphID, int recordID);
        /// <summary>
        /// Plain forward of the graph and recording ids.
        /// </summary>
        public override void EnAPI_Record_ThStop(GraphID graphID, int recordID)
        {
            Record_ThStop(graphID.UnsafeID, recordID);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_GetRecordPossibility", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr API_GetRecordPossibility(int graphID);
        /// <summary>
        /// Returns null when the engine is not possible, when the pointer is zero, or on any
        /// exception.
        /// </summary>
        public override string EnAPI_Record_GetPossibility(GraphID graphID)
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return null;
            try
            {
                IntPtr ptr = API_GetRecordPossibility(graphID.UnsafeID);
                if (ptr == IntPtr.Zero)
                    return null;
                string s = DirectEngineAPIConvert.MyPtrToString(ptr);
                FreeString(ptr);
                return s;
            }
            catch (Exception) { }
            return null;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_GetRecordState", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr API_GetRecordState(int graphID, int recordID);
        /// <summary>
        /// Same read-then-free order, but with no availability gate or exception guard.
        /// </summary>
        public override string EnAPI_Record_GetState(GraphID graphID, int recordID)
        {
            IntPtr ptr = API_GetRecordState(graphID.UnsafeID, recordID);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Record_SetClipParameters", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Record_SetClipParameters(int recordID, string fname, long endTume, int finishAction);
        /// <summary>
        /// DateTime.MinValue is sent as 0, and any other end time as a UTC FILETIME value. The
        /// recording id comes from RecordProcessID.GetID().
        /// </summary>
        public override bool EnAPI_Record_SetClipParameters(RecordProcessID id, string fname, DateTime endTime, int finishaction)
        {
            return Record_SetClipParameters(id.GetID(), fname, (endTime == DateTime.MinValue) ? 0 : endTime.ToFileTimeUtc(), finishaction);
        }



        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_GetModulesList", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Devices_GetModulesList(int listType);

        /// <summary>
        /// Returns null when the engine is not possible, when the pointer is zero, or on exception.
        /// Otherwise it returns the module list for the given type as text.
        /// </summary>
        public override string EnAPI_Devices_GetList(EModuleListType listtype)
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return null;
            try
            {
                IntPtr ptr = Devices_GetModulesList((int)listtype);
                if (ptr == IntPtr.Zero)
                    return null;
                string s = DirectEngineAPIConvert.MyPtrToString(ptr);
                FreeString(ptr);
                return s;
            }
            catch (Exception) { }
            return null;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_EnableModules", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Devices_EnableModules(int listType, string devices);
        /// <summary>
        /// Sends the fixed list type 1, the constant named startdevices, to the same native call
        /// that Module_Set uses with an EModuleListType value.
        /// </summary>
        public override bool EnAPI_Devices_StartDevices(string devices)
        {
            const int startdevices = 1;
            return Devices_EnableModules(startdevices, devices);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ShowModuleDialog", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Devices_DeviceShowDialog(IntPtr wndOr0, int listtype, string devIDs, int graphID);
        /// <summary>
        /// Sends list type 0, the device id formatted as decimal text, and the id of
        /// GraphID.Current().
        /// </summary>
        public override bool EnAPI_Devices_ShowDialog(IntPtr wndOr0, DeviceID devID)
        {
            const int showDialogModule = 0;
            return Devices_DeviceShowDialog(wndOr0, showDialogModule, devID.All.ToString(), GraphID.Current().UnsafeID);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Device_GetMisInfo", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Devices_GetMisInfo(long devID);
        /// <summary>
        /// Copies and releases the returned text; unlike most readers, it does not check for a zero
        /// pointer first.
        /// </summary>
        public override string EnAPI_Devices_GetMisInfo(DeviceID devID)
        {
            IntPtr ptr = Devices_GetMisInfo(devID.All);
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int CPAPI_Device_StaticCheckAttributes(uint devID, int attr);
        /// <summary>
        /// Sends the attribute as an int and returns the native int unchanged.
        /// </summary>
        public override int EnApi_Device_StaticCheckAttributes(DeviceID dev, DeviceInfo.EAttributes attr)
        {
            return CPAPI_Device_StaticCheckAttributes(dev.All, (int)attr);
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Device_Diseq_DoCommand(uint devID, int cmd, int param);
        /// <summary>
        /// Forwards the positioner command as an int, along with its parameter.
        /// </summary>
        public override bool EnApi_Device_Diseq_DoCommand(BaseTypes.DeviceID devid, EDiseq12PositionerCmd cmd, int param)
        {
            return CPAPI_Device_Diseq_DoCommand(devid.All, (int)cmd, param);
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Device_PlaytimeParser_PatParserScanNewChannels(uint devID, string list);
        /// <summary>
        /// Flattens the dictionary into alternating key and value numbers separated by commas, in
        /// the dictionary's enumeration order. For example, {100:1, 200:2} becomes "100,1,200,2",
        /// and an empty dictionary sends "". A null dictionary throws on list.Keys.
        /// </summary>
        public override bool EnApi_Device_PlaytimeParser_PatParserScanNewChannels(BaseTypes.DeviceID devid, Dictionary<int, int> list)
        {
            StringBuilder strb = new StringBuilder();
            foreach (int key in list.Keys)
            {
                if (strb.Length > 0) strb.Append(',');
                strb.AppendFormat("{0},{1}", key, list[key]);
            }
            return CPAPI_Device_PlaytimeParser_PatParserScanNewChannels(devid.All, strb.ToString());
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SendWmMessage", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr En_SendWmMessage(int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Passes the message and both parameters through unchanged and returns the native result.
        /// </summary>
        public override IntPtr EnAPI_SendWmMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            return En_SendWmMessage(msg, wParam, lParam);
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern void CPAPI_SetVolume(int v);

        /// <summary>
        /// PluginMenuItem.m_ShowWindowCounter is raised for as long as the native dialog call is
        /// running and lowered after it returns.
        /// </summary>
        public override bool Module_ShowDialog(IntPtr wndOr0, EModuleListType type, string id, GraphID graphID)
        {
            PluginMenuItem.m_ShowWindowCounter++;
            bool ret = Devices_DeviceShowDialog(wndOr0, (int)type, id, graphID.UnsafeID);
            PluginMenuItem.m_ShowWindowCounter--;
            return ret;
        }
        /// <summary>
        /// The id string goes to the native module call unchanged, with the list type as an int.
        /// </summary>
        public override bool Module_Set(EModuleListType type, string id)
        {
            return Devices_EnableModules((int)type, id);
        }
        /// <summary>
        /// Each item becomes "ID=1||" when enabled or "ID=0||" when disabled, so every entry,
        /// including the last, ends with "||". For example, A enabled and B disabled give
        /// "A=1||B=0||". A null list sends "".
        /// </summary>
        public override bool Module_Set(EModuleListType type, List<ModuleInfo> list)
        {
            StringBuilder strb = new StringBuilder();
            if (list != null)
            {
                foreach (var item in list)
                {
                    strb.AppendFormat("{0}={1}||", item.ID, item.bEnabled ? 1 : 0);
                }
            }
            return Devices_EnableModules((int)type, strb.ToString());
        }



        /// <summary>
        /// Calls the library only when the engine is possible and swallows exceptions, so volume
        /// changes are silently dropped if the library is unusable.
        /// </summary>
        public override void EnAPI_SetVolume_loc(int v)
        {
            try
            {
                if (CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                    CPAPI_SetVolume(v);
            }
            catch { }
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ThMediaProperties", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr ThMediaProperties(int graphID);
        /// <summary>
        /// Uses the usual read-then-free order, with the graph's unsafe id.
        /// </summary>
        public override string EnAPI_ThMediaProperties(BaseEngine.GraphID graphID)
        {
            IntPtr ptr = ThMediaProperties(graphID.UnsafeID);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ApSetSettings", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void AP_SetSettings(bool enabled, bool equalizerEnabled, int agcPeriudMS, bool agcFirstPeriud);
        /// <summary>
        /// All four audio processing settings go through in one call, unchanged.
        /// </summary>
        public override void EnAPI_AP_SetSettings(bool enabled, bool equalizerEnabled, int agcPeriudMS, bool agcFirstPeriud)
        {
            AP_SetSettings(enabled, equalizerEnabled, agcPeriudMS, agcFirstPeriud);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ApEqualizerSetBands", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool AP_Equalizer_SetBands(int master, int b0, int b1, int b2, int b3, int b4, int b5, int b6, int b7, int b8, int b9);
        /// <summary>
        /// Sends the master level followed by bands b0 to b9, in that fixed order of eleven ints.
        /// </summary>
        public override bool EnAPI_AP_Equalizer_SetBands(int master, int b0, int b1, int b2, int b3, int b4, int b5, int b6
            , int b7, int b8, int b9)
        {
            return AP_Equalizer_SetBands(master, b0, b1, b2, b3, b4, b5, b6, b7, b8, b9);
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ApIsPressent", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int AP_IsPressent();
        /// <summary>
        /// An exception returns NotAvailable, so a missing library reads the same as absent audio
        /// processing. Otherwise the native int is cast straight to EAPState.
        /// </summary>
        public override IEnginePlatformApi.EAPState EnAPI_AP_IsPressent()
        {
            try
            {
                return (IEnginePlatformApi.EAPState)AP_IsPressent();
            }
            catch { }
            return IEnginePlatformApi.EAPState.NotAvailable;
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ApSpecterEnable", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern bool AP_Specter_Enable(bool en);
        /// <summary>
        /// Returns false without calling the library when the engine is not possible, and also
        /// returns false on exception.
        /// </summary>
        public override bool EnAPI_AP_Specter_Enable(bool en)
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return false;
            try
            {
                return AP_Specter_Enable(en);
            }
            catch { }
            return false;
        }


        /// <summary>
        /// count and max are forwarded unchanged, and the spectrum text is read and freed in the
        /// usual order.
        /// </summary>
        public override string EnAPI_AP_Specter_GetValues(int count, int max)
        {
            IntPtr ptr = CPAPI_ApSpecterGetValues(count, max);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_ApSpecterGetValues(int count, int max);



        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SetSettings", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool API_SetSettings(string rec, string av, string dvb, string ts, string other, string lng);

        /// <summary>
        /// Six settings groups are passed as separate strings and the native bool is returned.
        /// </summary>
        public override bool EnAPI_SetSettings(string rec, string av, string dvb, string ts, string other, string lng)
        {
            return API_SetSettings(rec, av, dvb, ts, other, lng);
        }
        /// <summary>
        /// Turns on early logging if it is not on yet, then asks the owner to preinit if it needs
        /// to, using the stored path and mode. Owner must be set.
        /// </summary>
        public void PreinitAndEnableLogsBeforeUseNotStartedEngine()
        {
            FirstEnableLogs(_LogPath, _LogMode);
            DirectEngineApiBackApi.Owner.PreinitIfNeed(_LogPath, _LogMode);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_SetCodecs", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void API_SetCodecs(int posibility, string codecs, bool bRemuxForOpenMAX, bool bSavePictureFromPreviousChannel);
        /// <summary>
        /// Preinit and logging run before the codec call, so the call reaches an engine that has at
        /// least been preinitialised even if it was never started.
        /// </summary>
        public override void EnAPI_SetCodecs(int posibility, string codecs, bool bRemuxForOpenMAX, bool bSavePictureFromPreviousChannel)
        {
            PreinitAndEnableLogsBeforeUseNotStartedEngine();
            API_SetCodecs(posibility, codecs, bRemuxForOpenMAX, bSavePictureFromPreviousChannel);
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_EnumCodecs", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr API_EnumCodecs(string type);
        /// <summary>
        /// Preinit runs before the enumeration for the same reason as in EnAPI_SetCodecs, and the
        /// result text is then read and freed.
        /// </summary>
        public override string EnAPI_EnumCodecs(string type)
        {
            PreinitAndEnableLogsBeforeUseNotStartedEngine();
            IntPtr ptr = API_EnumCodecs(type);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Video_GetRenderSupportedCaps", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern int Video_GetRenderSupportedCaps(string renderIDor0);
        /// <summary>
        /// The native int is cast straight to the EVideoRenderCaps flags.
        /// </summary>
        public override EVideoRenderCaps EnAPI_Video_GetRenderSupportedCaps(string renderIDor0)
        {
            return (EVideoRenderCaps)Video_GetRenderSupportedCaps(renderIDor0);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Video_SetParam", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern void Video_SetParam(int graphID, int paramID, int value);
        /// <summary>
        /// The parameter id goes as an int together with the graph's unsafe id.
        /// </summary>
        public override void EnAPI_Video_SetParam(BaseEngine.GraphID graphid, EVideoParamID paramID, int value)
        {
            Video_SetParam(graphid.UnsafeID, (int)paramID, value);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Video_GetParam", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        internal static extern int Video_GetParam(int graphID, int paramID);
        /// <summary>
        /// Returns the native int unchanged for the given parameter id.
        /// </summary>
        public override int EnAPI_Video_GetParam(BaseEngine.GraphID graphid, EVideoParamID paramID)
        {
            return Video_GetParam(graphid.UnsafeID, (int)paramID);
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_ShowCodecProperties(IntPtr wndOrNull, bool graph, string caption, string id);
        /// <summary>
        /// The caller's handle is replaced with zero before the call, so the native dialog always
        /// gets a null window handle.
        /// </summary>
        public override bool EnAPI_ShowCodecProperties(IntPtr wndHandleOrNull, bool graph, string caption, string id)
        {
            wndHandleOrNull = IntPtr.Zero;
            return CPAPI_ShowCodecProperties(wndHandleOrNull, graph, caption, id);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_GetEngineCodecsCaps", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int GetEngineCodecsCaps();
        /// <summary>
        /// Returns zero flags when the engine is not possible or the call throws.
        /// </summary>
        public override EEngineCodecsCaps EnAPI_GetEngineCodecsCaps()
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return (EEngineCodecsCaps)0;
            try
            {
                return (EEngineCodecsCaps)GetEngineCodecsCaps();
            }
            catch { }
            return (EEngineCodecsCaps)0;
        }



        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_Select", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        public static extern bool Graph_Select(int graphID);
        /// <summary>
        /// Returns false when the engine is not possible or the import throws.
        /// </summary>
        public override bool EnAPI_Graph_Select(GraphID graphID)
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return false;
            try
            {
                return Graph_Select(graphID.UnsafeID);
            }
            catch { }
            return false;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        public static extern bool CPAPI_Graph_Close(int graphID);
        /// <summary>
        /// Same gate and guard as EnAPI_Graph_Select, and false in both failure cases.
        /// </summary>
        public override bool EnAPI_Graph_Close(GraphID graphID)
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return false;
            try
            {
                return CPAPI_Graph_Close(graphID.UnsafeID);
            }
            catch { }
            return false;
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_GraphsGetList();
        /// <summary>
        /// Returns the engine's graph list text, or null for a zero pointer.
        /// </summary>
        public override string EnAPI_GraphsGetList()
        {
            IntPtr ptr = CPAPI_GraphsGetList();
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_SetObject", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void Graph_SetObject(int graphid, int objecttype, IntPtr v);
        /// <summary>
        /// The object type goes as an int and the pointer goes through unchanged.
        /// </summary>
        public override void EnAPI_Graph_SetObject(BaseEngine.GraphID graphid, EObjectType objectType, IntPtr v)
        {
            Graph_SetObject(graphid.UnsafeID, (int)objectType, v);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_Graph_GetObject", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Graph_GetObject(int graphid, int objecttype);
        /// <summary>
        /// Returns IntPtr.Zero when the engine is not possible or the call throws.
        /// </summary>
        public override IntPtr EnAPI_Graph_GetObject(BaseEngine.GraphID graphid, EObjectType objectType)
        {
            if (!CPC.Customization.GlobalCPC.IsProgDVBEnginePossible)
                return IntPtr.Zero;
            try
            {
                return Graph_GetObject(graphid.UnsafeID, (int)objectType);
            }
            catch { }
            return IntPtr.Zero;
        }


        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ScannerCreate", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Scanner_Create(string providerParams, int SearchMode);
        /// <summary>
        /// The scanner mode goes as an int together with the provider parameters.
        /// </summary>
        public override bool EnAPI_Scanner_Create(string providerParams, BaseEngine.EScannerMode searchMode)
        {
            return Scanner_Create(providerParams, (int)searchMode);
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ScannerDestroy", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern void Scanner_Destroy();
        /// <summary>
        /// Exceptions are swallowed, so destroying with no library present is a no-op.
        /// </summary>
        public override void EnAPI_Scanner_Destroy()
        {
            try
            {
                Scanner_Destroy();
            }
            catch { }
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_ScannerScanTransponder(string url, string chName, string groupName, int freq, int symbolrate, bool isVertPol, long dvbpack_uint32_t, long s2pack_uint32_t);
        /// <summary>
        /// The transponder fields are passed one by one. The two packed modulation values go
        /// through their Value properties as longs.
        /// </summary>
        public override bool EnAPI_Scanner_ScanTransponder(TransponderInfo tr)
        {
            return CPAPI_ScannerScanTransponder(tr.m_Url, tr.m_ChName, tr.m_GroupName, tr.m_Frequency, tr.m_SymbolRate, tr.m_IsVertPol, tr.m_DvbModulationPack.Value, tr.m_S2Ext.Value);
        }

        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_ScannerGetChannels(int fromIndex);

        /// <summary>
        /// Converted with MyPtrToStringUTF instead of MyPtrToString, and returned as is. A zero
        /// pointer returns null.
        /// </summary>
        public override string EnAPI_Scanner_GetChannels(int fromIndex)
        {
            IntPtr ptr = CPAPI_ScannerGetChannels(fromIndex);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToStringUTF(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_ScannerGetDeliverySystemInfo();
        /// <summary>
        /// Uses the same UTF conversion as EnAPI_Scanner_GetChannels.
        /// </summary>
        public override string EnAPI_Scanner_GetDeliverySystemInfo()
        {
            IntPtr ptr = CPAPI_ScannerGetDeliverySystemInfo();
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToStringUTF(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_ScannerAbort", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Scanner_DoAbort();
        /// <summary>
        /// Returns false if the import throws.
        /// </summary>
        public override bool EnAPI_Scanner_DoAbort()
        {
            try
            {
                return Scanner_DoAbort();
            }
            catch { }
            return false;
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_UpdateChannel", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Scanner_UpdateChannel(string oldChannel);
        /// <summary>
        /// Sends the old channel description and returns the engine's updated text, read and then
        /// freed.
        /// </summary>
        public override string EnAPI_Scanner_UpdateChannel(string oldChannel)
        {
            IntPtr ptr = Scanner_UpdateChannel(oldChannel);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_Scanner_BlindStep(string prov, string step);

        /// <summary>
        /// Forwards the provider and step parameters unchanged.
        /// </summary>
        public override bool EnAPI_Scanner_HardwareBlindSearch(string provParam, string stepParams)
        {
            return CPAPI_Scanner_BlindStep(provParam, stepParams);
        }

        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_TeletextSetSettings", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool Teletext_SetSettings(bool enableParser, int codepage);
        /// <summary>
        /// The parser switch and the code page go through unchanged.
        /// </summary>
        public override bool EnAPI_Teletext_SetSettings(bool enableParser, int codepage)
        {
            return Teletext_SetSettings(enableParser, codepage);
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_TeletextGetPage", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Teletext_GetPage(int page, int subpage);
        /// <summary>
        /// Decoded directly with Marshal.PtrToStringUni, which reads UTF-16 up to the first null
        /// character, and then freed.
        /// </summary>
        public override string EnAPI_Teletext_GetPage(int page, int subpage)
        {
            IntPtr ptr = Teletext_GetPage(page, subpage);
            if (ptr == IntPtr.Zero)
                return null;
            string s = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_TeletextGetPagesAccessMask", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Teletext_GetPagesAccessMask();
        /// <summary>
        /// Uses the usual read-then-free order for the page mask text.
        /// </summary>
        public override string EnAPI_Teletext_GetPagesAccessMask()
        {
            IntPtr ptr = Teletext_GetPagesAccessMask();
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_TeletextGetSubPagesAccessMask", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Teletext_GetSubPagesAccessMask(int pagenum);
        /// <summary>
        /// Same order, for the subpage mask of one page.
        /// </summary>
        public override string EnAPI_Teletext_GetSubPagesAccessMask(int pagenum)
        {
            IntPtr ptr = Teletext_GetSubPagesAccessMask(pagenum);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }
        [DllImport(ENGINE_DLL, EntryPoint = "CPAPI_TeletextGetState", CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr Teletext_GetState(long numberofupdate);
        /// <summary>
        /// The update counter goes as a long, and the state text is read and then freed.
        /// </summary>
        public override string EnAPI_Teletext_GetState(long numberofupdate)
        {
            IntPtr ptr = Teletext_GetState(numberofupdate);
            if (ptr == IntPtr.Zero)
                return null;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_CIMenuCommand(int cmd, int slot, int answer_imenu, string answer_string);
        /// <summary>
        /// The menu command goes as an int, with the slot, the menu answer and the answer text.
        /// </summary>
        public override bool EnAPI_CIMenuCommand(IEnginePlatformApi.ECIMenuCmd cmd, int slot, int answer_imenu, string answer_string)
        {
            return CPAPI_CIMenuCommand((int)cmd, slot, answer_imenu, answer_string);
        }


        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern bool CPAPI_MosaicRequest(int width, int height, int ChannelsCount, string channels);

        /// <summary>
        /// Forwards the mosaic size, the channel count and the channel string unchanged.
        /// </summary>
        public override bool EnApi_MosaicRequest(int width, int height, int ChannelsCount, string channels)
        {
            return CPAPI_MosaicRequest(width, height, ChannelsCount, channels);
        }



        /// <summary>
        /// This base version makes no native call and always returns -1. It is virtual so derived
        /// classes can supply their own behaviour.
        /// </summary>
        public virtual int Reg_Set(IEnginePlatformApi.ECPDialogs dialogID, string data)
        {
            return -1;
        }

        /// <summary>
        /// Returns null for a zero pointer or on any exception. Otherwise it returns the dialog
        /// text for the given device.
        /// </summary>
        public override string Dialogs_Get(IEnginePlatformApi.ECPDialogs dialogID, DeviceID devID)
        {
            try
            {
                IntPtr ptr = CPAPI_Dialogs_Get((int)dialogID, devID.All);
                if (ptr == IntPtr.Zero)
                    return null;
                string s = DirectEngineAPIConvert.MyPtrToString(ptr);
                FreeString(ptr);
                return s;
            }
            catch { }
            return null;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_Dialogs_Get(int dialogID, uint devID);





        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern int CPAPI_Dialogs_Set(int dialogID, uint devID, string data);
        /// <summary>
        /// Returns EDialogResult.failed if the import throws. Otherwise the native int is cast
        /// straight to EDialogResult.
        /// </summary>
        public override IEnginePlatformApi.EDialogResult Dialogs_Set(IEnginePlatformApi.ECPDialogs dialogID, DeviceID devID, string data)
        {
            try
            {
                return (IEnginePlatformApi.EDialogResult)CPAPI_Dialogs_Set((int)dialogID, devID.All, data);
            }
            catch { }
            return IEnginePlatformApi.EDialogResult.failed;
        }
        [DllImport(ENGINE_DLL, CharSet = API_CharSet, CallingConvention = CALL_Convention)]
        private static extern IntPtr CPAPI_ReadChannelsFromFile(string fname);
        /// <summary>
        /// Returns string.Empty instead of null when the pointer is zero, so callers can parse the
        /// result without a null check.
        /// </summary>
        public override string RawReadChannelsFromFile(string fname)
        {
            IntPtr ptr = CPAPI_ReadChannelsFromFile(fname);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            string s = DirectEngineAPIConvert.MyPtrToString(ptr);
            FreeString(ptr);
            return s;
        }



        /// <summary>
        /// Сохраняет текст в UTF8 (переопределять для Win32 или Win16 если потребуется)
        /// </summary>
        public override void CPP_SaveText(string fname, string text, bool isAppnedOrNew)
        {
            // true appends and false overwrites, both as UTF-8. File.WriteAllText with
            // Encoding.UTF8 writes a byte order mark at the start of the new file.
            try
            {
                if (isAppnedOrNew)
                    System.IO.File.AppendAllText(fname, text, System.Text.Encoding.UTF8);
                else
                    System.IO.File.WriteAllText(fname, text, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                // Any error is printed to the console and not rethrown, so callers cannot detect a
                // failed save.
                System.Console.WriteLine("Error! SaveText crash! " + e.ToString());
            }

        }

        #endregion


        /// <summary>
        /// Always returns an empty string in this class.
        /// </summary>
        public override string CPP_GetMAC()
        {
            return "";
        }

    }
}
