/*
 * Routes battle log lines into one file per battle or one file per user, after filtering them by
 * level and by a user list. BattleLogConfig carries the settings in serialisable form, and Init
 * copies them into a BattleLogger and empties the logger tables. Each LogByLevel call reuses or
 * lazily creates a Logger for the battle id or uid, then hands it a frame-stamped line that Logger
 * queues for the background writer. The two logger tables are static, so every BattleLogger
 * instance shares them, and calling Init on any instance clears them for all instances.
 */
using System;
using System.Collections.Generic;

namespace Welritra.Log
{
    /// <summary>
    /// The DataMember orders fix the serialised field order. The fields match the Init parameters,
    /// except that the level is kept as text in loglevel.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class BattleLogConfig
    {
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string logname { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 2)]
        public string loglevel { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 3)]
        public bool userlogAll { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 4)]
        public Int64[] userlogSome { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 5)]
        public bool logByBattleId { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 6)]
        public string logpath { get; set; }
    }

    public class BattleLogger
    {
        // uid - logger
        static Dictionary<long, Logger> m_allUser = new Dictionary<long, Logger>();
        /// <summary>
        /// Keyed by battle id and used instead of m_allUser when m_logByBattleId is set. Entries
        /// are removed only by Init.
        /// </summary>
        static Dictionary<ulong, Logger> m_allBattle = new Dictionary<ulong, Logger>();

        public int m_logLevel;
        // 输出文件路径
        string m_logPath;
        string m_logFileName;
        bool m_logAllUser = false;          //要输出的目标用户
        Int64[] m_logSomeUser;               //要输出的目标用户
        bool m_logByBattleId = false;       //是否以战斗号区分

        // 初始化
        public void Init(string path, string filename,
            int logLevel, bool logAllUser,
            Int64[] logSomeUser, bool logByBattleId)
        {
            m_logLevel = logLevel;
            m_logPath = path;
            m_logFileName = filename;
            m_logAllUser = logAllUser;
            m_logSomeUser = logSomeUser;
            m_logByBattleId = logByBattleId;
            // 清空
            m_allUser.Clear();
            m_allBattle.Clear();
        }

        public int GetLogLevel()
        {
            return m_logLevel;
        }

        /// <summary>
        /// Every uid passes when m_logAllUser is set. Otherwise the method does a linear scan of
        /// m_logSomeUser, and a null list means no user is logged.
        /// </summary>
        public bool NeedLogUser(long uid)
        {
            if(m_logAllUser)
                return true;
            if (m_logSomeUser == null)
                return false;
            for (int i = 0; i < m_logSomeUser.Length; ++i)
            {
                if (m_logSomeUser[i] == uid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The level is checked before the user filter, and both must pass. With filename "battle",
        /// battle id 42 writes to battle_bt_42.log and uid 7 writes to battle_uid_7.log. The line
        /// goes through WriteLogNoTime, so it carries the frame number instead of a timestamp, and
        /// the created Logger's own threshold is not consulted.
        /// </summary>
        public void LogByLevel(long uid, UInt64 battleId, int frame, int logLevel,string strFormat, params object[] argvList)
        {
            //construct goal log fileName
            if (logLevel < m_logLevel)
                return;

            if (!NeedLogUser(uid))
                return;

            Logger vLogger;
            // 取得日志的，没有就创建
            if (m_logByBattleId)
            {
                if (!m_allBattle.TryGetValue(battleId, out vLogger))
                {
                    vLogger = new Logger(m_logPath, m_logFileName + "_bt_" + battleId.ToString() + ".log", m_logLevel);
                    m_allBattle.Add(battleId, vLogger);
                }
            }
            else
            {
                if (!m_allUser.TryGetValue(uid, out vLogger))
                {
                    vLogger = new Logger(m_logPath, m_logFileName + "_uid_" + uid.ToString() + ".log", m_logLevel);
                    m_allUser.Add(uid, vLogger);
                }
            }

            // Off Windows, a bad format string or argument list is caught, and the exception's
            // message, source and stack trace are logged in its place. On Windows the exception
            // reaches the caller.
            if (!OSUtils.IsWindows())
            {
                try
                {
                    string strLog = string.Format(strFormat, argvList);
                    vLogger.WriteLogNoTime(logLevel, frame, strLog);
                }
                catch (Exception e)
                {
                    vLogger.WriteLog(logLevel, e.Message);
                    vLogger.WriteLog(logLevel, e.Source);
                    vLogger.WriteLog(logLevel, e.StackTrace);
                }
            }
            else
            {
                string strLog = string.Format(strFormat, argvList);
                vLogger.WriteLogNoTime(logLevel, frame, strLog);
            }
        }

        public void LogTraceDetail(long uid, UInt64 battleId, int frameCount, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, battleId, frameCount, LogLevel.TraceDetail, strFormat, argvList);
        }

        public void LogTrace(long uid, UInt64 battleId, int frameCount, string strFormat, params object[] argvList)
        {
			LogByLevel(uid, battleId, frameCount, LogLevel.Trace, strFormat, argvList);
        }

        public void LogDebug(long uid, UInt64 battleId, int frameCount, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, battleId, frameCount, LogLevel.Debug, strFormat, argvList);
        }

        public void LogError(long uid, UInt64 battleId, int frameCount, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, battleId, frameCount, LogLevel.Error, strFormat, argvList);
        }

        public void LogFatal(long uid, UInt64 battleId, int frameCount, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, battleId, frameCount, LogLevel.Fatal, strFormat, argvList);
        }

    }
}
