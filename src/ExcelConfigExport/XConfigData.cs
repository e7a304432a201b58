/*
 * One table's header: the columns that InitHead reads from the four header rows. The static writers produce the per-side files that cover every table:
 * DescHelper.cs, EnumDescConst.cs, ItemId.cs and PayDiamondId.cs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ExcelConfigExport
{
    /// <summary>
    /// XConfigDataUtils.CreateConfigData builds this class and subscribes the log handler before
    /// InitHead runs, so header errors reach the handler.
    /// </summary>
    public class XConfigData
    {
        public event LogEventHandler LogEvent;

        // one entry a sheet column: null where the column is ignored (no name, or skip)
        internal List<XColumnInfo> Columns = new List<XColumnInfo>();

        internal void Log(ELogType t, string format, params object[] args)
        {
            // With no subscriber the message is dropped; the title pass in AddOneWorkSheet uses
            // this to stay silent.
            LogEvent?.Invoke(t, format, args);
        }

        /// <summary>
        /// head[EConfigHeadType, column] holds the header cells. Fails on a column whose share,
        /// type or code name is invalid, or on a code name that comes twice.
        /// </summary>
        public bool InitHead(object[,] head)
        {
            // Clearing lets the object be reused. The duplicate-name set is local, so names are
            // checked only within this one header.
            Columns.Clear();
            HashSet<string> names = new HashSet<string>();
            for (int c = 0; c < head.GetLength(1); c++)
            {
                object name = head[(int)EConfigHeadType.CodeName, c];
                if (name == null || string.IsNullOrWhiteSpace(name.ToString()))
                {
                    // The null placeholder keeps Columns aligned with the sheet, so Columns[c]
                    // always describes sheet column c; AddOneWorkSheet's FindIndex depends on that
                    // to get a sheet column index.
                    Columns.Add(null);
                    continue;
                }

                object shareCell = head[(int)EConfigHeadType.ShareType, c];
                // An empty share cell counts as skip, so a named column with no share is ignored
                // instead of failing the header.
                XConfigShareType share = string.IsNullOrWhiteSpace(shareCell?.ToString())
                    ? XConfigDataUtils.GetSkipShareType()
                    : XConfigDataUtils.GetShareType(shareCell);
                if (share == null)
                {
                    Log(ELogType.ERROR, "列 {0} 的导出类型 {1} 无效", name, shareCell);
                    return false;
                }

                if (share.Flag == EConfigShareFlag.Skip)
                {
                    Columns.Add(null);
                    continue;
                }

                object type = head[(int)EConfigHeadType.DataType, c];
                // A null data type is not rejected here; CreateColumnInfo returns null for it, and
                // the error below is logged.
                XConfigDataType dt = XConfigDataUtils.GetDataType(type, out string dataTypeString, out bool isKey,
                    out bool isGroup, out bool isRef, out string refKey);
                XColumnInfo info = XColumnInfo.CreateColumnInfo(head[(int)EConfigHeadType.Desc, c], name,
                    dataTypeString, dt, isKey, isGroup, share, isRef, refKey);
                if (info == null)
                {
                    Log(ELogType.ERROR, "列 {0} 的类型 {1} 或名称无效", name, type);
                    return false;
                }

                // ConfigName keeps any array suffix, so "hp[3][0]" and "hp[3][1]" are distinct
                // names, while two plain "hp" columns fail even when their shares differ.
                if (!names.Add(info.ConfigName))
                {
                    Log(ELogType.ERROR, "列名 {0} 重复", info.ConfigName);
                    return false;
                }

                Columns.Add(info);
            }

            // For example, three "_key" columns fail here. One or two keys become a single or
            // nested map in the generated manager, and a group becomes a list map.
            if (Columns.Count(x => x != null && x.IsKey) > 2 || Columns.Count(x => x != null && x.IsGroup) > 1)
            {
                Log(ELogType.ERROR, "最多两个主键列和一个分组列");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The columns that go to the given side (Both: to either side).
        /// </summary>
        internal List<XColumnInfo> SideColumns(EConfigShareFlag side)
        {
            // The test is a bitwise AND, so a column matches any side whose flag has a bit in
            // common with its own; ignored columns are already null and are dropped.
            return Columns.Where(x => x != null && (x.ShareType.Flag & side) != 0).ToList();
        }

        /// <summary>
        /// The C# type a config type is declared as on a side: json is text, and the engine's
        /// FName is a string in server code.
        /// </summary>
        public static string MappingJsonName(string csName, bool isClient)
        {
            // On the client, FName keeps its name; json becomes string on both sides.
            if (csName == "json" || (csName == "FName" && !isClient))
                return "string";
            return csName;
        }

        internal static void WriteText(string path, StringBuilder sb)
        {
            // AppendLine uses the platform newline, so CRLF is folded to LF. The output is then
            // identical on every platform, and it is written as UTF-8 without a byte order mark.
            File.WriteAllText(path, sb.ToString().Replace("\r\n", "\n"), new UTF8Encoding(false));
        }

        public static void WriteRegisterMgr(EConfigShareFlag side, string path, HashSet<string> classes)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("using Welritra;").AppendLine();
            sb.AppendLine("public static class DescHelper").AppendLine("{");
            sb.AppendLine("    public static void RegisterAll()").AppendLine("    {");
            // The emitted code chooses the extension at run time from m_isBin, so one DescHelper
            // serves both text and binary exports; "ItemDesc" yields Register("ItemDesc" + ext,
            // ItemDescMgr.Instance).
            sb.AppendLine("        string ext = GameConfigMgr.Instance.m_isBin ? \".bin\" : \".txt\";");
            // Ordinal sorting makes the registration order independent of the HashSet's order, so
            // regenerating gives the same file.
            foreach (string clazz in classes.OrderBy(x => x, System.StringComparer.Ordinal))
            {
                sb.AppendFormat("        GameConfigMgr.Instance.Register(\"{0}\" + ext, {0}Mgr.Instance);", clazz).AppendLine();
            }

            sb.AppendLine("    }").AppendLine("}");
            WriteText(path, sb);
        }

        public static void WriteEnumConst(EConfigShareFlag side, string path)
        {
            StringBuilder sb = new StringBuilder();
            // Each group becomes one enum, and its members keep the numbers stored in EnumGroup.
            foreach (var group in XExportXmlCfg.EnumGroup)
            {
                sb.AppendFormat("public enum {0}", group.Key).AppendLine().AppendLine("{");
                foreach (var member in group.Value)
                {
                    sb.AppendFormat("    {0} = {1},", member.Key, member.Value).AppendLine();
                }

                sb.AppendLine("}").AppendLine();
            }

            WriteText(path, sb);
        }

        public static void WriteItemIdKey(EConfigShareFlag side, string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("public static class ItemId").AppendLine("{");
            foreach (var item in XExportXmlCfg.ItemIdKeys)
            {
                // The value is the key column's text as read and is emitted unquoted, so it must
                // already be a valid int literal in the generated code.
                sb.AppendFormat("    public const int {0} = {1};", item.Key, item.Value).AppendLine();
            }

            sb.AppendLine("}");
            WriteText(path, sb);
        }

        public static void WritePayDiamondKey(EConfigShareFlag side, string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("using System.Collections.Generic;").AppendLine();
            sb.AppendLine("public static class PayDiamondId").AppendLine("{");
            foreach (var item in XExportXmlCfg.PayDiamondKeys)
            {
                // Key is the money text and Value the diamond text, both taken by BuildWorksheet.
                // A row with keyName P1, money 6 and diamond 60 yields P1 = new KeyValuePair<int,
                // int>(6, 60).
                sb.AppendFormat("    public static readonly KeyValuePair<int, int> {0} = new KeyValuePair<int, int>({1}, {2});",
                    item.Key, item.Value.Key, item.Value.Value).AppendLine();
            }

            sb.AppendLine("}");
            WriteText(path, sb);
        }
    }
}
