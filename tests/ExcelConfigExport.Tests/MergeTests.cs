/*
 * Runs the MergeLanguageDesc command as a separate process and checks the workbook it writes.
 * Books writes a source sheet and a destination sheet of language rows keyed by keyword, and
 * Config overwrites LanguageMerge.json with the paths, the fill mode and the chosen languages.
 * After each run, Result reads Output/Language/Result.xlsx back as a map of keyword to column
 * values. The tests compare fill modes 0 and 1, and check blank rows, formula cells, a missing
 * language and a missing settings file.
 */
using NPOI.XSSF.UserModel;
using static ExcelConfigExport.Tests.Fixtures;

namespace ExcelConfigExport.Tests;

public class MergeTests
{
    static void Books(Workspace w)
    {
        // The source book has en and ja for k1 to k3.
        w.Book("Excel/Src.xlsx", ("Lang", new[]
        {
            R("keyword", "en", "ja"), R("string", "string", "string"), R("CS", "CS", "CS"), R("键", "英", "日"),
            R("k1", "Hello", "こんにちは"), R("k2", "Bye", "さようなら"), R("k3", "Yes", "はい"),
        }));
        // The destination book lists its keywords in another order, has a note column and no ja
        // column. In en, k1 holds "Hi", k2 is empty and k3 has no cell at all.
        w.Book("Excel/Dst.xlsx", ("Lang", new[]
        {
            R("keyword", "note", "en"), R("string", "string", "string"), R("CS", "CS", "CS"), R("键", "备注", "英"),
            R("k3", "n3", null), R("k1", "n1", "Hi"), R("k2", "n2", ""),
        }));
    }

    /// <summary>
    /// The languages text is put straight into a JSON array, so callers pass names already quoted,
    /// for example "\"en\",\"ja\"".
    /// </summary>
    static void Config(Workspace w, int fillMode, string languages) => File.WriteAllText(w.PathOf("LanguageMerge.json"),
        "{\"srcFile\":\"Excel/Src.xlsx\",\"dstFile\":\"Excel/Dst.xlsx\",\"resultFilePath\":\"Output/Language\"," +
        "\"resultFile\":\"Result.xlsx\",\"languages\":[\"en\",\"ja\"],\"selectLanguages\":[" + languages + "],\"fillMode\":" + fillMode + "}");

    // keyword -> the row's cells by column name
    static Dictionary<string, Dictionary<string, string>> Result(Workspace w)
    {
        using var book = new XSSFWorkbook(w.PathOf("Output/Language/Result.xlsx"));
        var sheet = book.GetSheetAt(0);
        // Maps each column index to the header name in row 0, so each cell can be looked up by
        // name.
        var names = sheet.GetRow(0).Cells.ToDictionary(c => c.ColumnIndex, c => c.StringCellValue);
        var rows = new Dictionary<string, Dictionary<string, string>>();
        // Data starts at row 4, after the four header rows; rows that were never written come back
        // null and are skipped.
        for (int r = 4; r <= sheet.LastRowNum; r++)
        {
            if (sheet.GetRow(r) == null)
                continue;
            // A cell that is missing reads as "", so an absent value and an empty one look the
            // same.
            var cells = names.ToDictionary(n => n.Value, n => sheet.GetRow(r).GetCell(n.Key)?.ToString() ?? "");
            // A row with a blank keyword is stored under the key "", and a later row with the same
            // keyword replaces an earlier one.
            rows[cells["keyword"]] = cells;
        }

        return rows;
    }

    [Fact]
    public void CoverModeCopiesEachLanguageByKeyword()
    {
        using var w = new Workspace();
        Books(w);
        Config(w, 0, "\"en\",\"ja\"");
        w.Run("MergeLanguageDesc");
        var rows = Result(w);
        // In mode 0 the result keeps the destination's three rows. It gains the ja column, takes
        // en from the source and keeps each note from the destination.
        Assert.Equal(3, rows.Count);
        Assert.Equal(("Hello", "こんにちは", "n1"), (rows["k1"]["en"], rows["k1"]["ja"], rows["k1"]["note"]));
        Assert.Equal(("Bye", "さようなら", "n2"), (rows["k2"]["en"], rows["k2"]["ja"], rows["k2"]["note"]));
        Assert.Equal(("Yes", "はい", "n3"), (rows["k3"]["en"], rows["k3"]["ja"], rows["k3"]["note"]));
    }

    [Fact]
    public void BlankModeKeepsFilledCells()
    {
        using var w = new Workspace();
        Books(w);
        Config(w, 1, "\"en\",\"ja\"");
        w.Run("MergeLanguageDesc");
        var rows = Result(w);
        // In mode 1, k1 keeps the "Hi" already in the destination. The empty k2 and the missing k3
        // are filled from the source.
        Assert.Equal("Hi", rows["k1"]["en"]);
        Assert.Equal("Bye", rows["k2"]["en"]);
        Assert.Equal("Yes", rows["k3"]["en"]);
        Assert.Equal("こんにちは", rows["k1"]["ja"]);
    }

    [Fact]
    public void BlankRowsAreSkippedAndFormulasGiveTheirValue()
    {
        using var w = new Workspace();
        w.Book("Excel/Src.xlsx", ("Lang", new[]
        {
            R("keyword", "en"), R("string", "string"), R("CS", "CS"), R("键", "英"),
            R("k1", "=\"Hel\"&\"lo\""), null, R(null, "Orphan"), R("k2", "=1+1"),
        }));
        w.Book("Excel/Dst.xlsx", ("Lang", new[]
        {
            R("keyword", "en"), R("string", "string"), R("CS", "CS"), R("键", "英"),
            R("k2", null), null, R(null, "n"), R("k1", "Hi"),
        }));
        Config(w, 0, "\"en\"");
        w.Run("MergeLanguageDesc");
        var rows = Result(w);
        // The formulas give their cached values "Hello" and "2". The keywordless row in the
        // destination keeps "n", and the source's "Orphan" is not copied.
        Assert.Equal(("Hello", "2", "n"), (rows["k1"]["en"], rows["k2"]["en"], rows[""]["en"]));
    }

    [Fact]
    public void MissingLanguageIsSkippedAndMissingSettingsEndTheRun()
    {
        using var w = new Workspace();
        Books(w);
        Config(w, 0, "\"fr\",\"ja\"");
        w.Run("MergeLanguageDesc");
        // A chosen language with no column is reported in the trace log, and the run still merges
        // ja.
        Assert.Contains("不存在该列：fr", w.TraceLog);
        var rows = Result(w);
        Assert.Equal("はい", rows["k3"]["ja"]);
        Assert.False(rows["k3"].ContainsKey("fr"));

        File.Delete(w.PathOf("LanguageMerge.json"));
        Directory.Delete(w.PathOf("Output"), true);
        // Without the settings file, the output shows a FileNotFoundException and no Output folder
        // is created.
        Assert.Contains("FileNotFoundException", w.Run("MergeLanguageDesc"));
        Assert.False(Directory.Exists(w.PathOf("Output")));
    }
}
