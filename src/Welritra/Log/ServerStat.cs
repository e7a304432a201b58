/*
 * Accumulates per-message network counts and named counters, and every interval dumps them through
 * TraceLog.Stat before resetting them. OnNetSend, OnNetRecv, AddValue and SetValue update the
 * shared maps and totals under m_threadLock. Tick, driven by the caller's millisecond clock,
 * decides when a report is due. A report is a header, the network table, the counter table and a
 * footer. Both tables are printed inside one lock, so no update can land between printing and
 * clearing.
 */
using System;
using System.Collections.Generic;

namespace Welritra.Log
{
    /// <summary>
    /// One row of the network report. Clear zeroes the counts and times but keeps MsgID, so a
    /// message id that has been seen once keeps printing a row every interval.
    /// </summary>
    public class NetMsgStat
    {
        public int MsgID;
        public int SendNum;
        public long SendLength;
        public int RecvNum;
        public long RecvLength;
        public long RecvTotalTime;
        public long RecvMaxTime;
        public long RecvMinTime;

        public void Clear()
        {
            SendNum = 0;
            SendLength = 0;
            RecvNum = 0;
            RecvLength = 0;
            RecvTotalTime = 0;
            RecvMaxTime = 0;
            RecvMinTime = 0;
        }
    }

    public class StatIDValue
    {
        public string ID;
        public System.Int64 Value;
        //默认统计后会清0，设置此值可以在统计后不清0，继续累加
        public bool NotClearAfterLog;
    }

    public class ServerStat : Singleton<ServerStat>
    {
        private SortedDictionary<string, StatIDValue> m_statIDValuesMap;
        private SortedDictionary<int, NetMsgStat> m_statNetMsgMap;

        private Int32 TotalSendNum;
        private Int32 TotalRecvNum;
        private Int64 TotalSendLength;
        private Int64 TotalRecvLength;

        private Int64 m_lastLogTime;
        /// <summary>
        /// The report interval, in the same unit as Tick's argument. The constructor sets 60000,
        /// which is one minute in milliseconds.
        /// </summary>
        private Int32 m_logInterval;

        /* 保证线程同步 */
        private readonly System.Object m_threadLock = new System.Object();


        public ServerStat()
        {
            m_logInterval = 60000;
            m_statIDValuesMap = new SortedDictionary<string, StatIDValue>();
            m_statNetMsgMap = new SortedDictionary<int, NetMsgStat>();
        }


        /// <summary>
        /// The first call seeds m_lastLogTime and reports nothing. After that, a report fires once
        /// the clock reaches the last report time plus the interval. Example: if the first Tick is
        /// at 1000, there is no report until 61000, and the next one comes at 121000 or later. Tick
        /// reads and writes m_lastLogTime without taking the lock.
        /// </summary>
        public void Tick(long tNowMs)
        {
            if (0 == m_lastLogTime)
            {
                m_lastLogTime = tNowMs;
            }

            //时间不到
            if (tNowMs < m_lastLogTime + m_logInterval)
            {
                return;
            }
            else
            {
                m_lastLogTime = tNowMs;
                LogHead();
                LogContent();
                LogTail();
            }
        }


        private void LogContent_imp()
        {
            LogNetMsg();
            LogIDValues();
            LogGCMonitor();
        }



        private void LogContent()
        {
            lock (m_threadLock)
            {
                LogContent_imp();
            }

        }


        private void LogHead()
        {
            TraceLog.Stat("ServerStat begin =================================================================");
        }


        private void LogTail()
        {
            TraceLog.Stat("ServerStat end.\n");
        }


        /// <summary>
        /// Each value is reset to 0 after printing unless NotClearAfterLog is set. The entries
        /// themselves stay in the map, and rows print sorted by id.
        /// </summary>
        private void LogIDValues()
        {
            if (0 == m_statIDValuesMap.Count)
            {
                return;
            }

            TraceLog.Stat("        ID                            Value");
            foreach (StatIDValue stat in m_statIDValuesMap.Values)
            {
                TraceLog.Stat("{0,-40}{1,-20}", stat.ID, stat.Value);

                if (false == stat.NotClearAfterLog)
                {
                    stat.Value = 0;
                }
            }
        }

        /// <summary>
        /// The first call for an id stores the value as given, and later calls add to it. Every
        /// call overwrites NotClearAfterLog with the latest clearAfterLog. So one call with false
        /// stops the counter from being reset, until a later call passes true.
        /// </summary>
        private void AddValue_imp(string id, Int64 value, bool clearAfterLog = true)
        {
            if ( false == m_statIDValuesMap.ContainsKey(id) )
            {
                StatIDValue stat = new StatIDValue();
                stat.ID = id;
                stat.Value = value;
                stat.NotClearAfterLog = !clearAfterLog;
                m_statIDValuesMap.Add(id, stat);
				
				return;
            }

            StatIDValue statTmp = m_statIDValuesMap[id];
            statTmp.Value += value;
            statTmp.NotClearAfterLog = !clearAfterLog;
        }

        public void AddValue(string id, Int64 value, bool clearAfterLog = true)
        {
            lock (m_threadLock)
            {
                AddValue_imp(id, value, clearAfterLog);
            }
        }


        /// <summary>
        /// Same as AddValue_imp, except that an existing value is replaced instead of summed.
        /// </summary>
        private void SetValue_imp(string id, Int64 value, bool clearAfterLog = true)
        {
            if ( false == m_statIDValuesMap.ContainsKey(id) )
            {
                StatIDValue stat = new StatIDValue();
                stat.ID = id;
                stat.Value = value;
                stat.NotClearAfterLog = !clearAfterLog;
                m_statIDValuesMap.Add(id, stat);
				
				return;
            }

            StatIDValue statTmp = m_statIDValuesMap[id];
            statTmp.Value = value;
            statTmp.NotClearAfterLog = !clearAfterLog;
        }

        public void SetValue(string id, Int64 value, bool clearAfterLog = true)
        {
            lock (m_threadLock)
            {
                SetValue_imp(id, value, clearAfterLog);
            }
        }

        /// <summary>
        /// Creates an empty row the first time an id is seen. The caller must hold m_threadLock.
        /// </summary>
        private NetMsgStat GetNetMsgStatByID(int iMsgID)
        {
            if (false == m_statNetMsgMap.ContainsKey(iMsgID))
            {
                NetMsgStat stat = new NetMsgStat();
                stat.MsgID = iMsgID;
                m_statNetMsgMap.Add(iMsgID, stat);
            }

            return m_statNetMsgMap[iMsgID];
        }
        public void OnNetSend(int iMsgID, int iDataLength)
        {

            lock (m_threadLock)
            {
                NetMsgStat stat = GetNetMsgStatByID(iMsgID);

                stat.SendLength += iDataLength;
                stat.SendNum += 1;
                TotalSendLength += iDataLength;
                TotalSendNum += 1;
            }

        }

        public void OnNetRecv(int iMsgID, int iDataLength, long time)
        {
            lock (m_threadLock)
            {
                NetMsgStat stat = GetNetMsgStatByID(iMsgID);

                stat.RecvLength += iDataLength;
                stat.RecvNum += 1;
                stat.RecvTotalTime += time;
                // RecvMinTime is 0 after Clear, so the first receive of an interval (RecvNum now
                // 1) takes its time directly. Later receives keep the smaller value. Example:
                // times 5, 3 and 8 give a minimum of 3 and a maximum of 8.
                stat.RecvMaxTime = (stat.RecvMaxTime<time) ? time : stat.RecvMaxTime;
                if (stat.RecvNum > 1)
                {
                    stat.RecvMinTime = (stat.RecvMinTime > time) ? time : stat.RecvMinTime;
                }
                else
                {
                    stat.RecvMinTime = time;
                }
                TotalRecvLength += iDataLength;
                TotalRecvNum += 1;
            }
        }


        private void LogNetMsg()
        {
            //总量
            TraceLog.Stat("TotalSendNum:{0,-10} TotalRecvNum:{1,-10} TotalSendLength:{2,-12} TotalRecvLength:{3,-12}", TotalSendNum, TotalRecvNum, TotalSendLength, TotalRecvLength);
            // The totals reset right after printing, so each report covers one interval only.
            TotalRecvLength = 0;
            TotalRecvNum = 0;
            TotalSendLength = 0;
            TotalSendNum = 0;
            //分项
            TraceLog.Stat("MsgID     SendNum   RecvNum   SendLength     RecvLength     RecvTotalTime     RecvMaxTime     RecvMinTime     RecvAvgTime");

            foreach (NetMsgStat stat in m_statNetMsgMap.Values)
            {
                // Integer average, and a row with sends but no receives prints 0. Example: a total
                // of 25 over 4 receives prints 6.
                Int64 averageTime = stat.RecvNum>0 ? stat.RecvTotalTime /stat.RecvNum : 0;

                TraceLog.Stat("{0,-10}{1,-10}{2,-10}{3,-15}{4,-15}{5,-18}{6,-16}{7,-16}{8,-16}",
                    stat.MsgID, stat.SendNum, stat.RecvNum, stat.SendLength, stat.RecvLength, stat.RecvTotalTime, stat.RecvMaxTime, stat.RecvMinTime, averageTime);

                stat.Clear();
            }
        }



        private void LogGCMonitor()
        {
        }
    }
}
