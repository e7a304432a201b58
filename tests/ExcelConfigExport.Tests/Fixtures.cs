/*
 * Writes the sample workbooks that the export tests run against. Each sheet has four header rows
 * before its data: field names, type tokens, share tokens and descriptions. The test's Workspace
 * writes these rows into .xlsx files under Excel/. Item, Shop and the enum book take parameters,
 * so a test can write a variant of the standard book. PayDiamond and Shop use dotted type tokens
 * such as "ShopDesc.id" and "ItemDesc.id".
 */
namespace ExcelConfigExport.Tests;

/// <summary>
/// The sample workbooks: two enums, Item (two sheets, every kind of column), PayDiamond
/// and a Shop table in an upper-case subfolder that references Item.
/// </summary>
public static class Fixtures
{
    /// <summary>
    /// Lets each row be written as a bare argument list; a null entry inside it leaves that cell
    /// unwritten.
    /// </summary>
    public static object[] R(params object[] cells) => cells;

    /// <summary>
    /// Text that parses as a double becomes a number, so it is written as a numeric cell; for
    /// example, "1001" becomes 1001.0, while "abc" stays a string cell.
    /// </summary>
    static object Num(string text) => double.TryParse(text, out double d) ? d : text;

    /// <summary>
    /// Each data row gives an enum type, a member name and its number, which sets up LeftOrRight
    /// and Quality for the Item sheets.
    /// </summary>
    public static void Enums(Workspace w) => w.Book("Excel/EnumDesc.xlsx", ("Enum", new[]
    {
        R("descName", "key", "value"), R("string", "string", "int"), R("S", "S", "S"), R("type", "member", "number"),
        R("LeftOrRight", "Left", 1), R("LeftOrRight", "Right", 2), R("Quality", "Common", 1), R("Quality", "Rare", 3),
    }));

    /// <summary>
    /// Both Item sheets use this header; the three cost[3][n] names are the elements 0, 1 and 2 of
    /// one array field of size 3.
    /// </summary>
    public static readonly object[] ItemHead = { "id", "kind", "keyName", "name", "side", "cost[3][0]", "cost[3][1]", "cost[3][2]", "items", "note", "score" };

    /// <summary>
    /// The defaults give the standard book; tests pass another path, side text or id to write a
    /// variant or a faulty version.
    /// </summary>
    public static void Item(Workspace w, string file = "Excel/Item.xlsx", string firstSide = "Left", string firstId = "1001") =>
        w.Book(file,
            ("Item", new[]
            {
                ItemHead,
                R("int_key", "int_group", "string", "string_lan", "LeftOrRight", "int", "int", "int", "int[]", "string", "long"),
                R("CS", "CS", "CS", "C", "S", "CS", "CS", "CS", "S", "skip", "S"),
                R("编号", "分组", "键名", "名称", "方向", "消耗", "消耗", "消耗", "列表", "备注", "分数"),
                R(Num(firstId), 1, "Gold", "金币", firstSide, 10, 20, 30, "1;2;3", "x", 5000000000),
                R(1002, 1, null, "银币", "Right", 5, null, 7, null, null, null),
                R(null, null, null, null, null, null, null, null, null, "only a note"),
            }),
            ("Item2", new[]
            {
                ItemHead,
                R("int_key", "int_group", "string", "string_lan", "LeftOrRight", "int", "int", "int", "int[]", "string", "long"),
                R("CS", "CS", "CS", "C", "S", "CS", "CS", "CS", "S", "skip", "S"),
                R("编号", "分组", "键名", "名称", "方向", "消耗", "消耗", "消耗", "列表", "备注", "分数"),
                R(1003, 2, "Gem", "宝石", 2, 1, 2, 3, "4", null, 7),
            }));

    public static void PayDiamond(Workspace w) => w.Book("Excel/PayDiamond.xlsx", ("Pay", new[]
    {
        R("id", "keyName", "money", "diamond", "shop", "extra"), R("int_key", "string", "int", "int", "ShopDesc.id", "json"),
        R("CS", "CS", "CS", "CS", "S", "S"), R("编号", "键名", "金额", "钻石", "商店", "附加"),
        R(1, "Pay6", 6, 60, 1, "{\"a\":1}"), R(2, null, 30, 300, 2, null),
    }));

    /// <summary>
    /// The item column's type defaults to a reference to ItemDesc's id field, and tests can pass
    /// another token in its place.
    /// </summary>
    public static void Shop(Workspace w, string itemType = "ItemDesc.id") => w.Book("Excel/Shop/Shop.xlsx", ("Shop", new[]
    {
        R("id", "itemId", "price"), R("int_key", itemType, "uint"), R("CS", "CS", "S"), R("编号", "道具", "价格"),
        R(1, 1001, 100), R(2, 1003, 200),
    }));

    /// <summary>
    /// Writes all four books into the same workspace, in the order enums, Item, PayDiamond, Shop.
    /// </summary>
    public static void All(Workspace w)
    {
        Enums(w);
        Item(w);
        PayDiamond(w);
        Shop(w);
    }
}
