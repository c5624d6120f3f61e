/*
 * Windows-specific helpers: picking the data folder, preloading FFmpeg DLLs, deleting a scheduled
 * task through schtasks.exe, sleep and power-off through Win32 calls, and installing or
 * uninstalling the entry assembly as a service.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CPC.Scheduler;

namespace CommonWin32
{
    public static class Win32DataPath
    {
        public static string LookApplicationDataPath()
        {
            // The executable's folder is used when ProgTV.ini sits beside it; otherwise the
            // ProgDVB folder under common application data is used, and a trailing separator is
            // always appended.
            string folder = Path.GetDirectoryName(typeof(Win32DataPath).Assembly.Location);
            if (!File.Exists(Path.Combine(folder, "ProgTV.ini")))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ProgDVB");
            return folder + Path.DirectorySeparatorChar;
        }
    }

    public static class WinApiWrapper
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibrary(string fileName);

        public static void PreloadFFmpeg(string folder)
        {
            // Every av*.dll in the folder is loaded before any sw*.dll.
            foreach (string pattern in new string[] { "av*.dll", "sw*.dll" })
            {
                foreach (string file in Directory.GetFiles(folder, pattern))
                    LoadLibrary(file);
            }
        }
    }

    public static class Win32TaskScheduler
    {
        public static bool DeleteSchedulerJobInOS(SchedulerItem item)
        {
            // The task name is "ProgDVB_" plus the item id, so id 7 deletes "ProgDVB_7"; /F skips
            // confirmation. The call blocks until schtasks exits, and only exit code 0 counts as
            // success.
            using (Process process = Process.Start("schtasks.exe", "/Delete /TN ProgDVB_" + item.m_ID + " /F"))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }

    public static class SleepControl
    {
        const uint EWX_FORCE = 0x4;
        const uint EWX_POWEROFF = 0x8;

        [DllImport("powrprof.dll")]
        static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(uint flags, uint reason);

        public static void Sleep(bool hibernate)
        {
            SetSuspendState(hibernate, false, false);
        }

        public static void PowerOff(bool force)
        {
            // With force set, the flags combine to 0x8 | 0x4 = 0xC.
            ExitWindowsEx(EWX_POWEROFF | (force ? EWX_FORCE : 0), 0);
        }
    }
}

namespace CommonWin32.ProgDvbExtAPI
{
    public static class NtService
    {
        public static void InstallProgService(bool uninstall)
        {
            using (AssemblyInstaller installer = new AssemblyInstaller(Assembly.GetEntryAssembly(), null))
            {
                // One state dictionary is shared by Install and Commit so that Commit sees what
                // Install recorded; uninstall starts from an empty one.
                IDictionary state = new Hashtable();
                installer.UseNewContext = true;
                if (uninstall)
                {
                    installer.Uninstall(state);
                }
                else
                {
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        }
    }
}

namespace CommonApplicationData
{
    public class MyDialogOwner
    {
    }
}
