/*
 * Tracks the recording sessions the service has opened and pushes their status to the UI client.
 * OpenSession adds a session. OnAfterStartRecord attaches the record ID, or removes the session
 * when the ID is null. OnAfterStopRecord removes the session whose record ID matches. Every
 * attach, drop or removal resends the full status list.
 */
using System;

using System.Collections.Generic;

using CPC;

using BaseEngine;
using CPC.Scheduler;

using CommonWin32.ProgService;
using BaseTypes;

using Providers;

namespace NetSchedulerService
{
    internal class RecordSessionsManager
    {
    #region internal

        internal bool IsEmpty
        {
            get { return m_List.Count == 0; }
        }
        internal void OpenSession(SchedulerItem item, DateTime start_Utctime, BaseTypes.Channel channel, BaseEngine.GraphID gr)
        {
            m_List.Add(new Session(item, start_Utctime, channel, gr));
        }
        internal void OnAfterStartRecord(SchedulerItem item, RecordProcessID recID)
        {
            // The scheduler item is matched by reference, and only the first matching session is
            // updated.
            for (int ic = 0; ic < m_List.Count; ic++)
            {
                if (m_List[ic].m_Item == item)
                {
                    if (recID == null)
                    {
                        m_List.RemoveAt(ic);
                    }
                    else
                    {
                        m_List[ic].m_RecordID = recID;
                        m_List[ic].m_RecordServiceStatus.m_RecordStatus = recID.GetStatus();
                    }
                    SendStatusToUI();
                    break;
                }
            }
        }
        internal void OnAfterStopRecord(BaseEngine.RecordProcessID id)
        {
            for (int ii = 0; ii < m_List.Count; ii++)
            {
                // Sessions that have no record ID yet are skipped, and matching uses IsSame rather
                // than reference equality.
                if (m_List[ii].m_RecordID != null && m_List[ii].m_RecordID.IsSame(id))
                {
                    m_List.RemoveAt(ii);
                    SendStatusToUI();
                    break;
                }
            }
        }
        /// <summary>
        /// Refreshes each session's status from its live record ID, then sends every session's
        /// status, including sessions still without a record ID. An exception is logged and true is
        /// returned, so false can come only from Server_SendStatus itself.
        /// </summary>
        internal bool SendStatusToUI()
        {
            try
            {
                List<RecordServiceStatus> statusItems = new List<RecordServiceStatus>();
                foreach (Session item in m_List)
                {
                    if (item.m_RecordID != null)
                    {
                        item.m_RecordServiceStatus.m_RecordStatus = item.m_RecordID.GetStatus();
                    }
                    statusItems.Add(item.m_RecordServiceStatus);
                }

                return ProgSchedulerWrapper.Server_SendStatus(statusItems);
            }
            catch (Exception ex)
            {
                ServiceTools.Log(ex.ToString());
            }
            return true;
        }

    #endregion

    #region private
        /// <summary>
        /// Its status object is filled from the scheduler item, the start time and the channel when
        /// the session is created. Only m_RecordStatus changes later.
        /// </summary>
        private class Session
        {
            internal GraphID m_GraphID;
            internal SchedulerItem m_Item;
            internal RecordProcessID m_RecordID = null;

            internal RecordServiceStatus m_RecordServiceStatus = new RecordServiceStatus();

            internal Session(SchedulerItem item, DateTime start_Utctime, BaseTypes.Channel channel, GraphID gr)
            {
                m_Item = item;
                m_GraphID = gr;
                m_RecordServiceStatus.m_SchedulerID = item.m_ID;
                m_RecordServiceStatus.m_UtcStartTime = start_Utctime;
                m_RecordServiceStatus.m_Duration = item.m_Duration;
                m_RecordServiceStatus.m_Name = item.m_Name;
                m_RecordServiceStatus.m_Channel = channel;
            }
        }
        List<Session> m_List = new List<Session>();
    #endregion
    }
        
}
