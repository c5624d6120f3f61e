/*
 * Holds provider records keyed by device ID, a process-wide manager list that looks them up, and
 * parameter holders for URL requests, satellite objects and dialogs.
 */
using System.Collections.Generic;
using BaseTypes;
using CPC.Engines;
using Providers.OTTBase;

namespace Providers
{
    public class ProviderParams
    {
        public DeviceID m_DevID;
        public ETunerType m_TunerType;
        public string m_Name;

        /// <summary>
        /// Builds a string such as DevID=&lt;All value&gt;;TunerType=&lt;enum name&gt;, with the
        /// tuner type written by its enum ToString.
        /// </summary>
        public string ToEngineString()
        {
            return string.Format("DevID={0};TunerType={1}", m_DevID.All, m_TunerType);
        }
    }

    public class Provider
    {
        public ProviderParams m_Params = new ProviderParams();

        /// <summary>
        /// Ignores its arguments and always reports success, so callers go on to open the channel
        /// with the URL unchanged.
        /// </summary>
        public bool UpdateDynamicUrlBeforeOpenChannel(GetUrlBaseParams prm, GetUrlBaseCommandResultImpl result, bool isUpdate)
        {
            return true;
        }
    }

    public class ProvidersManager
    {
        public static ProvidersManager _m = new ProvidersManager();

        public List<Provider> m_Providers = new List<Provider>();

        /// <summary>
        /// Matches on DeviceID.All and returns the first provider in list order when several share
        /// it, or null when none matches.
        /// </summary>
        public Provider FindProviderForDeviceID(DeviceID devID)
        {
            return m_Providers.Find(p => p.m_Params.m_DevID.All == devID.All);
        }
    }
}

namespace Providers.OTTBase
{
    public class GetUrlBaseParams
    {
        public BaseEngine.GraphID m_GraphID;
        public Channel m_Channel;
        public Channel m_OriginalChannel;
        public System.DateTime m_UtcTime;

        public GetUrlBaseParams(BaseEngine.GraphID graphID, Channel channel, Channel originalChannel, System.DateTime utcTime)
        {
            m_GraphID = graphID;
            m_Channel = channel;
            m_OriginalChannel = originalChannel;
            m_UtcTime = utcTime;
        }
    }
}

namespace Providers.Satellite.Objects
{
    public class Lnb
    {
    }

    public class Positioner
    {
    }

    public class Switch
    {
    }
}

namespace Providers.ProviderType
{
    public class ShowBasicDialogParams
    {
        public ProvidersEngine.DialogResultAction ResultAction;
    }
}
