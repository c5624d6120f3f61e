/*
 * Runs the scheduler as a background service that hands control of the engine back and forth with
 * a UI client. Start initializes the platform and logging and opens the server connection;
 * StartScheduler then starts SchedulerProcessor with this object as its ICommandPerformance
 * callback and launches a worker thread running RunThread. The loop polls control events every 100
 * ms: a take-control request or a forced one calls ControlToUI, and a lost client calls
 * ControlToService. The scheduler calls back through the ICommandPerformance methods to start or
 * stop the engine, tune channels and start recordings, which are tracked in
 * _RecordSessionsManager. Stop2 signals m_EvTerminate, joins the thread and then shuts down the
 * scheduler, engine and connection in that order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CommonWin32;
using CommonWin32.ProgService;
using CPC.Scheduler;
using NoPCL;
using ProgDVBPlatformDependedCode;

namespace NetSchedulerService
{
    class ServiceSchedulerManager : ICommandPerformance
    {
        /// <summary>
        /// Set by Start; when true, RunThread prints one dot per second to the console as a sign of
        /// life.
        /// </summary>
        public static bool m_bConsoleMode = false;
        /// <summary>
        /// Written by StartScheduler from the DualTunerEnabled option, default false; being static,
        /// it reflects the most recent scheduler start.
        /// </summary>
        public static bool m_bDualTunerMode = false;

        bool IsEngineStarted=> _EngineAndProvidersManager.IsStarted;

        #region Private Members

        private NetServiceCommunication _ServiceCommunication;

        /// <summary>
        /// Manual-reset event set by Stop2 to end RunThread; once set it stays signalled, so every
        /// later WaitOne in the loop returns true until Start resets it.
        /// </summary>
        private ManualResetEvent m_EvTerminate = new ManualResetEvent(false);

        public    EngineAndProvidersManager _EngineAndProvidersManager;

        /// <summary>
        /// Holds the open record sessions; ICommandPerformance_EngineControl(false) stops the
        /// engine only while this is empty.
        /// </summary>
        RecordSessionsManager _RecordSessionsManager=new RecordSessionsManager();

        /// <summary>
        /// Null until StartScheduler creates the worker; Stop2 sets it back to null, so a later
        /// StartScheduler creates a fresh thread, while ControlToService restarting the scheduler
        /// reuses the running one.
        /// </summary>
        Thread m_hThread = null;

        /// <summary>
        /// True while the UI client owns the engine; RunThread then only watches for termination
        /// and for the client disappearing instead of waiting on control events.
        /// </summary>
        bool    m_bControlOverUI = false;
        #endregion

        #region Constructor and Destructor

        internal ServiceSchedulerManager()
        {
            _EngineAndProvidersManager = new EngineAndProvidersManager();
        }

        #endregion

        #region    Control overs

        /// <summary>
        /// The engine and scheduler are stopped before the flag is raised and the client is told,
        /// so the UI gets a released engine and the loop switches to its UI branch on the next
        /// pass.
        /// </summary>
        void ControlToUI()
        {
            ServiceTools.Log("ControlToUI");

            _EngineAndProvidersManager.StopProgDvbEngine();

            SchedulerProcessor.Stop();

            m_bControlOverUI = true;

            _ServiceCommunication.Server_ControlToUI();
        }
    
        /// <summary>
        /// The scheduler is restarted only if the engine is not running; a failed restart is just
        /// logged, and the flag is still cleared and the service notified.
        /// </summary>
        void ControlToService()
        {

            ServiceTools.Log("ControlToService");

            if (!IsEngineStarted)
            {
                if (!StartScheduler())
                {
                    ServiceTools.Log("Error in start scheduler");
                }
            }
             
            m_bControlOverUI = false;

            _ServiceCommunication.Server_ControlToService();
        }

#endregion

        #region Service

        /// <summary>
        /// Order matters here: platform init, CPC preinit and logging come first, then the server
        /// connection, then the scheduler; returns false if either the connection or the scheduler
        /// fails to start.
        /// </summary>
        public bool Start(bool is_console)
        {
            m_bConsoleMode = is_console;

            NoPCLImp.NoPCLImplementation.Init(null);
            CPC.Customization.GlobalCPC.CpcPlatform = CPC.Customization.ECpcPlatform.RaspberryPi;

            EngineAndProvidersManager.PreinitCPC();

            // One folder serves both the scheduler log and the startup log; the debug-log switch
            // is read once here and passed to both.
            PclFolder folderForLogs = NoPCL.API.Owner.Folder_FromPath(ServiceTools.GetLogsDirectoryPathAndRemeveOld(""));
            bool bDebugLogEnabled = ServiceTools.IsLogsEnabled();
            SchedulerProcessor.InitLog(folderForLogs, bDebugLogEnabled);
            Tools.StartupLog._mWR = new Tools.StartupLog(folderForLogs, "Startups.log", bDebugLogEnabled);

            _ServiceCommunication = new NetServiceCommunication();

            // The server connection is opened with this assembly's path and the scheduler log; on
            // failure Start returns false before any scheduler or thread exists.
            bool b = ProgSchedulerWrapper.Server_ConnectionInit(Assembly.GetExecutingAssembly().Location, SchedulerProcessor.g_Log);
            if (b) 
                ServiceTools.Log("CComunication OK");
            else 
            {
                ServiceTools.Log("CComunication FAILED. Need admin rights?");
                return false;
            }

            if (!StartScheduler()) return false;

            m_EvTerminate.Reset();

            ServiceTools.Log("Prog Service mode  started");

            return true;
        }


        /// <summary>
        /// Builds the service-mode start parameters, starts SchedulerProcessor and, if no worker
        /// thread exists yet, starts RunThread.
        /// </summary>
        bool StartScheduler()
        {
            SCreateInstanceParams2 par2 = new SCreateInstanceParams2();
            par2.m_Mode = ESchedulerMode.Service;
            // The chained assignment stores the dual-tuner option both as the PiP mode for the
            // scheduler and in the static m_bDualTunerMode.
            par2.m_PipMode = m_bDualTunerMode = ServiceTools.UI_OsIni.ReadBool("Options", "DualTunerEnabled", false);
                
            par2.m_DataPath = NoPCL.API.Owner.Folder_FromPath(ServiceTools.GetApplicationDataPath());
            // Registers this instance as the callback target, so the scheduler drives the engine
            // through the ICommandPerformance_* methods below.
            par2.m_pCommandPerformance = this;

            if (SchedulerProcessor.Start(par2))
                ServiceTools.Log("StartScheduler OK");
            else
            {
                ServiceTools.Log("StartScheduler Error!");
                return false;
            }

            // An exception while creating or starting the thread is only logged; the method still
            // returns true because the scheduler itself did start.
            if (m_hThread == null)
            {
                try
                {
                    m_hThread = new Thread(RunThread);
                    m_hThread.Name = "SchedulerThread";
                    m_hThread.Start();
                }
                catch (Exception ex)
                {
                    ServiceTools.Log("Start thread Error!: " + ex.ToString());
                }
            }

            return true;
        }

        internal void Stop2()
        {
            ServiceTools.Log("Stopping...");
            m_EvTerminate.Set();
            if (m_hThread != null)
            {
                if (m_hThread.IsAlive)
                {
                    // Waits at most 10 seconds; on timeout it logs and still drops the reference
                    // and continues the shutdown.
                    if (!m_hThread.Join(TimeSpan.FromSeconds(10)))
                    {
                        ServiceTools.Log("Error! Stop wait too long.");
                    }
                }
                m_hThread = null;
            }

            // Scheduler, engine and connection are shut down only after the loop has ended or
            // timed out.
            SchedulerProcessor.Stop();

            _EngineAndProvidersManager.StopProgDvbEngine();

            ProgSchedulerWrapper.Server_ConnectionDone();

            ServiceTools.Log("Stoped");


        }

        #endregion

        #region Thread

        /// <summary>
        /// Each pass tries three things in priority order: pending async work from NetServiceSync,
        /// the UI-control branch, or the service branch that waits on control events.
        /// </summary>
        internal void RunThread()
        {
            const int cWaitTimeout = 100;

            DateTime Last_TimeUpdate = DateTime.UtcNow;

            ServiceTools.Log("Begin RunThread");
            bool bLoop = false;
            while (bLoop == false)
            {
                // When async work was processed, the pass does nothing else and loops again at
                // once, without waiting and without checking termination.
                if (NetServiceSync.TryAsycList())
                {
                }
                else if (m_bControlOverUI)
                {
                    // In UI mode the 100 ms wait is on the terminate event itself; if it times
                    // out, the client is checked and control is taken back if the client is gone.
                    if (m_EvTerminate.WaitOne(cWaitTimeout))
                        bLoop = true;
                    else
                    {
                        if (!_ServiceCommunication.Server_CheckClient())
                        {
                            ControlToService();
                        }
                    }
                }
                else
                {
                    // Waits up to cWaitTimeout ms; 0 means a take-control request, 1 a forced
                    // take, and any other value falls to the default case.
                    int nFirstEvent = ProgSchedulerWrapper.Wait_TryControlEvent_ForceControlEvent_WinMsgCicle(cWaitTimeout);
                    // Termination is checked with a zero timeout right after the event wait, so
                    // shutdown is noticed within about one 100 ms wait.
                    if (m_EvTerminate.WaitOne(0))
                        bLoop = true;
                    else
                    {
                        DateTime timeNow = System.DateTime.UtcNow;
                        bool bPerSeccond = false;
                        // Per-second gate: with passes roughly every 100 ms and Last_TimeUpdate at
                        // t=0, the pass at t≥1.0 s sets bPerSeccond once and restarts the interval
                        // from that moment.
                        if ((timeNow - Last_TimeUpdate).TotalSeconds >= 1.0)
                        {
                            Last_TimeUpdate = DateTime.UtcNow;
                            bPerSeccond = true;
                        }

                        switch (nFirstEvent)
                        {
                            case 0://WAIT_TryControlEvent_ForceControlEvent.ControlEvent_TryTakeControl:
                                // A request is refused while the engine runs: the UI gets the
                                // session status, the request is cancelled, and both timers run on
                                // this pass without the per-second gate.
                                if (IsEngineStarted)
                                {
                                    ServiceTools.Log("Try take control. But busy!\n");
                                    _RecordSessionsManager.SendStatusToUI();
                                    _ServiceCommunication.Server_CancelTakeControl();
                                    SchedulerProcessor.OnTimer();
                                    _EngineAndProvidersManager.OnTimer();
                                }
                                else
                                {
                                    ServiceTools.Log("Try take control. ToUI\n");
                                    ControlToUI();
                                }
                                break;
                            // A forced request hands over to the UI even if the engine is running.
                            case 1: //WAIT_TryControlEvent_ForceControlEvent.ControlEvent_ForceTakeControl
                                ServiceTools.Log("Force take control.");
                                ControlToUI();
                                break;
                            default:
                                if (m_bConsoleMode)
                                {
                                    if (bPerSeccond)
                                        Console.Write(".");
                                }

                                if (!m_bControlOverUI)
                                {
                                    if (bPerSeccond)
                                        SchedulerProcessor.OnTimer();
                                    // The non-short-circuit & evaluates IsEngineStarted on every
                                    // pass, but the result equals &&: engine timers and status
                                    // updates run at most once per second.
                                    if (IsEngineStarted & bPerSeccond)
                                    {
                                        {
                                            _EngineAndProvidersManager.OnTimer();
                                            _RecordSessionsManager.SendStatusToUI();
                                        }
                                    }
                                }
                                else
                                {
                                    if (!_ServiceCommunication.Server_CheckClient())
                                    {
                                        ControlToService();
                                    }
                                }
                                break;
                        }//switch
                    }//WaitForTerminate
                }//m_bControlOverUI
            }//while(true)


            // The engine is stopped as the thread exits; Stop2 stops it again after the join.
            _EngineAndProvidersManager.StopProgDvbEngine();

            ServiceTools.Log("End RunThread");
        }

        
        #endregion Thread


        #region System commands

        /// <summary>
        /// Maps the three low-power scheduler commands to SleepControl calls, hibernation being
        /// Sleep(true); any other command is ignored.
        /// </summary>
        internal static void DoSystemCommands(ESchedulerCommand cmd)
        {
            switch (cmd)
            {
                case ESchedulerCommand.CMD_LowPower_Stop:
                    SleepControl.PowerOff(false);
                    break;
                case ESchedulerCommand.CMD_LowPower_Suspend:
                    SleepControl.Sleep(false);
                    break;
                case ESchedulerCommand.CMD_LowPower_Hibernation:
                    SleepControl.Sleep(true);
                    break;
            }
        }
#endregion

        #region  ICommandPerformance

        /// <summary>
        /// Returns false without acting on the reminder.
        /// </summary>
        public bool ICommandPerformance_Reminder(int   ItemID, SReminderParams p)
		{
            return false;
        }

        /// <summary>
        /// Returns false without acting on the command.
        /// </summary>
        public bool ICommandPerformance_DoCommand(int ItemID, CPC.Scheduler.ESchedulerCommand cmd, string param)
        {
            return false;
        }

        
        /// <summary>
        /// Scans the current engine's graph list for one already showing chID (CompareIDes returns
        /// 0); a null list or no match gives GraphID.Invalid.
        /// </summary>
        BaseEngine.GraphID GetGraphByChannelID(BaseTypes.ChannelID chID)
        {
            BaseEngine.GraphDescriptionList graphs = CPC.Engines.Main.Engines.Current.Engine_GetGraphDescriptionList();

            if (graphs == null) return BaseEngine.GraphID.Invalid();
            
            if (graphs.m_List == null) return BaseEngine.GraphID.Invalid();

            foreach (BaseEngine.GraphDescription graph in graphs.m_List)
            {
                if (graph.m_ChannelID.CompareIDes(chID) == 0)
                {//уже выбран
                    return graph.m_GraphID;
                }
            }

            return BaseEngine.GraphID.Invalid();
        }

        /// <summary>
        /// isError starts as true so every early exit reports failure; a graph already showing the
        /// channel is reused, otherwise the current graph is tuned to it.
        /// </summary>
        public BaseEngine.GraphID ICommandPerformance_SetChannel(SchedulerItem item, System.DateTime utcStartTime, SSetChannelParams p, out bool isError)
        {
            isError = true;
            if (!IsEngineStarted)
            {
                ServiceTools.Log("Error!! Set channel without start of Engine");
                return BaseEngine.GraphID.Invalid();
            }
            
            BaseEngine.GraphID graphID = GetGraphByChannelID(p.m_ChannelID);
            if (graphID.IsInvalid)
            {
                ServiceTools.Log("Set channel");

                graphID = EngineAndProvidersManager.SetCurrentChannel(BaseEngine.GraphID.Current(), p.m_ChannelID, BaseEngine.ESetChildChannelMode.On_Activate);
            }
            else
            {
                ServiceTools.Log("Use old channel in place of Set channel");
            }

            // A record session is opened only for a good graph, and it is tied to the scheduler
            // item, its UTC start and the channel found in the channel list.
            if (graphID.IsGood)
            {
                var chItem = ChList.ChannelList._m.FindChannel(p.m_ChannelID);
                _RecordSessionsManager.OpenSession(item, utcStartTime, chItem, graphID);
            }

            isError = graphID.IsInvalid;
            return graphID;
        }

        #region RECORD


        /// <summary>
        /// rpid stays null on every failure path: invalid graph, missing record folder, unknown
        /// graph or no current channel.
        /// </summary>
        public BaseEngine.RecordProcessID ICommandPerformance_StartRecord(SchedulerItem item, BaseTypes.ChannelID chID, SRecordStartParams p)
        {
            BaseEngine.RecordProcessID rpid = null;

            if (p.m_GraphID.IsInvalid)
            {
                ServiceTools.Log("StartRecord Error! Invalid graph!");
            }
            else
            {
                string sDir = GetRecordDirectory();
                if (sDir != null)
                {
                    //старт записи, где пишем
                    BaseEngine.Graph graph = CPC.Engines.Main.GetGraph(p.m_GraphID);
                    if (graph != null)
                    {
                        BaseTypes.Channel0 currentChannel = graph.GetCurrentChannel();
                        //получить имя файла из передачи по расписанию
                        string sFileName = p.m_FileName;
                        // With no file name from the schedule, one is built from the template, the
                        // channel and the EPG event airing now; the EPG store is loaded first if
                        // it holds no events.
                        if (string.IsNullOrEmpty(sFileName))
                        {
                            Tools.RecordFileNameGenerator.EpgParams epg = null;
                            if (currentChannel != null)
                            {
                                if (EPG.EpgInstance.MainStorage.GetTotalEventsCount() == 0)
                                    EPG.EpgInstance.MainStorage.InitAndLoad(ChList.ChannelList.GetDefaultChannelsPath2(ServiceTools.GetApplicationDataPathFolder()));
                                epg = EPG.EpgInstance.GetEpgItemForRecord(currentChannel.m_ID, System.DateTime.UtcNow);
                            }
                            string sTemplate = ServiceTools.GetRecordFileNameFormat();
                            // The EPG lookup uses UTC time while the name template gets local
                            // time.
                            sFileName = Tools.RecordFileNameGenerator._m.Make(sTemplate, currentChannel, epg, System.DateTime.Now);
                        }
                        if (currentChannel != null)
                        {
                            BaseEngine.ERecordResult eResult = BaseEngine.ERecordResult.Record_Ok;
                            // The chosen name goes in and the engine's final name comes back into
                            // sFileName, which is what gets logged.
                            rpid = graph.StartRecord(sFileName, out sFileName, ref eResult, false,
                                CPC.Engines.Settings.EnginesSettings.Record.m_AndroidMediaStoreMode,
                                p.m_ClipDurationOr0,
                                (int)p.m_FinishAction);
                            if (rpid == null)
                            {
                                ServiceTools.Log("Start record error! (in engine): " + sFileName);
                            }
                            else
                            {
                                ServiceTools.Log("Start record: " + sFileName);
                            }
                        }
                    }
                    else
                    {
                        ServiceTools.Log("Error! channel not opened!");
                    }
                }
            }


            // The session manager is told the result even when rpid is null.
            _RecordSessionsManager.OnAfterStartRecord(item, rpid);


            // On failure the engine is asked to stop, which happens only if no record sessions
            // remain.
            if (rpid == null)
            { //Либо не записываем, либо уже пишем ранее раскрученной станции.
                ICommandPerformance_EngineControl(false);
            }
            return rpid;
        }


        /// <summary>
        /// Returns null when the configured folder does not exist, which makes
        /// ICommandPerformance_StartRecord skip recording.
        /// </summary>
        public static string GetRecordDirectory()
        {
            string sDir = CPC.Engines.Settings.EnginesSettings.Record.m_Folder;
            if (!Directory.Exists(sDir))
            {
                ServiceTools.Log("Path for record not exists! " + sDir);
                return null;
            }

            return sDir;
        }

        #endregion

        
        public void ICommandPerformance_OnError(int ItemID, CPC.Scheduler.EErrors err)
		{
		}

    
        /// <summary>
        /// Start: a failed engine start is followed by a stop and returns false; an engine already
        /// running only reloads its settings from the ini files. Stop: the engine is stopped only
        /// when no record sessions are open, and true is returned either way.
        /// </summary>
        public bool ICommandPerformance_EngineControl(bool start)
        {
            if (start)
            {
                ServiceTools.Log("Start engine ------");
                if (!IsEngineStarted)
                {
                    if (!_EngineAndProvidersManager.StartProgDvbEngine(_RecordSessionsManager))
                    {
                        _EngineAndProvidersManager.StopProgDvbEngine();
                        return false;
                    }
                }
                else
                {//engine already started
                    CPC.Engines.Settings.EnginesSettings.Load2(ServiceTools.UI_OsIni, ServiceTools.UI_CommonIni, "");
                }
                return true;
            }
            else
            {//stop
                if (_RecordSessionsManager.IsEmpty)
                {
                    ServiceTools.Log("Stop engine ------");
                    _EngineAndProvidersManager.StopProgDvbEngine();
                }

                return true;
            }

        }

        /// <summary>
        /// Returns true without creating any job.
        /// </summary>
        public bool AddMsSchedulerJob(SchedulerItem item)
        {
             return true;
        }

        /// <summary>
        /// Returns true without deleting any job.
        /// </summary>
        public bool DeleteMsSchedulerJob(SchedulerItem item)
        {
            return true;
        }

        #endregion


        /// <summary>
        /// Has no body and does nothing.
        /// </summary>
        public void ResetAllProgSchedulerItems()
        {
        }
    }

}
