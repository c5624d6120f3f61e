/*
 * Loads channels from an XML list file, using an empty list when loading returns null, and finds a
 * channel by ID comparison.
 */
using System.Collections.Generic;
using BaseTypes;
using NoPCL;

namespace ChList
{
    public class ChannelList
    {
        public static ChannelList _m;

        List<Channel> m_Channels;

        public ChannelList(string file)
        {
            m_Channels = Tools.XmlListFile.Load<Channel>(file) ?? new List<Channel>();
        }

        public Channel FindChannel(ChannelID id)
        {
            // Returns the first channel whose ID compares equal (CompareIDes gives 0), or null.
            return m_Channels.Find(c => c.m_ID.CompareIDes(id) == 0);
        }

        public void Unload()
        {
            m_Channels.Clear();
        }

        public static string GetDefaultChannelsPath2(PclFolder folder)
        {
            return folder.OpenFileInfo("Channels.xml").GetPath();
        }
    }

    public class ChannelTree
    {
    }
}
