/*
 * Shared fixture for the tests: it writes config and XML data files in the service assembly's
 * folder, where the tests expect the service to read them. It also builds channels and scheduler
 * items, starts the service, polls conditions and counts log entries. The static constructor runs
 * once before first use; it clears old logs and saves the baseline Channels.xml and Epg.xml. Setup
 * then rewrites ProgTV.win.ini and Scheduler.xml for each test. Because these files are global,
 * tests that change them share that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using BaseTypes;
using CPC.Scheduler;
using EPG;
using Xunit;

namespace NetSchedulerService.Tests
{
    static class TestData
    {
        public static readonly string DataFolder = Path.GetDirectoryName(typeof(ServiceSchedulerManager).Assembly.Location);
        public static readonly Channel DasErste = NewChannel(1, 101, "Das Erste");
        public static readonly Channel Zdf = NewChannel(1, 102, "ZDF");
        public static readonly Channel CableOne = NewChannel(2, 201, "Cable One");

        static TestData()
        {
            // Deleting Logs once per run makes LogCount start from an empty history.
            if (Directory.Exists(Path.Combine(DataFolder, "Logs")))
                Directory.Delete(Path.Combine(DataFolder, "Logs"), true);
            File.WriteAllText(Path.Combine(DataFolder, "ProgTV.ini"), "[Options]\nEnableLogs=1\n");
            Save("Channels.xml", new List<Channel> { DasErste, Zdf, CableOne });
            // The event starts an hour ago and lasts 7200 s, so it covers now for another hour and
            // supplies %name% for DasErste.
            EpgEvent news = new EpgEvent { m_ChannelID = DasErste.m_ID, m_UtcStart = DateTime.UtcNow.AddHours(-1), m_Duration = 7200, m_Name = "Tagesschau" };
            Save("Epg.xml", new List<EpgEvent> { news });
        }

        public static Channel NewChannel(uint devID, int sid, string caption)
        {
            // The device id is set through All; DasErste and ZDF share device 1, and CableOne is
            // on device 2.
            ChannelID id = new ChannelID { m_DevID = new DeviceID { All = devID }, m_Sid = sid };
            return new Channel { m_ID = id, m_Caption = caption, m_TunerType = ETunerType.DVB_S };
        }

        public static void Save<T>(string name, List<T> list)
        {
            // File.Create overwrites an existing file, so each Save replaces the whole list.
            using (FileStream stream = File.Create(Path.Combine(DataFolder, name)))
                new XmlSerializer(typeof(List<T>)).Serialize(stream, list);
        }

        /// <summary>
        /// startSeconds is relative to now and negative means past; duration goes into m_Duration
        /// unchanged, and the tests treat it as seconds.
        /// </summary>
        public static SchedulerItem Item(int id, Channel channel, int startSeconds, int duration, ESchedulerCommand finish = ESchedulerCommand.None)
        {
            return new SchedulerItem { m_ID = id, m_Name = "Item" + id, m_ChannelID = channel.m_ID, m_UtcStartTime = DateTime.UtcNow.AddSeconds(startSeconds),
                m_Duration = duration, m_FinishCommand = finish };
        }

        public static string NewFolder()
        {
            // A GUID subfolder per call keeps each test's recordings apart; these folders are not
            // deleted.
            string folder = Path.Combine(Path.GetTempPath(), "NetSchedulerService.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Setup(string recordFolder, bool dualTuner, params SchedulerItem[] items)
        {
            // The dual tuner flag is written as 1 or 0, followed by the record path and the
            // %channel%_%name% file name template.
            File.WriteAllText(Path.Combine(DataFolder, "ProgTV.win.ini"), string.Format("[Options]\nDualTunerEnabled={0}\n[AVManager_Record]\nRecordPath={1}\nRecordFormat=%channel%_%name%\n",
                dualTuner ? 1 : 0, recordFolder));
            Save("Scheduler.xml", new List<SchedulerItem>(items));
        }

        public static ServiceSchedulerManager Start(string recordFolder, bool dualTuner, params SchedulerItem[] items)
        {
            Setup(recordFolder, dualTuner, items);
            ServiceSchedulerManager service = new ServiceSchedulerManager();
            // A false result from Start fails the test before its body runs.
            Assert.True(service.Start(false));
            return service;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            // This polls every 100 ms until the condition holds or time runs out. The final check
            // evaluates it once more, so a success right at the deadline still passes, and a
            // timeout becomes an assertion failure.
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public static int LogCount(string text)
        {
            string file = Path.Combine(DataFolder, "Logs", "Service", "Scheduler.log");
            if (!File.Exists(file))
                return 0;
            // The file is read under a lock on SchedulerProcessor.g_Log, and FileShare.ReadWrite
            // lets it be opened while it is open for writing. Splitting on the text gives one more
            // piece than occurrences: two matches give three pieces, so the count is 2.
            lock (SchedulerProcessor.g_Log)
                using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Split(new string[] { text }, StringSplitOptions.None).Length - 1;
        }

        public static bool CanConnect()
        {
            try
            {
                // A successful connection means something listens on 21800; a refused one throws
                // SocketException and returns false.
                using (TcpClient client = new TcpClient("127.0.0.1", 21800))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
