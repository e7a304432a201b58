/*
 * Runs Singleton<GameConfigMgr>.Instance.ReadAllConfig runCount times and prints each run's
 * milliseconds next to the manager's sumTime, then prints the summed milliseconds of all runs.
 * Restart clears the stopwatch, so each printed figure covers one call.
 */
using System;
using System.Diagnostics;

namespace Welritra
{
    class TestMain
    {
		public TestMain() { }

        public static void RunTest(int runCount)
        {
            double costSum = 0;
            Stopwatch sw = new Stopwatch();
            for (int i = 0; i < runCount; i++)
            {
                sw.Restart();
                Singleton<GameConfigMgr>.Instance.ReadAllConfig();
                sw.Stop();
                costSum += sw.Elapsed.TotalMilliseconds;
                Console.WriteLine("======== DateTime costed for Shuffle function is: {0} ms, runCount:{1}, readFileTimeSum:{2}",
                    sw.Elapsed.TotalMilliseconds, i, Singleton<GameConfigMgr>.Instance.sumTime);
            }
            Console.WriteLine("============== Test over ============= sum : {0}", costSum);
            
        }

    }
}
