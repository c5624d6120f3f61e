/*
 * Exercises the service as a process: its command-line entry under mono, in-process start and
 * stop, and the link on TCP port 21800 that CanConnect probes. It also runs a copied executable
 * under mono-service to check log history. RunMono requires a zero exit code. RunService requires
 * the port to open, the process to exit within 20 seconds of SIGTERM, and the port to close
 * afterwards.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static NetSchedulerService.Tests.TestData;

namespace NetSchedulerService.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// This is the path of the assembly under test; it is passed to mono and copied into a
        /// temporary folder for mono-service.
        /// </summary>
        static readonly string Exe = typeof(ServiceSchedulerManager).Assembly.Location;

        static string RunMono(string arguments)
        {
            // Only stderr is redirected. It is read to the end before WaitForExit, so the child
            // cannot block on a full pipe.
            ProcessStartInfo info = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Every invocation, including install and uninstall, must exit with code 0.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void InstallAndUninstallRunTheInstallerInPlaceOfTheService()
        {
            // With no argument, stderr mentions mono-service; with install or uninstall it must
            // not, which shows those arguments take another path.
            Assert.Contains("mono-service", RunMono(Exe));
            Assert.DoesNotContain("mono-service", RunMono(Exe + " install"));
            Assert.DoesNotContain("mono-service", RunMono(Exe + " uninstall"));
        }

        [Fact]
        public void StartOpensLogsAndLinkStopEndsThreadAndLink()
        {
            // A baseline count is needed because the log is shared by all tests in the run.
            int threadEnds = LogCount("End RunThread");
            ServiceSchedulerManager service = Start(NewFolder(), false);
            try
            {
                Assert.True(File.Exists(Path.Combine(DataFolder, "Logs", "Service", "Startups.log")));
                Assert.True(CanConnect());
            }
            finally
            {
                service.Stop2();
            }
            // Exactly one more "End RunThread" after Stop2 shows the worker thread ended, and the
            // refused connection shows the link closed.
            Assert.Equal(threadEnds + 1, LogCount("End RunThread"));
            Assert.False(CanConnect());
        }

        [Fact]
        public void StartFailsWhenLinkPortIsTaken()
        {
            Setup(NewFolder(), false);
            // Holding port 21800 on loopback before Start leaves the link nothing to bind. The
            // finally block frees the port for later tests.
            TcpListener other = new TcpListener(IPAddress.Loopback, 21800);
            other.Start();
            try
            {
                Assert.False(new ServiceSchedulerManager().Start(false));
            }
            finally
            {
                other.Stop();
            }
        }

        static void RunService(string folder)
        {
            // -l gives mono-service a lock file and -d a working directory in the temp folder,
            // where the test writes ProgTV.ini and expects Logs to appear.
            string arguments = "-l:" + Path.Combine(folder, "service.lock") + " -d:" + folder + " --debug " + Path.Combine(folder, "NetSchedulerService.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono-service", arguments) { UseShellExecute = false }))
            {
                WaitFor(CanConnect);
                // The extra second keeps the service running a moment after the port opens, before
                // SIGTERM is sent.
                Thread.Sleep(1000);
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                Assert.True(process.WaitForExit(20000));
            }
            Assert.False(CanConnect());
        }

        [Fact]
        public void MonoServiceKeepsHistoryOfLogsWhenLogsAreOn()
        {
            string folder = NewFolder();
            // The .so files beside the test assembly are copied next to the executable that runs
            // from the temp folder.
            foreach (string file in Directory.GetFiles(DataFolder, "*.so"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            File.Copy(Exe, Path.Combine(folder, "NetSchedulerService.exe"));
            File.WriteAllText(Path.Combine(folder, "ProgTV.ini"), "[Options]\nEnableLogs=1\n");
            string logs = Path.Combine(folder, "Logs", "Service");

            RunService(folder);
            Assert.True(File.Exists(Path.Combine(logs, "Scheduler.log")));
            // A second run with EnableLogs=1 must move the first run's logs into prev1 and start a
            // new Scheduler.log.
            RunService(folder);
            Assert.True(File.Exists(Path.Combine(logs, "prev1", "Scheduler.log")));
            Assert.True(File.Exists(Path.Combine(logs, "Scheduler.log")));

            // With EnableLogs=0 a third run still writes Scheduler.log, but no prev2 appears, so
            // the history is not extended.
            File.WriteAllText(Path.Combine(folder, "ProgTV.ini"), "[Options]\nEnableLogs=0\n");
            RunService(folder);
            Assert.True(File.Exists(Path.Combine(logs, "Scheduler.log")));
            Assert.False(Directory.Exists(Path.Combine(logs, "prev2")));
        }
    }
}
