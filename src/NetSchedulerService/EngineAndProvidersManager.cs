/*
 * Hosts the engine inside the Windows service. StartProgDvbEngine runs the platform preinit first
 * and then Start, which rebuilds the engine platform API, loads settings and localization, starts
 * the providers engine and the tuners, and subscribes to engine callbacks. StopProgDvbEngine
 * removes those callbacks and unloads the channel list and EPG. The RecordSessionsManager given at
 * start is kept in a static field so that engine record events can close finished sessions. When a
 * completed record leaves nothing recording, the scheduler's finish command can put the machine
 * into standby, hibernate or shutdown.
 */
using System;
using System.IO;
using System.Collections.Generic;

using NetSchedulerService;
using NoPCL;
using NoPCLImp;
using Tools;

using CommonApplicationData;

using BaseEngine;

using Providers;

using ProvidersEngine;

using CPC;
using CPC.Engines;
using CPC.Engines.ProgEngine;
using CPC.Engines.Settings;

using ProgDVBPlatformDependedCode;

namespace NetSchedulerService
{
    class EngineAndProvidersManager
    {

    #region static

        /// <summary>
        /// Set to the running instance by StartProgDvbEngine and reset to null by
        /// StopProgDvbEngine.
        /// </summary>
        static EngineAndProvidersManager g_EngineAndProvidersManager;

    #endregion
        /// <summary>
        /// Set by StartProgDvbEngine. FromEngine_Record_UpdateStatus uses it to drop the session of
        /// a stopped record. StopProgDvbEngine does not clear it.
        /// </summary>
        static RecordSessionsManager _RecordSessionsManager;

    #region public

        /// <summary>
        /// Becomes true only as the last step of Start. StopProgDvbEngine clears it, and OnTimer
        /// polls tuners only while it is true.
        /// </summary>
        bool _bIsStarted = false;
        
        public bool IsStarted
        {
            get
            {
                return _bIsStarted;
            }
        }

        /// <summary>
        /// Start runs only if preinit succeeds. A failed preinit returns false and leaves the
        /// manager not started. The log line shows managed memory in KB: shifting by 10 divides by
        /// 1024, so 5,242,880 bytes is logged as 5120.
        /// </summary>
        internal bool StartProgDvbEngine(RecordSessionsManager gm)
        {
            ServiceTools.Log("Starting Engine");
            g_EngineAndProvidersManager = this;
            _RecordSessionsManager = gm;

            if (!EnginePreinitialization())
                return false;

            bool bStarted = Start();
            if (bStarted)
            {
                ServiceTools.Log(String.Format("Started. {0} Kb net", GC.GetTotalMemory(false) >> 10));
            }
            return bStarted;
        }

        internal bool StopProgDvbEngine()
        {
            // A second call, or a call after a failed start, returns true at once and skips the
            // teardown.
            if (_bIsStarted == false)
                return true;
            ServiceTools.Log("StopProgDvbEngine");

            // The flag is cleared before the teardown, so OnTimer stops polling even if a teardown
            // step throws.
            _bIsStarted = false;

            // Any exception is logged and the remaining steps after it are skipped, but the method
            // still returns true.
            try
            {
                StaticEngine.Stop();
                ProvidersEngineInterface.Done();

                // These remove the same handlers that Start adds. They act on the platform API
                // instance that Start created.
                EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi._BackApi.UpdateDynamicUrl_RemoveEvent(OnUpdateDynamicUrlProc);
                EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi._BackApi.RequestDownloadClipInPlaceOfRecord_RemoveEvent(OnRequestDownloadClipInPlaceOfRecord);

                CPC.Engines.StaticEngineEvents.UpdateRecordState -= new CPC.Engines.StaticEngineEvents.OnUpdateRecordStateHandler(FromEngine_Record_UpdateStatus);

                ChList.ChannelList._m.Unload();
                EPG.EpgInstance.MainStorage.Unload();

                g_EngineAndProvidersManager = null;

                NetServiceSync.Clear();
                GC.Collect();
            }
            catch (Exception exc)
            {
                ServiceTools.Log("Stop engine crash:  " + exc.ToString());
            }

            ServiceTools.Log(String.Format("Stoped. {0} Kb net", GC.GetTotalMemory(false) >> 10));
            return true;
        }


        /// <summary>
        /// While started, each call queries tuner state for DeviceID.Empty and discards the result.
        /// </summary>
        internal void OnTimer()
        {
            if (_bIsStarted)
            {
                StaticDevice.GetTunerState(BaseTypes.DeviceID.Empty);
            }
        }

       #endregion

    #region private
        /// <summary>
        /// The common INI file and the OS-specific INI file below both sit in the service's
        /// application data folder.
        /// </summary>
        private static string GetConfigCommonName()
        {
            return Path.Combine(ServiceTools.GetApplicationDataPath(), "ProgTV.ini");
        }
        private static string GetConfigOsName()
        {
            return Path.Combine(ServiceTools.GetApplicationDataPath(), "ProgTV.win.ini");
        }

        /// <summary>
        /// Turns on engine logging only if a platform API already exists. It then initializes
        /// CpcApi2 with a UI-less owner and loads engine options from the OS and common INI files.
        /// </summary>
        public static void PreinitCPC()
        {
            if (EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi != null)
            {
                EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi.OsWrapper.EnAPI_EnableLog(ServiceTools.GetLogsDirectoryPathAndRemeveOld(""), ServiceTools.IsLogsEnabled() ? 1 : 0);
            }
            CpcApi2.Init(new CDCPCOwner());

            CpcEnginesOptions.LoadSettingsIfFirstTime(new NetIniFile(new PclFileImp(GetConfigOsName()), false), new NetIniFile(new PclFileImp(GetConfigCommonName()), false));
        }

        /// <summary>
        /// The owner handed to CpcApi2.Init. It reports that the channel list is not in
        /// all-channels state, writing a console line, and ignores provider scan requests.
        /// </summary>
        class CDCPCOwner : CPC.CpcApi2.ICpcOwnerApi
        {
            public bool GetChannelListStateIsAllChannels()
            {
                Console.WriteLine("GetUIChListStateIsAllChannels not impl!");
                return false;
            }

            public void DoScanProviders(List<Provider> providers)
            {
            }

        }

        /// <summary>
        /// Sets the engine mode mask to DirectShow plus ASIO and creates the platform API over a
        /// DirectEngineAPI. The log path is an empty string when no logs folder is found. FFmpeg is
        /// preloaded from the application folder before PreinitIfNeed runs. The returned result
        /// decides whether Start runs at all.
        /// </summary>
        bool EnginePreinitialization()
        {
            Win32PlatformDependedCode.Win32PlatformDependedCodeManager.PreInit();

            ServiceTools.Log("EnginePreinitialization");
            {
                CPC.Customization.CpcEnginesCustomManager.EngineModeMask = CPC.Customization.EEngineCustomMode.DirectShow | CPC.Customization.EEngineCustomMode.enableASIO;
                EngineInitParams engParams = new EngineInitParams();
                engParams.configPath = ServiceTools.GetApplicationDataPath();

                DirectEngineApiBackApiOwner back = new DirectEngineApiBackApiOwner();

            	PclFolder root = Tools.MyFolders.GetLogsPath();
                // Start replaces this instance with a new one, so the preinit result refers to
                // this first instance.
                EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi = new EnginePlatformApiCPCImp(
                    new EngineWrapper.ProgEngine.DirectEngineAPI(back, root==null ? "" : root.GetPath(), CpcEnginesOptions.LogEnabled)
                );


                CommonWin32.WinApiWrapper.PreloadFFmpeg(MyFolders.GetApplicationPath().GetPath());

                string cardName = "";
                bool bPreintRes = EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi.PreinitIfNeed(engParams
                    , ServiceTools.GetLogsDirectoryPathAndRemeveOld(""), ServiceTools.IsLogsEnabled() ? ELogMode.WriteLog : ELogMode.doNotWriteLog, ref cardName);

                ServiceTools.Log("EnginePreinitialization result=" + bPreintRes.ToString());
                return bPreintRes;
            }
        }
        /// <summary>
        /// В сервисе нельзя подписаться на Microsoft.Win32.SystemEvents.PowerModeChanged(слушатель не воркает). Только запускаемся вручную.
        /// Запуск паралельно с окном.
        /// </summary>
        /// <returns></returns>
        bool Start()
        {
            ServiceTools.Log("Starting");

            {
                // Win codecs mode is switched on before the engine API is rebuilt below.
                CPC.Customization.GlobalCPC.IsWinCodecsMode = true;

                DirectEngineApiBackApiOwner back = new DirectEngineApiBackApiOwner();

            	PclFolder log = Tools.MyFolders.GetLogsPath();
				// Replaces the platform API created in EnginePreinitialization. The handlers added
				// later in Start, and removed in Stop, belong to this instance.
				CPC.Engines.ProgEngine.EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi = new CPC.Engines.ProgEngine.EnginePlatformApiCPCImp(
                    new EngineWrapper.ProgEngine.DirectEngineAPI(back, log==null ? "" : log.GetPath(), CpcEnginesOptions.LogEnabled));
                
                // Unlike PreinitCPC, the settings here come from the UI's OS and common INI
                // objects held by ServiceTools.
                CpcEnginesOptions.LoadSettingsIfFirstTime(ServiceTools.UI_OsIni, ServiceTools.UI_CommonIni);


				string strRegion = NetServiceLocalization.Win32GetLocalRegion();
                // Uses the English name of the parent of the current UI culture. For example, an
                // en-US culture gives "English".
                string strLang = System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.EnglishName;
                CPC.Loc.InitWithoutUIC(strRegion, strLang);

            }

            ServiceTools.Log("after start");

            // The providers engine and task manager start before devices and tuners. The handlers
            // are then attached, then provider startup settings are applied, and then the direct
            // playback engine is created and codecs applied.
            ProvidersEngine();

            TvSourcesManager._m.StartDevicesAndUpdateTuners2(null);

            EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi._BackApi.UpdateDynamicUrl_AddEvent(OnUpdateDynamicUrlProc);
            EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi._BackApi.RequestDownloadClipInPlaceOfRecord_AddEvent(OnRequestDownloadClipInPlaceOfRecord);

            CPC.Engines.StaticEngineEvents.UpdateRecordState += new CPC.Engines.StaticEngineEvents.OnUpdateRecordStateHandler(FromEngine_Record_UpdateStatus);

            TvSourcesManager._m.StartupInitSettingsAndUpdateProvidersIfNeed_FromStartApplication(new MyDialogOwner());
            ProvidersEngineInterface.AfterInitOfUI();

            CPC.Engines.Settings.EnginesSettings.Load2(ServiceTools.UI_OsIni, ServiceTools.UI_CommonIni, "");
            CPC.Engines.Main.CreatePlaybackWayEngineIfNeedHelper(CPC.Engines.EPlaybackEngineType.PlaybackDirect, false, false);
            CPC.Engines.Settings.ProgDvbEngineSettings.ApplySettingsAndCodecs();

            // Set only after every step above has returned. If an earlier step throws, the manager
            // stays not started and StopProgDvbEngine returns without teardown.
            _bIsStarted = true;

            ServiceTools.Log("Started");
            return true;
        }



        /// <summary>
        /// Builds the InitParameters: a channel list stored under the service's data folder, a
        /// dialog interface that shows no UI, and the log, data and root folders from ServiceTools.
        /// It initializes the providers engine with them and then starts the ExchangeHub task
        /// manager.
        /// </summary>
        void ProvidersEngine()
        {
		    CPC.Customization.GlobalCPC.ApplicationName = "ProgScheduler";

            InitParameters ipar = new InitParameters();
			ipar.ChannelList = new ChannelListService();
            ipar.DialogsApi = new CServiceDialogsInterface();
            PEMain.st.g_bCommandLinePresent = true;            

            ipar.m_HistoryFileUri="";
            ipar.LogsPath = NoPCL.API.Owner.Folder_FromPath(ServiceTools.GetLogsDirectoryPathAndRemeveOld(""));
            ipar.ApplicationDataPath = NoPCL.API.Owner.Folder_FromPath(ServiceTools.GetApplicationDataPath());
            ipar.ApplicationRootPath =  NoPCL.API.Owner.Folder_FromPath(ServiceTools.GetMyRootPath());
            
            ipar.ApplicationVersion = "1.0";
            
            ipar.bIsProVersion = true;
            ipar.LastVersionOnSiteCfgPrefix = "service";
            ProvidersEngineInterface.Init(ipar, null, "");

            ExchangeHub.TaskManagerStartParams tasksStartParams = new ExchangeHub.TaskManagerStartParams();
            ExchangeHub.TaskManager._m.Start(tasksStartParams);
        }

      
        
        #region MyRegion                               

        /// <summary>
        /// Acts only on completed or stopped records. Both cases remove the matching session and
        /// notify the scheduler. Only a completed record closes its graph, and only when the graph
        /// has no recording left (IsAnyRecordingInGraph returns null). After that, a standby,
        /// hibernate or shutdown finish command runs only if no recording remains anywhere; any
        /// other command is ignored.
        /// </summary>
        void FromEngine_Record_UpdateStatus(BaseEngine.RecordProcessID id, BaseEngine.ERecordUpdateType updateType, string fname, CPC.Scheduler.ESchedulerCommand finishComand)
        {
            if (updateType != BaseEngine.ERecordUpdateType.RecordComplited && updateType != BaseEngine.ERecordUpdateType.RecordStopped)
                return;

            ServiceTools.Log("CGraphManager::FromEngine_Record_UpdateStatus- Complited");
            _RecordSessionsManager.OnAfterStopRecord(id);

            CPC.Scheduler.SchedulerProcessor.AfterStopRecord(id, null);

            if (updateType == BaseEngine.ERecordUpdateType.RecordComplited)
            {
                Graph gr = CPC.Engines.Main.GetGraph(id.GetGraphID());
                if (gr != null)
                {
                    if (gr.IsAnyRecordingInGraph() == null)
                    {
                        gr.Close();

                        bool bIsAnyRecording = BaseEngine.RecordProcessID.IsAnyRecording();
                        if (bIsAnyRecording == false)
                        {
                            switch (finishComand)
                            {
                                case CPC.Scheduler.ESchedulerCommand.DoStandBy:
                                case CPC.Scheduler.ESchedulerCommand.DoHibernate:
                                case CPC.Scheduler.ESchedulerCommand.DoShutDown:
                                    ServiceSchedulerManager.DoSystemCommands(finishComand);
                                    break;
                            }
                        }
                    }
                }
            }
        }
        void OnRequestDownloadClipInPlaceOfRecord(GraphID gr, bool closeGraph)
        {
        }

        /// <summary>
        /// The engine asks for the URL of a channel on a graph to be refreshed. The provider is
        /// found by the channel's device ID; if there is none, the request is logged and dropped.
        /// The channel list's copy of the channel is preferred, and a converted Channel0 is used as
        /// a fallback. If the provider updates the URL, the channel is set again on the same graph
        /// in doNotCreate mode with the OTT UTC time as its start.
        /// </summary>
        void OnUpdateDynamicUrlProc(GraphID graphID, BaseTypes.Channel0 ch2)
        {
            Provider provider = ProvidersManager._m.FindProviderForDeviceID(ch2.m_ID.m_DevID);
            if (provider == null)
            {
                ServiceTools.Log("OnUpdateDynamicUrl Error! No provider!");
                return;
            }

            BaseTypes.Channel ch = ChList.ChannelList._m.FindChannel(ch2.m_ID);
            if (ch == null)
                ch = ch2.ToNormalChannel();//не уверенно
            List<ProviderParams> provInfos = TvSourcesManager._m.FindSameDiseqTreeItems(provider, ch.m_ID);
            
            DateTime utcTime = CrossPlatformCpp.ChannelTime.GetTimeForOtt();

            if (provider.UpdateDynamicUrlBeforeOpenChannel(new Providers.OTTBase.GetUrlBaseParams(graphID, ch, ch, utcTime), new CPC.Engines.GetUrlBaseCommandResultImpl(), true))
            {
                BaseEngine.BaseEngineSetChannelParams prm = new BaseEngine.BaseEngineSetChannelParams(BaseEngine.ESetChildChannelMode.doNotCreate);
                prm.GraphID = graphID;
                prm.Channel = ch;
                prm.ProviderParams = provInfos;
                prm.UtcStartTime = utcTime;
                CPC.Engines.Main.Engines.Current.Engine_SetChannel(prm);
            }
        }

        /// <summary>
        /// Looks up the channel and a provider suitable for playback, then collects the provider
        /// parameters from the same DiSEqC tree. The channel is opened with the given mode only
        /// when a provider was found and it updated the URL. The new graph ID is then returned and
        /// ChannelTime is told of the change. In every other case, including an unknown channel,
        /// GraphID.Invalid() is returned.
        /// </summary>
        internal static GraphID SetCurrentChannel(GraphID graphID, BaseTypes.ChannelID channelID, BaseEngine.ESetChildChannelMode mode)
        {
            BaseTypes.Channel ch = ChList.ChannelList._m.FindChannel(channelID);

            List<ProviderParams> provInfos = new List<ProviderParams>();
            Provider prov = null;
            if (ch != null)
            {
                prov = TvSourcesManager._m.FlexyFindProviderForChannelID(ch.m_ID, ch.m_TunerType, TvSourceItem.EObjectFindMode.SuitableForPlayback);
                provInfos = TvSourcesManager._m.FindSameDiseqTreeItems(prov, ch.m_ID);
                ServiceTools.Log(String.Format("Set channel {0}. {1} prividers", ch.m_Caption, provInfos == null ? 0 : provInfos.Count));
            }
            else
                ServiceTools.Log("Channel not found!");

            // The copy with the unpacked URL is what gets opened. The looked-up channel is passed
            // alongside it to the URL update.
            BaseTypes.Channel channel2 = Tools.PackedUrlInfo.CopyOfChannelWithUnpackedUrl2(ch, provInfos);

            if (prov != null && prov.UpdateDynamicUrlBeforeOpenChannel(new Providers.OTTBase.GetUrlBaseParams(graphID, channel2, ch, DateTime.MinValue), new CPC.Engines.GetUrlBaseCommandResultImpl(), false))
            {
                BaseEngine.BaseEngineSetChannelParams prm = new BaseEngine.BaseEngineSetChannelParams(mode);
                prm.GraphID = graphID;
                prm.Channel = channel2;
                prm.ProviderParams = provInfos;
                GraphID newGraphId = CPC.Engines.Main.Engines.Current.Engine_SetChannel(prm);
                CrossPlatformCpp.ChannelTime.OnChangeChannel(DateTime.MinValue, ch);
                return newGraphId;
            }
            else
            {
                return GraphID.Invalid();
            }
        }

    #endregion




    #endregion//private
    }

    /// <summary>
    /// A channel list loaded from the default channels path under the service's application data
    /// folder.
    /// </summary>
    public class ChannelListService : ChList.ChannelList
    {
        internal ChannelListService()
            : base(ChList.ChannelList.GetDefaultChannelsPath2(ServiceTools.GetApplicationDataPathFolder()))
		{
		}
	}

    /// <summary>
    /// Answers the providers engine's dialog requests without any UI. Boolean dialogs return false,
    /// and the parental password request reports false through its ResultAction.
    /// </summary>
    public class CServiceDialogsInterface : IDialogsInterface
    {
        public void ProviderPropertiesDlg(ProviderPropertiesDlgParams prms)
        {
        }

        public bool ScannerReportDlg(MyDialogOwner parent, List<BaseTypes.Channel> new_channel_list, List<BaseTypes.Channel> old_channel_list)
        {
            return false;
        }

        public void LnbSettingDlg(MyDialogOwner owner, Providers.Satellite.Objects.Lnb lnb, ProvidersEngine.DialogResultAction result_action)
        {
        }

        public void DiseqPositionerDlg(MyDialogOwner owner, Providers.Satellite.Objects.Positioner obj, ProvidersEngine.DialogResultAction result_action)
        {
        }

        public void SwitchSettingsDlg(MyDialogOwner owner, Providers.Satellite.Objects.Switch sw, ProvidersEngine.DialogResultAction action)
        {
        }

        public void AskParentPasswordDlgIfNeed(Providers.ProviderType.ShowBasicDialogParams p)
        {
            p.ResultAction.Action(false);
        }

        public bool ChannelListPropertiesDlg(MyDialogOwner parent, ChList.ChannelTree tree, bool new_form)
        {
            return false;
        }
    }
}
