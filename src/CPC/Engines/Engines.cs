/*
 * Provides static entry points over the engine platform API: starting and stopping the engine,
 * routing record-state updates into the active-record registry and its subscribers, and keeping
 * the graph map and current engine. Stop shuts the engine down, clears the graph map and then
 * reports every registered recording as stopped, which empties the registry.
 */
using System.Collections.Generic;
using BaseEngine;
using BaseTypes;
using CPC.Engines.ProgEngine;
using CPC.Scheduler;

namespace CPC.Engines
{
    public static class StaticEngine
    {
        public static void Start()
        {
            IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Start(false);
        }

        public static void Stop()
        {
            IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Stop();
            Main.g_Graphs.Clear();
            // ToArray takes a snapshot because each OnUpdateRecordState call removes its entry
            // from g_ActiveRecords; looping over the live list would throw
            // InvalidOperationException.
            foreach (RecordProcessID id in RecordProcessID.g_ActiveRecords.ToArray())
                StaticEngineEvents.OnUpdateRecordState(id.GetGraphID(), id.GetID(), ERecordUpdateType.RecordStopped, id.m_FileName, ESchedulerCommand.None);
        }
    }

    public static class StaticEngineEvents
    {
        public delegate void OnUpdateRecordStateHandler(RecordProcessID id, ERecordUpdateType updateType, string fname, ESchedulerCommand finishComand);

        public static event OnUpdateRecordStateHandler UpdateRecordState;

        public static void OnUpdateRecordState(GraphID graphID, int recordID, ERecordUpdateType updateType, string fname, ESchedulerCommand finishComand)
        {
            // Updates for a graph and record pair that is not registered are dropped, and
            // subscribers never see them.
            RecordProcessID id = RecordProcessID.Find(graphID, recordID);
            if (id == null)
                return;
            // Only RecordStarted keeps the entry. Completed and stopped records are removed before
            // the event fires, so handlers already see the registry without them.
            if (updateType != ERecordUpdateType.RecordStarted)
                RecordProcessID.g_ActiveRecords.Remove(id);
            UpdateRecordState?.Invoke(id, updateType, fname, finishComand);
        }
    }

    public static class StaticDevice
    {
        public static string GetTunerState(DeviceID id)
        {
            return IEnginePlatformApi.g_EnginePlatformApi.EnAPI_ThGetState(id.All, IEnginePlatformApi.EStateMode.Tuner);
        }
    }

    public enum EPlaybackEngineType
    {
        PlaybackDirect
    }

    public static class Main
    {
        public static class Engines
        {
            public static IBaseEngine Current;
        }

        public static Dictionary<int, Graph> g_Graphs = new Dictionary<int, Graph>();

        /// <summary>
        /// Keyed by UnsafeID; an unknown id leaves graph as null.
        /// </summary>
        public static Graph GetGraph(GraphID graphID)
        {
            Graph graph;
            g_Graphs.TryGetValue(graphID.UnsafeID, out graph);
            return graph;
        }

        public static void CreatePlaybackWayEngineIfNeedHelper(EPlaybackEngineType way, bool forceRecreate, bool showErrors)
        {
            // An existing engine is kept unless forceRecreate is set; the error text from the
            // creator is not used here.
            if (Engines.Current == null || forceRecreate)
            {
                string error = "";
                Engines.Current = PlatformDepended.EnginesCreator.Engines_CreatePlaybackEngine(GraphID.Current(), way, ref error);
            }
        }
    }

    public class GetUrlBaseCommandResultImpl
    {
    }
}

namespace CPC.Engines.SystemPlayers
{
    public class BaseUIPlayerImplementation
    {
    }
}

namespace CPC.Engines.SystemPlayers.MediaPlayerPlus
{
    public class MediaPlayerOwnerForEngine
    {
    }
}
