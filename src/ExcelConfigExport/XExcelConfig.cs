/*
 * One table: the header of its first sheet and the converted rows of all its sheets and files.
 * AddOneWorkSheet reads a sheet, BuildWorksheet is the title pass that records what other tables
 * and the per-side files need, DoExport writes the table's T.txt and T.cs for each side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.SS.UserModel;

namespace ExcelConfigExport
{
    /// <summary>
    /// AddOneWorkSheet must succeed with readData at least once before DoEnumExport or DoExport,
    /// because both read m_data and m_rows.
    /// </summary>
    public class XExcelConfig
    {
        /// <summary>
        /// The header of the first sheet read with data; every later sheet or file is mapped onto
        /// these columns.
        /// </summary>
        XConfigData m_data;
        // converted values, one array a data row, indexed like m_data.Columns
        readonly List<string[]> m_rows = new List<string[]>();
        // where each data row stands, for messages
        readonly List<string> m_rowWhere = new List<string>();

        static void Log(ELogType t, string format, params object[] args)
        {
            // Messages go to the loader's shared log, so this static helper can also serve as the
            // log handler for CreateConfigData.
            XExcelConfigLoader.Log(t, format, args);
        }

        /// <summary>
        /// A cell as text: formulas give their cached value, whole numbers have no decimals.
        /// </summary>
        internal static string CellText(ICell cell)
        {
            if (cell == null)
                return "";
            // Formula cells are read by the type of their cached result, so a formula producing a
            // number is formatted as a number below.
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    double d = cell.NumericCellValue;
                    // A whole number drops its decimals, so 3.0 gives "3" and 2.5 gives "2.5".
                    // Values of 1e15 or more keep the double's own formatting instead of going
                    // through the long cast.
                    if (d == Math.Floor(d) && Math.Abs(d) < 1e15)
                        return ((long)d).ToString(CultureInfo.InvariantCulture);
                    return d.ToString(CultureInfo.InvariantCulture);
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Blank:
                case CellType.Error:
                    return "";
                default:
                    return cell.ToString();
            }
        }

        /// <summary>
        /// Reads the sheet's header and, with readData, its rows. row and col follow the cell being
        /// read. keys holds every key of the table read so far, with its data row's number.
        /// </summary>
        public bool AddOneWorkSheet(string className, IWorkbook workbook, ISheet sheet, Dictionary<string, int> keys,
            ref int row, ref int col, bool readData)
        {
            row = 0;
            col = 0;
            IRow nameRow = sheet.GetRow((int)EConfigHeadType.CodeName);
            // NPOI's LastCellNum is one past the last cell index, and -1 for a row with no cells;
            // Math.Max turns that -1 into zero columns.
            int colCount = nameRow == null ? 0 : Math.Max((int)nameRow.LastCellNum, 0);
            object[,] head = new object[(int)EConfigHeadType.Count, colCount];
            // A missing header row leaves its cells as "", because CellText returns "" for a null
            // cell.
            for (row = 0; row < (int)EConfigHeadType.Count; row++)
            {
                IRow headRow = sheet.GetRow(row);
                for (col = 0; col < colCount; col++)
                    head[row, col] = CellText(headRow?.GetCell(col));
            }

            // the title pass may meet references to tables not read yet: the data pass reports
            XConfigData data = XConfigDataUtils.CreateConfigData(head, readData ? Log : null);
            if (data == null)
            {
                if (readData)
                    Log(ELogType.ERROR, "{0} sheet {1} 表头错误", className, sheet.SheetName);
                return false;
            }

            // The title pass stops once the header is valid; it neither sets m_data nor stores
            // rows.
            if (!readData)
                return true;
            // Only the first data-read sheet sets the header, so column order and types in output
            // follow that sheet.
            if (m_data == null)
                m_data = data;

            // later sheets and files take the first sheet's columns, matched by code name
            int[] source = m_data.Columns
                .Select(c => c == null ? -1 : data.Columns.FindIndex(x => x != null && x.ConfigName == c.ConfigName))
                .ToArray();
            // These are key column positions in m_data.Columns, the same positions as in each
            // values array.
            int[] keyCols = Enumerable.Range(0, source.Length).Where(i => m_data.Columns[i]?.IsKey == true).ToArray();
            // Data starts just below the header rows; LastRowNum is the last row index, so the
            // bound is inclusive.
            for (row = (int)EConfigHeadType.Count; row <= sheet.LastRowNum; row++)
            {
                IRow dataRow = sheet.GetRow(row);
                string[] raw = source.Select(i => i < 0 ? "" : CellText(dataRow?.GetCell(i))).ToArray();
                // A row whose used cells are all blank is skipped without an error or a key check,
                // including a row with text only in ignored or unmatched columns.
                if (raw.All(string.IsNullOrWhiteSpace))
                    continue;

                // row is zero-based, so the reported number is row + 1 to match the sheet's row
                // numbering.
                string where = string.Format("{0} sheet {1} 第 {2} 行", className, sheet.SheetName, row + 1);
                string[] values = new string[source.Length];
                for (int i = 0; i < source.Length; i++)
                {
                    XColumnInfo info = m_data.Columns[i];
                    if (info == null)
                        continue;
                    // col is reported through the ref parameter, so a failed conversion points at
                    // the real sheet column.
                    col = source[i];
                    string error = ConvertValue(info, raw[i], out values[i]);
                    if (error != null)
                    {
                        Log(ELogType.ERROR, "{0} 列 {1}: {2}", where, info.ConfigName, error);
                        return false;
                    }
                }

                if (keyCols.Length > 0)
                {
                    // Key values are joined after conversion, so keys 3 and 7 give "3|7". The keys
                    // dictionary comes from the caller, so a duplicate is found across all sheets
                    // and files of the table.
                    string key = string.Join("|", keyCols.Select(i => values[i]));
                    if (keys.TryGetValue(key, out int first))
                    {
                        Log(ELogType.ERROR, "{0}: 主键 {1} 与 {2} 重复", where, key, m_rowWhere[first]);
                        return false;
                    }

                    // The stored number is the index this row is about to take in m_rows and
                    // m_rowWhere, which is how the duplicate message finds the first row's
                    // position.
                    keys[key] = m_rows.Count;
                }

                m_rows.Add(values);
                m_rowWhere.Add(where);
            }

            return true;
        }

        /// <summary>
        /// Converts a cell's text to the column's type: enum members become numbers. Gives the
        /// error, or null.
        /// </summary>
        static string ConvertValue(XColumnInfo info, string raw, out string value)
        {
            value = "";
            string text = raw;
            // An enum column's text is rewritten part by part. With members Red = 1 and Blue = 3,
            // "Red; 2;Blue" becomes "1;2;3": numbers pass through unchecked, and empty parts are
            // kept.
            if (XExportXmlCfg.IsEnumKey(info.DataTypeString, out string enumName))
            {
                var members = XExportXmlCfg.EnumGroup[enumName];
                List<string> parts = new List<string>();
                foreach (string part in raw.Split(';').Select(x => x.Trim()))
                {
                    if (part.Length == 0 || int.TryParse(part, out _))
                        parts.Add(part);
                    else if (members.TryGetValue(part, out int number))
                        parts.Add(number.ToString());
                    else
                        return string.Format("枚举 {0} 没有成员 {1}", enumName, part);
                }

                text = string.Join(";", parts);
            }

            // Normal types turn empty text into a default, such as 0. Special types return null
            // for empty text or for text that fails their pattern, and normal types return null
            // when a conversion fails.
            object data = info.DataType.GetData(text);
            // Only null from empty text in a special type is accepted. "abc" in an int column, or
            // "1,2" in an int[] column, is an error.
            if (data == null && !(text.Length == 0 && info.DataType is XConfigDataType_Special))
                return string.Format("值 {0} 不是 {1} 类型", raw, info.DataTypeString);
            // The stored text is the converted value, so "007" in an int column becomes "7" in the
            // output.
            value = data == null ? "" : data.ToString();
            return null;
        }

        /// <summary>
        /// The title pass: records the sheet's column types, its references, its sides, and for
        /// ItemDesc and PayDiamondDesc the rows that ItemId.cs and PayDiamondId.cs list.
        /// </summary>
        public static void BuildWorksheet(string clazz, ISheet sheet)
        {
            IRow names = sheet.GetRow((int)EConfigHeadType.CodeName);
            IRow types = sheet.GetRow((int)EConfigHeadType.DataType);
            IRow shares = sheet.GetRow((int)EConfigHeadType.ShareType);
            if (names == null)
                return;

            // There is one title map per class, shared by all its sheets, and later sheets
            // overwrite entries with the same code name.
            if (!XExportXmlCfg.AllDescTitleTypeList.TryGetValue(clazz, out var titleTypes))
            {
                titleTypes = new Dictionary<string, string>();
                XExportXmlCfg.AllDescTitleTypeList[clazz] = titleTypes;
            }

            Dictionary<string, int> special = new Dictionary<string, int>();
            for (int c = 0; c < names.LastCellNum; c++)
            {
                string name = CellText(names.GetCell(c)).Trim();
                string type = CellText(types?.GetCell(c)).Trim();
                if (name.Length == 0)
                    continue;
                // The first column carrying a name wins, and "_key" marks the first column whose
                // type ends in "_key". This is recorded before the share check, so skip columns
                // count here too.
                special.TryAdd(name, c);
                if (type.EndsWith("_key"))
                    special.TryAdd("_key", c);

                XConfigShareType share = XConfigDataUtils.GetShareType(CellText(shares?.GetCell(c)));
                // Unlike InitHead, an empty share cell gives null here, and the column is left out
                // of every record below.
                if (share == null || share.Flag == EConfigShareFlag.Skip)
                    continue;

                titleTypes[name] = type;
                if (type.Contains("."))
                {
                    // Array references share one entry with plain ones: "Item.id[]" is indexed as
                    // "Item.id", mapping each referring class to its column names.
                    string refKey = type.Replace("[]", "");
                    if (!XExportXmlCfg.RefIndexList.TryGetValue(refKey, out var referrers))
                    {
                        referrers = new Dictionary<string, HashSet<object>>();
                        XExportXmlCfg.RefIndexList[refKey] = referrers;
                    }

                    if (!referrers.TryGetValue(clazz, out var columns))
                    {
                        columns = new HashSet<object>();
                        referrers[clazz] = columns;
                    }

                    columns.Add(name);
                }

                foreach (EConfigShareFlag side in new[] { EConfigShareFlag.Client, EConfigShareFlag.Server })
                {
                    // The class is listed under each side whose bit the column's share flag has,
                    // so one shared column puts it in both groups.
                    if ((share.Flag & side) == 0)
                        continue;
                    if (!ExportToolUtils.m_GroupExcelFile.TryGetValue((int)side, out var group))
                    {
                        group = new HashSet<string>();
                        ExportToolUtils.m_GroupExcelFile[(int)side] = group;
                    }

                    group.Add(clazz);
                }
            }

            bool isItem = clazz == "ItemDesc" && special.ContainsKey("_key");
            bool isPay = clazz == "PayDiamondDesc" && special.ContainsKey("money") && special.ContainsKey("diamond");
            // Without a keyName column, or for any other class, no ID constants are collected.
            if (!special.TryGetValue("keyName", out int keyNameCol) || !(isItem || isPay))
                return;
            for (int r = (int)EConfigHeadType.Count; r <= sheet.LastRowNum; r++)
            {
                IRow dataRow = sheet.GetRow(r);
                string keyName = CellText(dataRow?.GetCell(keyNameCol)).Trim();
                // A null row gives "" here and is skipped, so the GetCell calls below never see a
                // null row.
                if (keyName.Length == 0)
                    continue;
                if (isItem)
                    XExportXmlCfg.ItemIdKeys[keyName] = CellText(dataRow.GetCell(special["_key"])).Trim();
                else
                    XExportXmlCfg.PayDiamondKeys[keyName] = new KeyValuePair<string, string>(
                        CellText(dataRow.GetCell(special["money"])).Trim(), CellText(dataRow.GetCell(special["diamond"])).Trim());
            }
        }

        /// <summary>
        /// Fills XExportXmlCfg.EnumGroup from the descName, key and value columns.
        /// </summary>
        public bool DoEnumExport()
        {
            // This matches on code names in the first sheet's header, so the three columns may be
            // in any order.
            int desc = m_data.Columns.FindIndex(x => x?.ConfigName == "descName");
            int key = m_data.Columns.FindIndex(x => x?.ConfigName == "key");
            int value = m_data.Columns.FindIndex(x => x?.ConfigName == "value");
            if (desc < 0 || key < 0 || value < 0)
            {
                Log(ELogType.ERROR, "EnumDesc 需要 descName key value 三列");
                return false;
            }

            // Rows hold converted text, so the value column's text is parsed back to an int before
            // PutEnum.
            foreach (string[] row in m_rows)
                XExportXmlCfg.PutEnum(row[desc], row[key], int.Parse(row[value]));
            return true;
        }

        /// <summary>
        /// Writes the table's T.txt and T.cs for each asked side that has columns, and
        /// AllCfgPath/T.txt with the columns of either side.
        /// </summary>
        public bool DoExport(XExportInfo info, bool client, bool server)
        {
            try
            {
                if (client)
                    ExportSide(info.ClassName, EConfigShareFlag.Client, XExportXmlCfg.CliCfgPath, XExportXmlCfg.CliSrcPath);
                if (server)
                    ExportSide(info.ClassName, EConfigShareFlag.Server, XExportXmlCfg.SvrCfgPath, XExportXmlCfg.SvrSrcPath);
                // This file gets every column of either side, while the side files get only their
                // own columns.
                if (!string.IsNullOrEmpty(XExportXmlCfg.AllCfgPath))
                    WriteTxt(XExportXmlCfg.AllCfgPath + "/" + info.ClassName + ".txt", m_data.SideColumns(EConfigShareFlag.Both));
                return true;
            }
            catch (Exception ex)
            {
                Log(ELogType.ERROR, "导出 {0} 失败: {1}", info.ClassName, ex);
                return false;
            }
        }

        void ExportSide(string clazz, EConfigShareFlag side, string cfgPath, string srcPath)
        {
            List<XColumnInfo> columns = m_data.SideColumns(side);
            // A side with no columns gets neither a .txt nor a .cs file, so no manager is
            // generated for it there.
            if (columns.Count == 0)
                return;
            WriteTxt(cfgPath + "/" + clazz + ".txt", columns);
            WriteCode(srcPath + "/" + clazz + ".cs", clazz, columns, side == EConfigShareFlag.Client);
        }

        void WriteTxt(string path, List<XColumnInfo> columns)
        {
            // This maps each side column to its position in the row arrays, which are indexed like
            // m_data.Columns.
            int[] index = columns.Select(c => m_data.Columns.IndexOf(c)).ToArray();
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join("\t", columns.Select(c => c.ConfigName))).Append('\n');
            sb.Append(string.Join("\t", columns.Select(c => c.DataTypeString))).Append('\n');
            foreach (string[] row in m_rows)
                sb.Append(string.Join("\t", index.Select(i => row[i]))).Append('\n');
            XConfigData.WriteText(path, sb);
        }

        // the declared C# type of a column's field
        static string FieldType(XColumnInfo c, bool isClient)
        {
            string define = c.GetVarDefineStr(ECodeLanguageType.Language_CS, isClient);
            // Everything before the last space is the type, so "int[] hp" gives "int[]".
            return define.Substring(0, define.LastIndexOf(' '));
        }

        // the C# type of one cell's value: the field's type, or its element's for name[size][index]
        static string ValueType(XColumnInfo c, bool isClient)
        {
            string type = FieldType(c, isClient);
            // For an element column, the trailing "[]" is removed, so an "int[] hp" column holding
            // hp[3][1] parses to "int".
            return c.IsArray ? type.Substring(0, type.Length - 2) : type;
        }

        // an expression that turns the text expression s into a value of the C# type
        static string ParseExpr(string type, string s)
        {
            if (type.EndsWith("[]"))
            {
                string parts = s + ".Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)";
                string element = type.Substring(0, type.Length - 2);
                // "int[]" read from "f[3]" becomes Array.ConvertAll(f[3].Split(...), x =>
                // int.Parse(x)), while string[] stops after the split. RemoveEmptyEntries drops
                // empty parts such as those in "1;;2".
                return element == "string" ? parts : "Array.ConvertAll(" + parts + ", x => " + ParseExpr(element, "x") + ")";
            }

            if (XExportXmlCfg.EnumGroup.ContainsKey(type))
                return "(" + type + ")int.Parse(" + s + ")";
            switch (type)
            {
                case "string": return s;
                case "FName": return "new FName(" + s + ")";
                // Remaining numeric types use their own Parse, so "uint" gives uint.Parse(s); json
                // and server-side FName arrive here as "string".
                default: return type + ".Parse(" + s + ")";
            }
        }

        // an expression that reads the named column of the current TabBinFile line
        static string BinExpr(string type, string name)
        {
            string read = "bin.Get{0}(\"" + name + "\")";
            if (XExportXmlCfg.EnumGroup.ContainsKey(type))
                return "(" + type + ")" + string.Format(read, "int");
            switch (type)
            {
                case "int":
                case "uint":
                case "long":
                case "string":
                    return string.Format(read, type);
                case "FName":
                    return "new FName(" + string.Format(read, "string") + ")";
                case "string[]":
                    return ParseExpr(type, string.Format(read, "string"));
                default:
                    // numeric lists: TabBinFile has no reader for them
                    return "new " + type.Insert(type.Length - 1, "0");
            }
        }

        void WriteCode(string path, string clazz, List<XColumnInfo> columns, bool isClient)
        {
            string mgr = clazz + "Mgr";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("// 由 ExcelConfigExport 生成, 请勿手动修改");
            sb.AppendLine("using System;").AppendLine("using System.Collections.Generic;").AppendLine("using Welritra;").AppendLine();
            sb.AppendFormat("public class {0}", clazz).AppendLine().AppendLine("{");
            HashSet<string> declared = new HashSet<string>();
            // The Where clause adds to the set as it filters, so hp[3][0], hp[3][1] and hp[3][2]
            // declare one field hp only once.
            foreach (XColumnInfo c in columns.Where(c => declared.Add(c.DefName)))
            {
                string define = c.GetVarDefineStr(ECodeLanguageType.Language_CS, isClient);
                if (c.IsArray)
                    define += string.Format(" = new {0}[{1}]", ValueType(c, isClient), c.ArraySize);
                sb.AppendFormat("    public {0}; // {1}", define, c.ColDesc).AppendLine();
                if (c.IsArray)
                    sb.AppendFormat("    public {0} = {1};", c.GetVarCountStr(ECodeLanguageType.Language_CS), c.ArraySize).AppendLine();
            }

            sb.AppendLine("}").AppendLine();

            List<XColumnInfo> keys = columns.Where(c => c.IsKey).ToList();
            XColumnInfo group = columns.FirstOrDefault(c => c.IsGroup);
            sb.AppendFormat("public class {0} : IConfigManager", mgr).AppendLine().AppendLine("{");
            sb.AppendFormat("    public static readonly {0} Instance = new {0}();", mgr).AppendLine();
            sb.AppendFormat("    public List<{0}> m_List = new List<{0}>();", clazz).AppendLine();
            StringBuilder add = new StringBuilder();
            // Clear is built alongside the maps so it resets exactly the collections that this
            // manager declares.
            StringBuilder clear = new StringBuilder("        m_ErrorCount = 0;\n        m_List.Clear();\n");
            if (keys.Count == 1)
            {
                string k = FieldType(keys[0], isClient);
                sb.AppendFormat("    public Dictionary<{0}, {1}> m_Map = new Dictionary<{0}, {1}>();", k, clazz).AppendLine();
                sb.AppendFormat("    public {0} Get({1} key)\n    {{\n        {0} value;\n        m_Map.TryGetValue(key, out value);\n        return value;\n    }}", clazz, k).AppendLine();
                // A later row with the same key replaces the earlier one in m_Map, but both rows
                // stay in m_List.
                add.AppendFormat("        m_Map[d.{0}] = d;\n", keys[0].DefName);
                clear.Append("        m_Map.Clear();\n");
            }
            else if (keys.Count == 2)
            {
                string k1 = FieldType(keys[0], isClient), k2 = FieldType(keys[1], isClient);
                sb.AppendFormat("    public Dictionary<{0}, Dictionary<{1}, {2}>> m_Map = new Dictionary<{0}, Dictionary<{1}, {2}>>();", k1, k2, clazz).AppendLine();
                sb.AppendFormat("    public {0} Get({1} key1, {2} key2)\n    {{\n        Dictionary<{2}, {0}> map;\n        {0} value = null;\n        if (m_Map.TryGetValue(key1, out map))\n            map.TryGetValue(key2, out value);\n        return value;\n    }}", clazz, k1, k2).AppendLine();
                // Two keys give a nested map: the outer map is keyed by the first key column and
                // the inner map by the second, with the inner map created on first use.
                add.AppendFormat("        Dictionary<{0}, {1}> map;\n        if (!m_Map.TryGetValue(d.{2}, out map))\n        {{\n            map = new Dictionary<{0}, {1}>();\n            m_Map[d.{2}] = map;\n        }}\n        map[d.{3}] = d;\n",
                    k2, clazz, keys[0].DefName, keys[1].DefName);
                clear.Append("        m_Map.Clear();\n");
            }

            if (group != null)
            {
                string g = FieldType(group, isClient);
                sb.AppendFormat("    public Dictionary<{0}, List<{1}>> m_Group = new Dictionary<{0}, List<{1}>>();", g, clazz).AppendLine();
                sb.AppendFormat("    public List<{0}> GetGroup({1} group)\n    {{\n        List<{0}> value;\n        m_Group.TryGetValue(group, out value);\n        return value;\n    }}", clazz, g).AppendLine();
                add.AppendFormat("        List<{0}> list;\n        if (!m_Group.TryGetValue(d.{1}, out list))\n        {{\n            list = new List<{0}>();\n            m_Group[d.{1}] = list;\n        }}\n        list.Add(d);\n",
                    clazz, group.DefName);
                clear.Append("        m_Group.Clear();\n");
            }

            sb.AppendFormat("    public List<{0}> GetList()\n    {{\n        return m_List;\n    }}", clazz).AppendLine().AppendLine();
            sb.Append("    void Clear()\n    {\n").Append(clear).AppendLine("    }").AppendLine();
            sb.AppendFormat("    void Add({0} d)\n    {{\n        m_List.Add(d);\n", clazz).Append(add).AppendLine("    }").AppendLine();

            // Init skips the two header lines. A line that throws while parsing is counted in
            // m_ErrorCount and dropped, and Init still returns true.
            sb.AppendLine("    public override bool Init(string fileName, string fileContent)\n    {\n        Clear();");
            sb.AppendLine("        string[] lines = fileContent.Split('\\n');\n        for (int i = 2; i < lines.Length; i++)\n        {");
            sb.AppendLine("            string line = lines[i].TrimEnd('\\r');\n            if (line.Length == 0)\n                continue;");
            sb.AppendLine("            string[] f = line.Split('\\t');\n            try\n            {");
            sb.AppendFormat("                {0} d = new {0}();", clazz).AppendLine();
            for (int i = 0; i < columns.Count; i++)
            {
                XColumnInfo c = columns[i];
                // Field f[i] lines up with columns[i] because WriteTxt writes the same column list
                // in the same order.
                sb.AppendFormat("                d.{0} = {1};", c.VarName, ParseExpr(ValueType(c, isClient), "f[" + i + "]")).AppendLine();
            }

            sb.AppendLine("                Add(d);\n            }\n            catch (Exception)\n            {\n                m_ErrorCount++;\n            }\n        }");
            sb.AppendLine("        return true;\n    }").AppendLine();

            sb.AppendLine("    public override bool InitBin(string fileName, byte[] fileContent)\n    {\n        Clear();");
            sb.AppendLine("        TabBinFile bin = new TabBinFile(fileName, fileContent);\n        while (bin.Next())\n        {");
            sb.AppendFormat("            {0} d = new {0}();", clazz).AppendLine();
            foreach (XColumnInfo c in columns)
            {
                // Binary lines are read by column name rather than position, using the full
                // ConfigName such as "hp[3][0]".
                sb.AppendFormat("            d.{0} = {1};", c.VarName, BinExpr(ValueType(c, isClient), c.ConfigName)).AppendLine();
            }

            sb.AppendLine("            Add(d);\n        }\n        return true;\n    }");
            sb.AppendLine("}");
            XConfigData.WriteText(path, sb);
        }
    }
}
