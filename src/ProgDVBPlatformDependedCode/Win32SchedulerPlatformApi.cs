/*
 * Windows scheduler hooks. Adding an OS job always reports false without creating anything.
 * Deletion goes to the Win32 task scheduler helper, and its result is returned.
 */
using CPC;
using CPC.Scheduler;
using static CPC.PlatformDepended;

using CommonWin32;

namespace ProgDVBPlatformDependedCode
{
    class Win32SchedulerPlatformApi : ISchedulerPlatformApi
    {
        public override bool AddSchedulerJobInOs(SchedulerItem item)
        {
            return false;
        }
        public override bool DeleteSchedulerJobInOS(SchedulerItem item)
        {
            return Win32TaskScheduler.DeleteSchedulerJobInOS(item);
        }

    }
}
