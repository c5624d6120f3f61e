/*
 * Forwards each call to the matching static ProgSchedulerWrapper server function. The calls hand
 * control between the service and the UI client and check whether a client is present. The class
 * keeps no state.
 */
using NoPCL;
using Tools;
using CommonWin32.ProgService;

using CPC;
using CPC.Scheduler;

namespace NetSchedulerService
{
    class NetServiceCommunication
    {
        internal void Server_ControlToUI()
        {
            ProgSchedulerWrapper.Server_ControlToUI();
        }
        internal void Server_CancelTakeControl()
        {
            ProgSchedulerWrapper.Server_CancelTakeControl();
        }
        internal bool Server_CheckClient()
        {
            return ProgSchedulerWrapper.Server_CheckClient();
        }

        internal bool Server_ControlToService()
        {
            return ProgSchedulerWrapper.Server_ControlToService();
        }
    }
}
