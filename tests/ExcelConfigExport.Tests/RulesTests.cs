/*
 * Calls the exporter's static helpers directly to pin down its rules. These cover parsing type and
 * share tokens, converting cell text, splitting array column names, resolving references and
 * detecting loops, and registering enums. The helpers read and fill static registries: data types,
 * enum groups, reference indexes and title types. The constructor resets these registries, so
 * entries from one test do not reach the next.
 */
namespace ExcelConfigExport.Tests;

/// <summary>
/// The rules the export rests on: type and share tokens, cell conversion, array names,
/// references and their loops, enums.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before each test; otherwise
    /// enums such as Dir would stay registered.
    /// </summary>
    public RulesTests()
    {
        XConfigDataUtils.InitDataType();
        XExportXmlCfg.EnumGroup.Clear();
        XExportXmlCfg.RefIndexList.Clear();
        XExportXmlCfg.AllDescTitleTypeList.Clear();
    }

    /// <summary>
    /// Drops the two reference outputs, which only the reference test needs.
    /// </summary>
    static XConfigDataType Type(string token, out string text, out bool isKey, out bool isGroup) =>
        XConfigDataUtils.GetDataType(token, out text, out isKey, out isGroup, out _, out _);

    [Fact]
    public void TypeTokensSplitIntoTypeAndRole()
    {
        // A _key suffix marks a key column and _group marks a group column; _lan gives neither.
        // The text output keeps the whole token.
        Assert.Equal("int", Type("int_key", out string text, out bool isKey, out bool isGroup).ConfigName);
        Assert.True(isKey && !isGroup);
        Assert.Equal("int_key", text);
        Assert.Equal("long", Type("long_group", out _, out isKey, out isGroup).ConfigName);
        Assert.True(isGroup && !isKey);
        Assert.Equal("string", Type("string_lan", out _, out isKey, out isGroup).ConfigName);
        Assert.False(isKey || isGroup);
        // FName is a type of its own. An unknown token such as float, or null, gives null.
        Assert.Equal("FName", Type("FName", out _, out _, out _).ConfigName);
        Assert.Null(Type("float", out _, out _, out _));
        Assert.Null(Type(null, out _, out _, out _));

        // Share tokens are trimmed before matching, and the letter order counts, so "SC" is
        // rejected.
        Assert.Equal(EConfigShareFlag.Client, XConfigDataUtils.GetShareType("C").Flag);
        Assert.Equal(EConfigShareFlag.Server, XConfigDataUtils.GetShareType(" S ").Flag);
        Assert.Equal(EConfigShareFlag.Both, XConfigDataUtils.GetShareType("CS").Flag);
        Assert.Equal(EConfigShareFlag.Skip, XConfigDataUtils.GetShareType("skip").Flag);
        Assert.Null(XConfigDataUtils.GetShareType("SC"));
    }

    [Fact]
    public void CellsConvertToTheirTypeOrFail()
    {
        var intType = Type("int", out _, out _, out _);
        // An empty cell converts to 0 for int and to "" for string. Text that is not a whole
        // number, or a negative value for uint, gives null.
        Assert.Equal(0, intType.GetData(""));
        Assert.Equal(12, intType.GetData("12"));
        Assert.Null(intType.GetData("abc"));
        Assert.Null(intType.GetData("1.5"));
        Assert.Null(Type("uint", out _, out _, out _).GetData("-1"));
        Assert.Equal("", Type("string", out _, out _, out _).GetData(""));

        // Array cells are split on ';' and every element must convert. A bad element, an empty
        // element or an empty cell gives null, and string elements keep their spaces.
        var list = Type("int[]", out _, out _, out _);
        Assert.Equal("1;-2;3", list.GetData("1;-2;3"));
        Assert.Null(list.GetData("1;x"));
        Assert.Null(list.GetData("1;;2"));
        Assert.Null(list.GetData(""));
        Assert.Null(Type("uint[]", out _, out _, out _).GetData("1;-2"));
        Assert.Equal("a;b c", Type("string[]", out _, out _, out _).GetData("a;b c"));
    }

    [Fact]
    public void ArrayNamesMakeOneFieldAndItsIndex()
    {
        Assert.True(XConfigDefine.IsValidCodeName("cost"));
        Assert.True(XConfigDefine.IsValidCodeName("cost[3][0]"));
        // An array name needs two indices, [size][index], both numeric; a single index is
        // rejected, and so are a leading digit, a space and an empty name.
        foreach (string bad in new[] { "1cost", "cost[3]", "a b", "cost[x][0]", "" })
            Assert.False(XConfigDefine.IsValidCodeName(bad), bad);

        var share = XConfigDataUtils.GetShareType("CS");
        var intType = Type("int", out _, out _, out _);
        // cost[3][2] gives DefName cost, ArraySize 3 and VarName cost[2]. In C#, the field is
        // declared as int[] cost with a separate costCount.
        var column = XColumnInfo.CreateColumnInfo("消耗", "cost[3][2]", "int", intType, false, false, share, false, "");
        Assert.Equal("cost", column.DefName);
        Assert.Equal(3, column.ArraySize);
        Assert.Equal("cost[2]", column.VarName);
        Assert.Equal("int[] cost", column.GetVarDefineStr(ECodeLanguageType.Language_CS, false));
        Assert.Equal("int costCount", column.GetVarCountStr(ECodeLanguageType.Language_CS));
        // Index 3 is out of range for size 3, so the column is refused; a bad name or an unknown
        // type is also refused.
        Assert.Null(XColumnInfo.CreateColumnInfo("", "cost[3][3]", "int", intType, false, false, share, false, ""));
        Assert.Null(XColumnInfo.CreateColumnInfo("", "1cost", "int", intType, false, false, share, false, ""));
        Assert.Null(XColumnInfo.CreateColumnInfo("", "cost", "float", null, false, false, share, false, ""));
        // With the skip share, neither the name nor the type is checked, and the column gets no
        // DefName.
        var skip = XColumnInfo.CreateColumnInfo("", "any name", "float", null, false, false, XConfigDataUtils.GetSkipShareType(), false, "");
        Assert.Null(skip.DefName);

        var fname = Type("FName", out _, out _, out _);
        var engineName = XColumnInfo.CreateColumnInfo("", "icon", "FName", fname, false, false, share, false, "");
        // FName is declared as string unless the last argument is true.
        Assert.Equal("string icon", engineName.GetVarDefineStr(ECodeLanguageType.Language_CS, false));
        Assert.Equal("FName icon", engineName.GetVarDefineStr(ECodeLanguageType.Language_CS, true));
    }

    [Fact]
    public void ReferencesTakeTheFieldsTypeAndLoopsAreFound()
    {
        // Registers ItemDesc's title types, so "ItemDesc.id" resolves to the int from int_key. The
        // column counts as a reference, not as a key.
        XExportXmlCfg.AllDescTitleTypeList["ItemDesc"] = new Dictionary<string, string> { ["id"] = "int_key" };
        var type = XConfigDataUtils.GetDataType("ItemDesc.id", out string text, out bool isKey, out _, out bool isRef, out string refKey);
        Assert.Equal("int", type.ConfigName);
        Assert.Equal("int", text);
        Assert.True(isRef && !isKey);
        Assert.Equal("ItemDesc.id", refKey);
        // A trailing [] makes a reference to an array of the field's type. ShopDesc has no
        // registered titles, so its reference gives null.
        Assert.Equal("int[]", XConfigDataUtils.GetDataType("ItemDesc.id[]", out text, out _, out _, out _, out _).ConfigName);
        Assert.Equal("int[]", text);
        Assert.Null(XConfigDataUtils.GetDataType("ShopDesc.id", out _, out _, out _, out _, out _));

        // A is referenced by C through one field and by B through another: the loop runs through the first
        XExportXmlCfg.RefIndexList["A.id"] = new Dictionary<string, HashSet<object>> { ["C"] = new HashSet<object> { "aId" } };
        XExportXmlCfg.RefIndexList["A.name"] = new Dictionary<string, HashSet<object>> { ["B"] = new HashSet<object> { "aName" } };
        Assert.False(XExportXmlCfg.ExistRefLoopCheck());
        // C is now referenced by A as well, which closes the loop A to C to A.
        XExportXmlCfg.RefIndexList["C.id"] = new Dictionary<string, HashSet<object>> { ["A"] = new HashSet<object> { "cId" } };
        Assert.True(XExportXmlCfg.ExistRefLoopCheck());
    }

    [Fact]
    public void EnumsMapNamesAndRejectReservedMembers()
    {
        // The group ends up with None as 0 and Up as 1; Down with 0 and the empty member do not
        // appear. Adding None or Size throws an AggregateException.
        XExportXmlCfg.PutEnum("Dir", "Up", 1);
        XExportXmlCfg.PutEnum("Dir", "Down", 0);
        XExportXmlCfg.PutEnum("Dir", "", 2);
        Assert.Equal(new Dictionary<string, int> { ["None"] = 0, ["Up"] = 1 }, XExportXmlCfg.EnumGroup["Dir"]);
        Assert.Throws<AggregateException>(() => XExportXmlCfg.PutEnum("Dir", "None", 2));
        Assert.Throws<AggregateException>(() => XExportXmlCfg.PutEnum("Dir", "Size", 3));

        // An enum used as a type converts to int, and the text output keeps the enum name. Dir[]
        // gives int[], and IsEnumKey strips the [] to return Dir; Side is not registered, so it
        // gives null.
        Assert.Equal("int", Type("Dir", out string text, out _, out _).ConfigName);
        Assert.Equal("Dir", text);
        Assert.Equal("int[]", Type("Dir[]", out _, out _, out _).ConfigName);
        Assert.True(XExportXmlCfg.IsEnumKey("Dir[]", out string name));
        Assert.Equal("Dir", name);
        Assert.Null(Type("Side", out _, out _, out _));
    }
}
