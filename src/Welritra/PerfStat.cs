/*
 * Collects timing statistics for up to 50 numbered sections using one shared Stopwatch. Start must
 * run before any other call, since StartPerf, EndPerf and ClearAll all use the stopwatch. Each
 * StartPerf/EndPerf pair on an id adds elapsed ticks to that id's record, with nested pairs timed
 * once from the outermost start. LogAll prints every record with a share relative to id 0.
 */
using System;
using System.Diagnostics;

namespace Welritra
{
    public class PerfStat
    {
        /// <summary>
        /// Ids index straight into both arrays, so every id must lie in 0 to 49.
        /// </summary>
        const Int32 IDMaxValue = 50;
        string[] idNames = new string[IDMaxValue]; // 每一个ID的描述
        recordOne[] records = new recordOne[IDMaxValue];

        class recordOne
        {
            public Int32 id;
            public string name;
            public Int64 oneCallMaxTicks; // 单次调用最长的ticks耗时
            public Int64 oneCallMinTicks; // 单次调用最短的ticks耗时
            public Int32 callCount; // 调用次数
            public Int64 totalTicks; // 调用总ticks累加
            public Int64 startTick; // 假设start代表一次开始匹配的开始；递归位层数，初值为0，start的时候+1，end的时候-1；应该是0的时候才认为是匹配
            public Int32 recursion; // 递归层数

            public void Clear()
            {
                oneCallMaxTicks = 0;
                oneCallMinTicks = Int64.MaxValue;
                callCount = 0;
                totalTicks = 0;
                startTick = 0;
            }
        }

        Stopwatch _stopwatch;

        public void Start()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        /// <summary>
        /// Only the first name given for an id is kept; a record created before Register keeps a
        /// null name.
        /// </summary>
        public void Register(Int32 id, string name)
        {
            if (idNames[id] == null)
            {
                idNames[id] = name;
            }
        }

        public void ClearAll()
        {
            Int32 size = records.Length;
            for (Int32 i = 0; i < size; ++i)
            {
                recordOne one = records[i];
                if (one != null)
                {
                    one.Clear();
                }
            }

            _stopwatch.Restart();
        }

        public void StartPerf(Int32 id)
        {
            recordOne one = records[id];
            if (one == null)
            {
                one = new recordOne();
                one.id = id;
                one.name = idNames[id];
                one.callCount = 0;
                one.startTick = 0;
                one.oneCallMaxTicks = 0;
                one.oneCallMinTicks = Int64.MaxValue;

                records[id] = one;
            }

            // Every call is counted, nested ones included, but only the outermost call (depth
            // going from 0 to 1) stamps the start tick.
            one.callCount++;
            one.recursion++;

            if (one.recursion == 1)
            {
                one.startTick = _stopwatch.ElapsedTicks;
            }
        }

        public void EndPerf(Int32 id)
        {
            Int64 end = _stopwatch.ElapsedTicks;
            recordOne one = records[id];

            if (one == null)
            {
                return;
            }

            // An EndPerf with no open StartPerf is ignored, so the depth never goes negative.
            if (one.recursion == 0)
            {
                return;
            }


            one.recursion--;

            // Time is added only when the depth returns to 0. StartPerf, StartPerf, EndPerf,
            // EndPerf on one id adds a single interval from the first start to the last end, while
            // callCount rises by 2.
            if (one.recursion == 0)
            {
                Int64 singleTick = (end - one.startTick);

                one.totalTicks += singleTick;
                if (singleTick > one.oneCallMaxTicks)
                {
                    one.oneCallMaxTicks = singleTick;
                }
                if (singleTick < one.oneCallMinTicks)
                {
                    one.oneCallMinTicks = singleTick;
                }
            }
        }


        public void LogAll(Int32 logicMs)
        {
            Int64 rootTick = 0;
            Int32 size = records.Length;

            for (Int32 i = 0; i < size; ++i)
            {
                recordOne one = records[i];
                if (one != null)
                {
                    // Index 0 is visited first, so id 0's total becomes the base for every
                    // percentage; without an id 0 record, all percentages print 0.
                    if (one.id == 0)
                    {
                        rootTick = one.totalTicks;
                    }

                    Int64 avgTicks = one.callCount > 0 ? one.totalTicks / one.callCount : 0;
                    // Per-mille of the id 0 total: 300 ticks against a base of 1200 gives
                    // 300*1000/1200 = 250. A record with no completed interval shows min as
                    // Int64.MaxValue.
                    Int64 percent = rootTick > 0 ? one.totalTicks * 1000 / rootTick : 0;
                    TraceLog.Debug("PerfStat.LogAll name {0,24} count {1,7} total {2,9} avg {3,10} max {4,10} min {5,10} percent {6,3}",
                        one.name, one.callCount, one.totalTicks, avgTicks, one.oneCallMaxTicks, one.oneCallMinTicks, percent
                        );
                }
            }

            // Converts id 0's ticks to seconds, printed beside the caller's logicMs, also in
            // seconds.
            double totalTime = (double)rootTick / Stopwatch.Frequency;
            double logicTime = logicMs / 1000.0;
            TraceLog.Debug("PerfStat.LogAll logicTime {0:N3} cpuTime {1:N3} cpuFreq {2} LogLevel {3}", logicTime, totalTime, Stopwatch.Frequency, TraceLog.GetLogLevel());
        }

    }
}
