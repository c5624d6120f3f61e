/*
 * Runs timed recordings from a list loaded out of Scheduler.xml. OnTimer, called periodically,
 * picks each item not yet started whose time window contains the current time. For that item it
 * asks the ICommandPerformance callback to start the engine, set the channel and record for the
 * time left, and it remembers started items and their record IDs. AfterStopRecord must be called
 * when a record ends so its slot frees up, and the engine is released once no record is active.
 * Start replaces all state, and Stop clears it.
 */
using System;
using System.Collections.Generic;
using BaseEngine;
using BaseTypes;
using NoPCL;

namespace CPC.Scheduler
{
    public class SchedulerItem
    {
        public int m_ID;
        public string m_Name;
        public ChannelID m_ChannelID;
        public DateTime m_UtcStartTime;
        /// <summary>
        /// Length in seconds; added to m_UtcStartTime, it gives the end of the window.
        /// </summary>
        public int m_Duration;
        public ESchedulerCommand m_FinishCommand;
        public string m_FileName = "";
    }

    public enum ESchedulerCommand
    {
        None,
        CMD_LowPower_Stop,
        CMD_LowPower_Suspend,
        CMD_LowPower_Hibernation,
        /// <summary>
        /// The Do* names are aliases that share the values of the CMD_LowPower_* members.
        /// </summary>
        DoShutDown = CMD_LowPower_Stop,
        DoStandBy = CMD_LowPower_Suspend,
        DoHibernate = CMD_LowPower_Hibernation
    }

    public enum ESchedulerMode
    {
        Service
    }

    public enum EErrors
    {
    }

    public class SReminderParams
    {
    }

    public class SSetChannelParams
    {
        public ChannelID m_ChannelID;
    }

    public class SRecordStartParams
    {
        public GraphID m_GraphID;
        public string m_FileName;
        public int m_ClipDurationOr0;
        public ESchedulerCommand m_FinishAction;
    }

    public class SCreateInstanceParams2
    {
        public ESchedulerMode m_Mode;
        public bool m_PipMode;
        public PclFolder m_DataPath;
        public ICommandPerformance m_pCommandPerformance;
    }

    public interface ICommandPerformance
    {
        bool ICommandPerformance_Reminder(int ItemID, SReminderParams p);
        bool ICommandPerformance_DoCommand(int ItemID, ESchedulerCommand cmd, string param);
        GraphID ICommandPerformance_SetChannel(SchedulerItem item, DateTime utcStartTime, SSetChannelParams p, out bool isError);
        RecordProcessID ICommandPerformance_StartRecord(SchedulerItem item, ChannelID chID, SRecordStartParams p);
        void ICommandPerformance_OnError(int ItemID, EErrors err);
        bool ICommandPerformance_EngineControl(bool start);
        bool AddMsSchedulerJob(SchedulerItem item);
        bool DeleteMsSchedulerJob(SchedulerItem item);
    }

    public static class SchedulerProcessor
    {
        public static Tools.Log g_Log;

        static SCreateInstanceParams2 g_Params;
        static List<SchedulerItem> g_Items = new List<SchedulerItem>();
        static HashSet<SchedulerItem> g_StartedItems = new HashSet<SchedulerItem>();
        /// <summary>
        /// Records still running, keyed by item; the count decides whether another item may start
        /// and whether the engine is released.
        /// </summary>
        static Dictionary<SchedulerItem, RecordProcessID> g_Records = new Dictionary<SchedulerItem, RecordProcessID>();
        /// <summary>
        /// Set when an item asks the engine to start, so the engine is released only after
        /// something was requested.
        /// </summary>
        static bool g_bEngineRequested = false;

        public static void InitLog(PclFolder folder, bool enabled)
        {
            g_Log = new Tools.Log(folder, "Scheduler.log", enabled);
        }

        public static void Log(string text)
        {
            g_Log?.Write(text);
        }

        public static bool Start(SCreateInstanceParams2 prm)
        {
            // The old state is cleared first, so a failed load leaves no items while keeping the
            // previous parameters.
            Stop();
            List<SchedulerItem> items = Tools.XmlListFile.Load<SchedulerItem>(prm.m_DataPath.OpenFileInfo("Scheduler.xml").GetPath());
            if (items == null)
                return false;
            g_Params = prm;
            g_Items = items;
            return true;
        }

        public static void Stop()
        {
            g_Items = new List<SchedulerItem>();
            g_StartedItems.Clear();
            g_Records.Clear();
            g_bEngineRequested = false;
        }

        public static void AfterStopRecord(RecordProcessID id, string error)
        {
            foreach (KeyValuePair<SchedulerItem, RecordProcessID> record in g_Records)
            {
                // The break follows the removal at once, so the enumerator is not used after the
                // dictionary changed. The item stays in the started set and is not started again.
                if (record.Value.IsSame(id))
                {
                    g_Records.Remove(record.Key);
                    break;
                }
            }
        }

        public static void OnTimer()
        {
            DateTime utcNow = DateTime.UtcNow;
            foreach (SchedulerItem item in g_Items)
            {
                DateTime utcEnd = item.m_UtcStartTime.AddSeconds(item.m_Duration);
                // The window is half-open: an item starting at 10:00:00 with 30 seconds runs from
                // 10:00:00 up to, but not including, 10:00:30.
                if (g_StartedItems.Contains(item) || utcNow < item.m_UtcStartTime || utcNow >= utcEnd)
                    continue;
                // Without PiP mode only one record runs at a time, and break skips every later
                // item until the next tick.
                if (!g_Params.m_PipMode && g_Records.Count > 0)
                    break;
                // Marked before the calls so an item is never started twice. A set-channel error
                // below unmarks it, so a later tick retries while the window is still open.
                g_StartedItems.Add(item);
                g_bEngineRequested = true;
                ICommandPerformance performance = g_Params.m_pCommandPerformance;
                performance.ICommandPerformance_EngineControl(true);

                SSetChannelParams channelParams = new SSetChannelParams();
                channelParams.m_ChannelID = item.m_ChannelID;
                bool isError;
                SRecordStartParams recordParams = new SRecordStartParams();
                recordParams.m_GraphID = performance.ICommandPerformance_SetChannel(item, item.m_UtcStartTime, channelParams, out isError);
                if (isError)
                {
                    g_StartedItems.Remove(item);
                    continue;
                }
                recordParams.m_FileName = item.m_FileName;
                recordParams.m_FinishAction = item.m_FinishCommand;
                // Seconds left, rounded up: at 10:00:12.4 with the window ending at 10:00:30 that
                // is 17.6, which gives 18.
                recordParams.m_ClipDurationOr0 = (int)Math.Ceiling((utcEnd - utcNow).TotalSeconds);
                RecordProcessID id = performance.ICommandPerformance_StartRecord(item, item.m_ChannelID, recordParams);
                // A null ID means no record started; the item stays marked as started and is not
                // retried.
                if (id != null)
                    g_Records[item] = id;
            }
            // With no active records the engine is released, including right after a failed
            // set-channel or record start in this tick.
            if (g_bEngineRequested && g_Records.Count == 0)
            {
                g_bEngineRequested = false;
                g_Params.m_pCommandPerformance.ICommandPerformance_EngineControl(false);
            }
        }
    }
}
