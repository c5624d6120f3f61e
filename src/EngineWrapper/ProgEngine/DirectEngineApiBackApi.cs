/*
 * Declares the callback signatures the native engine uses to call back into managed code, each one
 * Cdecl with UTF-16 strings, along with a matching static handler. OnUpdateDynamicUrl and
 * OnUpdateRecordState forward their raw arguments to Owner, which must be assigned first.
 * DirectEngineAPIConvert turns native string pointers into managed strings, and the sequential
 * structs give the field layouts used to exchange playback and timeshift data with the engine.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CPC.Engines.ProgEngine;

namespace EngineWrapper.ProgEngine
{
    public static class DirectEngineApiBackApi
    {
        /// <summary>
        /// Must be assigned before the native side calls the two forwarding handlers, otherwise
        /// they throw NullReferenceException.
        /// </summary>
        public static IDirectEngineApiBackApiOwner Owner;

        /// <summary>
        /// Cdecl and CharSet.Unicode fix the calling convention and mark string parameters as
        /// UTF-16. Any delegate instance handed to native code must stay referenced from managed
        /// code for as long as native code may call it, because the function pointer alone does not
        /// keep the delegate alive.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnAddEpgEventHandler(string epgEvent);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnGraphEventHandler(int graphID, int graphEvent);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnAfterScanTransponderHandler(string transponder);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnChangeTunerStateHandler(uint devID, int state);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnMediaPropertiesHandler(int graphID, string properties);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnNotSupportedChannelHandler(int graphID, string text);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnTextSubtitlesHandler(int graphID, string text);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnBitmapSubtitlesHandler(int graphID, IntPtr bitmap);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnUpdateDynamicUrlHandler(int graphID, string channel);
        /// <summary>
        /// updateType and finishAction arrive as plain ints and are passed on unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnUpdateRecordStateHandler(int graphID, int recordID, int updateType, string fileName, int finishAction);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnVideoSizeHandler(int graphID, int width, int height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void UiCallHandler();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnMPOpenUrlHandler(int graphID, string url);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnChangePlaybackModeHandler(int graphID, int mode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnChannelTextInfoHandler(int graphID, string text);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnPlaybackFinishedHandler(int graphID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnOnUiCommandHandler(int cmd, string param);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnRemoteControlKeyHandler(int key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnMosaicImageHandler(int index, IntPtr bitmap);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnRequestRecreateOfSurfaceHandler(int graphID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnOnChangeSpdifOverPcmModeHandler(int graphID, bool enabled);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnUiRecordStartStopHandler(int graphID, bool start);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void OnUiRecordTrafficHandler(int graphID, long traffic);

        public static void OnAddEpgEvent(string epgEvent)
        {
        }
        public static void OnGraphEvent(int graphID, int graphEvent)
        {
        }
        public static void OnAfterScanTransponder(string transponder)
        {
        }
        public static void OnChangeTunerState(uint devID, int state)
        {
        }
        public static void OnMediaProperties(int graphID, string properties)
        {
        }
        public static void OnNotSupportedChannel(int graphID, string text)
        {
        }
        public static void OnTextSubtitles(int graphID, string text)
        {
        }
        public static void OnBitmapSubtitles(int graphID, IntPtr bitmap)
        {
        }
        public static void OnUpdateDynamicUrl(int graphID, string channel)
        {
            // Forwards the raw graph number and channel text with no conversion here.
            Owner.OnUpdateDynamicUrl(graphID, channel);
        }
        public static void OnUpdateRecordState(int graphID, int recordID, int updateType, string fileName, int finishAction)
        {
            // Passes all five arguments straight through; turning the ints into typed values is
            // left to the owner.
            Owner.OnUpdateRecordState(graphID, recordID, updateType, fileName, finishAction);
        }
        public static void OnVideoSize(int graphID, int width, int height)
        {
        }
        public static void UiCall()
        {
        }
        public static void OnMPOpenUrl(int graphID, string url)
        {
        }
        public static void OnChangePlaybackMode(int graphID, int mode)
        {
        }
        public static void OnChannelTextInfo(int graphID, string text)
        {
        }
        public static void OnPlaybackFinished(int graphID)
        {
        }
        public static void OnOnUiCommand(int cmd, string param)
        {
        }
        public static void OnRemoteControlKey(int key)
        {
        }
        public static void OnMosaicImage(int index, IntPtr bitmap)
        {
        }
        public static void OnRequestRecreateOfSurface(int graphID)
        {
        }
        public static void OnOnChangeSpdifOverPcmMode(int graphID, bool enabled)
        {
        }
        public static void OnUiRecordStartStop(int graphID, bool start)
        {
        }
        public static void OnUiRecordTraffic(int graphID, long traffic)
        {
        }
    }

    public static class DirectEngineAPIConvert
    {
        /// <summary>
        /// IntPtr.Zero maps to null instead of throwing; otherwise UTF-16 characters are read up to
        /// the first null terminator.
        /// </summary>
        public static string MyPtrToString(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUni(ptr);
        }

        /// <summary>
        /// The length is found by scanning for a zero byte, then those bytes are copied and decoded
        /// as UTF-8. For bytes 0x48 0x69 0x00 the length is 2, giving "Hi"; a leading zero byte
        /// gives an empty string.
        /// </summary>
        public static string MyPtrToStringUTF(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
                length++;
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>
    /// Sequential layout means field order and types must match the native struct exactly;
    /// reordering, adding or retyping a field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeGraphPlaybackInfo
    {
        public int TunerType;
        public int m_SignalInfo_LevelOrBufferingPercent;
        public int m_SignalInfo_LevelMDecibelOrMinus;
        public int m_SignalInfo_QualityOrMinus;
        public int m_SignalInfo_bSignalLockedOrMinus;
        public int m_SignalInfo_bSignalPresentOrMinus;
        /// <summary>
        /// Default struct marshaling turns a bool field into a 4-byte value, so these fields take
        /// four bytes each in the native layout.
        /// </summary>
        public bool m_SignalInfo_bErrorMessagePresent;
        /// <summary>
        /// A long field is 8 bytes and follows the platform's alignment rules, so padding may sit
        /// before it.
        /// </summary>
        public long m_SignalInfo_TrafficCounter;
        public int m_SignalInfo_NetworkStatus;
        public long m_SignalInfo_DroppedTraffic;
        public int m_SignalInfo_TrafficSpeedCurrent;
        public int m_SignalInfo_TrafficSpeedMiddle;
        public int m_DVB_SNR;
        public int m_DVB_BER;
        public int m_DVB_MIN_SNR;
        public int m_SignalInfo_Peers;
        public bool bIsPaused;
        public bool bIsCrypted2;
        public bool bNoKey;
        public bool IsMoreOneStream;
        public int EnginePlayBackMode;
        public bool bIsTS;
        public int VideoType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NativeTimeShiftStatus
    {
        /// <summary>
        /// Seven 64-bit time values are followed by three ints; their order must match the native
        /// side.
        /// </summary>
        public long m_UtcBeginTime;
        public long m_UtcEndTime;
        public long m_UtcViewTime;
        public long m_UtcRecordTime;
        public long m_UtcStartRecordTime;
        public long m_UtcEngineStartTime;
        public long m_UtcProviderStartTime;
        public int m_BufferUsedInPercent;
        public int m_Generation;
        public int m_PlaybackType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NativeGetErrorText
    {
        /// <summary>
        /// With CharSet.Unicode, this string field is marshaled as a pointer to a UTF-16 string.
        /// </summary>
        public string m_ErrorText;
    }
}
