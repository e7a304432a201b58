/*
 * Checks the binary export mode. BinWorkspace runs the exporter with IsBin set, and InternalIds
 * and TabBinFile read each .bin table back row by row. One test decodes a hand-made .bin file byte
 * by byte. Another gets internal ids from an HTTP server process started for the run, then from
 * what was kept after it stops. The last compares what the generated server code loads in bin mode
 * with what it loads in text mode. Each test builds its own Workspace and disposes it at the end.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Welritra;

namespace ExcelConfigExport.Tests;

public class BinTests
{
    /// <summary>
    /// Setting IsBin to "1" makes Run write a .bin next to each .txt in Output/All, as the first
    /// test checks.
    /// </summary>
    static Workspace BinWorkspace()
    {
        var w = new Workspace();
        Fixtures.All(w);
        w.Setting("IsBin", "1");
        return w;
    }

    static List<int> InternalIds(Workspace w, string table)
    {
        var bin = new TabBinFile(table + ".bin", File.ReadAllBytes(w.PathOf($"Output/All/{table}.bin")));
        var ids = new List<int>();
        // Next moves to the following row and returns false after the last one, so this gathers
        // one id per row in file order.
        while (bin.Next())
            ids.Add(bin.Getint("InternalId"));
        return ids;
    }

    [Fact]
    public void BinTablesHoldEachRowAndItsHashedId()
    {
        using var w = BinWorkspace();
        w.Run();
        foreach (string txt in Directory.GetFiles(w.PathOf("Output/All"), "*.txt"))
            Assert.True(File.Exists(Path.ChangeExtension(txt, ".bin")), txt);

        var bin = new TabBinFile("ItemDesc.bin", File.ReadAllBytes(w.PathOf("Output/All/ItemDesc.bin")));
        var rows = new List<(int, int, string, int, long, int)>();
        while (bin.Next())
            rows.Add((bin.Getint("InternalId"), bin.Getint("id"), bin.Getstring("name"), bin.Getint("side"), bin.Getlong("score"), bin.Getint("cost[3][1]")));
        // No InterinalServer is set here, so each expected InternalId is the FNV-1a hash of the id
        // text, e.g. "1001".
        Assert.Equal(new[]
        {
            (ExportToolUtils.FNV1aHashUnsafe("1001"), 1001, "金币", 1, 5000000000L, 20),
            (ExportToolUtils.FNV1aHashUnsafe("1002"), 1002, "银币", 2, 0L, 0),
            (ExportToolUtils.FNV1aHashUnsafe("1003"), 1003, "宝石", 2, 7L, 2),
        }, rows);
    }

    [Fact]
    public void ByteLinesParseBackToTheirCells()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        string[] titles = { "InternalId", "score", "name", "keyName", "id" };
        // The text line has no InternalId cell. The list entry 7 becomes the first value when
        // parsed, as asserted below.
        Assert.True(new ExcelExport.XExportToBin(path, titles, new[] { "int", "long", "string", "string", "int" },
            new[] { "5000000000\t金币\tGold\t1001" }, new List<int> { 7 }).ExportTxtToBin());
        byte[] file = File.ReadAllBytes(path);
        File.Delete(path);
        int pos = 0;
        // Each header is an int32 byte length followed by that many UTF-8 bytes split on "*$*".
        // The first call yields the titles and the second the types.
        string[] Header()
        {
            int length = BitConverter.ToInt32(file, pos);
            pos += 4 + length;
            return Encoding.UTF8.GetString(file, pos - length, length).Split("*$*");
        }
        Assert.Equal(titles, Header());
        string[] types = Header();
        // The body starts 8 bytes past pos, past the length and four more bytes. ParseByteLine
        // gets the line's bytes and every byte after them.
        int lineLength = BitConverter.ToInt32(file, pos), body = pos + 8;
        string[] line = ExcelExport.Parse.ParseByteLine(file[body..(body + lineLength)], titles, types, file[(body + lineLength)..]);
        Assert.Equal(new[] { "7", "5000000000", "金币", "Gold", "1001" }, line);
    }

    [Fact]
    public void InternalIdsComeFromTheServerThenFromItsCache()
    {
        using var w = BinWorkspace();
        // Binding port 0 picks a free port. The listener is stopped so the server process can take
        // that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        w.Setting("InterinalServer", $"http://127.0.0.1:{port}/");

        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "InternalIdServer.dll")}\" {port}") { RedirectStandardOutput = true };
        using (var server = Process.Start(start))
        {
            try
            {
                // Reading the server's first output line waits until it is listening before the
                // exporter sends requests.
                Assert.Contains("127.0.0.1", server.StandardOutput.ReadLine());
                w.Run();
            }
            finally
            {
                // The server is killed in finally so it never outlives a failing Run.
                server.Kill();
            }
        }

        // The server numbers ids per table from 1 in the order asked, so ItemDesc gets 1,2,3 and
        // ShopDesc gets 1,2.
        Assert.Equal(new[] { 1, 2, 3 }, InternalIds(w, "ItemDesc"));
        Assert.Equal(new[] { 1, 2 }, InternalIds(w, "ShopDesc"));

        // With the server gone and the .bin deleted, the same 1,2,3 and exit code 0 show the ids
        // come from the exporter's cache.
        File.Delete(w.PathOf("Output/All/ItemDesc.bin"));
        w.Run(out int exitCode);
        Assert.Equal(0, exitCode);
        Assert.Equal(new[] { 1, 2, 3 }, InternalIds(w, "ItemDesc"));

        // Id 1005 is not cached and no server answers, so the run must fail with a nonzero exit
        // code.
        Fixtures.Item(w, firstId: "1005");
        Assert.Contains("无法申请Internal Id", w.Run(out exitCode));
        Assert.NotEqual(0, exitCode);
    }

    // each row's fields as text, numeric lists left out: TabBinFile has no reader for them
    static List<string> Values(dynamic rows)
    {
        var values = new List<string>();
        foreach (object row in rows)
            values.Add(string.Join("|", row.GetType().GetFields().Where(f => f.Name != "items")
                .Select(f => f.GetValue(row) is Array a ? string.Join(",", a.Cast<object>()) : f.GetValue(row)?.ToString())));
        return values;
    }

    [Fact]
    public void BinModeServerReadsWhatTextModeReads()
    {
        using var w = BinWorkspace();
        w.Run();
        var (textCode, text) = w.LoadServer("Output/Server/Src");
        text.SetFilePath(w.PathOf("Output/Server/Config") + "/");
        text.ReadAllConfig();
        Directory.CreateDirectory(Path.Combine(w.Root, "p", "cfg", "welritra"));
        File.WriteAllText(Path.Combine(w.Root, "p", "cfg", "welritra", "ExcleFormat.txt"), "format:1");
        var (binCode, bin) = w.LoadServer("Output/Server/Src");
        Assert.True(bin.m_isBin);
        bin.SetFilePath(w.PathOf("Output/All") + "/");
        bin.ReadAllConfig();

        foreach (string table in new[] { "ItemDesc", "PayDiamondDesc", "ShopDesc", "EnumDesc" })
        {
            // Requiring a non-empty expected list keeps the comparison from passing on two empty
            // tables.
            List<string> expected = Values(Workspace.Mgr(textCode, table).GetList());
            Assert.NotEmpty(expected);
            Assert.Equal(expected, Values(Workspace.Mgr(binCode, table).GetList()));
        }
    }
}
