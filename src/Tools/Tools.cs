/*
 * Provides helpers for logging, folders, INI reading, file naming and XML lists. Log appends
 * timestamped lines under a lock and quietly drops a write when it is disabled, has no folder, or
 * hits an IO error. MyFolders holds the logs folder that ProvidersEngineInterface.Init sets.
 * NetIniFile parses the whole file into case-insensitive sections when it is constructed and can
 * parse it again when the file's write time changes, and XmlListFile tells a missing file apart
 * from an unreadable one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using BaseTypes;
using NoPCL;
using Providers;

namespace Tools
{
    public class Log
    {
        PclFolder m_Folder;
        string m_FileName;
        bool m_bEnabled;

        public Log(PclFolder folder, string fileName, bool enabled)
        {
            m_Folder = folder;
            m_FileName = fileName;
            m_bEnabled = enabled;
        }

        public void Write(string text)
        {
            // A disabled log or a null folder turns every write into a no-op, so anything logged
            // before the logs folder is set is lost.
            if (!m_bEnabled || m_Folder == null)
                return;
            lock (this)
            {
                try
                {
                    // Reopens the file by path on each call and appends one line with an
                    // invariant-culture time part such as 12:03:04.005; an IOException is
                    // swallowed, so IO failures never escape.
                    File.AppendAllText(m_Folder.OpenFileInfo(m_FileName).GetPath(),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    public class StartupLog : Log
    {
        public static StartupLog _mWR;

        public StartupLog(PclFolder folder, string fileName, bool enabled)
            : base(folder, fileName, enabled)
        {
            Write("Startup");
        }
    }

    public static class MyFolders
    {
        static PclFolder g_LogsPath;

        public static PclFolder GetApplicationPath()
        {
            return API.Owner.Folder_FromPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        public static PclFolder GetLogsPath()
        {
            return g_LogsPath;
        }

        public static void SetLogsPath(PclFolder folder)
        {
            g_LogsPath = folder;
        }
    }

    public class NetIniFile
    {
        PclFile m_File;
        bool m_bReloadWhenChanged;
        Encoding m_Encoding;
        DateTime m_WriteTime;
        Dictionary<string, Dictionary<string, string>> m_Sections;

        public NetIniFile(PclFile file, bool reloadWhenChanged, Encoding encoding = null)
        {
            m_File = file;
            m_bReloadWhenChanged = reloadWhenChanged;
            m_Encoding = encoding ?? Encoding.UTF8;
            Load();
        }

        /// <summary>
        /// Builds a new section table and swaps it in at the end. Trimmed [name] lines start or
        /// reopen a section, so repeated sections merge. key=value lines need a non-empty key and
        /// an earlier header, and a later duplicate wins: 'a=1' before any header is ignored, while
        /// ' Port = 80 ' under [Net] stores Port=80.
        /// </summary>
        void Load()
        {
            string path = m_File.GetPath();
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            // Records the write time before reading, so ReadString can compare against it later to
            // detect edits.
            m_WriteTime = File.GetLastWriteTimeUtc(path);
            if (File.Exists(path))
            {
                Dictionary<string, string> keys = null;
                foreach (string text in File.ReadAllLines(path, m_Encoding))
                {
                    string line = text.Trim();
                    int equal = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        if (!sections.TryGetValue(name, out keys))
                        {
                            keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            sections[name] = keys;
                        }
                    }
                    else if (keys != null && equal > 0)
                    {
                        keys[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
                    }
                }
            }
            m_Sections = sections;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            // With reloading on, every read checks the write time and parses the file again on any
            // difference, not only when the file is newer.
            if (m_bReloadWhenChanged && File.GetLastWriteTimeUtc(m_File.GetPath()) != m_WriteTime)
                Load();
            Dictionary<string, string> keys;
            string value;
            if (m_Sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
                return value;
            return defaultValue;
        }

        public bool ReadBool(string section, string key, bool defaultValue)
        {
            // Lowercasing makes 'TRUE' read as true; a missing key reads as empty, and any other
            // text such as 'yes' falls back to defaultValue.
            string value = ReadString(section, key, "").ToLower();
            if (value == "1" || value == "true")
                return true;
            if (value == "0" || value == "false")
                return false;
            return defaultValue;
        }
    }

    public static class PackedUrlInfo
    {
        /// <summary>
        /// Returns null for a null channel; otherwise returns a normal-channel copy that carries
        /// over the source's tuner type.
        /// </summary>
        public static Channel CopyOfChannelWithUnpackedUrl2(Channel channel, List<ProviderParams> providers)
        {
            if (channel == null)
                return null;
            Channel copy = channel.ToNormalChannel();
            copy.m_TunerType = channel.m_TunerType;
            return copy;
        }
    }

    public class RecordFileNameGenerator
    {
        public class EpgParams
        {
            public string m_Name;
        }

        public static RecordFileNameGenerator _m = new RecordFileNameGenerator();

        public List<string> Examples = new List<string> { "%channel%_%date%_%time%" };

        public string Make(string template, Channel0 channel, EpgParams epg, DateTime localTime)
        {
            // Placeholders are filled in before invalid characters are replaced, so characters
            // from the caption are replaced too: %channel%_%time% with caption 'News/24' at
            // 09:05:30 gives News_24_09-05-30. A null channel or null EPG data leaves its
            // placeholders empty.
            string name = template
                .Replace("%channel%", channel?.m_Caption ?? "")
                .Replace("%name%", epg?.m_Name ?? "")
                .Replace("%date%", localTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                .Replace("%time%", localTime.ToString("HH-mm-ss", CultureInfo.InvariantCulture));
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }

    static class XmlListFile
    {
        /// <summary>
        /// A missing file gives an empty list, but a read or deserialisation failure is logged and
        /// gives null, so callers must handle both results.
        /// </summary>
        internal static List<T> Load<T>(string path)
        {
            if (!File.Exists(path))
                return new List<T>();
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                CPC.Scheduler.SchedulerProcessor.Log("Error! Can't read " + path + ": " + ex.Message);
                return null;
            }
        }
    }
}
