/*
 * Windows playback-engine factory for a process without video UI. Engine creation is passed to the
 * base class, and no media-player implementation is returned. The player made for the engine
 * manager ignores channel, URL, surface and mode calls. Only pause, volume and equalizer reach the
 * native platform API.
 */
using Tools;

using CPC;

using BaseEngine;
using BaseEngine.VideoSurface;
using static CPC.PlatformDepended;
using CPC.Engines;
using CPC.Engines.ProgEngine;
using CPC.Engines.SystemPlayers;
using BaseEngine.PCL;
using CPC.Engines.SystemPlayers.MediaPlayerPlus;

namespace ProgDVBPlatformDependedCode
{
	internal class Win32PlaybackEnginesCreator : IPlaybackEnginesCreator
	{
		public override IBaseEngine Engines_CreatePlaybackEngine(GraphID graphID, EPlaybackEngineType way, ref string error)
		{
			return base.Engines_CreatePlaybackEngine(graphID, way, ref error);
		}

		public override BaseUIPlayerImplementation IMediaPlayerPlusOwner_CreatePlayerImplementation(MediaPlayerOwnerForEngine owner)
		{
			return null;
		}

        public override IUIPlayerForProgEngineManager CreatePlayerForProgEngineManager(ProgDvbGraph en, IEnginePlatformApi api)
        {
            return new ProgDVBUIPlayerForProgEngineManager(en);
        }

        public class ProgDVBUIPlayerForProgEngineManager : IUIPlayerForProgEngineManager
        {
			private ProgDvbGraph _ProgDvbGraph;


            public ProgDVBUIPlayerForProgEngineManager(ProgDvbGraph en)
            {
				_ProgDvbGraph = en;
            }
			/// <summary>
			/// Reports picture-in-picture as supported.
			/// </summary>
			public bool IsPipSupported()
			{
				return true;
			}
			public void BeforeSetChannel(BaseTypes.EPlayerWay mode, int setChannelID, BaseTypes.Channel ch)
            {
            }
            public void PlayUrl(int setChannelID, string url, bool froceStop)
            {
            }
            public void SetSurface(VideoSurfaceWrapper s, string debugStr)
            {
            }
            public void OnStopChannel()
			{		
            }

            /// <summary>
            /// Pause is passed straight to the default platform API's OS wrapper for the given
            /// graph.
            /// </summary>
            public BaseEngine.Graph.EPauseResult Engine_Pause(GraphID id)
            {
                return EnginePlatformApiCPCImp.g_DefaultEnginePlatformApi.OsWrapper.EnAPI_Graph_Pause(id);
            }
            public void Engine_StopBeforUseTimeShift()
			{	
            }

            public void SetVideoWindowController(IVideoWindowController ipi)
            {
            }
            public void ChangePlaybackMode(int setChID, BaseTypes.EPlayerWay mode)
            {
            }

            public void SetVolume(float volumeLog, float volumeLine)
            {
                // Only the linear volume is used, scaled to an integer percentage: 0.75 becomes
                // 75, and the cast truncates, so 0.999 becomes 99. The logarithmic value is
                // ignored.
                IEnginePlatformApi.g_EnginePlatformApi.EnAPI_SetVolume_loc((int)(volumeLine * 100.0f));
            }

            /// <summary>
            /// isPossibleNow is true only when the audio processor state is Exist. Null is returned
            /// only for NotExist, so any other state returns the passed implementation while
            /// reporting it as not possible now.
            /// </summary>
            public IEqualizerImplementation Engine_GetEqualizer(bool force, out bool isPossibleNow, IEqualizerImplementation engineApi)
            {
                IEnginePlatformApi.EAPState bIsPressent = IEnginePlatformApi.g_EnginePlatformApi.EnAPI_AP_IsPressent();
                isPossibleNow = bIsPressent == IEnginePlatformApi.EAPState.Exist;
                return bIsPressent == IEnginePlatformApi.EAPState.NotExist ? null : engineApi;
            }
        }
    }
}
