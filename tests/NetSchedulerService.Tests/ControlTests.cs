using System.IO;
using System.Net.Sockets;
using Xunit;
using static NetSchedulerService.Tests.TestData;

namespace NetSchedulerService.Tests
{
    public class ControlTests
    {
        static string Ask(TcpClient client, string request, string answer)
        {
            StreamReader reader = new StreamReader(client.GetStream());
            // The byte count uses the string length, which matches the UTF-8 byte count only for
            // ASCII requests.
            client.GetStream().Write(System.Text.Encoding.UTF8.GetBytes(request + "\n"), 0, request.Length + 1);
            client.ReceiveTimeout = 10000;
            string lines = "";
            string line;
            // Collects every line before the expected answer line, each ending in "\n"; a read
            // that gets no data for 10 seconds throws and fails the test.
            while ((line = reader.ReadLine()) != answer)
                lines += line + "\n";
            return lines;
        }

        static ServiceSchedulerManager StartRecording(int duration = 30)
        {
            string folder = NewFolder();
            ServiceSchedulerManager service = Start(folder, false, Item(7, DasErste, -1, duration));
            // A single file appearing in the folder is taken as the sign that the recording is
            // running.
            WaitFor(() => Directory.GetFiles(folder).Length == 1);
            return service;
        }

        [Fact]
        public void TryWhileIdleGivesControlAndControlComesBackWhenApplicationCloses()
        {
            ServiceSchedulerManager service = Start(NewFolder(), false);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 21800))
                    Ask(client, "TRY", "CONTROL_TO_UI");
                // A second TRY also gets control, which holds only if disposing the first client
                // handed control back.
                using (TcpClient client = new TcpClient("127.0.0.1", 21800))
                    Ask(client, "TRY", "CONTROL_TO_UI");
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void TryDuringRecordIsCancelledWithRecordStatus()
        {
            ServiceSchedulerManager service = StartRecording();
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 21800))
                {
                    string status = Ask(client, "TRY", "CANCEL");
                    // A TRY during recording is refused; the lines before CANCEL hold a status
                    // count and the running item's line, and the engine keeps running.
                    Assert.Contains("STATUS 1\n7|Item7|Das Erste|", status);
                    Assert.True(service._EngineAndProvidersManager.IsStarted);
                }
            }
            finally
            {
                service.Stop2();
            }
        }

        [Fact]
        public void ForceDuringRecordStopsEngineAndGivesControlUntilApplicationCloses()
        {
            ServiceSchedulerManager service = StartRecording(8);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 21800))
                {
                    Ask(client, "FORCE", "CONTROL_TO_UI");
                    Assert.False(service._EngineAndProvidersManager.IsStarted);
                }
                // After the client is gone the engine starts again and later stops, and the short
                // duration lets the second wait end.
                WaitFor(() => service._EngineAndProvidersManager.IsStarted);
                WaitFor(() => !service._EngineAndProvidersManager.IsStarted);
            }
            finally
            {
                service.Stop2();
            }
        }
    }
}
