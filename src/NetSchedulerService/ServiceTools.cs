using System;
using System.IO;
using System.Reflection;
using CommonWin32;
using CPC.Scheduler;
using NoPCL;
using Tools;

namespace NetSchedulerService
{

    /// <summary>
    /// Static helpers for logging, config files and paths. Values are looked up on first use and
    /// cached in statics.
    /// </summary>
    class ServiceTools
    {
        static string _LogsPath;

        #region Logging

        /// <summary>
        /// Always writes to the scheduler log. In console mode it also echoes to the console with
        /// the local short time.
        /// </summary>
        static public void Log(string text)
        {
            SchedulerProcessor.Log(text);
            if (ServiceSchedulerManager.m_bConsoleMode)
            {
                Console.WriteLine(string.Format("{0} {1}", DateTime.Now.ToShortTimeString(), text));
            }
        }

        #endregion
        #region File paths

        static public string GetUIConfigName()
        {
            // Names are appended by plain concatenation; no separator is inserted.
            return GetApplicationDataPath() + "ProgTV.ini";
        }

        static public string GetEngineConfigName()
        {
            return GetApplicationDataPath() + "ProgDVBEngine.ini";
        }

        static public string GetEngineModulesConfigName()
        {
            return GetApplicationDataPath() + "ProgDVBModules.ini";
        }

        static NetIniFile m_CommonIni = null;
        static NetIniFile m_OsIni = null;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static NetIniFile UI_CommonIni
        {
            get
            {
                if (m_CommonIni == null) m_CommonIni = new NetIniFile(GetApplicationDataPathFolder().OpenFileInfo("ProgTV.ini"), true, null);
                return m_CommonIni;
            }
        }

        public static NetIniFile UI_OsIni
        {
            get
            {
                if (m_OsIni == null) m_OsIni = new NetIniFile(GetApplicationDataPathFolder().OpenFileInfo("ProgTV.win.ini"), true, null);
                return m_OsIni;
            }
        }


        static string m_ProgDvbDataPath = "";
        static public string GetApplicationDataPath()
        {
            if (m_ProgDvbDataPath == "")
            {
                m_ProgDvbDataPath = Win32DataPath.LookApplicationDataPath();
            }
            return m_ProgDvbDataPath;
        }

        static public PclFolder GetApplicationDataPathFolder()
        {
            return NoPCL.API.Owner.Folder_FromPath(GetApplicationDataPath());
        }

        static public string GetMyRootPath()
        {
            Assembly assm = Assembly.GetExecutingAssembly();

            // The result always ends with a backslash.
            return Path.GetDirectoryName(assm.Location) + "\\";
        }

        static public PclFolder GetMyRootPathFolder()
        {
            return NoPCL.API.Owner.Folder_FromPath(GetMyRootPath());
        }

        #endregion
        #region Services settings

        static public bool IsLogsEnabled()
        {
            return (int)CPC.Engines.Settings.CpcEnginesOptions.LogEnabled != 0;
        }

        static public string GetRecordFileNameFormat()
        {
            // The default is the first generator example, or "%channel%" if there is none. The ini
            // value overrides it.
            string sFormat = Tools.RecordFileNameGenerator._m.Examples.Count>0 ? Tools.RecordFileNameGenerator._m.Examples[0] : "%channel%";
            sFormat = UI_OsIni.ReadString("AVManager_Record", "RecordFormat", sFormat);
            return sFormat;
        }

        static public string GetMsSchedulerLogin()
        {
            return UI_OsIni.ReadString("Options", "SchedulerLogin", "");
        }


        static public string GetMsSchedulerPassword()
        {
            return UI_OsIni.ReadString("Options", "SchedulerPassword", "");
        }

        #endregion

        /// <summary>
        /// Runs the setup once. Later calls return the cached path. The folder is tried as the
        /// configured log path, then the data path plus "Logs", then a fixed fallback. If neither
        /// of the last two can be created, "" is returned and _LogsPath stays unset, so the next
        /// call tries again.
        /// </summary>
        public static string GetLogsDirectoryPathAndRemeveOld(string fname)
        {
            if(string.IsNullOrEmpty(_LogsPath))
            {
                //Make Logs\Service directory
                string sp = CPC.Engines.Settings.CpcEnginesOptions.GetConfigLogPath();
            if (string.IsNullOrEmpty(sp))
            {
                sp = ServiceTools.GetApplicationDataPath() + "Logs";
            }
            if (!Directory.Exists(sp))
            {
                try
                {
                    Directory.CreateDirectory(sp);
                }
                catch
                {
                        sp = "c:\\ProgDVBEngineLogs";
                        try
                        {
                            Directory.CreateDirectory(sp);
                        }
                        catch
                        {
                            return "";
                        }
                    }
            }

                // The base folder is stored first, so fname is deleted from the base folder and
                // not from Service.
                _LogsPath = sp;

                string File = Path.Combine(sp, fname);
            if (System.IO.File.Exists(File))
            {
                try
                {
                    System.IO.File.Delete(File);
                }
                catch
                {
                }
            }

                _LogsPath = Path.Combine(_LogsPath, "Service");

            // Only an existing Service folder has its history rotated; a new one starts empty.
            if (!Directory.Exists(_LogsPath))
            {
                try
                {
                        Directory.CreateDirectory(_LogsPath);
                }
                catch
                {
                }
            }
            else
            {
                    StepLogsHistory();
                }

                Log("Start test");
        }

            return _LogsPath;
        }


        /// <summary>
        /// Deletes top-level files only and stops at the first failure.
        /// </summary>
        static private void DeleteLogs(string path)
        {
            try
            {
                string[] aFiles = Directory.GetFiles(path, "*.*");
                foreach (string sFile in aFiles)
                {
                    File.Delete(sFile);
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Keeps three generations: prev3 is removed, prev2 becomes prev3, prev1 becomes prev2, and
        /// the current files move into a fresh prev1. Nothing happens when logging is disabled.
        /// Each step ignores its own errors.
        /// </summary>
        static private void StepLogsHistory()
        {
            if (!IsLogsEnabled()) return;

            string path = _LogsPath + Path.DirectorySeparatorChar;
            int nPrevns = 3;

            try
            {
                string sOld = path + "prev" + nPrevns.ToString();
                if (Directory.Exists(sOld))
                {
                    DeleteLogs(sOld);
                    Directory.Delete(sOld);
                }
            }
            catch
            {
            }

            for (int n = (nPrevns - 1); n > 0; n--)
            {
                try
                {
                    string sOld = path + "prev" + n.ToString();
                    string sNew = path + "prev" + (n + 1).ToString();
                    if (Directory.Exists(sOld))
                    {
                        if (Directory.Exists(sNew))
                        {
                            DeleteLogs(sNew);
                            Directory.Delete(sNew);
                        }
                        Directory.Move(sOld, sNew);
                    }
                }
                catch
                {
                }
            }

            try
            {
                // prev1 normally was moved away above. If that failed, it still exists and is
                // emptied here.
                string sPrev1Path = path + "prev" + 1.ToString();
                if (Directory.Exists(sPrev1Path))
                {
                    DeleteLogs(sPrev1Path);
                }
                Directory.CreateDirectory(sPrev1Path);

                // Only top-level files move, so the prevN folders stay in place.
                string[] aFiles = Directory.GetFiles(path, "*.*");
                foreach (string sFile in aFiles)
                {
                        string sNewPath = sPrev1Path + Path.DirectorySeparatorChar + Path.GetFileName(sFile);
                        File.Move(sFile, sNewPath);
                    }
            }
            catch
            {
            }
        }
    }
}
