/*
 * Checks the power action that runs after scheduled recordings end. It reads that action from a
 * log file, which the service is pointed at through the PROGDVB_POWER_LOG environment variable.
 */
using System;
using System.IO;
using CPC.Scheduler;
using Xunit;
using static NetSchedulerService.Tests.TestData;

namespace NetSchedulerService.Tests
{
    public class FinishCommandTests
    {
        static string RecordAndReadPowerLog(bool dualTuner, params SchedulerItem[] items)
        {
            string folder = NewFolder();
            string powerLog = Path.Combine(folder, "power.log");
            // Set before Start and for the whole process, so the service started in this call
            // writes its power calls to this folder's log.
            Environment.SetEnvironmentVariable("PROGDVB_POWER_LOG", powerLog);
            ServiceSchedulerManager service = Start(folder, dualTuner, items);
            try
            {
                // Waits until each item has left a .ts file and the engine has stopped, so any
                // finish action should already be in the log.
                WaitFor(() => Directory.GetFiles(folder, "*.ts").Length == items.Length && !service._EngineAndProvidersManager.IsStarted);
                return File.Exists(powerLog) ? File.ReadAllText(powerLog) : "";
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void HibernateAfterRecord()
        {
            Assert.Equal("SetSuspendState hibernate=1\n", RecordAndReadPowerLog(false, Item(1, DasErste, -1, 3, ESchedulerCommand.DoHibernate)));
        }

        [Fact]
        public void ShutDownAfterRecord()
        {
            Assert.Equal("ExitWindowsEx flags=0x8\n", RecordAndReadPowerLog(false, Item(1, DasErste, -1, 3, ESchedulerCommand.DoShutDown)));
        }

        [Fact]
        public void NoFinishCommandLeavesComputerOn()
        {
            Assert.Equal("", RecordAndReadPowerLog(false, Item(1, DasErste, -1, 3)));
        }

        [Fact]
        public void RecordStillRunningLeavesComputerOn()
        {
            // In dual tuner mode the second, longer recording is still running when the first
            // ends, and no power action is logged.
            Assert.Equal("", RecordAndReadPowerLog(true, Item(1, DasErste, -1, 3, ESchedulerCommand.DoHibernate), Item(2, Zdf, -1, 6)));
        }
    }
}
