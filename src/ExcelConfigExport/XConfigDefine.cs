/*
 * The exporter's fixed names: the files of the working folder, the default output folders, and
 * the tables of type and share tokens that XConfigDataUtils.InitDataType loads.
 */
using System.Text.RegularExpressions;

namespace ExcelConfigExport
{
    public static class XConfigDefine
    {
        public const string EXPORT_XML_FILE = "ExcelConfigExport.xml";
        public const string EXPORT_MD5_FILE = "ExcelConfigExport.md5";
        public const string LANGUAGE_JSON_FILE = "LanguageMerge.json";
        public const string EXCEL_DIR = "Excel/";

        public const string DEFAULT_CLIENT_CONFIG_PATH = "Output/Client/Config";
        public const string DEFAULT_CLIENT_SRC_PATH = "Output/Client/Src";
        public const string DEFAULT_SERVER_CONFIG_PATH = "Output/Server/Config";
        public const string DEFAULT_SERVER_SRC_PATH = "Output/Server/Src";
        public const string DEFAULT_BOTH_CONFIG_PATH = "Output/Both/Config";
        public const string DEFAULT_BOTH_SRC_PATH = "Output/Both/Src";

        /// <summary>
        /// This is a one-element separator array for string.Split, holding a tab.
        /// </summary>
        public static readonly string[] SPLIT_STRING = { "\t" };

        // name[size][index]: groups 1 name, 2 size, 3 index
        public static readonly Regex VAR_ARRAY_NAME_REGEX = new Regex(@"^([A-Za-z_][A-Za-z0-9_]*)\[(\d+)\]\[(\d+)\]$");
        /// <summary>
        /// A plain identifier starts with a letter or underscore and has only letters, digits and
        /// underscores after it, so "hp2" passes and "2hp" fails.
        /// </summary>
        static readonly Regex CODE_NAME_REGEX = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>
        /// [\s\S] also matches line breaks, so types using this pattern accept any non-empty cell
        /// text.
        /// </summary>
        static readonly Regex ANY_TEXT = new Regex(@"^[\s\S]*$");
        /// <summary>
        /// Semicolon-separated integers that may be negative: "1;-2;3" matches, but "1;;2", "1,2"
        /// and a trailing ";" do not.
        /// </summary>
        static readonly Regex INT_LIST = new Regex(@"^-?\d+(;-?\d+)*$");
        /// <summary>
        /// This is the same list form with no minus sign, so "-1" fails for uint[].
        /// </summary>
        static readonly Regex UINT_LIST = new Regex(@"^\d+(;\d+)*$");

        /// <summary>
        /// InitDataType keys DataTypeMap by the first argument, so these names must be unique.
        /// "array" is declared as a C# string, and long[] reuses the signed integer list pattern.
        /// </summary>
        public static readonly XConfigDataType[] ALL_DATA_TYPE =
        {
            new XConfigDataType_Normal("int", "int", typeof(int)),
            new XConfigDataType_Normal("uint", "uint", typeof(uint)),
            new XConfigDataType_Normal("long", "long", typeof(long)),
            new XConfigDataType_Normal("string", "string", typeof(string)),
            new XConfigDataType_Special("int[]", "int[]", INT_LIST, "int"),
            new XConfigDataType_Special("uint[]", "uint[]", UINT_LIST, "uint"),
            new XConfigDataType_Special("long[]", "long[]", INT_LIST, "long"),
            new XConfigDataType_Special("string[]", "string[]", ANY_TEXT, "string"),
            new XConfigDataType_Special("json", "json", ANY_TEXT, "string"),
            new XConfigDataType_Special("array", "string", ANY_TEXT, "string"),
            new XConfigDataType_Special("FName", "FName", ANY_TEXT, "string"),
        };

        /// <summary>
        /// These names are matched after trimming and are case-sensitive, so "cs" or "Skip" in a
        /// header is an invalid share and makes InitHead fail.
        /// </summary>
        public static readonly XConfigShareType[] ALL_SHARE_TYPE =
        {
            new XConfigShareType("C", EConfigShareFlag.Client),
            new XConfigShareType("S", EConfigShareFlag.Server),
            new XConfigShareType("CS", EConfigShareFlag.Both),
            new XConfigShareType("skip", EConfigShareFlag.Skip),
        };

        /// <summary>
        /// A C# identifier, or name[size][index] for one element of an array field.
        /// </summary>
        public static bool IsValidCodeName(string name)
        {
            // "hp" and "hp[3][0]" are valid names, while "hp[3]" matches neither pattern.
            return !string.IsNullOrEmpty(name) && (CODE_NAME_REGEX.IsMatch(name) || VAR_ARRAY_NAME_REGEX.IsMatch(name));
        }
    }
}
