/*
 * Turns spreadsheet header cells into column descriptions. It holds the type tables that cell
 * values are converted through, and compares checksum records of exported files. InitDataType
 * fills two static lookup tables, one of data types and one of share types, from XConfigDefine.
 * GetDataType, GetShareType and GetSkipShareType read those tables, so InitDataType must run
 * first. Their results go to XColumnInfo.CreateColumnInfo, and then each column's XConfigDataType
 * converts raw cell values through GetData. MD5Node keeps one file set with its checksums, and
 * CompareTo reports 0 only when two records match completely.
 */
using NPOI.HSSF.UserModel;
using System;
using System.Text.RegularExpressions;
namespace ExcelConfigExport
{
    public static class XConfigDataUtils
    {
        /// <summary>
        /// The handler is subscribed before InitHead runs, so messages logged while the header is
        /// parsed reach it. A null head or a failed InitHead gives null instead of a half-built
        /// object.
        /// </summary>
        public static XConfigData CreateConfigData(object[,] head, LogEventHandler handler)
        {
            XConfigData data = new XConfigData();
            data.LogEvent += handler;
            if (head == null || !data.InitHead(head))
                return null;
            return data;
        }

        public static System.Collections.Hashtable DataTypeMap { get; private set; }
        public static System.Collections.Hashtable ShareTypeMap { get; private set; }
        /// <summary>
        /// Hashtable.Add throws on a duplicate key, so every ConfigName and share Name in the
        /// XConfigDefine lists must be unique. Calling this again replaces both tables with new
        /// ones.
        /// </summary>
        public static void InitDataType()
        {
            DataTypeMap = new System.Collections.Hashtable();
            foreach (XConfigDataType dt in XConfigDefine.ALL_DATA_TYPE)
                DataTypeMap.Add(dt.ConfigName, dt);

            ShareTypeMap = new System.Collections.Hashtable();
            foreach (XConfigShareType sh in XConfigDefine.ALL_SHARE_TYPE)
                ShareTypeMap.Add(sh.Name, sh);
        }
        /// <summary>
        /// Resolves a header type token. For example, "int_key" splits into "int" and "key", which
        /// sets isKey and returns the "int" entry. A token with a dot, such as "Item.id", is first
        /// replaced by the type that GetRealTitleType reports, with refKey keeping the original
        /// text. If no table entry matches, an enum name gives the "int" type and an enum array
        /// gives "int[]". Anything else, or a null cell, gives null.
        /// </summary>
        public static XConfigDataType GetDataType(object s, out string dataTypeString, out bool isKey, out bool isGroup, out bool isRef, out string refKey)
        {
            isKey = false;
            isGroup = false;
            dataTypeString = "";
            isRef = false;
            refKey = "";
            if (s == null)
                return null;

            string str = s.ToString().Trim();

            if (str.Contains("."))//引用类型  跨表  // . 是跨Excel，先检查一个sheet里面有无xx表，有就返回类型，
            {
                string type = XExportXmlCfg.GetRealTitleType(str);
                // An unresolvable cross-table reference stops here, and dataTypeString stays
                // empty.
                if (string.IsNullOrEmpty(type))
                    return null;
                refKey = str;
                str = type;
                isRef = true;
            }

            // The stored type string holds the resolved type, not the dotted reference.
            dataTypeString = str;

            if (str.Contains("_"))
            {
                //引用类型 同表  2_key
                string[] parts = str.Split('_');
                // A suffix other than key or group sets neither flag but still returns the base
                // type. A token with two or more underscores skips the table and goes on to the
                // enum check with its full text.
                if (parts.Length == 2)
                {
                    if (parts[1] == "key")
                        isKey = true;
                    else if (parts[1] == "group")
                        isGroup = true;

                    if (DataTypeMap.Contains(parts[0]))
                        return DataTypeMap[parts[0]] as XConfigDataType;
                }
            }
            else
            {
                if (DataTypeMap.Contains(str))
                    return DataTypeMap[str] as XConfigDataType;
            }
            string enumType;
            if (XExportXmlCfg.IsEnumKey(str, out enumType))
            {
                // The enum lookup returns the bare enum name. When that name equals the token, the
                // token is a single enum value; otherwise the token is treated as an array of that
                // enum.
                if (enumType.Equals(str))
                    return DataTypeMap["int"] as XConfigDataType;
                return DataTypeMap["int[]"] as XConfigDataType;
            }


            return null;
        }
        /// <summary>
        /// The cell text is trimmed before the lookup. An unknown or null share name gives null.
        /// </summary>
        public static XConfigShareType GetShareType(object s)
        {
            if (s == null)
                return null;

            string key = s.ToString().Trim();
            if (ShareTypeMap.Contains(key))
                return ShareTypeMap[key] as XConfigShareType;

            return null;
        }
        /// <summary>
        /// Relies on XConfigDefine defining a share type named "skip". If it doesn't, the Hashtable
        /// indexer returns null.
        /// </summary>
        public static XConfigShareType GetSkipShareType()
        {
            return ShareTypeMap["skip"] as XConfigShareType;
        }
        /// <summary>
        /// Tries the integer parsers and then double, in the current culture. It returns true at
        /// the first success: "12" succeeds at the int step, and "1.5" succeeds only at the double
        /// step.
        /// </summary>
        public static bool IsNumber(string value)
        {
            int fResultA;
            bool fSuccess = int.TryParse(value, out fResultA);
            if (fSuccess)
                return true;
            long fResultB;
            fSuccess = long.TryParse(value, out fResultB);
            if (fSuccess)
                return true;
            uint fResultC;
            fSuccess = uint.TryParse(value, out fResultC);
            if (fSuccess)
                return true;
            ulong fResultD;
            fSuccess = ulong.TryParse(value, out fResultD);
            if (fSuccess)
                return true;
            short fResultE;
            fSuccess = short.TryParse(value, out fResultE);
            if (fSuccess)
                return true;
            double fResultF;
            if (double.TryParse(value, out fResultF))
                return true;

            return false;
        }

    }
    /// <summary>
    /// ConfigName is the header token and the key in DataTypeMap. CsName is the type name used for
    /// generated code.
    /// </summary>
    public abstract class XConfigDataType
    {
        internal string CsName { get; private set; }
        internal string ConfigName { get; private set; }
        internal XConfigDataType(string cfg, string cs)
        {
            this.CsName = cs;
            this.ConfigName = cfg;
        }
        internal abstract object GetData(object data);
    }
    public class XConfigDataType_Normal : XConfigDataType
    {
        internal System.Type CsType { get; private set; }
        internal XConfigDataType_Normal(string cfg, string cs, System.Type t)
            : base(cfg, cs)
        {
            this.CsType = t;
        }
        /// <summary>
        /// An empty or null cell becomes string.Empty for string columns, and otherwise becomes a
        /// default instance, such as 0 for int or false for bool. A failed conversion, such as
        /// "abc" to int, is written to the console and returns null.
        /// </summary>
        internal override object GetData(object data)
        {
            try
            {
                if (data == null || data.ToString().Length == 0)
                {
                    if (this.CsType == typeof(string))
                        return string.Empty;
                    else
                    {
                        return System.Activator.CreateInstance(CsType);
                    }
                }


                return System.Convert.ChangeType(data, this.CsType);

            }

            catch (System.Exception e)
            {
                Console.WriteLine("数据类型转化失败, 类型:{0} 值:{1} 错误信息:{2}", this.CsType.Name, data, e.Message);
                return null;
            }
        }
    }
    public class XConfigDataType_Special : XConfigDataType
    {
        internal Regex FmtReg { get; private set; }
        internal string Reader_CS { get; private set; }
        internal XConfigDataType_Special(string cfg, string cs, Regex sReg, string csReader)
            : base(cfg, cs)
        {
            this.FmtReg = sReg;
            this.Reader_CS = csReader;
        }
        /// <summary>
        /// Unlike the normal type, an empty cell gives null rather than a default. A value is kept
        /// as its raw text only when FmtReg matches it.
        /// </summary>
        internal override object GetData(object data)
        {
            if (data == null || data.ToString().Length == 0)
                return null;
            return FmtReg.IsMatch(data.ToString()) ? data.ToString() : null;
        }
    }
    public class XConfigShareType
    {
        internal string Name { get; private set; }
        internal EConfigShareFlag Flag { get; private set; }
        internal XConfigShareType(string name, EConfigShareFlag f)
        {
            this.Name = name;
            this.Flag = f;
        }
    }
    public class XCfgMgrType
    {
        internal ECfgMgrType MgrEnum { get; private set; }
        internal string MgrDesc { get; private set; }
        internal string CsMgrBaseName { get; private set; }
        /// <summary>
        /// True for every manager kind except the enum value zero.
        /// </summary>
        internal bool IsCreateMgr
        {
            get { return this.MgrEnum != 0; }
        }
        internal XCfgMgrType(ECfgMgrType e, string desc, string csbase)
        {
            this.MgrEnum = e;
            this.MgrDesc = desc;
            this.CsMgrBaseName = csbase;
        }
        public override string ToString()
        {
            return this.MgrDesc;
        }
    }
    public class XColumnInfo
    {
        internal string ColDesc { get; private set; }
        internal string ConfigName { get; private set; }
        internal string DataTypeString { get; private set; }
        internal XConfigDataType DataType { get; private set; }
        internal XConfigShareType ShareType { get; private set; }
        internal bool IsKey { get; private set; }
        internal bool IsGroup { get; private set; }
        internal int ArrayIndex { get; private set; }
        internal int ArraySize { get; private set; }
        /// <summary>
        /// ArrayIndex is -1 from the constructor, and only an array-pattern name sets it to zero or
        /// above.
        /// </summary>
        internal bool IsArray { get { return ArrayIndex >= 0; } }
        internal string DefName { get; private set; }
        internal string VarName
        {
            get
            {
                // For example, DefName "hp" with ArrayIndex 2 gives "hp[2]".
                return IsArray ? this.DefName + "[" + this.ArrayIndex.ToString() + "]" : this.DefName;
            }
        }
        internal bool IsRef { get; private set; }
        internal string RefKey { get; private set; }
        /// <summary>
        /// Starts from the mapped C# name and uses the enum name instead when DataTypeString is an
        /// enum. A bracketed enum type always produces an array declaration, even when the column
        /// is not an array element. Languages other than C# produce an empty string.
        /// </summary>
        internal string GetVarDefineStr(ECodeLanguageType e, bool isClient)
        {
            switch (e)
            {
                case ECodeLanguageType.Language_CS:
                    string tar = XConfigData.MappingJsonName(this.DataType.CsName, isClient);
                    if (XExportXmlCfg.EnumGroup.ContainsKey(this.DataTypeString))
                    {
                        tar = this.DataTypeString;
                    }

                    string typeStr = this.DataTypeString.Replace("[", "").Replace("]", "");
                    if (this.DataTypeString.Contains("[") && XExportXmlCfg.EnumGroup.ContainsKey(typeStr))
                    {
                        tar = typeStr;
                        return string.Format("{0}[] {1}", tar, this.DefName);
                    }

                    return string.Format(this.IsArray ? "{0}[] {1}" : "{0} {1}", tar, this.DefName);
            }
            return string.Empty;
        }
        internal string GetVarCountStr(ECodeLanguageType e)
        {
            switch (e)
            {
                case ECodeLanguageType.Language_CS:
                    // For DefName "hp" this gives "int hpCount".
                    return string.Format("int {0}", this.DefName + "Count");
            }
            return string.Empty;
        }

        private XColumnInfo()
        {
            ArrayIndex = -1;
            ArraySize = 0;
        }
        /// <summary>
        /// Skip columns bypass all validation, so their DefName stays null and they are never
        /// arrays. Other columns need a data type and a valid code name. The share argument must
        /// not be null, because its Flag is read directly.
        /// </summary>
        internal static XColumnInfo CreateColumnInfo(object desc, object name, string dataTypeString, XConfigDataType dt, bool isKey, bool isGroup, XConfigShareType share, bool isRef, string refKey)
        {
            XColumnInfo xci = new XColumnInfo();
            string sName = (name == null) ? string.Empty : name.ToString().Trim();
            string sDesc = (desc == null) ? string.Empty : desc.ToString().Trim();

            xci.IsKey = isKey;
            xci.IsGroup = isGroup;
            xci.DataTypeString = dataTypeString;
            xci.IsRef = isRef;
            xci.RefKey = refKey;

            if (EConfigShareFlag.Skip != share.Flag)
            {
                if (dt == null)
                    return null;
                if (!XConfigDefine.IsValidCodeName(sName))
                    return null;


                // The regex groups are read in order as base name, array size and element index.
                // The index must be below the size, so size 3 with index 3 is rejected and returns
                // null.
                Match m = XConfigDefine.VAR_ARRAY_NAME_REGEX.Match(sName);
                if (m.Success)
                {
                    xci.DefName = m.Groups[1].ToString();
                    xci.ArraySize = int.Parse(m.Groups[2].ToString());
                    xci.ArrayIndex = int.Parse(m.Groups[3].ToString());
                    if (xci.ArraySize <= xci.ArrayIndex)
                        return null;
                }
                else
                    xci.DefName = sName;
            }

            // Line breaks in a multi-line header cell become spaces, so the description stays on
            // one line.
            if (sDesc != null)
                xci.ColDesc = sDesc.Replace('\r', ' ').Replace('\n', ' ');

            xci.ConfigName = sName;
            xci.DataType = dt;
            xci.ShareType = share;
            return xci;
        }
    }
    public class XExportInfo
    {
        internal string ExcelFile { get; private set; }
        internal string ClassName { get; private set; }
        internal string NodeName { get; private set; }
        internal string ClassPath { get; private set; }
        internal XExportInfo(string sExcelFile, string sClassName, string sNodeName, string sClassPath)
        {
            this.ExcelFile = sExcelFile;
            this.ClassName = sClassName;
            this.NodeName = sNodeName;
            this.ClassPath = sClassPath;
        }
    }
    /// <summary>
    /// Holds one exported spreadsheet's file names with a checksum for each file.
    /// </summary>
    public class MD5Node : IComparable
    {
        public string excel;
        public string excelMd5;
        public string clientTxt;
        public string clientTxtMd5;
        public string serverTxt;
        public string serverTxtMd5;
        public string clientCode;
        public string clientCodeMd5;
        public string serverCode;
        public string serverCodeMd5;

        /// <summary>
        /// Works as an equality test, not an ordering. It returns 0 for a full match and -1 in
        /// every other case, never 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            MD5Node node = obj as MD5Node;
            if (node == null)
            {
                return -1;
            }

            // If any of this record's own checksums is empty, the result is -1 even against an
            // identical record, so an incomplete record always counts as changed.
            if (string.IsNullOrEmpty(excelMd5) || string.IsNullOrEmpty(clientTxtMd5) || string.IsNullOrEmpty(serverTxtMd5) || string.IsNullOrEmpty(clientCodeMd5) || string.IsNullOrEmpty(serverCodeMd5))
            {
                return -1;
            }

            if (excelMd5.Equals(node.excelMd5) && clientTxtMd5.Equals(node.clientTxtMd5) && serverTxtMd5.Equals(node.serverTxtMd5) && clientCodeMd5.Equals(node.clientCodeMd5) && serverCodeMd5.Equals(node.serverCodeMd5))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// The output is tab-separated. Client code comes before the server text, which is not the
        /// order in which the fields are declared.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}", excel, excelMd5, clientTxt, clientTxtMd5,
                    clientCode, clientCodeMd5, serverTxt, serverTxtMd5, serverCode, serverCodeMd5);
        }
    }
}
