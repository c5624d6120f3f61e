/*
 * Identifies engine graphs by number and tracks the recordings running in them. A GraphID wraps an
 * int, where negative means invalid and 0 is used for the current graph. Every RecordProcessID
 * lives in the shared static list g_ActiveRecords. Graph.IsAnyRecordingInGraph and
 * RecordProcessID.Find search that list by comparing UnsafeID values rather than object
 * references, so two GraphID instances with the same number count as the same graph. Record status
 * is not held here; it is asked of the engine platform API on each GetStatus call. The remaining
 * types are plain data holders filled by other code.
 */
using System;
using System.Collections.Generic;
using BaseTypes;
using CPC.Engines.ProgEngine;

namespace BaseEngine
{
    /// <summary>
    /// Identity is carried by the number alone: lookups in this document compare UnsafeID values,
    /// so separate instances holding the same number refer to the same graph.
    /// </summary>
    public class GraphID
    {
        public int UnsafeID;

        public GraphID(int id)
        {
            UnsafeID = id;
        }

        /// <summary>
        /// -1 is below zero, so the returned instance reports IsInvalid true and IsGood false.
        /// </summary>
        public static GraphID Invalid()
        {
            return new GraphID(-1);
        }

        /// <summary>
        /// 0 is not negative, so this id counts as good even though it names the current graph
        /// rather than a specific one.
        /// </summary>
        public static GraphID Current()
        {
            return new GraphID(0);
        }

        public bool IsInvalid
        {
            get { return UnsafeID < 0; }
        }

        public bool IsGood
        {
            get { return !IsInvalid; }
        }
    }

    public abstract class Graph
    {
        public enum EPauseResult
        {
        }

        public GraphID m_GraphID;
        public Channel0 m_CurrentChannel;

        public Channel0 GetCurrentChannel()
        {
            return m_CurrentChannel;
        }

        /// <summary>
        /// Returns the first active recording whose graph number equals this graph's number, or
        /// null when none matches; m_GraphID must be set, or the lambda throws
        /// NullReferenceException.
        /// </summary>
        public RecordProcessID IsAnyRecordingInGraph()
        {
            return RecordProcessID.g_ActiveRecords.Find(r => r.GetGraphID().UnsafeID == m_GraphID.UnsafeID);
        }

        public abstract RecordProcessID StartRecord(string fname, out string realFileName, ref ERecordResult r,
            bool isManual, bool androidMediaStoreMode, int clipDurationOr0, int finishAction);

        public abstract void Close();
    }

    public class RecordProcessID
    {
        /// <summary>
        /// Shared registry of running recordings; StaticEngineEvents.OnUpdateRecordState removes an
        /// entry on any update other than RecordStarted, and StaticEngine.Stop drains it through
        /// that same path.
        /// </summary>
        public static List<RecordProcessID> g_ActiveRecords = new List<RecordProcessID>();

        GraphID m_GraphID;
        int m_ID;
        public string m_FileName;

        public RecordProcessID(GraphID graphID, int id, string fileName)
        {
            m_GraphID = graphID;
            m_ID = id;
            m_FileName = fileName;
        }

        public int GetID()
        {
            return m_ID;
        }

        public GraphID GetGraphID()
        {
            return m_GraphID;
        }

        /// <summary>
        /// Two ids are equal only when both the record number and the graph number match; a null
        /// argument throws NullReferenceException.
        /// </summary>
        public bool IsSame(RecordProcessID id)
        {
            return id.m_ID == m_ID && id.m_GraphID.UnsafeID == m_GraphID.UnsafeID;
        }

        /// <summary>
        /// The state string comes straight from the engine for this graph and record pair on every
        /// call, with nothing cached.
        /// </summary>
        public string GetStatus()
        {
            return IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Record_GetState(m_GraphID, m_ID);
        }

        /// <summary>
        /// True while at least one recording is registered, regardless of which graph it belongs
        /// to.
        /// </summary>
        public static bool IsAnyRecording()
        {
            return g_ActiveRecords.Count > 0;
        }

        /// <summary>
        /// Same matching rule as IsSame; returns the first match or null when the pair is unknown.
        /// </summary>
        public static RecordProcessID Find(GraphID graphID, int id)
        {
            return g_ActiveRecords.Find(r => r.m_ID == id && r.m_GraphID.UnsafeID == graphID.UnsafeID);
        }
    }

    public enum ERecordUpdateType
    {
        RecordStarted,
        RecordComplited,
        RecordStopped
    }

    public enum ERecordResult
    {
        Record_Ok,
        Record_Failed
    }

    public class GraphDescription
    {
        public GraphID m_GraphID;
        public ChannelID m_ChannelID;
    }

    public class GraphDescriptionList
    {
        public List<GraphDescription> m_List = new List<GraphDescription>();
    }

    public enum ESetChildChannelMode
    {
        doNotCreate,
        On_Activate
    }

    public class BaseEngineSetChannelParams
    {
        public GraphID GraphID;
        public Channel Channel;
        public List<Providers.ProviderParams> ProviderParams;
        public DateTime UtcStartTime;
        public ESetChildChannelMode Mode;

        /// <summary>
        /// Only Mode is set here; GraphID, Channel and ProviderParams stay null and UtcStartTime
        /// stays DateTime.MinValue until the caller assigns them.
        /// </summary>
        public BaseEngineSetChannelParams(ESetChildChannelMode mode)
        {
            Mode = mode;
        }
    }

    public enum ELogMode
    {
        doNotWriteLog,
        WriteLog
    }

    public interface IBaseEngine
    {
        GraphID Engine_SetChannel(BaseEngineSetChannelParams prm);
        GraphDescriptionList Engine_GetGraphDescriptionList();
    }

    #region DirectEngineAPI types

    public enum EApplicationState
    {
    }

    public class SignalInfo
    {
        public int m_LevelOrBufferingPercent;
        public int m_LevelMDecibelOrMinus2;
        public int m_QualityOrMinus;
        public int m_bSignalLockedOrMinus;
        public int m_bSignalPresentOrMinus;
        public bool m_bErrorMessagePresent;
        public long m_TrafficCounter;
        public ENetworkConnectionStatus m_NetworkStatus;
        public long m_DroppedTraffic;
        public int m_TrafficSpeedCurrent;
        public int m_TrafficSpeedMiddle;
        public int m_SNR;
        public int m_BER;
        public int m_MinSNR;
        public int m_Peers;
    }

    public class GraphPlaybackInfo
    {
        /// <summary>
        /// Allocated up front, so code filling playback info can write signal fields without a null
        /// check.
        /// </summary>
        public SignalInfo Signal = new SignalInfo();
        public ETunerType TunerType;
        public bool bIsPaused2;
        public bool bIsCrypted2;
        public bool bNoKey;
        public bool IsMoreOneStream;
        public EPlayerWay EnginePlayBackMode;
        public bool bIsTS;
        public EVideoFormatType VideoType;
    }

    public enum EPlaybackType
    {
    }

    public class TimeShiftStatus
    {
        public DateTime m_UtcBeginTime;
        public DateTime m_UtcEndTime;
        public DateTime m_UtcViewTime;
        public DateTime m_UtcRecordTime;
        public DateTime m_UtcStartRecordTime;
        public DateTime m_UtcEngineStartTime;
        public DateTime m_UtcProviderStartTime;
        public int m_BufferUsedPercent;
        public int m_Generation;
        public EPlaybackType m_Type;
    }

    public enum EScannerMode
    {
    }

    public enum EVideoRenderCaps
    {
    }

    public enum EVideoParamID
    {
    }

    public enum EEngineCodecsCaps
    {
    }

    public enum EObjectType
    {
    }

    public enum EModuleListType
    {
        Devices = 1
    }

    public class ModuleInfo
    {
        public string ID;
        public bool bEnabled;
    }

    public struct PackedValue
    {
        public uint Value;
    }

    public class TransponderInfo
    {
        public string m_Url;
        public string m_ChName;
        public string m_GroupName;
        public int m_Frequency;
        public int m_SymbolRate;
        public bool m_IsVertPol;
        public PackedValue m_DvbModulationPack;
        public PackedValue m_S2Ext;
    }

    public class PluginMenuItem
    {
        public static int m_ShowWindowCounter;
    }

    #endregion
}

namespace BaseEngine.VideoSurface
{
    public class VideoSurfaceWrapper
    {
        public IntPtr SurfaceHandleValue;
    }
}

namespace BaseEngine.PCL
{
    public interface IVideoWindowController
    {
    }
}
