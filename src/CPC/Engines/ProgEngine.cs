/*
 * Connects the managed player side to the native engine. EnginePlatformApiCPCImp holds the
 * platform wrapper, publishes it globally and preinits the engine once.
 * DirectEngineApiBackApiOwner receives raw engine callbacks and hands them to
 * PlatformDepended.Sync.AsyncCall, converting ints and strings into typed events. ProgDvbEngine
 * sends channel changes and creates or reuses a ProgDvbGraph for each returned graph ID; each
 * graph registers itself in Main.g_Graphs, drives its player, starts recordings and unregisters on
 * Close. The static wrapper, the init parameters and Main.g_Graphs are shared by all of these, so
 * the wrapper object must exist before any graph work.
 */
using System;
using System.Linq;
using BaseEngine;
using BaseEngine.PCL;
using BaseEngine.VideoSurface;
using BaseTypes;
using CPC.Customization;
using CPC.Scheduler;

namespace CPC.Engines.ProgEngine
{
    public class EngineInitParams
    {
        public string configPath;
    }

    public enum ECodecPossible
    {
        All
    }

    public interface IEqualizerImplementation
    {
    }

    public interface IUIPlayerForProgEngineManager
    {
        bool IsPipSupported();
        void BeforeSetChannel(EPlayerWay mode, int setChannelID, Channel ch);
        void PlayUrl(int setChannelID, string url, bool froceStop);
        void SetSurface(VideoSurfaceWrapper s, string debugStr);
        void OnStopChannel();
        Graph.EPauseResult Engine_Pause(GraphID id);
        void Engine_StopBeforUseTimeShift();
        void SetVideoWindowController(IVideoWindowController ipi);
        void ChangePlaybackMode(int setChID, EPlayerWay mode);
        void SetVolume(float volumeLog, float volumeLine);
        IEqualizerImplementation Engine_GetEqualizer(bool force, out bool isPossibleNow, IEqualizerImplementation engineApi);
    }

    public class EngineBackApiEvents
    {
        public delegate void UpdateDynamicUrlHandler(GraphID graphID, Channel0 channel);
        public delegate void RequestDownloadClipInPlaceOfRecordHandler(GraphID graphID, bool closeGraph);

        UpdateDynamicUrlHandler m_UpdateDynamicUrl;
        RequestDownloadClipInPlaceOfRecordHandler m_RequestDownloadClipInPlaceOfRecord;

        public void UpdateDynamicUrl_AddEvent(UpdateDynamicUrlHandler handler)
        {
            m_UpdateDynamicUrl += handler;
        }

        public void UpdateDynamicUrl_RemoveEvent(UpdateDynamicUrlHandler handler)
        {
            m_UpdateDynamicUrl -= handler;
        }

        public void RequestDownloadClipInPlaceOfRecord_AddEvent(RequestDownloadClipInPlaceOfRecordHandler handler)
        {
            m_RequestDownloadClipInPlaceOfRecord += handler;
        }

        public void RequestDownloadClipInPlaceOfRecord_RemoveEvent(RequestDownloadClipInPlaceOfRecordHandler handler)
        {
            m_RequestDownloadClipInPlaceOfRecord -= handler;
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing, so an update raised before
        /// anyone subscribes is dropped.
        /// </summary>
        internal void RaiseUpdateDynamicUrl(GraphID graphID, Channel0 channel)
        {
            m_UpdateDynamicUrl?.Invoke(graphID, channel);
        }
    }

    public class EnginePlatformApiCPCImp
    {
        public static EnginePlatformApiCPCImp g_DefaultEnginePlatformApi;
        internal static EngineInitParams g_InitParams;

        public IEnginePlatformApi OsWrapper;
        public EngineBackApiEvents _BackApi = new EngineBackApiEvents();
        bool m_bPreinited = false;

        /// <summary>
        /// Overwrites the global wrapper, so constructing a second instance redirects every static
        /// engine caller to the new wrapper.
        /// </summary>
        public EnginePlatformApiCPCImp(IEnginePlatformApi osWrapper)
        {
            OsWrapper = osWrapper;
            IEnginePlatformApi.g_EnginePlatformApi = osWrapper;
        }

        public bool PreinitIfNeed(EngineInitParams prm, string logPath, ELogMode logMode, ref string cardName)
        {
            // Stored even when the engine is already preinited, so DirectEngineApiBackApiOwner
            // later reuses the latest parameters.
            g_InitParams = prm;
            // Once preinited, this returns true without calling the engine or touching cardName.
            if (m_bPreinited)
                return true;
            OsWrapper.EnAPI_EnableLog(logPath, (int)logMode);
            bool result = OsWrapper.EnAPI_Preinit(false, prm.configPath, false, false, true, (int)CpcEnginesCustomManager.EngineModeMask, "", false, false);
            // Only success sets the flag, so a failed preinit is retried on the next call.
            m_bPreinited = result;
            cardName = OsWrapper.GetAboutEngineInfo();
            return result;
        }
    }

    public interface IDirectEngineApiBackApiOwner
    {
        IntPtr GetMainWinHandleForEngineStart();
        bool PreinitIfNeed(string logPath, ELogMode logMode);
        void OnUpdateRecordState(int graphID, int recordID, int updateType, string fileName, int finishAction);
        void OnUpdateDynamicUrl(int graphID, string channel);
    }

    public class DirectEngineApiBackApiOwner : IDirectEngineApiBackApiOwner
    {
        public IntPtr GetMainWinHandleForEngineStart()
        {
            return IntPtr.Zero;
        }

        public bool PreinitIfNeed(string logPath, ELogMode logMode)
        {
            string cardName = "";
            // Reuses the stored parameters and the default wrapper, so both must be set
            // beforehand; the card name is discarded.
            return EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi.PreinitIfNeed(EnginePlatformApiCPCImp.g_InitParams, logPath, logMode, ref cardName);
        }

        public void OnUpdateRecordState(int graphID, int recordID, int updateType, string fileName, int finishAction)
        {
            // The ints are turned into a GraphID and enum values only inside the lambda handed to
            // AsyncCall.
            PlatformDepended.Sync.AsyncCall(() => StaticEngineEvents.OnUpdateRecordState(new GraphID(graphID), recordID,
                (ERecordUpdateType)updateType, fileName, (ESchedulerCommand)finishAction));
        }

        public void OnUpdateDynamicUrl(int graphID, string channel)
        {
            // Both parsing the channel text and raising the event sit inside the lambda, so they
            // happen whenever AsyncCall runs it.
            PlatformDepended.Sync.AsyncCall(() => EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi._BackApi.RaiseUpdateDynamicUrl(new GraphID(graphID),
                Channel0.FromEngineString(channel)));
        }
    }

    public class ProgDvbEngine : IBaseEngine
    {
        /// <summary>
        /// Shared by all engine instances and starting at 0, so the first operation is numbered 1.
        /// </summary>
        static int g_SetChannelOperationID = 0;

        public GraphID Engine_SetChannel(BaseEngineSetChannelParams prm)
        {
            int operationID = ++g_SetChannelOperationID;
            // DateTime.MinValue means no start time and is sent as 0. Any other time is sent as a
            // UTC FILETIME count of 100-nanosecond ticks since 1601.
            long utcStartTime = prm.UtcStartTime == DateTime.MinValue ? 0 : prm.UtcStartTime.ToFileTimeUtc();
            // Two providers become "A|B", and an empty list gives "".
            string providers = string.Join("|", prm.ProviderParams.Select(p => p.ToEngineString()));
            bool isChannelChanged;
            GraphID graphID = IEnginePlatformApi.g_EnginePlatformApi.EnAPI_SetChannel(prm.GraphID, prm.Channel.ToEngineString(), providers, "",
                utcStartTime, prm.Mode, 0, operationID, out isChannelChanged);
            if (graphID.IsGood)
            {
                // A graph already registered under this ID is reused, and it must be a
                // ProgDvbGraph or the cast throws. Otherwise the constructor creates and registers
                // a new one.
                ProgDvbGraph graph = (ProgDvbGraph)Main.GetGraph(graphID) ?? new ProgDvbGraph(graphID);
                graph.OnSetChannel(operationID, prm.Channel);
            }
            return graphID;
        }

        public GraphDescriptionList Engine_GetGraphDescriptionList()
        {
            GraphDescriptionList list = new GraphDescriptionList();
            // Adds one entry per registered graph, paired with the ID of the channel last set on
            // it.
            foreach (Graph graph in Main.g_Graphs.Values)
            {
                GraphDescription description = new GraphDescription();
                description.m_GraphID = graph.m_GraphID;
                description.m_ChannelID = graph.m_CurrentChannel.m_ID;
                list.m_List.Add(description);
            }
            return list;
        }
    }

    public class ProgDvbGraph : Graph
    {
        IUIPlayerForProgEngineManager m_Player;

        public ProgDvbGraph(GraphID graphID)
        {
            m_GraphID = graphID;
            // The factory receives this graph and the global wrapper, so the wrapper must already
            // be set.
            m_Player = PlatformDepended.EnginesCreator.CreatePlayerForProgEngineManager(this, IEnginePlatformApi.g_EnginePlatformApi);
            // Registering by UnsafeID here is what lets Engine_SetChannel find and reuse this
            // graph later.
            Main.g_Graphs[graphID.UnsafeID] = this;
        }

        internal void OnSetChannel(int operationID, Channel channel)
        {
            // The player receives the operation number and the channel before m_CurrentChannel
            // changes.
            m_Player.BeforeSetChannel(EPlayerWay.Audio_ProgEngine_Video, operationID, channel);
            m_CurrentChannel = channel;
        }

        public override RecordProcessID StartRecord(string fname, out string realFileName, ref ERecordResult r,
            bool isManual, bool androidMediaStoreMode, int clipDurationOr0, int finishAction)
        {
            string answer = IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Record_ThStart(m_GraphID, fname, isManual,
                clipDurationOr0 > 0 ? clipDurationOr0 : -1, finishAction, false);
            if (answer == null)
            {
                r = ERecordResult.Record_Failed;
                realFileName = fname;
                return null;
            }
            // Splitting into at most two parts keeps any ';' in the file name, so
            // "3;D:\rec\a;b.ts" gives record 3 and file "D:\rec\a;b.ts". On success, r is left as
            // the caller set it.
            string[] fields = answer.Split(new char[] { ';' }, 2);
            realFileName = fields[1];
            RecordProcessID id = new RecordProcessID(m_GraphID, int.Parse(fields[0]), realFileName);
            RecordProcessID.g_ActiveRecords.Add(id);
            return id;
        }

        public override void Close()
        {
            // The engine graph is closed first, then the player is stopped and the graph leaves
            // the registry, which frees its ID for a new graph.
            IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Graph_Close(m_GraphID);
            m_Player.OnStopChannel();
            Main.g_Graphs.Remove(m_GraphID.UnsafeID);
        }
    }
}
