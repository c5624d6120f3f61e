/*
 * Connects the providers engine to the application. Init copies the channel list, logs folder and
 * dialog implementation from InitParameters into static state. AfterInitOfUI marks the UI as ready
 * in the PEMain singleton, and Done empties the provider and tuner lists. Dialog requests then go
 * through the static Dialogs field to whatever IDialogsInterface the host supplied.
 */
using System;
using System.Collections.Generic;
using BaseTypes;
using CommonApplicationData;
using CPC;
using NoPCL;
using Providers;

namespace ProvidersEngine
{
    public class InitParameters
    {
        public ChList.ChannelList ChannelList;
        public IDialogsInterface DialogsApi;
        public string m_HistoryFileUri;
        public PclFolder LogsPath;
        public PclFolder ApplicationDataPath;
        public PclFolder ApplicationRootPath;
        public string ApplicationVersion;
        public bool bIsProVersion;
        public string LastVersionOnSiteCfgPrefix;
    }

    public class PEMain
    {
        public static PEMain st = new PEMain();

        public bool g_bCommandLinePresent = false;
        public bool g_bUIInited = false;
    }

    public class ProviderPropertiesDlgParams
    {
    }

    /// <summary>
    /// Carries a callback that takes a bool; the settings dialogs receive it so they can report
    /// their outcome back to the caller.
    /// </summary>
    public class DialogResultAction
    {
        public Action<bool> Action;
    }

    public interface IDialogsInterface
    {
        void ProviderPropertiesDlg(ProviderPropertiesDlgParams prms);
        bool ScannerReportDlg(MyDialogOwner parent, List<Channel> new_channel_list, List<Channel> old_channel_list);
        void LnbSettingDlg(MyDialogOwner owner, Providers.Satellite.Objects.Lnb lnb, DialogResultAction result_action);
        void DiseqPositionerDlg(MyDialogOwner owner, Providers.Satellite.Objects.Positioner obj, DialogResultAction result_action);
        void SwitchSettingsDlg(MyDialogOwner owner, Providers.Satellite.Objects.Switch sw, DialogResultAction action);
        void AskParentPasswordDlgIfNeed(Providers.ProviderType.ShowBasicDialogParams p);
        bool ChannelListPropertiesDlg(MyDialogOwner parent, ChList.ChannelTree tree, bool new_form);
    }

    public static class ProvidersEngineInterface
    {
        public static IDialogsInterface Dialogs;

        /// <summary>
        /// Must run before code reads Dialogs or MyFolders.GetLogsPath, which stay null until it
        /// does; it also replaces the global channel list ChList.ChannelList._m with the one in
        /// ipar.
        /// </summary>
        public static void Init(InitParameters ipar, MyDialogOwner owner, string commandLine)
        {
            ChList.ChannelList._m = ipar.ChannelList;
            Tools.MyFolders.SetLogsPath(ipar.LogsPath);
            Dialogs = ipar.DialogsApi;
        }

        /// <summary>
        /// Empties both global lists, so FindProviderForDeviceID returns null afterwards until
        /// providers are added again.
        /// </summary>
        public static void Done()
        {
            ProvidersManager._m.m_Providers.Clear();
            TvSourcesManager._m.m_Tuners.Clear();
        }

        public static void AfterInitOfUI()
        {
            PEMain.st.g_bUIInited = true;
        }
    }
}
