/*
 * Formats log lines for one file and hands them to LogWriteThread, which does the actual disk
 * writes in the background. LogDefaultParam holds the process-wide rollover size, backup count and
 * idle-close time that the writer reads. A Logger keeps a target path and a threshold level. The
 * LogXxx methods filter by level and format the text, while the WriteXxx methods only build the
 * line and enqueue it. Lines enqueued before LogWriteThread.Start wait in the queue until the
 * thread runs.
 */
using System;
using System.IO;

namespace Welritra.Log
{
    public class LogDefaultParam
    {
        //文件备份大小，50M
        public static int ShiftFileSize = 52428800;
        //文件备份个数，5个
        public static int ShiftFileCount = 5;

        //自动关闭日志文件的时间，指多长时间未写日志，就关闭文件流，单位秒
        public static int CloseTimeoutLogFileTime = 300;
    }

    public class Logger
    {
        private string m_filePathName;
        private string m_LogPath;
        private string m_LogFileName;
        private int m_logLevel;
        /// <summary>
        /// When true, every queued line asks the writer to check for rollover. CloseShift turns
        /// this off for lines queued afterward.
        /// </summary>
        private bool m_shiftFile = true;

        public Logger(string logPath, string logFileName, int logLevel)
        {
            SetPathName(logPath, logFileName);
            m_logLevel = logLevel;
        }

        /// <summary>
        /// The full path joins the folder and the name with "/". A failure to create the folder is
        /// ignored here.
        /// </summary>
        public void SetPathName(string logPath, string logFileName)
        {
            m_LogPath = logPath;
            m_LogFileName = logFileName;
            m_filePathName = m_LogPath + "/" + logFileName;
            try
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Unlike SetPathName, this does not create the folder.
        /// </summary>
        public void SetFileName(string logFileName)
        {
            m_LogFileName = logFileName;
            m_filePathName = m_LogPath + "/" + logFileName;
        }

        public int GetLevel()
        {
            return m_logLevel;
        }

        public void SetLevel(int logLevel)
        {
            m_logLevel = logLevel;
        }

        //关闭日志文件滚动
        public void CloseShift()
        {
            m_shiftFile = false;
        }

        public string GetFileName()
        {
            return m_LogFileName;
        }

        /// <summary>
        /// Produces "[local time]T|text" for Trace, adding a newline if one is missing. s is never
        /// empty because of the prefix. No level filtering happens here.
        /// </summary>
        internal void WriteLog(int logLevel, string strLog)
        {
            DateTime vNow = DateTime.Now;
            string s = "[" + vNow.ToString() + "]" + LogLevel.LevelToString(logLevel) + "|" + strLog;
            if (s[s.Length - 1] != '\n')
                s += '\n';
            //通知日志线程，待记录的日志
            LogWriteThread.Instance.WriteLog(m_filePathName, s, m_shiftFile);
        }

        internal void WriteLogNoTime(int logLevel, int frame, string strLog)
        {
            //[1001]510011 WWWWWWWWWWWWWWWWWWWWWWWWWWWWW  无名称
            //[1001]510011/510011/9988/1/15/0:1900   LLLLLLLLLLLLLLLLL 有名称
            string s = string.Format("[{0}]{1}|{2}", frame, LogLevel.LevelToString(logLevel), strLog);
            if (s[s.Length - 1] != '\n')
                s += '\n';
            //通知日志线程，待记录的日志
            LogWriteThread.Instance.WriteLog(m_filePathName, s, m_shiftFile);
        }

        public void WriteLogWithTime(DateTime time, string strLog)
        {
            string s = time.ToString("yyyy-MM-dd HH:mm:ss") + "|" + strLog + "\n";
            //通知日志线程，待记录的日志
            LogWriteThread.Instance.WriteLog(m_filePathName, s, m_shiftFile);
        }

        /// <summary>
        /// Ends with CRLF instead of the bare newline the other writers use, and adds no time or
        /// level tag.
        /// </summary>
        public void WriteTALog(string strLog)
        {
            string s = strLog + "\r\n";
            //通知日志线程，待记录的日志
            LogWriteThread.Instance.WriteLog(m_filePathName, s, m_shiftFile);   //m_shiftFile是指备份
        }

        /// <summary>
        /// Lines below m_logLevel are dropped: with threshold Debug (3), LogTrace (2) is skipped
        /// and LogError (4) is written. Off Windows, a format failure is caught and the exception
        /// details are logged instead. On Windows it propagates to the caller.
        /// </summary>
        public void LogByLevel(int logLevel, string strFormat, params object[] argvList)
        {
            if (logLevel < m_logLevel)
                return;

            if (!OSUtils.IsWindows())
            {
                try
                {
                    string strLog = string.Format(strFormat, argvList);
                    WriteLog(logLevel, strLog);
                }
                catch (Exception e)
                {
                    WriteLog(logLevel, e.Message);
                    WriteLog(logLevel, e.Source);
                    WriteLog(logLevel, e.StackTrace);
                }
            }
            else
            {
                string strLog = string.Format(strFormat, argvList);
                WriteLog(logLevel, strLog);
            }
        }

        /// <summary>
        /// Skips string.Format, so braces in the message are written exactly as they are.
        /// </summary>
        public void LogByLevelNoFormat(int logLevel, string strMessage)
        {
            if (logLevel < m_logLevel)
                return;
            WriteLog(logLevel, strMessage);
        }

        public void LogTraceDetail(string strFormat, params object[] argvList)
        {
            LogByLevel(LogLevel.TraceDetail, strFormat, argvList);
        }

        public void LogTrace(string strFormat, params object[] argvList)
        {
            LogByLevel(LogLevel.Trace, strFormat, argvList);
        }

        public void LogDebug(string strFormat, params object[] argvList)
        {
            LogByLevel(LogLevel.Debug, strFormat, argvList);
        }

        public void LogError(string strFormat, params object[] argvList)
        {
            LogByLevel(LogLevel.Error, strFormat, argvList);
        }

        public void LogFatal(string strFormat, params object[] argvList)
        {
            LogByLevel(LogLevel.Fatal, strFormat, argvList);
        }

        public void LogDebugNoFormat(string strMessage)
        {
            LogByLevelNoFormat(LogLevel.Debug, strMessage);
        }
    }
}
