/*
 * Core identifiers and channel types shared by the engine and scheduler code. A channel is keyed
 * by a device number plus an Sid, and Channel0 converts to and from the "Key=Value;..." text that
 * the engine API exchanges.
 */
namespace BaseTypes
{
    public struct DeviceID
    {
        public uint All;

        public static DeviceID Empty = new DeviceID();
    }

    public class ChannelID
    {
        public DeviceID m_DevID;
        public int m_Sid;

        /// <summary>
        /// Orders by device first and uses the Sid only as a tie-break: (DevID 1, Sid 9) sorts
        /// before (DevID 2, Sid 0), and equal pairs give 0.
        /// </summary>
        public int CompareIDes(ChannelID id)
        {
            int result = m_DevID.All.CompareTo(id.m_DevID.All);
            return result != 0 ? result : m_Sid.CompareTo(id.m_Sid);
        }
    }

    public class Channel0
    {
        public ChannelID m_ID = new ChannelID();
        public string m_Caption;

        /// <summary>
        /// The new Channel shares this object's ChannelID instance rather than a copy, and its
        /// tuner type stays Unknown.
        /// </summary>
        public Channel ToNormalChannel()
        {
            Channel channel = new Channel();
            channel.m_ID = m_ID;
            channel.m_Caption = m_Caption;
            return channel;
        }

        public string ToEngineString()
        {
            return string.Format("DevID={0};Sid={1};Caption={2}", m_ID.m_DevID.All, m_ID.m_Sid, m_Caption);
        }

        public static Channel0 FromEngineString(string text)
        {
            Channel0 channel = new Channel0();
            // A limit of three pieces keeps any ';' inside the trailing Caption, so
            // "DevID=5;Sid=2;Caption=A;B" yields the caption "A;B". Unknown keys are skipped, and
            // a non-numeric DevID or Sid makes Parse throw.
            foreach (string field in text.Split(new char[] { ';' }, 3))
            {
                string[] pair = field.Split(new char[] { '=' }, 2);
                if (pair[0] == "DevID")
                    channel.m_ID.m_DevID.All = uint.Parse(pair[1]);
                else if (pair[0] == "Sid")
                    channel.m_ID.m_Sid = int.Parse(pair[1]);
                else if (pair[0] == "Caption")
                    channel.m_Caption = pair[1];
            }
            return channel;
        }
    }

    public class Channel : Channel0
    {
        public ETunerType m_TunerType;
    }

    public enum ETunerType
    {
        Unknown,
        DVB_S,
        DVB_T,
        DVB_C,
        IPTV
    }

    public static class TunerTypes
    {
        /// <summary>
        /// A plain cast: 2 becomes DVB_T, and any value above 4 becomes an unnamed enum value.
        /// </summary>
        public static ETunerType FromOldIfNeed(byte type)
        {
            return (ETunerType)type;
        }
    }

    public enum EPlayerWay
    {
        Audio_ProgEngine_Video,
        Audio_LibVlcPlayer_Video,
        Audio_FfPlayer_Video
    }

    public enum EVideoFormatType
    {
    }

    public enum ENetworkConnectionStatus
    {
    }

    public class DeviceInfo
    {
        public enum EAttributes
        {
        }
    }

    public enum EDiseq12PositionerCmd
    {
    }
}
