/*
 * Runs the exporter over the fixture workbooks and checks its outputs. These include the text
 * config of each side and the generated C# sources. They also include the md5 record, the server
 * code loading the export, quickExport skipping unchanged books, and a region folder overriding a
 * book. Error cases cover bad cells failing one table and a reference loop or missing enum book
 * stopping everything. Each test owns a Workspace that is disposed when it ends.
 */
namespace ExcelConfigExport.Tests;

public class ExportTests
{
    [Fact]
    public void FullExportWritesEachSidesColumns()
    {
        using var w = new Workspace();
        Fixtures.All(w);
        string output = w.Run();

        // Server output drops the string_lan name column and expands cost[3] into cost[3][0..2].
        // It joins int[] cells with ';' and leaves empty cells empty, e.g. row 1002's keyName and
        // items.
        Assert.Equal("id\tkind\tkeyName\tside\tcost[3][0]\tcost[3][1]\tcost[3][2]\titems\tscore\n" +
                     "int_key\tint_group\tstring\tLeftOrRight\tint\tint\tint\tint[]\tlong\n" +
                     "1001\t1\tGold\t1\t10\t20\t30\t1;2;3\t5000000000\n" +
                     "1002\t1\t\t2\t5\t0\t7\t\t0\n" +
                     "1003\t2\tGem\t2\t1\t2\t3\t4\t7\n", w.Read("Output/Server/Config/ItemDesc.txt"));
        // The client table drops side, items and score but keeps name, so each side gets only its
        // own columns.
        Assert.Equal("id\tkind\tkeyName\tname\tcost[3][0]\tcost[3][1]\tcost[3][2]\n" +
                     "int_key\tint_group\tstring\tstring_lan\tint\tint\tint\n" +
                     "1001\t1\tGold\t金币\t10\t20\t30\n" +
                     "1002\t1\t\t银币\t5\t0\t7\n" +
                     "1003\t2\tGem\t宝石\t1\t2\t3\n", w.Read("Output/Client/Config/ItemDesc.txt"));
        // Output/All keeps every column of both sides in one table.
        Assert.StartsWith("id\tkind\tkeyName\tname\tside\tcost[3][0]\tcost[3][1]\tcost[3][2]\titems\tscore\n", w.Read("Output/All/ItemDesc.txt"));
        Assert.Equal("id\titemId\tprice\nint_key\tint\tuint\n1\t1001\t100\n2\t1003\t200\n", w.Read("Output/Server/Config/ShopDesc.txt"));
        foreach (string side in new[] { "Client", "Server" })
        {
            foreach (string table in new[] { "ItemDesc", "PayDiamondDesc", "ShopDesc" })
                Assert.True(w.Exists($"Output/{side}/Src/{table}.cs"), side + table);
            // Only rows with a keyName become ItemId constants: 1002 has none, so it is absent.
            Assert.Contains("public const int Gold = 1001;", w.Read($"Output/{side}/Src/ItemId.cs"));
            Assert.DoesNotContain("1002", w.Read($"Output/{side}/Src/ItemId.cs"));
            Assert.Contains("Pay6 = new KeyValuePair<int, int>(6, 60);", w.Read($"Output/{side}/Src/PayDiamondId.cs"));
            Assert.Contains("Rare = 3,", w.Read($"Output/{side}/Src/EnumDescConst.cs"));
            Assert.Contains("Register(\"ShopDesc\" + ext, ShopDescMgr.Instance);", w.Read($"Output/{side}/Src/DescHelper.cs"));
        }

        // The md5 record lists each workbook exported.
        string md5 = w.Read("ExcelConfigExport.md5");
        foreach (string file in new[] { "Item.xlsx", "PayDiamond.xlsx", "Shop.xlsx", "EnumDesc.xlsx" })
            Assert.Contains(file, md5);
        // No "失败" in the output means no table failed.
        Assert.DoesNotContain("失败", output);
    }

    [Fact]
    public void ServerCodeCompilesWithWelritraAndReadsTheExport()
    {
        using var w = new Workspace();
        Fixtures.All(w);
        w.Run();
        var (code, config) = w.LoadServer("Output/Server/Src");
        // The config reader is pointed at the server config folder, with a trailing slash, before
        // ReadAllConfig loads every table.
        config.SetFilePath(w.PathOf("Output/Server/Config") + "/");
        config.ReadAllConfig();

        dynamic items = Workspace.Mgr(code, "ItemDesc");
        Assert.Equal(0, items.GetErrorCount());
        Assert.Equal(3, items.GetList().Count);
        dynamic gold = items.Get(1001);
        Assert.Equal("Gold", gold.keyName);
        // Side comes back as an enum equal to 1. The three cost columns come back as one int[3],
        // and row 1002's empty items cell comes back as an empty array.
        Assert.Equal(1, (int)gold.side);
        Assert.Equal(new[] { 10, 20, 30 }, (int[])gold.cost);
        Assert.Equal(new[] { 1, 2, 3 }, (int[])gold.items);
        Assert.Equal(5000000000L, gold.score);
        Assert.Empty((int[])items.Get(1002).items);
        // GetGroup keys on the int_group kind column: kind 1 holds 1001 and 1002, and kind 2 holds
        // 1003.
        Assert.Equal(2, items.GetGroup(1).Count);
        Assert.Equal(1003, items.GetGroup(2)[0].id);
        dynamic shops = Workspace.Mgr(code, "ShopDesc");
        Assert.Equal(1003, shops.Get(2).itemId);
        Assert.Equal(200u, shops.Get(2).price);
        dynamic pays = Workspace.Mgr(code, "PayDiamondDesc");
        Assert.Equal(2, pays.Get(2).shop);
    }

    [Fact]
    public void QuickExportSkipsWhatDidNotChange()
    {
        using var w = new Workspace();
        Fixtures.All(w);
        w.Run("quickExport");
        var outputs = Directory.GetFiles(w.PathOf("Output"), "*", SearchOption.AllDirectories);
        var before = outputs.ToDictionary(f => f, File.ReadAllText);
        var times = outputs.ToDictionary(f => f, File.GetLastWriteTimeUtc);

        // The second quickExport must report all four books skipped, in output or trace log, and
        // leave every output file's text unchanged.
        Assert.Contains("skip 4 export 0", w.Run("quickExport") + w.TraceLog);
        foreach (string file in outputs)
            Assert.Equal(before[file], File.ReadAllText(file));
        Assert.Contains("ShopDescMgr.Instance", w.Read("Output/Server/Src/DescHelper.cs"));

        // After only Item changes, ItemDesc is rewritten while the other three tables keep their
        // write times.
        Fixtures.Item(w, firstId: "1005");
        w.Run("quickExport");
        Assert.Contains("1005", w.Read("Output/Server/Config/ItemDesc.txt"));
        foreach (string table in new[] { "ShopDesc", "PayDiamondDesc", "EnumDesc" })
            Assert.Equal(times[w.PathOf($"Output/Server/Config/{table}.txt")], File.GetLastWriteTimeUtc(w.PathOf($"Output/Server/Config/{table}.txt")));
    }

    [Fact]
    public void RegionFileStandsInForTheMainOne()
    {
        using var w = new Workspace();
        Fixtures.All(w);
        // With "export tw", Excel/tw/Item.xlsx is used in place of Excel/Item.xlsx, so 2001
        // appears and 1001 does not.
        Fixtures.Item(w, "Excel/tw/Item.xlsx", firstId: "2001");
        w.Run("export", "tw");
        string items = w.Read("Output/Server/Config/ItemDesc.txt");
        Assert.Contains("\n2001\t", items);
        Assert.DoesNotContain("1001", items);
        Assert.Contains("Gold = 2001;", w.Read("Output/Server/Src/ItemId.cs"));
    }

    [Fact]
    public void BadCellsFailOnlyTheirTable()
    {
        using var w = new Workspace();
        Fixtures.All(w);
        // Three bad books: Item gets a non-numeric id, Hero gets side "Up", and Gem's first id
        // 1003 repeats its third row's id.
        Fixtures.Item(w, firstId: "abc");
        Fixtures.Item(w, "Excel/Hero.xlsx", firstSide: "Up");
        Fixtures.Item(w, "Excel/Gem.xlsx", firstId: "1003");
        string output = w.Run();

        foreach (string table in new[] { "ItemDesc", "HeroDesc", "GemDesc" })
        {
            Assert.Contains($"ClassName :{table} 失败", output);
            Assert.False(w.Exists($"Output/Server/Config/{table}.txt"), table);
        }

        foreach (string file in new[] { "Item.xlsx", "Hero.xlsx", "Gem.xlsx" })
            Assert.Contains(file, w.ErrorLog);
        // Tables from good books are still written, so a failure stays within its own table.
        Assert.True(w.Exists("Output/Server/Config/ShopDesc.txt"));
        Assert.True(w.Exists("Output/Server/Config/PayDiamondDesc.txt"));
    }

    [Fact]
    public void ReferenceLoopOrMissingEnumsStopTheExport()
    {
        using var w = new Workspace();
        Fixtures.All(w);
        // Bag refers to ShopDesc.id while Shop is made to refer to BagDesc.id. The loop stops the
        // export before even ItemDesc is written.
        w.Book("Excel/Bag.xlsx", ("Bag", new[]
        {
            Fixtures.R("id", "shop"), Fixtures.R("int_key", "ShopDesc.id"), Fixtures.R("S", "S"), Fixtures.R("编号", "商店"), Fixtures.R(1, 1),
        }));
        Fixtures.Shop(w, "BagDesc.id");
        string output = w.Run(out int exitCode);
        Assert.Contains("配置表存在循环引用", output);
        Assert.NotEqual(0, exitCode);
        Assert.False(w.Exists("Output/Server/Config/ItemDesc.txt"));

        // Shop is restored first, so deleting EnumDesc.xlsx is the only fault left in this second
        // run.
        Fixtures.Shop(w);
        File.Delete(w.PathOf("Excel/EnumDesc.xlsx"));
        output = w.Run(out exitCode);
        Assert.Contains("枚举定义失败", output);
        Assert.NotEqual(0, exitCode);
        Assert.False(w.Exists("Output/Server/Config/ShopDesc.txt"));
    }
}
