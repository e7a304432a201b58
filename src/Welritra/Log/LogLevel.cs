/*
 * Defines numeric log levels and converts between levels, one-letter tags and names. A message
 * passes when its level is at least the configured threshold.
 */
using System;

namespace Welritra.Log
{
    /// <summary>
    /// Trace日志级别
    /// </summary>
    public static class LogLevel
    {
        public const int Any = 0;          //可以忽略,只是辅助解析

        public const int TraceDetail = 1;  //详细信息
        public const int Trace = 2;        //普通信息
        public const int Debug = 3;        //调试信息
        public const int Error = 4;        //错误
        public const int Fatal = 5;        //严重错误

        public const int None = 10;        //无

        // 把Log级别转换为字符串
        public static string LevelToString(int logLevel)
        {
            // Any, None and any unknown value get an empty tag.
            switch (logLevel)
            {
                case TraceDetail: return "L";
                case Trace:   return "T";
                case Debug:   return "D";
                case Error:   return "E";
                case Fatal:   return "F";
            }
            return "";
        }

        /// <summary>
        /// Matching ignores case. Null, empty and unrecognised names fall back to Debug. Parsing
        /// "none" gives 10, which is above Fatal and so filters out every level.
        /// </summary>
        public static int ParseFromString(string strLevel)
        {
            if (strLevel == null || strLevel.Length <= 0)
                return Debug;

            string name = strLevel.ToLower();
            if (name == "tracedetail") //L
                return TraceDetail;
            if (name == "trace")       //T
                return Trace;
            if (name == "debug")       //D
                return Debug;
            if (name == "error")       //E
                return Error;
            if (name == "fatal")       //F
                return Fatal;
            if (name == "none")
                return None;

            return Debug;
        }
    }
}
