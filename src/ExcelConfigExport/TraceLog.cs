/*
 * Collects formatted log messages in a concurrent queue and drains them in a loop that appends
 * each one to trace.log, also copying error-level entries to error.log. Trace, Error and the
 * format-based Log only enqueue, so nothing reaches disk unless WriteLog is running;
 * SetFinish(true) lets that loop end.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ExcelConfigExport
{
    public static class TraceLog
	{
        /// <summary>
        /// Relative paths resolve against the process's current directory, so both logs land in its
        /// parent folder.
        /// </summary>
        static string tracelogfile = "../trace.log";
        static string errorlogfile = "../error.log";
		static ConcurrentQueue<KeyValuePair<ELogType, string>> m_logQueue = new ConcurrentQueue<KeyValuePair<ELogType, string>>();
		static bool m_isFinish = false;

		public static void DeleteLogFile()
		{
			File.Delete(tracelogfile);
			File.Delete(errorlogfile);
		}

		public static void Trace(string format, params object[] args)
		{
			var str = string.Format(format, args);
			var pair = new KeyValuePair<ELogType, string>(ELogType.DEBUG, str);
			m_logQueue.Enqueue(pair);
		}

		public static void Error(string format, params object[] args)
		{
			var str = string.Format(format, args);
			var pair = new KeyValuePair<ELogType, string>(ELogType.ERROR, str);
			m_logQueue.Enqueue(pair);
		}

        public static void Log(ELogType t, string format, params object[] args)
        {
			var str = string.Format(format, args);
			var pair = new KeyValuePair<ELogType, string>(t, str);
			m_logQueue.Enqueue(pair);
        }

        /// <summary>
        /// Writes immediately and skips the queue.
        /// </summary>
        public static void Log(ELogType t, string content)
        {
            string str = string.Format("[{0}] {1}{2}", t, content, Environment.NewLine);
            WriteFile(tracelogfile, str);
            // Relies on enum order: any level whose value is at least ERROR's also goes to
            // error.log.
            if (t >= ELogType.ERROR)
            {
                WriteFile(errorlogfile, str);
            }
        }

        private static void WriteFile(string filename, string content)
        {
            File.AppendAllText(filename, content);
        }

		public static void WriteLog()
		{ 
            int stopCount = 0;
			// After finishing is set, the loop exits once it has found the queue empty ten times
			// (about one second of sleeps). The count is never reset.
			while(m_isFinish == false || stopCount < 10) 
			{
				if(m_logQueue.IsEmpty == false)
				{ 
					bool succ = m_logQueue.TryDequeue(out var pair);
					if(succ == true) 
					{ 
						Log(pair.Key, pair.Value);
					}
				} 
				else 
				{ 
					if(m_isFinish == true)
						stopCount ++;
					// 没有log的时候理论上会占用cpu
					Thread.Sleep(100);
				}
			}
		}

		public static void SetFinish(bool status) {
			m_isFinish = status;
		} 
	}
}
