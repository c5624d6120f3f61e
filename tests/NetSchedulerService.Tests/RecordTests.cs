/*
 * Runs the scheduler service in-process against scheduler items built by TestData, and checks what
 * each item records by polling the record folder, the scheduler log and the engine state. Each
 * test makes a fresh record folder and starts the service with items timed relative to now. It
 * then waits up to the default 20 seconds and calls Stop2 in a finally block, so a failed
 * assertion still stops the service. Log checks take a count before starting and wait for it to
 * rise, because the log file is shared by every test in the run.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BaseEngine;
using Xunit;
using static NetSchedulerService.Tests.TestData;

namespace NetSchedulerService.Tests
{
    public class RecordTests
    {
        [Fact]
        public void ScheduledItemRecordsItsChannelToFileNamedFromTemplateAndEpg()
        {
            string folder = NewFolder();
            ServiceSchedulerManager service = Start(folder, false, Item(1, DasErste, -1, 6));
            try
            {
                // The expected name follows RecordFormat %channel%_%name% from Setup: the caption
                // "Das Erste" plus the EPG event "Tagesschau", which TestData saves as running
                // from an hour ago for two hours.
                string file = Path.Combine(folder, "Das Erste_Tagesschau.ts");
                // Also waiting for IsStarted to turn false checks that the engine stops once the
                // six-second item ends, not only that bytes arrived.
                WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0 && !service._EngineAndProvidersManager.IsStarted);
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void MissingRecordFolderRecordsNothingAndStopsEngine()
        {
            // The "missing" subfolder is never created, so the configured RecordPath does not
            // exist.
            string folder = Path.Combine(NewFolder(), "missing");
            int attempts = LogCount("Path for record not exists! " + folder);
            ServiceSchedulerManager service = Start(folder, false, Item(1, DasErste, -1, 6));
            try
            {
                WaitFor(() => LogCount("Path for record not exists! " + folder) > attempts && !service._EngineAndProvidersManager.IsStarted);
                Assert.False(Directory.Exists(folder));
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void ChannelNotInListRecordsNothing()
        {
            string folder = NewFolder();
            // This channel is on the same device as DasErste, but service id 999 is absent from
            // Channels.xml.
            BaseTypes.Channel unknown = new BaseTypes.Channel { m_ID = new BaseTypes.ChannelID { m_DevID = DasErste.m_ID.m_DevID, m_Sid = 999 } };
            int attempts = LogCount("Channel not found!");
            ServiceSchedulerManager service = Start(folder, false, Item(1, unknown, -1, 6));
            try
            {
                WaitFor(() => LogCount("Channel not found!") > attempts && !service._EngineAndProvidersManager.IsStarted);
                Assert.Empty(Directory.GetFiles(folder));
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void FailedSetChannelIsRetriedInTheItemsWindow()
        {
            string folder = NewFolder();
            // Arte (sid 103) is not in Channels.xml when the service starts, so the first attempt
            // logs "Channel not found!".
            BaseTypes.Channel arte = NewChannel(1, 103, "Arte");
            int attempts = LogCount("Channel not found!");
            ServiceSchedulerManager service = Start(folder, false, Item(1, arte, -1, 8));
            try
            {
                WaitFor(() => LogCount("Channel not found!") > attempts);
                // Rewriting Channels.xml while the eight-second item is still in its window lets a
                // later attempt find the channel. The file name "Arte_.ts" has an empty name part
                // because no EPG event exists for Arte.
                Save("Channels.xml", new List<BaseTypes.Channel> { DasErste, Zdf, CableOne, arte });
                WaitFor(() => File.Exists(Path.Combine(folder, "Arte_.ts")));
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void ItemWhoseWindowIsOverNeverStarts()
        {
            string folder = NewFolder();
            int engineStarts = LogCount("Start engine ------");
            // The item started 20 seconds ago with a 10-second duration, so its window closed 10
            // seconds before the service starts.
            ServiceSchedulerManager service = Start(folder, false, Item(1, DasErste, -20, 10));
            try
            {
                // A fixed sleep is used instead of WaitFor because the test checks that something
                // does not happen.
                Thread.Sleep(2500);
                Assert.Equal(engineStarts, LogCount("Start engine ------"));
                Assert.Empty(Directory.GetFiles(folder));
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void OverlappingItemWaitsForTheFirstWithoutDualTuner()
        {
            string folder = NewFolder();
            // Item 1 runs from 1 s ago to 3 s from now, and item 2 starts 1 s from now for 6 s.
            // They overlap from +1 s to +3 s, and with DualTunerEnabled=0 the second must wait.
            ServiceSchedulerManager service = Start(folder, false, Item(1, DasErste, -1, 4), Item(2, Zdf, 1, 6));
            try
            {
                int mostRecords = 0;
                WaitFor(() =>
                {
                    // Sampling g_ActiveRecords on each 100 ms poll keeps the largest count seen; a
                    // maximum of 1 means the two recordings never ran together.
                    mostRecords = System.Math.Max(mostRecords, RecordProcessID.g_ActiveRecords.Count);
                    return File.Exists(Path.Combine(folder, "ZDF_.ts")) && !service._EngineAndProvidersManager.IsStarted;
                });
                Assert.True(File.Exists(Path.Combine(folder, "Das Erste_Tagesschau.ts")));
                Assert.Equal(1, mostRecords);
            }
            finally
            {
                service.Stop2();
            }
        }
    }
}
