// Loads an export's server tables as the game server does: TraceLog first, GameConfigMgr pointed at
// the server Config folder, every generated manager registered by DescHelper, then all read.
using System;
using System.IO;
using Welritra;

static class Program
{
    static void Main(string[] args)
    {
        string configFolder = args.Length > 0 ? args[0] : "Output/Server/Config";
        string logFolder = args.Length > 1 ? args[1] : "log";
        TraceLog.SetLogPathName(logFolder, "server");
        TraceLog.SetLogLevel(Welritra.Log.LogLevel.Debug);
        GameConfigMgr.Instance.SetFilePath(configFolder + "/");
        DescHelper.RegisterAll();
        GameConfigMgr.Instance.ReadAllConfig();
        TraceLog.ForceCloseLogFile();
        Console.Write(File.ReadAllText(Path.Combine(logFolder, "server.log")));
    }
}
