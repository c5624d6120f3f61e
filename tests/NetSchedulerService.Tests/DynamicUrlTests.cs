/*
 * Checks how a dynamic URL callback for a running graph is handled. A channel with no matching
 * provider is logged and ignored, and a valid one replaces the graph's channel only after the
 * callback has returned.
 */
using System.IO;
using BaseEngine;
using CPC.Engines.ProgEngine;
using EngineWrapper.ProgEngine;
using Xunit;
using static NetSchedulerService.Tests.TestData;

namespace NetSchedulerService.Tests
{
    public class DynamicUrlTests
    {
        [Fact]
        public void DynamicUrlRequestSetsTheChannelAgainOnItsGraph()
        {
            string folder = NewFolder();
            ServiceSchedulerManager service = Start(folder, false, Item(1, DasErste, -1, 30));
            try
            {
                WaitFor(() => Directory.GetFiles(folder).Length == 1);
                GraphID graph = CPC.Engines.Main.Engines.Current.Engine_GetGraphDescriptionList().m_List[0].m_GraphID;
                // Counted before the call, so only a newly written "No provider" line counts.
                int noProvider = LogCount("OnUpdateDynamicUrl Error! No provider!");

                DirectEngineApiBackApi.OnUpdateDynamicUrl(graph.UnsafeID, CableOne.ToEngineString());
                WaitFor(() => LogCount("OnUpdateDynamicUrl Error! No provider!") > noProvider);
                // The rejected update must leave the recorded channel in place.
                Assert.Equal(DasErste.ToEngineString(), IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Graph_GetChannel(graph));

                string channelRightAfterCall = null;
                CPC.PlatformDepended.Sync.AsyncCall(() =>
                {
                    DirectEngineApiBackApi.OnUpdateDynamicUrl(graph.UnsafeID, Zdf.ToEngineString());
                    channelRightAfterCall = IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Graph_GetChannel(graph);
                });
                WaitFor(() => IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Graph_GetChannel(graph) == Zdf.ToEngineString());
                // Read inside the same AsyncCall callback right after the update, the channel is
                // still the old one, so the update itself takes effect later.
                Assert.Equal(DasErste.ToEngineString(), channelRightAfterCall);
            }
            finally
            {
                service.Stop2();
            }
        }
    }
}
