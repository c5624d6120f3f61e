namespace Win32PlatformDependedCode
{
    class Win32PlatformDependedCodeManager
    {

        public static void PreInit()
        {
            if (CPC.Customization.GlobalCPC.IsLibVlcPossible == true)
            {
                CPC.PlatformDepended.DefaultPlaybackSettings = new CPC.PlatformDepended.DefImplementation.DefaultPlaybackSettings(
                        BaseTypes.EPlayerWay.Audio_ProgEngine_Video, BaseTypes.EPlayerWay.Audio_LibVlcPlayer_Video, BaseTypes.EPlayerWay.Audio_ProgEngine_Video, false);
            }
            else
            {
                CPC.PlatformDepended.DefaultPlaybackSettings = new CPC.PlatformDepended.DefImplementation.DefaultPlaybackSettings(
                        BaseTypes.EPlayerWay.Audio_FfPlayer_Video, BaseTypes.EPlayerWay.Audio_FfPlayer_Video, BaseTypes.EPlayerWay.Audio_ProgEngine_Video, false);

            }

            CPC.PlatformDepended.PlatformDeviceInfo = new Win32PlatformDeviceInfo ();
            CPC.PlatformDepended.FileSystem = new MeldaTraPlatformDependedCode.Win32FileSystem();
            CPC.PlatformDepended.EnginesCreator = new MeldaTraPlatformDependedCode.Win32PlaybackEnginesCreator();
            CPC.PlatformDepended.SchedulerPlatformApi = new MeldaTraPlatformDependedCode.Win32SchedulerPlatformApi();
            CPC.PlatformDepended.AudioPlatformApi = new MeldaTraPlatformDependedCode.Win32AudioPlatformApi();
            CPC.PlatformDepended.Sync = new MeldaTraPlatformDependedCode.NetServiceSync();
            CPC.PlatformDepended.Localization = new MeldaTraPlatformDependedCode.NetServiceLocalization();
            CPC.PlatformDepended.SystemFunctions = new MeldaTraPlatformDependedCode.NetServiceSystemFunctions();
            CPC.PlatformDepended.Dialogs = new MeldaTraPlatformDependedCode.NetServiceCPCDialogs();
        }

    }
}
