/*
 * Tests "export tw change" runs over the fixture books plus UnlockSystem and CommParam. Times
 * snapshots the write times of every server config table and ItemId.cs. Touch pushes a workbook's
 * time ahead so the next run counts it as changed. Each test compares snapshots or output to see
 * which tables a change run rewrites, and checks that DescHelper.cs still registers them all.
 */
using static ExcelConfigExport.Tests.Fixtures;

namespace ExcelConfigExport.Tests;

/// <summary>
/// The change export: a folder named C: in the working folder makes the program take the machine
/// for Windows.
/// </summary>
public class ChangeTests
{
    /// <summary>
    /// Six tables: the four from the fixture books plus UnlockSystemDesc and CommParamDesc from the
    /// two books ChangeBooks adds.
    /// </summary>
    static readonly string[] Tables = { "ItemDesc", "PayDiamondDesc", "ShopDesc", "EnumDesc", "UnlockSystemDesc", "CommParamDesc" };

    static Workspace ChangeBooks()
    {
        var w = new Workspace();
        Directory.CreateDirectory(w.PathOf("C:"));
        All(w);
        foreach (string table in new[] { "UnlockSystem", "CommParam" })
            w.Book($"Excel/{table}.xlsx", (table, new[] { R("id", "value"), R("int_key", "int"), R("S", "S"), R("编号", "值"), R(1, 10) }));
        return w;
    }

    static Workspace ChangeWorkspace()
    {
        var w = ChangeBooks();
        w.Run("export", "tw", "change");
        return w;
    }

    /// <summary>
    /// Keys are workspace-relative paths, so snapshots taken before and after a run line up key by
    /// key.
    /// </summary>
    static Dictionary<string, DateTime> Times(Workspace w) =>
        Tables.Select(t => $"Output/Server/Config/{t}.txt").Append("Output/Server/Src/ItemId.cs")
            .ToDictionary(f => f, f => File.GetLastWriteTimeUtc(w.PathOf(f)));

    /// <summary>
    /// Ten seconds ahead puts the book's time after the previous export's output.
    /// </summary>
    static void Touch(Workspace w, string file) => File.SetLastWriteTimeUtc(w.PathOf(file), DateTime.UtcNow.AddSeconds(10));

    /// <summary>
    /// DescHelper.cs must register every table after each run, including tables the change run
    /// skipped.
    /// </summary>
    static void AssertRegistersEveryTable(Workspace w)
    {
        string helper = w.Read("Output/Server/Src/DescHelper.cs");
        foreach (string table in Tables)
            Assert.Contains($"{table}Mgr.Instance", helper);
    }

    [Fact]
    public void FirstChangeExportWritesEveryTableAndItsRecords()
    {
        using var w = ChangeWorkspace();
        foreach (string table in Tables)
            Assert.True(w.Exists($"Output/Server/Config/{table}.txt"), table);
        AssertRegistersEveryTable(w);
        // The change run writes these JSON records at the workspace root, and the group record
        // names ShopDesc.
        foreach (string json in new[] { "desc_file_info_1.json", "desc_ref_1.json", "desc_group_1.json" })
            Assert.True(File.Exists(Path.Combine(w.Root, json)), json);
        Assert.Contains("ShopDesc", File.ReadAllText(Path.Combine(w.Root, "desc_group_1.json")));
    }

    [Fact]
    public void ChangedWorkbookAloneIsWrittenAgain()
    {
        using var w = ChangeWorkspace();
        var before = Times(w);
        PayDiamond(w);
        Touch(w, "Excel/PayDiamond.xlsx");
        w.Run("export", "tw", "change");
        var after = Times(w);
        // Only PayDiamond changed, yet UnlockSystemDesc and CommParamDesc are written again as
        // well, while the other tables keep their time.
        foreach (string table in new[] { "PayDiamondDesc", "UnlockSystemDesc", "CommParamDesc" })
            Assert.NotEqual(before[$"Output/Server/Config/{table}.txt"], after[$"Output/Server/Config/{table}.txt"]);
        foreach (string table in new[] { "ItemDesc", "ShopDesc", "EnumDesc" })
            Assert.Equal(before[$"Output/Server/Config/{table}.txt"], after[$"Output/Server/Config/{table}.txt"]);
        Assert.Equal(before["Output/Server/Src/ItemId.cs"], after["Output/Server/Src/ItemId.cs"]);
        AssertRegistersEveryTable(w);

        // Changing Item's first id makes the change run regenerate ItemId.cs with the new
        // constant.
        Item(w, firstId: "1005");
        Touch(w, "Excel/Item.xlsx");
        w.Run("export", "tw", "change");
        Assert.Contains("Gold = 1005;", w.Read("Output/Server/Src/ItemId.cs"));
        AssertRegistersEveryTable(w);
    }

    [Fact]
    public void NothingChangedLeavesOtherTablesAlone()
    {
        using var w = ChangeWorkspace();
        var before = Times(w);
        w.Run("export", "tw", "change");
        var after = Times(w);
        foreach (string table in new[] { "ItemDesc", "PayDiamondDesc", "ShopDesc", "EnumDesc" })
            Assert.Equal(before[$"Output/Server/Config/{table}.txt"], after[$"Output/Server/Config/{table}.txt"]);
        // Even with nothing touched, CommParamDesc.txt is written again while the four fixture
        // tables keep their write times.
        Assert.NotEqual(before["Output/Server/Config/CommParamDesc.txt"], after["Output/Server/Config/CommParamDesc.txt"]);
        AssertRegistersEveryTable(w);
    }

    [Fact]
    public void ReferenceLoopStopsTheChangeExport()
    {
        using var w = ChangeBooks();
        // Bag refers to ShopDesc.id and Shop is rewritten to refer to BagDesc.id, making a
        // two-table loop.
        w.Book("Excel/Bag.xlsx", ("Bag", new[] { R("id", "shop"), R("int_key", "ShopDesc.id"), R("S", "S"), R("编号", "商店"), R(1, 1) }));
        Shop(w, "BagDesc.id");
        string output = w.Run(out int exitCode, "export", "tw", "change");
        Assert.Contains("配置表存在循环引用", output);
        Assert.NotEqual(0, exitCode);
    }
}
