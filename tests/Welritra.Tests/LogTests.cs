/*
 * Tests Welritra's TraceLog, Logger, ServerStat, PerfStat and GameConfigMgr through the files they
 * write. TraceLog, the rotation limits in LogDefaultParam and GameConfigMgr.Instance are static,
 * so the constructor points the main log at a new temp folder with the prefix "game" at Error
 * level. Dispose closes the log, restores the rotation limits and deletes the folder. The tests
 * run one at a time.
 */
using System.Text.RegularExpressions;
using Welritra.Log;

namespace Welritra.Tests;

/// <summary>
/// TraceLog and its loggers as the server uses them: each test points the log at a fresh folder
/// and closes it, so every queued line is on disk before it reads.
/// </summary>
public sealed class LogTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "welritra-" + Guid.NewGuid().ToString("N"));

    public LogTests()
    {
        TraceLog.SetLogPathName(dir, "game");
        TraceLog.SetLogLevel(LogLevel.Error);
    }

    string Read(string name) => File.ReadAllText(Path.Combine(dir, name));
    bool Exists(string name) => File.Exists(Path.Combine(dir, name));

    public void Dispose()
    {
        TraceLog.ForceCloseLogFile();
        // One test lowers these static limits, and later tests would keep using them unless they
        // are restored here.
        LogDefaultParam.ShiftFileSize = 52428800;
        LogDefaultParam.ShiftFileCount = 5;
        Directory.Delete(dir, true);
    }

    [Fact]
    public void LinesReachTheirFilesByLevel()
    {
        // At Error level the first Debug line is dropped. After the level is lowered, Debug lines
        // reach game.log, Error lines also reach game.error, and Stat lines go to game.stat with
        // the D tag.
        TraceLog.Error("bad {0}", 1);
        TraceLog.Debug("hidden");
        TraceLog.SetLogLevel(LogLevel.Debug);
        TraceLog.Debug("shown");
        TraceLog.Stat("online {0}", 5);
        TraceLog.ForceCloseLogFile();

        Assert.Contains("E|bad 1", Read("game.log"));
        Assert.Contains("D|shown", Read("game.log"));
        Assert.DoesNotContain("hidden", Read("game.log"));
        Assert.Contains("E|bad 1", Read("game.error"));
        Assert.DoesNotContain("shown", Read("game.error"));
        Assert.Contains("D|online 5", Read("game.stat"));
    }

    [Fact]
    public void FullFileMovesAlongItsBackups()
    {
        LogDefaultParam.ShiftFileSize = 50;
        LogDefaultParam.ShiftFileCount = 2;
        var logger = new Logger(dir, "roll.log", LogLevel.Debug);
        for (int i = 1; i <= 7; i++)
            logger.LogError("line {0}", i);
        TraceLog.ForceCloseLogFile();

        Assert.Contains("line 7", Read("roll.log"));
        Assert.Contains("line 5", Read("roll.log.01"));
        Assert.Contains("line 3", Read("roll.log.02"));
        Assert.DoesNotContain("line 1", Read("roll.log.02"));
        Assert.False(Exists("roll.log.03"));
    }

    [Fact]
    public void UserAndBattleLinesGetAFileEach()
    {
        // The user log writes user_<id>.log only for the ids listed, so user 8 gets no file.
        TraceLog.InitUserLog(dir, "user", LogLevel.Debug, false, new long[] { 7 });
        TraceLog.UserDebug(7, "user {0}", 7);
        TraceLog.UserError(8, "user {0}", 8);
        // With these arguments, each battle id gets its own <prefix>_bt_<id>.log file, and each
        // line starts with the third argument in brackets.
        TraceLog.InitBattleLog(dir, "battle", LogLevel.Debug, true, null, true);
        TraceLog.BattleDebug(7, 42, 1, "battle {0}", 42);
        TraceLog.BattleDebug(8, 43, 2, "battle {0}", 43);
        TraceLog.ForceCloseLogFile();
        TraceLog.SetLogPathName(dir, "game");
        // With these arguments, lines are filed by user id instead: only the listed user 9 gets
        // fight_uid_9.log, and no battle-id file is made.
        TraceLog.InitBattleLog(dir, "fight", LogLevel.Debug, false, new long[] { 9 }, false);
        TraceLog.BattleDebug(9, 44, 3, "by user");
        TraceLog.BattleDebug(10, 44, 3, "not logged");
        TraceLog.ForceCloseLogFile();

        Assert.Contains("D|user 7", Read("user_7.log"));
        Assert.False(Exists("user_8.log"));
        Assert.Contains("[1]D|battle 42", Read("battle_bt_42.log"));
        Assert.Contains("[2]D|battle 43", Read("battle_bt_43.log"));
        Assert.Contains("[3]D|by user", Read("fight_uid_9.log"));
        Assert.False(Exists("fight_uid_10.log"));
        Assert.False(Exists("fight_bt_44.log"));
    }

    [Fact]
    public void ServerStatReportsEachIntervalAndClears()
    {
        var stat = new ServerStat();
        stat.OnNetSend(100, 10);
        stat.OnNetRecv(100, 20, 5);
        stat.OnNetRecv(100, 20, 3);
        stat.AddValue("online", 2);
        stat.AddValue("online", 3);
        stat.SetValue("total", 4, false);
        stat.SetValue("total", 9, false);
        // The test expects two reports from these four ticks, with a clear between them.
        stat.Tick(1000);
        stat.Tick(60999);
        stat.Tick(61000);
        stat.Tick(121000);
        TraceLog.ForceCloseLogFile();

        // Collapses padding so the single-space patterns match. The text is split on each report
        // header, and whatever comes before the first header is dropped.
        string[] reports = Regex.Replace(Read("game.stat"), " +", " ").Split("ServerStat begin").Skip(1).ToArray();
        Assert.Equal(2, reports.Length);
        Assert.Contains("TotalSendNum:1 TotalRecvNum:2 TotalSendLength:10 TotalRecvLength:40", reports[0]);
        // For message 100 there is one send of 10 bytes and two receives of 20 bytes, 40 in all.
        // The 8, 5, 3 and 4 match the sum, largest, smallest and mean of the third arguments 5 and
        // 3.
        Assert.Contains("|100 1 2 10 40 8 5 3 4", reports[0]);
        Assert.Contains("|online 5", reports[0]);
        Assert.Contains("|total 9", reports[0]);
        Assert.Contains("TotalSendNum:0 TotalRecvNum:0", reports[1]);
        Assert.Contains("|100 0 0 0 0 0 0 0 0", reports[1]);
        // AddValue sums 2+3=5 and is back to 0 in the next report; SetValue replaces 4 with 9, and
        // with false it keeps 9.
        Assert.Contains("|online 0", reports[1]);
        Assert.Contains("|total 9", reports[1]);
    }

    [Fact]
    public void PerfStatLogsEachRecord()
    {
        TraceLog.SetLogLevel(LogLevel.Debug);
        var perf = new PerfStat();
        perf.Start();
        perf.Register(0, "frame");
        perf.Register(1, "physics");
        // physics is started twice before being ended twice, then timed once more; the test
        // expects three records.
        perf.StartPerf(0);
        perf.StartPerf(1);
        perf.StartPerf(1);
        Thread.Sleep(20);
        perf.EndPerf(1);
        perf.EndPerf(1);
        perf.StartPerf(1);
        perf.EndPerf(1);
        perf.EndPerf(0);
        perf.LogAll(100);
        TraceLog.ForceCloseLogFile();

        string log = Read("game.log");
        var physics = Regex.Match(log, @"name +physics count +(\d+) total +(\d+) avg +\d+ max +(\d+) min +(\d+)");
        var frame = Regex.Match(log, @"name +frame count +(\d+) total +(\d+)");
        Assert.True(physics.Success && frame.Success, log);
        long[] n = physics.Groups.Values.Skip(1).Select(g => long.Parse(g.Value)).ToArray();
        Assert.Equal(3, n[0]);
        // The groups are count, total, max and min. The test expects the total to equal max plus
        // min, and max to reach 20 ms in Stopwatch ticks, that is 20 × Frequency / 1000.
        Assert.Equal(n[1], n[2] + n[3]);
        Assert.True(n[2] >= 20 * System.Diagnostics.Stopwatch.Frequency / 1000 && n[3] < n[2]);
        Assert.Equal("1", frame.Groups[1].Value);
        Assert.True(long.Parse(frame.Groups[2].Value) >= n[1]);
        // The 100 passed to LogAll is printed as 0.100.
        Assert.Contains("PerfStat.LogAll logicTime 0.100", log);
    }

    /// <summary>
    /// Keeps the last content it was given and reports one error through m_ErrorCount when that
    /// content contains "bad".
    /// </summary>
    sealed class TextMgr : IConfigManager
    {
        public string Content;

        public override bool Init(string fileName, string fileContent)
        {
            Content = fileContent;
            m_ErrorCount = fileContent.Contains("bad") ? 1 : 0;
            return true;
        }
    }

    [Fact]
    public void GameConfigMgrReadsRegisteredFiles()
    {
        // Ends with "/" because the test builds file paths by appending names to this string.
        string config = Path.Combine(dir, "cfg") + "/";
        Directory.CreateDirectory(config);
        File.WriteAllText(config + "A.txt", "a1");
        File.WriteAllText(config + "B.txt", "bad");
        TextMgr a = new TextMgr(), b = new TextMgr(), c = new TextMgr();
        var mgr = GameConfigMgr.Instance;
        mgr.SetFilePath(config);
        mgr.Register("A.txt", a);
        mgr.Register("B.txt", b);
        mgr.Register("C.txt", c);

        // The list holds two registered names and the unregistered D.txt; the test expects the
        // count 1.
        Assert.Equal(1, mgr.CheckAllConfig(new List<string> { "A.txt", "B.txt", "D.txt" }));
        mgr.ReadOneConfig("A.txt");
        Assert.Equal("a1", a.Content);
        File.WriteAllText(config + "A.txt", "a2");
        // Reloading reads the file again from disk, so the content changed after the first read is
        // picked up.
        mgr.ReloadConfig(a);
        Assert.Equal("a2", a.Content);
        mgr.ReadOneConfig("D.txt");
        mgr.ReadAllConfig();
        // B still receives its content even though it reports an error. C.txt does not exist, so c
        // is never given content.
        Assert.Equal("bad", b.Content);
        Assert.Null(c.Content);

        string other = Path.Combine(dir, "other") + "/";
        Directory.CreateDirectory(other);
        File.WriteAllText(other + "A.txt", "a3");
        // Reads made after the path changes come from the new folder.
        mgr.SetFilePath(other);
        mgr.ReadOneConfig("A.txt");
        Assert.Equal("a3", a.Content);
        TraceLog.ForceCloseLogFile();

        string errors = Read("game.error");
        // Each problem is logged against its file name, and A.txt, which always read cleanly,
        // never appears.
        Assert.Contains("D.txt not register", errors);
        Assert.Contains("D.txt not in config file list", errors);
        Assert.Contains("C.txt not exists", errors);
        Assert.Contains("B.txt read failed", errors);
        Assert.DoesNotContain("A.txt", errors);
    }
}
