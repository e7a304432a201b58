/*
 * Static front for logging that forwards each call to Log.Logger instances: main, error,
 * statistics, per-user and battle. Only the main logger exists at first, writing trace.log in the
 * working directory at ERROR level. SetLogPathName creates the error and statistics loggers and
 * points all three at files sharing one base name; InitUserLog and InitBattleLog create the other
 * two. Error calls go to both the main and error loggers, and user and battle calls add a copy to
 * their own logger once it exists.
 */
using System;
using System.Diagnostics;

namespace Welritra
{
    public static class TraceLog
    {
        static Log.Logger s_logger = new Log.Logger("./", "trace.log", (int)Log.EnumLogLevel.ERROR); // 定义异常，平时会写到log里面；如果全局log级别设置为debug,就会在文件里面有重复记录
        static Log.Logger s_errorLogger; // 已经调试完毕的异常，这种异常如果重复发生，写到error文件里
        static Log.Logger s_statLogger = null; // 统计日志
        static Log.UserLogger s_userLogger = null; // 用户为单位的log，每个用户一个文件
        static Log.BattleLogger s_battleLogger = null; // 战斗log

        #region 数据定义

        static int[] s_skipLogMsgID;

        #endregion


        #region 日志设置
        /// <summary>
        /// Existing loggers are re-pointed rather than rebuilt; with strName "game", the files
        /// become game.log, game.error and game.stat under strPath.
        /// </summary>
        public static void SetLogPathName(string strPath, string strName)
        {
            if (s_logger == null)
            {
                s_logger = new Log.Logger(strPath, strName, (int)Log.EnumLogLevel.ERROR);
            }

            if (s_errorLogger == null)
            {
                s_errorLogger = new Log.Logger(strPath, strName, (int)Log.EnumLogLevel.ERROR_LOG);
            }

            if (s_statLogger == null)
            {
                s_statLogger = new Log.Logger(strPath, strName, (int)Log.EnumLogLevel.STAT);
            }

            s_logger.SetPathName(strPath, strName + ".log");
            s_errorLogger.SetPathName(strPath, strName + ".error");
            s_statLogger.SetPathName(strPath, strName + ".stat");

            // Starts the shared Log.LogWriteThread; ForceCloseLogFile closes files through the
            // same instance.
            Singleton<Log.LogWriteThread>.Instance.Start();
        }

        /// <summary>
        /// Creates the user logger on the first call only; later calls pass new settings to the
        /// same instance.
        /// </summary>
        public static void InitUserLog(string path, string filename, Int32 logLevel, bool logAllUser, Int64[] logSomeUser)
        {
            if (s_userLogger == null)
            {
                s_userLogger = new Log.UserLogger();
            }

            s_userLogger.Init(path, filename, logLevel, logAllUser, logSomeUser);
        }

        public static void InitBattleLog(string path, string filename, Int32 logLevel, bool logAllUser, Int64[] logSomeUser, bool logByBattleId)
        {
            if (s_battleLogger == null)
            {
                s_battleLogger = new Log.BattleLogger();
            }

            s_battleLogger.Init(path, filename, logLevel, logAllUser, logSomeUser, logByBattleId);
        }

        /// <summary>
        /// Reports only the main logger's level.
        /// </summary>
        public static Int32 GetLogLevel()
        {
            return s_logger.GetLevel();
        }

        public static void SetLogLevel(Int32 level)
        {
            s_logger.SetLevel(level);
            // The error logger is never set below ERROR_LOG: a numerically lower level is replaced
            // by ERROR_LOG. SetLogPathName must run first, since the error logger is used here
            // without a null check.
            if (level >= (Int32)Log.EnumLogLevel.ERROR_LOG)
            {
                s_errorLogger.SetLevel(level);
            }
            else
            {
                s_errorLogger.SetLevel((Int32)Log.EnumLogLevel.ERROR_LOG);
            }
        }

        /// <summary>
        /// Stores the caller's array itself, so later edits to it change what is skipped; null
        /// turns skipping off.
        /// </summary>
        public static void SetSkipLogMsgID(Int32[] msgIDs)
        {
            s_skipLogMsgID = msgIDs;
        }
        /// <summary>
        /// Linear scan for an exact match; false when no list is set.
        /// </summary>
        public static bool IsSkipLogMsgID(Int32 iMsgID)
        {
            if (s_skipLogMsgID == null)
            {
                return false;
            }

            for (Int32 i = 0; i < s_skipLogMsgID.Length; ++i)
            {
                if (iMsgID == s_skipLogMsgID[i])
                {
                    return true;
                }
            }

            return false;
        }
        #endregion



        /// <summary>
        /// 强制关闭日志文件
        /// </summary>
        public static void ForceCloseLogFile()
        {
            // 强制关闭遗留的log文件
            Singleton<Log.LogWriteThread>.Instance.ForceClose();
        }



        #region 打印日志


        /// <summary>
        /// Writes to the main log, and also to the error log once SetLogPathName has created it.
        /// </summary>
        public static void Error(string strFormat, params Object[] argvList)
        {
            s_logger.LogError(strFormat, argvList);
            if (s_errorLogger != null)
            {
                s_errorLogger.LogError(strFormat, argvList);
            }
        }

        public static void Trace(string strFormat, params Object[] argvList)
        {
            s_logger.LogTrace(strFormat, argvList);

        }

        public static void TraceDetail(string strFormat, params Object[] argvList)
        {
            s_logger.LogTraceDetail(strFormat, argvList);

        }

        public static void Debug(string strFormat, params Object[] argvList)
        {
            s_logger.LogDebug(strFormat, argvList);
        }

        public static void DebugNoFormat(string strMessage)
        {
            s_logger.LogDebugNoFormat(strMessage);
        }

        /// <summary>
        /// Logs the formatted message as an error, then always throws it, so this never returns
        /// normally.
        /// </summary>
        public static void Assert(string strFormat, params Object[] argvList)
        {
            string msg = string.Format(strFormat, argvList);

            Error(msg);

            throw new Exception(msg);
        }

        public static void Exception(System.Exception ex, bool bWriteConsole = false)
        {
            // Message, source and stack trace go out as three separate error lines after a marker
            // line, each echoed to the console when bWriteConsole is true. Any exception raised
            // while logging is swallowed.
            try
            {
                Error("catch one exception");
                Error(ex.Message);
                if (bWriteConsole)
                {
                    System.Console.WriteLine(ex.Message);
                }
                Error(ex.Source);
                if (bWriteConsole)
                {
                    System.Console.WriteLine(ex.Source);

                }
                Error(ex.StackTrace);
                if (bWriteConsole)
                {
                    System.Console.WriteLine(ex.StackTrace);

                }


            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// 打印统计日志
        /// </summary>
        /// <param name="strFormat"></param>
        /// <param name="argvList"></param>
        public static void Stat(string strFormat, params Object[] argvList)
        {
            // Statistics are dropped until SetLogPathName creates the stat logger, and are written
            // at that logger's debug level.
            if (s_statLogger != null)
            {
                s_statLogger.LogDebug(strFormat, argvList);
            }
        }


        #region 支持按user输出log

        public static void UserError(Int64 uid, string strFormat, params Object[] argvList)
        {
            // The per-user copy needs InitUserLog and a positive uid; the main and error logs are
            // written either way.
            if (s_userLogger != null && uid > 0)
            {
                s_userLogger.LogError(uid, strFormat, argvList);
            }

            s_logger.LogError(strFormat, argvList);
            if (s_errorLogger != null)
            {
                s_errorLogger.LogError(strFormat, argvList);
            }
        }

        public static void UserTraceDetail(Int64 uid, string strFormat, params Object[] argvList)
        {
            if (s_userLogger != null && uid > 0)
            {
                s_userLogger.LogTraceDetail(uid, strFormat, argvList);
            }

            s_logger.LogTraceDetail(strFormat, argvList);
        }

        public static void UserTrace(Int64 uid, string strFormat, params Object[] argvList)
        {
            if (s_userLogger != null && uid > 0)
            {
                s_userLogger.LogTrace(uid, strFormat, argvList);
            }

            s_logger.LogTrace(strFormat, argvList);
        }


        public static void UserDebug(Int64 uid, string strFormat, params Object[] argvList)
        {
            if (s_userLogger != null && uid > 0)
            {
                s_userLogger.LogDebug(uid, strFormat, argvList);
            }

            s_logger.LogDebug(strFormat, argvList);
        }


        /// <summary>
        /// 判断是否需要log指定User信息，不影响原有的写总log
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static bool NeedLogUserTraceLevel(Int64 uid)
        {
            // InitUserLog must have run, as the user logger is used without a null check. Returns
            // false when its level is numerically above TRACE; otherwise NeedLogUser decides.
            if (s_userLogger.GetLogLevel() > (Int32)Log.EnumLogLevel.TRACE)
            {
                return false;
            }

            return s_userLogger.NeedLogUser(uid);
        }


        #endregion

        #region 支持按战斗id输出log

        public static void BattleTraceDetail(Int64 uid, ulong battleId, Int32 seq, string strFormat, params Object[] argvList)
        {
            if (s_logger != null)
            {
                // The main-log copy goes through LogByLevel at TRACEDETAIL, while the other battle
                // methods call level-specific methods.
                s_logger.LogByLevel((int)Log.EnumLogLevel.TRACEDETAIL, strFormat, argvList);
            }
            // Written only after InitBattleLog; uid, battleId and seq reach only the battle
            // logger.
            if (s_battleLogger != null)
            {
                s_battleLogger.LogTraceDetail(uid, battleId, seq, strFormat, argvList);
            }

        }

        public static void BattleTrace(Int64 uid, ulong battleId, Int32 seq, string strFormat, params Object[] argvList)
        {
            if (s_logger != null)
            {
                s_logger.LogTrace(strFormat, argvList);
            }
            if (s_battleLogger != null)
            {
                s_battleLogger.LogTrace(uid, battleId, seq, strFormat, argvList);
            }
        }

        public static void BattleDebug(Int64 uid, ulong battleId, Int32 seq, string strFormat, params Object[] argvList)
        {
            if (s_logger != null)
            {
                s_logger.LogDebug(strFormat, argvList);
            }

            if (s_battleLogger != null)
            {
                s_battleLogger.LogDebug(uid, battleId, seq, strFormat, argvList);
            }

        }

        public static void BattleError(Int64 uid, ulong battleId, Int32 seq, string strFormat, params Object[] argvList)
        {
            if (s_logger != null)
            {
                s_logger.LogError(strFormat, argvList);
            }
            if (s_battleLogger != null)
            {
                s_battleLogger.LogError(uid, battleId, seq, strFormat, argvList);
            }

        }

        #endregion



        #endregion
    }
}
