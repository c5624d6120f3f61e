/*
 * Loads engine options from two INI files, where the OS-specific file overrides the common one,
 * and then pushes the record folder, language and codec capabilities to the engine. Logging
 * options load only once per process.
 */
using BaseEngine;
using CPC.Engines.ProgEngine;
using Tools;

namespace CPC.Engines.Settings
{
    public static class CpcEnginesOptions
    {
        public static ELogMode LogEnabled = ELogMode.doNotWriteLog;
        static string g_LogPath;
        static bool g_bLoaded = false;

        internal static string Read(NetIniFile osIni, NetIniFile commonIni, string section, string key)
        {
            // The common file's value, or "" when it has none, is the default for the OS file, so
            // an OS entry always wins.
            return osIni.ReadString(section, key, commonIni.ReadString(section, key, ""));
        }

        public static void LoadSettingsIfFirstTime(NetIniFile osIni, NetIniFile commonIni)
        {
            // The flag is set before reading, so later calls return at once even if they pass
            // different files.
            if (g_bLoaded)
                return;
            g_bLoaded = true;
            bool enabled = osIni.ReadBool("Options", "EnableLogs", commonIni.ReadBool("Options", "EnableLogs", false));
            LogEnabled = enabled ? ELogMode.WriteLog : ELogMode.doNotWriteLog;
            g_LogPath = Read(osIni, commonIni, "Options", "LogPath");
        }

        public static string GetConfigLogPath()
        {
            return g_LogPath;
        }
    }

    public static class EnginesSettings
    {
        public class RecordSettings
        {
            public string m_Folder = "";
            public bool m_AndroidMediaStoreMode = false;
        }

        public static RecordSettings Record = new RecordSettings();

        public static void Load2(NetIniFile osIni, NetIniFile commonIni, string sectionPrefix)
        {
            // The section name is built from the prefix, so prefix "TV_" reads section
            // "TV_AVManager_Record".
            Record.m_Folder = CpcEnginesOptions.Read(osIni, commonIni, sectionPrefix + "AVManager_Record", "RecordPath");
        }
    }

    public static class ProgDvbEngineSettings
    {
        public static void ApplySettingsAndCodecs()
        {
            IEnginePlatformApi api = IEnginePlatformApi.g_EnginePlatformApi;
            // Sends the folder as "Folder=<path>" together with Loc.Language.
            api.EnAPI_SetSettings("Folder=" + EnginesSettings.Record.m_Folder, "", "", "", "", Loc.Language);
            // PlatformDeviceInfo must already be assigned, or this line throws
            // NullReferenceException.
            api.EnAPI_SetCodecs((int)PlatformDepended.PlatformDeviceInfo.GetCodecsPossible(), "", false, false);
        }
    }
}
