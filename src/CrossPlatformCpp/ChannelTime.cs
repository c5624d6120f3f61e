/*
 * Stores the UTC time and channel of the last channel change; GetTimeForOtt returns that time, or
 * the current UTC time while the DateTime.MinValue start value is still unchanged.
 */
using System;
using BaseTypes;

namespace CrossPlatformCpp
{
    public static class ChannelTime
    {
        static DateTime g_UtcTime = DateTime.MinValue;
        static Channel g_Channel;

        public static void OnChangeChannel(DateTime utcTime, Channel channel)
        {
            g_UtcTime = utcTime;
            g_Channel = channel;
        }

        public static DateTime GetTimeForOtt()
        {
            return g_UtcTime == DateTime.MinValue ? DateTime.UtcNow : g_UtcTime;
        }
    }
}
