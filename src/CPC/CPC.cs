/*
 * Holds the process-wide hooks that platform and application code assign at startup: the owner
 * callback, locale strings and the PlatformDepended service slots, which stay null until set.
 * TvSourcesManager builds its tuner list from the engine's device list.
 * StartDevicesAndUpdateTuners2 starts the engine, parses one tuner per line, hands the same text
 * back to the engine to start the devices, then runs the caller's callback.
 * StartupInitSettingsAndUpdateProvidersIfNeed_FromStartApplication reads m_Tuners, so it adds
 * nothing unless the tuner list was filled first. The find helpers resolve a provider for a
 * channel through ProvidersManager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BaseEngine;
using BaseTypes;
using CommonApplicationData;
using CPC.Engines;
using CPC.Engines.ProgEngine;
using CPC.Engines.SystemPlayers;
using CPC.Engines.SystemPlayers.MediaPlayerPlus;
using CPC.Scheduler;
using Providers;

namespace CPC
{
    public static class CpcApi2
    {
        public interface ICpcOwnerApi
        {
            bool GetChannelListStateIsAllChannels();
            void DoScanProviders(List<Provider> providers);
        }

        public static ICpcOwnerApi Owner;

        /// <summary>
        /// Owner remains null until this runs, so callers of its members depend on Init having been
        /// called first.
        /// </summary>
        public static void Init(ICpcOwnerApi owner)
        {
            Owner = owner;
        }
    }

    public static class Loc
    {
        public static string Region;
        /// <summary>
        /// Language starts as an empty string while Region starts as null; ProgDvbEngineSettings
        /// passes Language to the engine as is.
        /// </summary>
        public static string Language = "";

        public static void InitWithoutUIC(string region, string language)
        {
            Region = region;
            Language = language;
        }
    }

    public static class PlatformDepended
    {
        public abstract class IPlatformDeviceInfo
        {
            public abstract bool IsAc3PossibleForProgEngine();
            public abstract ECodecPossible GetCodecsPossible();
            public abstract string GetDeviceModelID();
            public abstract void AddOSInfo(StringBuilder sb, bool verbose);
        }

        public abstract class IPlaybackEnginesCreator
        {
            /// <summary>
            /// Only PlaybackDirect produces an engine; any other value writes an error text naming
            /// the value and returns null, and Main.CreatePlaybackWayEngineIfNeedHelper stores that
            /// null as the current engine.
            /// </summary>
            public virtual IBaseEngine Engines_CreatePlaybackEngine(GraphID graphID, EPlaybackEngineType way, ref string error)
            {
                if (way == EPlaybackEngineType.PlaybackDirect)
                    return new ProgDvbEngine();
                error = "Playback engine not supported: " + way;
                return null;
            }

            public abstract BaseUIPlayerImplementation IMediaPlayerPlusOwner_CreatePlayerImplementation(MediaPlayerOwnerForEngine owner);
            public abstract IUIPlayerForProgEngineManager CreatePlayerForProgEngineManager(ProgDvbGraph en, IEnginePlatformApi api);
        }

        public abstract class ISchedulerPlatformApi
        {
            public abstract bool AddSchedulerJobInOs(SchedulerItem item);
            public abstract bool DeleteSchedulerJobInOS(SchedulerItem item);
        }

        public abstract class ISync
        {
            public abstract void AsyncCall(Action action);
        }

        public abstract class IFileSystem
        {
        }

        public abstract class IAudioPlatformApi
        {
        }

        public abstract class ILocalization
        {
        }

        public abstract class ISystemFunctions
        {
        }

        public abstract class IDialogs
        {
        }

        public class DefImplementation
        {
            public class DefaultPlaybackSettings
            {
                public EPlayerWay m_PlayerWay;
                public EPlayerWay m_AlternativePlayerWay;
                public EPlayerWay m_RecordPlayerWay;
                public bool m_Option;

                public DefaultPlaybackSettings(EPlayerWay playerWay, EPlayerWay alternativePlayerWay, EPlayerWay recordPlayerWay, bool option)
                {
                    m_PlayerWay = playerWay;
                    m_AlternativePlayerWay = alternativePlayerWay;
                    m_RecordPlayerWay = recordPlayerWay;
                    m_Option = option;
                }
            }
        }

        /// <summary>
        /// Each slot is null until platform code assigns it; ProgDvbEngineSettings reads
        /// PlatformDeviceInfo, and Main.CreatePlaybackWayEngineIfNeedHelper reads EnginesCreator.
        /// </summary>
        public static DefImplementation.DefaultPlaybackSettings DefaultPlaybackSettings;
        public static IPlatformDeviceInfo PlatformDeviceInfo;
        public static IFileSystem FileSystem;
        public static IPlaybackEnginesCreator EnginesCreator;
        public static ISchedulerPlatformApi SchedulerPlatformApi;
        public static IAudioPlatformApi AudioPlatformApi;
        public static ISync Sync;
        public static ILocalization Localization;
        public static ISystemFunctions SystemFunctions;
        public static IDialogs Dialogs;
    }

    public class TvSourceItem
    {
        public enum EObjectFindMode
        {
            SuitableForPlayback
        }

        public DeviceID m_DevID;
        public ETunerType m_TunerType;
        public string m_Name;
    }

    public class TvSourcesManager
    {
        /// <summary>
        /// Process-wide instance used as the shared tuner manager.
        /// </summary>
        public static TvSourcesManager _m = new TvSourcesManager();

        public List<TvSourceItem> m_Tuners = new List<TvSourceItem>();

        /// <summary>
        /// The engine is started before the device list is requested, and m_Tuners is cleared on
        /// each call, so repeated calls rebuild the list rather than append to it.
        /// </summary>
        public void StartDevicesAndUpdateTuners2(Action afterStart)
        {
            StaticEngine.Start();
            m_Tuners.Clear();
            string devices = IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Devices_GetList(EModuleListType.Devices);
            // A null device list is treated as empty and yields no tuners; CR and LF both split
            // lines and blank lines are dropped.
            foreach (string line in (devices ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The limit of 3 keeps any further semicolons inside the name: "12;T;Cam;A" gives
                // id 12, type text "T" and name "Cam;A". A line with fewer than three fields
                // throws IndexOutOfRangeException, a non-numeric id makes uint.Parse throw, and an
                // unknown type name makes Enum.Parse throw.
                string[] fields = line.Split(new char[] { ';' }, 3);
                TvSourceItem tuner = new TvSourceItem();
                tuner.m_DevID.All = uint.Parse(fields[0]);
                tuner.m_TunerType = (ETunerType)Enum.Parse(typeof(ETunerType), fields[1]);
                tuner.m_Name = fields[2];
                m_Tuners.Add(tuner);
            }
            // The unparsed text, including null, goes to the engine unchanged, and the callback
            // runs even when no tuners were found.
            IEnginePlatformApi.g_EnginePlatformApi.EnAPI_Devices_StartDevices(devices);
            afterStart?.Invoke();
        }

        public void StartupInitSettingsAndUpdateProvidersIfNeed_FromStartApplication(MyDialogOwner owner)
        {
            // Seeding happens only on an empty provider list; if any provider exists, nothing is
            // added even when new tuners appeared.
            if (ProvidersManager._m.m_Providers.Count != 0)
                return;
            foreach (TvSourceItem tuner in m_Tuners)
            {
                Provider provider = new Provider();
                provider.m_Params.m_DevID = tuner.m_DevID;
                provider.m_Params.m_TunerType = tuner.m_TunerType;
                provider.m_Params.m_Name = tuner.m_Name;
                ProvidersManager._m.m_Providers.Add(provider);
            }
        }

        public Provider FlexyFindProviderForChannelID(ChannelID id, ETunerType tunerType, TvSourceItem.EObjectFindMode mode)
        {
            // A provider bound to the channel's device wins; otherwise the first provider with the
            // same tuner type is used, and null comes back when neither exists.
            return ProvidersManager._m.FindProviderForDeviceID(id.m_DevID) ?? ProvidersManager._m.m_Providers.Find(p => p.m_Params.m_TunerType == tunerType);
        }

        public List<ProviderParams> FindSameDiseqTreeItems(Provider provider, ChannelID id)
        {
            List<ProviderParams> list = new List<ProviderParams>();
            // A null provider yields an empty list rather than null.
            if (provider != null)
                list.Add(provider.m_Params);
            return list;
        }
    }
}

namespace CPC.Customization
{
    public enum ECpcPlatform
    {
        RaspberryPi
    }

    /// <summary>
    /// Flag values combine bitwise, so 3 means both DirectShow and enableASIO.
    /// </summary>
    [Flags]
    public enum EEngineCustomMode
    {
        DirectShow = 1,
        enableASIO = 2
    }

    public static class GlobalCPC
    {
        public static ECpcPlatform CpcPlatform;
        public static bool IsProgDVBEnginePossible = true;
        public static bool IsLibVlcPossible = false;
        public static bool IsWinCodecsMode = false;
        public static string ApplicationName;
    }

    public static class CpcEnginesCustomManager
    {
        public static EEngineCustomMode EngineModeMask;
    }
}
