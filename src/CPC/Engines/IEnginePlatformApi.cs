/*
 * Abstract boundary to the native playback engine. A platform wrapper subclasses it, and the
 * EnginePlatformApiCPCImp constructor publishes that instance in g_EnginePlatformApi, where graph,
 * engine and test code call it statically. Most data crosses as strings, such as channels written
 * by Channel0.ToEngineString. Callers set up logging with EnAPI_EnableLog and then preinit with
 * EnAPI_Preinit before other calls. Results come back as strings to parse, as GraphID values
 * checked with IsGood, or as success flags.
 */
using System;
using System.Collections.Generic;
using BaseEngine;
using BaseTypes;

namespace CPC.Engines.ProgEngine
{
    public abstract class IEnginePlatformApi
    {
        /// <summary>
        /// Null until an EnginePlatformApiCPCImp is constructed; a later construction replaces the
        /// instance for every static caller.
        /// </summary>
        public static IEnginePlatformApi g_EnginePlatformApi;

        public enum EStateMode
        {
            Tuner,
            EngineAndDevicesCriticalMessages
        }

        public enum EAPState
        {
            NotAvailable,
            NotExist,
            Exist
        }

        public enum EDialogResult
        {
            failed
        }

        public enum ECIMenuCmd
        {
        }

        public enum ECPDialogs
        {
        }

        public abstract bool IsPossible();
        /// <summary>
        /// PreinitIfNeed calls this first, passing its ELogMode as an int, so logging is on before
        /// preinit runs.
        /// </summary>
        public abstract void EnAPI_EnableLog(string logPath, int loglevel);
        /// <summary>
        /// PreinitIfNeed passes true for service mode, the customization mode mask as customMode,
        /// an empty customParams and false for every other flag. Its result becomes the preinited
        /// flag, so a false result leads to another attempt on the next call.
        /// </summary>
        public abstract bool EnAPI_Preinit(bool bNoGraphMode, string configPath, bool bRestartApplication, bool bEnableCrashReport, bool bServiceMode, int customMode, string customParams, bool isProgDVB, bool asyncThreadMode);
        public abstract bool EnAPI_Start(bool notBeforeSetChannel);
        public abstract bool EnAPI_UnregistrationBackApi();
        public abstract void EnAPI_UiCommandResult(int cmd, string s);
        /// <summary>
        /// Read right after a preinit attempt and handed back to the caller as the card name.
        /// </summary>
        public abstract string GetAboutEngineInfo();
        public abstract void EnAPI_Stop();
        public abstract void EnAPI_Engine_OnAppState(EApplicationState state);
        public abstract void EnAPI_UIThreadCall();
        public abstract IntPtr EnAPI_Graph_SetSurfaceOrParentWnd(GraphID id, BaseEngine.VideoSurface.VideoSurfaceWrapper v, string debugStr);
        public abstract void EnAPI_Graph_Video_MoveWindow(GraphID id, int x, int y, int w, int h, bool needToForeground);
        public abstract void EnAPI_SetDisplaySize(int w, int h);
        /// <summary>
        /// ProgDvbEngine passes the channel's engine string, the providers joined by '|', empty
        /// extFields, 0 or a FILETIME value for the start time, and 0 for forcePlaybackMode. It
        /// also passes a fresh operation number that the player receives too. A returned ID that
        /// fails IsGood means no graph was set up.
        /// </summary>
        public abstract GraphID EnAPI_SetChannel(GraphID graphID, string chParams, string provParams, string extFields, long utcStartTime, ESetChildChannelMode setmode, int forcePlaybackMode, int IDOfSetChannelOperation, out bool isChannelChanged);
        public abstract bool EnAPI_PlaybackFile(string fname, bool isTest, TimeSpan startTime, TimeSpan chapterStart, TimeSpan chapterDuration);
        public abstract TimeSpan EnAPI_SetTransponder(string trInfo, string provParams, string EpgChannel);
        public abstract bool EnAPI_SetSubtitles(bool en, int pid, bool isTeletext);
        public abstract bool EnAPI_SetAudioPid(GraphID graphID, int type, int pid);
        /// <summary>
        /// The tests compare this result with Channel0.ToEngineString output, so the channel comes
        /// back in that same text form.
        /// </summary>
        public abstract string EnAPI_Graph_GetChannel(GraphID graphID);
        public abstract string EnAPI_Graph_GetSubChannels(int graphID);
        public abstract void EnAPI_StopChannel(GraphID graphID);
        public abstract Graph.EPauseResult EnAPI_Graph_Pause(GraphID graphID);
        public abstract bool EnAPI_Graph_IsPaused(GraphID graphID);
        public abstract string EnAPI_Graph_CreateScreenShot(GraphID graphID, string fname);
        public abstract IntPtr EnAPI_Graph_GetTimeshiftIconUtc(DateTime st);
        public abstract void EnAPI_Graph_UpdatePmtAgain(GraphID graphID);
        public abstract bool EnAPI_Graph_SetECMPid(GraphID graphID, int pid);
        public abstract bool EnAPI_SetSyncRecordMode(bool en);
        public abstract string EnAPI_GetMemoryReport();
        public abstract string EnAPI_ThGetAllState(ref string criticalMessage);
        public abstract GraphPlaybackInfo EnAPI_ThGetAllState2(ref string criticalMessage);
        public abstract TimeShiftStatus GetTimeShiftState();
        public abstract string GetErrorMessageText();
        public abstract string EnAPI_ThGetState(uint graphIDOrDeviceID, EStateMode sm);
        public abstract void EnAPI_SetNetworkConnectionStatusFromUI(DeviceID devID, ENetworkConnectionStatus status);
        public abstract bool EnAPI_Graph_ChangePosition(GraphID graphID, int seconds, bool isOffset, int generation);
        public abstract void EnAPI_MediaPlayerPlusPlayState(int bufferingOrMinusForPlay);
        /// <summary>
        /// ProgDvbGraph.StartRecord reads null as failure and otherwise expects
        /// "recordID;fileName". It passes -1 for durationSecondsOrMinus when no clip length was
        /// given, and false for useUiReceiver.
        /// </summary>
        public abstract string EnAPI_Record_ThStart(GraphID graphID, string filename, bool isManual, int durationSecondsOrMinus, int finishAction, bool useUiReceiver);
        public abstract void EnAPI_Record_ThStop(GraphID graphID, int recordID);
        public abstract string EnAPI_Record_GetPossibility(GraphID graphID);
        public abstract string EnAPI_Record_GetState(GraphID graphID, int recordID);
        public abstract bool EnAPI_Record_SetClipParameters(RecordProcessID id, string fname, DateTime endTime, int finishaction);
        public abstract string EnAPI_Devices_GetList(EModuleListType listtype);
        public abstract bool EnAPI_Devices_StartDevices(string devices);
        public abstract bool EnAPI_Devices_ShowDialog(IntPtr wndOr0, DeviceID devID);
        public abstract string EnAPI_Devices_GetMisInfo(DeviceID devID);
        public abstract int EnApi_Device_StaticCheckAttributes(DeviceID dev, DeviceInfo.EAttributes attr);
        public abstract bool EnApi_Device_Diseq_DoCommand(DeviceID devid, EDiseq12PositionerCmd cmd, int param);
        public abstract bool EnApi_Device_PlaytimeParser_PatParserScanNewChannels(DeviceID devid, Dictionary<int, int> list);
        public abstract IntPtr EnAPI_SendWmMessage(int msg, IntPtr wParam, IntPtr lParam);
        public abstract bool Module_ShowDialog(IntPtr wndOr0, EModuleListType type, string id, GraphID graphID);
        public abstract bool Module_Set(EModuleListType type, string id);
        public abstract bool Module_Set(EModuleListType type, List<ModuleInfo> list);
        public abstract void EnAPI_SetVolume_loc(int v);
        public abstract string EnAPI_ThMediaProperties(GraphID graphID);
        public abstract void EnAPI_AP_SetSettings(bool enabled, bool equalizerEnabled, int agcPeriudMS, bool agcFirstPeriud);
        public abstract bool EnAPI_AP_Equalizer_SetBands(int master, int b0, int b1, int b2, int b3, int b4, int b5, int b6, int b7, int b8, int b9);
        public abstract EAPState EnAPI_AP_IsPressent();
        public abstract bool EnAPI_AP_Specter_Enable(bool en);
        public abstract string EnAPI_AP_Specter_GetValues(int count, int max);
        public abstract bool EnAPI_SetSettings(string rec, string av, string dvb, string ts, string other, string lng);
        public abstract void EnAPI_SetCodecs(int posibility, string codecs, bool bRemuxForOpenMAX, bool bSavePictureFromPreviousChannel);
        public abstract string EnAPI_EnumCodecs(string type);
        public abstract EVideoRenderCaps EnAPI_Video_GetRenderSupportedCaps(string renderIDor0);
        public abstract void EnAPI_Video_SetParam(GraphID graphid, EVideoParamID paramID, int value);
        public abstract int EnAPI_Video_GetParam(GraphID graphid, EVideoParamID paramID);
        public abstract bool EnAPI_ShowCodecProperties(IntPtr wndHandleOrNull, bool graph, string caption, string id);
        public abstract EEngineCodecsCaps EnAPI_GetEngineCodecsCaps();
        public abstract bool EnAPI_Graph_Select(GraphID graphID);
        /// <summary>
        /// ProgDvbGraph.Close calls this before it tells its player and before it removes the graph
        /// from Main.g_Graphs.
        /// </summary>
        public abstract bool EnAPI_Graph_Close(GraphID graphID);
        public abstract string EnAPI_GraphsGetList();
        public abstract void EnAPI_Graph_SetObject(GraphID graphid, EObjectType objectType, IntPtr v);
        public abstract IntPtr EnAPI_Graph_GetObject(GraphID graphid, EObjectType objectType);
        public abstract bool EnAPI_Scanner_Create(string providerParams, EScannerMode searchMode);
        public abstract void EnAPI_Scanner_Destroy();
        public abstract bool EnAPI_Scanner_ScanTransponder(TransponderInfo tr);
        public abstract string EnAPI_Scanner_GetChannels(int fromIndex);
        public abstract string EnAPI_Scanner_GetDeliverySystemInfo();
        public abstract bool EnAPI_Scanner_DoAbort();
        public abstract string EnAPI_Scanner_UpdateChannel(string oldChannel);
        public abstract bool EnAPI_Scanner_HardwareBlindSearch(string provParam, string stepParams);
        public abstract bool EnAPI_Teletext_SetSettings(bool enableParser, int codepage);
        public abstract string EnAPI_Teletext_GetPage(int page, int subpage);
        public abstract string EnAPI_Teletext_GetPagesAccessMask();
        public abstract string EnAPI_Teletext_GetSubPagesAccessMask(int pagenum);
        public abstract string EnAPI_Teletext_GetState(long numberofupdate);
        public abstract bool EnAPI_CIMenuCommand(ECIMenuCmd cmd, int slot, int answer_imenu, string answer_string);
        public abstract bool EnApi_MosaicRequest(int width, int height, int ChannelsCount, string channels);
        public abstract string Dialogs_Get(ECPDialogs dialogID, DeviceID devID);
        public abstract EDialogResult Dialogs_Set(ECPDialogs dialogID, DeviceID devID, string data);
        public abstract string RawReadChannelsFromFile(string fname);
        public abstract void CPP_SaveText(string fname, string text, bool isAppnedOrNew);
        public abstract string CPP_GetMAC();
    }
}
