/*
 * Holds EPG events loaded from Epg.xml in the channels file's folder, using an empty list when
 * loading returns null, and finds the event covering a given instant. EpgInstance turns a match
 * into name parameters for record file naming.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BaseTypes;
using Tools;

namespace EPG
{
    public class EpgEvent
    {
        public ChannelID m_ChannelID;
        public DateTime m_UtcStart;
        public int m_Duration;
        public string m_Name;
    }

    public class EpgStorage
    {
        List<EpgEvent> m_Events = new List<EpgEvent>();

        public void InitAndLoad(string channelsFile)
        {
            m_Events = XmlListFile.Load<EpgEvent>(Path.Combine(Path.GetDirectoryName(channelsFile), "Epg.xml")) ?? new List<EpgEvent>();
        }

        public int GetTotalEventsCount()
        {
            return m_Events.Count;
        }

        public void Unload()
        {
            m_Events.Clear();
        }

        internal EpgEvent Find(ChannelID id, DateTime utc)
        {
            // The interval is half-open: an event starting at 20:00 with a duration of 3600
            // matches from 20:00 up to but not including 21:00. The first match in list order
            // wins.
            return m_Events.Find(e => e.m_ChannelID.CompareIDes(id) == 0 && e.m_UtcStart <= utc && utc < e.m_UtcStart.AddSeconds(e.m_Duration));
        }
    }

    public static class EpgInstance
    {
        public static EpgStorage MainStorage = new EpgStorage();

        public static RecordFileNameGenerator.EpgParams GetEpgItemForRecord(ChannelID id, DateTime utc)
        {
            EpgEvent epgEvent = MainStorage.Find(id, utc);
            // Null means no event covers the instant, and the caller gets no name parameters.
            if (epgEvent == null)
                return null;
            RecordFileNameGenerator.EpgParams epg = new RecordFileNameGenerator.EpgParams();
            epg.m_Name = epgEvent.m_Name;
            return epg;
        }
    }
}
