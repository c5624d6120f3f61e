/*
 * Runs a loopback TCP control channel on port 21800 between the service and a UI client. It serves
 * one client at a time, and messages are UTF-8 text lines ending in a newline.
 * Server_ConnectionInit must succeed before the wait call, which accepts a pending client and maps
 * the next line "TRY" to 0 and "FORCE" to 1. Replies and status lists go out through Send. When a
 * connection is found closed, or a read or write fails, the client and the receive buffer are
 * reset so the next client starts clean.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BaseTypes;

namespace CommonWin32.ProgService
{
    public class RecordServiceStatus
    {
        public int m_SchedulerID;
        public DateTime m_UtcStartTime;
        public int m_Duration;
        public string m_Name;
        public Channel m_Channel;
        public string m_RecordStatus;
    }

    public static class ProgSchedulerWrapper
    {
        const int cPort = 21800;

        static TcpListener g_Listener;
        static TcpClient g_Client;
        static string g_Received = "";

        public static bool Server_ConnectionInit(string exePath, Tools.Log log)
        {
            try
            {
                // The listener binds to loopback only; a SocketException, for example when the
                // port is in use, leaves g_Listener null and returns false.
                g_Listener = new TcpListener(IPAddress.Loopback, cPort);
                g_Listener.Start();
                return true;
            }
            catch (SocketException)
            {
                g_Listener = null;
                return false;
            }
        }

        public static void Server_ConnectionDone()
        {
            CloseClient();
            g_Listener?.Stop();
            g_Listener = null;
        }

        public static int Wait_TryControlEvent_ForceControlEvent_WinMsgCicle(int ms)
        {
            if (g_Client == null)
            {
                // Poll takes microseconds, so ms is multiplied by 1000; with no pending connection
                // in time, the call returns -1.
                if (!g_Listener.Server.Poll(ms * 1000, SelectMode.SelectRead))
                    return -1;
                // After accepting, the same call waits up to another ms for the first line.
                g_Client = g_Listener.AcceptTcpClient();
            }
            string line = ReadLine(ms);
            if (line == "TRY")
                return 0;
            if (line == "FORCE")
                return 1;
            // -1 covers a timeout, a closed connection and any other text.
            return -1;
        }

        public static void Server_ControlToUI()
        {
            Send("CONTROL_TO_UI\n");
        }

        public static void Server_CancelTakeControl()
        {
            Send("CANCEL\n");
        }

        public static bool Server_ControlToService()
        {
            return Send("CONTROL_TO_SERVICE\n");
        }

        public static bool Server_SendStatus(List<RecordServiceStatus> list)
        {
            // The header "STATUS n" is followed by n lines, for example "3|News||<start time in o
            // format>|60|<status>", where a null channel leaves the third field empty. Invariant
            // culture keeps numbers and times independent of locale.
            StringBuilder text = new StringBuilder("STATUS " + list.Count + "\n");
            foreach (RecordServiceStatus status in list)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3:o}|{4}|{5}\n", status.m_SchedulerID, status.m_Name,
                    status.m_Channel?.m_Caption, status.m_UtcStartTime, status.m_Duration, status.m_RecordStatus);
            }
            return Send(text.ToString());
        }

        public static bool Server_CheckClient()
        {
            if (g_Client == null)
                return false;
            Socket socket = g_Client.Client;
            // A socket that is readable yet has zero bytes available means the peer closed, so the
            // client is dropped.
            if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
            {
                CloseClient();
                return false;
            }
            return true;
        }

        static string ReadLine(int ms)
        {
            // The socket is read only when no complete line is buffered, and at most one Receive
            // happens per call, so a line split across packets returns null until a later call
            // completes it.
            if (g_Received.IndexOf('\n') < 0)
            {
                if (!g_Client.Client.Poll(ms * 1000, SelectMode.SelectRead))
                    return null;
                byte[] buffer = new byte[1024];
                int count = 0;
                try
                {
                    // A SocketException leaves count at 0, which the next check treats the same as
                    // a closed connection.
                    count = g_Client.Client.Receive(buffer);
                }
                catch (SocketException)
                {
                }
                if (count == 0)
                {
                    CloseClient();
                    return null;
                }
                g_Received += Encoding.UTF8.GetString(buffer, 0, count);
            }
            int end = g_Received.IndexOf('\n');
            if (end < 0)
                return null;
            // Trim also removes a trailing CR, so clients that send CRLF lines still match "TRY"
            // and "FORCE".
            string line = g_Received.Substring(0, end).Trim();
            g_Received = g_Received.Substring(end + 1);
            return line;
        }

        static bool Send(string text)
        {
            if (g_Client == null)
                return false;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                g_Client.GetStream().Write(data, 0, data.Length);
                return true;
            }
            catch (IOException)
            {
                // A failed write closes the client so the next wait call accepts a new one.
                CloseClient();
                return false;
            }
        }

        static void CloseClient()
        {
            g_Client?.Close();
            g_Client = null;
            // Clearing the buffer keeps partial data from an old client out of the next client's
            // lines.
            g_Received = "";
        }
    }
}
