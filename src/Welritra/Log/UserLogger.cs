/*
 * Writes timestamped log lines into one file per selected user. UserLogConfig carries the settings
 * in serialisable form, and Init copies them in and drops any loggers already created. LogByLevel
 * filters by level and by user, then reuses or lazily creates that user's Logger, which queues the
 * line for the background writer. Unlike in BattleLogger, the logger table here belongs to each
 * instance.
 */
using System;
using System.Collections.Generic;

namespace Welritra.Log
{
    [System.Runtime.Serialization.DataContract]
    public class UserLogConfig
    {
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string userlogname { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 2)]
        public string userloglevel { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 3)]
        public bool userlogAll { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 4)]
        public Int64[] userlogSome { get; set; }
    }

    public class UserLogger
    {
        // uid - logger
        Dictionary<long, Logger> m_allUser = new Dictionary<long, Logger>();

        int m_logLevel;
        bool m_logAllUser = false;          //要输出的目标用户
        Int64[] m_logSomeUser;              //要输出的目标用户
        // 输出文件路径
        string m_logPath;
        string m_logFileName;

        // 初始化
        public void Init(string path, string filename, int logLevel, 
            bool logAllUser, Int64[] logSomeUser)
        {
            m_logAllUser = logAllUser;
            m_logLevel = logLevel;
            m_logSomeUser = logSomeUser;
            m_logPath = path;
            m_logFileName = filename;
            // 清空
            m_allUser.Clear();
        }

        public int GetLogLevel()
        {
            return m_logLevel;
        }

        /// <summary>
        /// All users pass when m_logAllUser is set. Otherwise the method does a linear scan of
        /// m_logSomeUser, and null means nobody is logged.
        /// </summary>
        public bool NeedLogUser(long uid)
        {
            if (m_logAllUser)
                return true;
            if (m_logSomeUser == null)
                return false;
            for (int i = 0; i < m_logSomeUser.Length; ++i )
            {
                if (m_logSomeUser[i] == uid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Both the level filter and the user filter must pass. With filename "user", uid 7 writes
        /// to user_7.log through WriteLog, so each line gets a local timestamp and a level tag. The
        /// created Logger's own threshold is not consulted.
        /// </summary>
        public void LogByLevel(long uid, int logLevel, string strFormat, params object[] argvList)
        {
            //construct goal log fileName
            if (logLevel < m_logLevel)
                return;

            if (!NeedLogUser(uid))
                return;

            // m_allUser gains one Logger per logged uid and is emptied only by Init.
            Logger vLogger;
            // 取得日志的，没有就创建
            if (!m_allUser.TryGetValue(uid, out vLogger))
            {
                vLogger = new Logger(m_logPath, m_logFileName + "_" + uid.ToString() + ".log", m_logLevel);
                m_allUser.Add(uid, vLogger);
            }

            // Off Windows, format failures are caught, and the exception's message, source and
            // stack trace are logged in place of the line. On Windows the exception reaches the
            // caller.
            if (!OSUtils.IsWindows())
            {
                try
                {
                    string strLog = string.Format(strFormat, argvList);
                    vLogger.WriteLog(logLevel, strLog);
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
                vLogger.WriteLog(logLevel, strLog);
            }
        }

        public void LogTraceDetail(long uid, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, LogLevel.TraceDetail, strFormat, argvList);
        }

        public void LogTrace(long uid, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, LogLevel.Trace, strFormat, argvList);
        }

        public void LogDebug(long uid, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, LogLevel.Debug, strFormat, argvList);
        }

        public void LogError(long uid, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, LogLevel.Error, strFormat, argvList);
        }

        public void LogFatal(long uid, string strFormat, params object[] argvList)
        {
            LogByLevel(uid, LogLevel.Fatal, strFormat, argvList);
        }
    }
}
