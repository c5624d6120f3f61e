/*
 * Supplies implementations of the CPC platform interfaces. AsyncCall does not run actions; it adds
 * them to one static queue that every instance shares. Whatever drives the loop must call
 * TryAsycList repeatedly to run them, one per call, and Clear drops any that are still pending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static CPC.PlatformDepended;

namespace ProgDVBPlatformDependedCode
{
    public class NetServiceSync : ISync
    {
        static Queue<Action> g_Calls = new Queue<Action>();

        public override void AsyncCall(Action action)
        {
            lock (g_Calls)
                g_Calls.Enqueue(action);
        }

        /// <summary>
        /// Dequeues under the lock but runs the action outside it, so an action can queue further
        /// actions without blocking; returns false only when the queue was empty.
        /// </summary>
        public static bool TryAsycList()
        {
            Action action;
            lock (g_Calls)
            {
                if (g_Calls.Count == 0)
                    return false;
                action = g_Calls.Dequeue();
            }
            action();
            return true;
        }

        public static void Clear()
        {
            lock (g_Calls)
                g_Calls.Clear();
        }
    }

    public class NetServiceLocalization : ILocalization
    {
        public static string Win32GetLocalRegion()
        {
            return RegionInfo.CurrentRegion.Name;
        }
    }

    public class NetServiceSystemFunctions : ISystemFunctions
    {
    }

    public class NetServiceCPCDialogs : IDialogs
    {
    }

    public class Win32FileSystem : IFileSystem
    {
    }

    public class Win32AudioPlatformApi : IAudioPlatformApi
    {
    }
}
