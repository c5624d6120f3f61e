/*
 * Installs Win32 implementations into the shared CPC.PlatformDepended slots and picks the default
 * playback ways by whether LibVlc is possible. PreInit assigns every slot unconditionally, so
 * calling it again replaces each earlier instance with a new one.
 */
namespace Win32PlatformDependedCode
{
    class Win32PlatformDependedCodeManager
    {

        public static void PreInit()
        {
            if (CPC.Customization.GlobalCPC.IsLibVlcPossible == true)
            {
                // With LibVlc available, only the second way uses the LibVlc player; the first and
                // third stay on ProgEngine.
                CPC.PlatformDepended.DefaultPlaybackSettings = new CPC.PlatformDepended.DefImplementation.DefaultPlaybackSettings(
                        BaseTypes.EPlayerWay.Audio_ProgEngine_Video, BaseTypes.EPlayerWay.Audio_LibVlcPlayer_Video, BaseTypes.EPlayerWay.Audio_ProgEngine_Video, false);
            }
            else
            {
                // Without LibVlc, the first two ways fall back to FfPlayer while the third stays
                // on ProgEngine, so the branches differ only in their first two arguments.
                CPC.PlatformDepended.DefaultPlaybackSettings = new CPC.PlatformDepended.DefImplementation.DefaultPlaybackSettings(
                        BaseTypes.EPlayerWay.Audio_FfPlayer_Video, BaseTypes.EPlayerWay.Audio_FfPlayer_Video, BaseTypes.EPlayerWay.Audio_ProgEngine_Video, false);

            }

            // Device info comes from this namespace's own class, while the services below come
            // from ProgDVBPlatformDependedCode.
            CPC.PlatformDepended.PlatformDeviceInfo = new Win32PlatformDeviceInfo ();
            CPC.PlatformDepended.FileSystem = new ProgDVBPlatformDependedCode.Win32FileSystem();
            CPC.PlatformDepended.EnginesCreator = new ProgDVBPlatformDependedCode.Win32PlaybackEnginesCreator();
            CPC.PlatformDepended.SchedulerPlatformApi = new ProgDVBPlatformDependedCode.Win32SchedulerPlatformApi();
            CPC.PlatformDepended.AudioPlatformApi = new ProgDVBPlatformDependedCode.Win32AudioPlatformApi();
            CPC.PlatformDepended.Sync = new ProgDVBPlatformDependedCode.NetServiceSync();
            CPC.PlatformDepended.Localization = new ProgDVBPlatformDependedCode.NetServiceLocalization();
            CPC.PlatformDepended.SystemFunctions = new ProgDVBPlatformDependedCode.NetServiceSystemFunctions();
            CPC.PlatformDepended.Dialogs = new ProgDVBPlatformDependedCode.NetServiceCPCDialogs();
        }

    }
}
