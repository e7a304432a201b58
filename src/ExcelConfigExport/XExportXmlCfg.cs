/*
 * Builds the list of Excel workbooks to export and the MD5 records used to skip unchanged ones.
 * The constructor first collects region workbooks into m_RegionFileList. Load then reads the XML
 * settings, sets and creates the output directories, and scans the Excel directory. It registers
 * each workbook in m_AllExcelFile and m_RepeatList, swapping in the region copy when a file name
 * matches, and finally reads the previous MD5 file. IsFileMD5Changed, UpdateMD5Node and
 * WriteMD5File compare, refresh and save hashes of each workbook and its four generated outputs.
 * Static tables for enums, common keys and references are shared across the export, and
 * ExistRefLoopCheck searches the reference graph for cycles.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace ExcelConfigExport
{
    class XExportXmlCfg
    {
        /// <summary>
        /// Keyed by the workbook path that is actually exported, which is the region copy when one
        /// replaces the default, so each path is registered only once even if it is scanned twice.
        /// </summary>
        public SortedList<string, XExportInfo> m_AllExcelFile;
        /// <summary>
        /// Maps each derived class name to every workbook path that produced it; more than one
        /// entry means several workbooks yield the same class name.
        /// </summary>
        public SortedList<string, List<string>> m_RepeatList;
        /// <summary>
        /// File name without directory mapped to the region workbook's full path; LoadRegionXlsx
        /// fills it and Load uses it to swap in region copies.
        /// </summary>
        public SortedList<string, string> m_RegionFileList;
        /// <summary>
        /// Scratch list reused by LoadRegionXlsx and Load; after construction it holds the main
        /// Excel directory scan, not the region scan.
        /// </summary>
        public string[] m_fileList;
        /// <summary>
        /// Excel path mapped to its hash record, read from the previous export and replaced by
        /// UpdateMD5Node.
        /// </summary>
        public Dictionary<string, MD5Node> m_FileMD5;
        /// <summary>
        /// The output paths are static, so every instance and static helper shares the values last
        /// set by the constructor or SetPath.
        /// </summary>
        public static string CliCfgPath;
        public static string SvrCfgPath;
        public static string CliSrcPath;
        public static string SvrSrcPath;
        public static string AllCfgPath;
        /// <summary>
        /// Read from the XML settings; when false, IsFileMD5Changed reports every workbook as
        /// changed.
        /// </summary>
        public static bool QuickExport;
        public static bool IsBin;
        public static string InternalURL;

        /// <summary>
        /// Uses the default settings file path from XConfigDefine.
        /// </summary>
        public XExportXmlCfg(string regionName) : this(XConfigDefine.EXPORT_XML_FILE, regionName)
        {
        }

        // md5文本第1行包含的workspace设定版本号，与代码中定义的版本号应一致；代码中设定的版本号如果发生变化，意味着md5编码规则发生调整或文本格式发生变化等，对应的md5文件需要重新生成
        public readonly int MD5FileVer = 2;      

        /// <summary>
        /// Order matters: LoadRegionXlsx must fill m_RegionFileList before Load scans the main
        /// directory, or the region copies would not replace the defaults. The static paths are
        /// reset to their defaults here and then overwritten with the settings file's values once
        /// Load reaches SetPath.
        /// </summary>
        public XExportXmlCfg(string sHistoryFile, string regionName)
        {
            m_AllExcelFile = new SortedList<string, XExportInfo>();
            m_RepeatList = new SortedList<string, List<string>>();
            m_FileMD5 = new Dictionary<string, MD5Node>();
            m_RegionFileList = new SortedList<string, string>();
            CliCfgPath = XConfigDefine.DEFAULT_CLIENT_CONFIG_PATH;
            SvrCfgPath = XConfigDefine.DEFAULT_SERVER_CONFIG_PATH;
            CliSrcPath = XConfigDefine.DEFAULT_CLIENT_SRC_PATH;
            SvrSrcPath = XConfigDefine.DEFAULT_SERVER_SRC_PATH;
            m_AllExcelFile.Clear();
            LoadRegionXlsx(regionName);
            Load(sHistoryFile);
        }

        /// <summary>
        /// Stores the five paths as given, even when null or empty. It creates each non-empty
        /// directory that does not exist yet, then creates the default client, both and server
        /// config and source directories whatever the arguments were.
        /// </summary>
        public static void SetPath(string cliPath, string svrPath,
                                       string cliSrcPath, string svrSrcPath,
                                       string allCfgPath)
        {
            TraceLog.Trace("XExportXmlCfg.SetPath {0} {1} {2} {3} {4}",
                cliPath, svrPath, cliSrcPath, svrSrcPath, allCfgPath);
            CliCfgPath = cliPath;
            SvrCfgPath = svrPath;
            CliSrcPath = cliSrcPath;
            SvrSrcPath = svrSrcPath;
            AllCfgPath = allCfgPath;

            if (!string.IsNullOrEmpty(CliCfgPath))
            {
                if (!Directory.Exists(CliCfgPath))
                {
                    Directory.CreateDirectory(CliCfgPath);
                }
            }

            if (!string.IsNullOrEmpty(SvrCfgPath))
            {
                if (!Directory.Exists(SvrCfgPath))
                {
                    Directory.CreateDirectory(SvrCfgPath);
                }
            }

            if (!string.IsNullOrEmpty(CliSrcPath))
            {
                if (!Directory.Exists(CliSrcPath))
                {
                    Directory.CreateDirectory(CliSrcPath);
                }
            }

            if (!string.IsNullOrEmpty(SvrSrcPath))
            {
                if (!Directory.Exists(SvrSrcPath))
                {
                    Directory.CreateDirectory(SvrSrcPath);
                }
            }

            if (!string.IsNullOrEmpty(AllCfgPath))
            {
                if (!Directory.Exists(AllCfgPath))
                {
                    Directory.CreateDirectory(AllCfgPath);
                }
            }

            // The default directories are created even when custom paths were supplied.
            if (!Directory.Exists(XConfigDefine.DEFAULT_CLIENT_CONFIG_PATH))
            {
                Directory.CreateDirectory(XConfigDefine.DEFAULT_CLIENT_CONFIG_PATH);
            }

            if (!Directory.Exists(XConfigDefine.DEFAULT_CLIENT_SRC_PATH))
            {
                Directory.CreateDirectory(XConfigDefine.DEFAULT_CLIENT_SRC_PATH);
            }

            if (!Directory.Exists(XConfigDefine.DEFAULT_BOTH_CONFIG_PATH))
            {
                Directory.CreateDirectory(XConfigDefine.DEFAULT_BOTH_CONFIG_PATH);
            }

            if (!Directory.Exists(XConfigDefine.DEFAULT_BOTH_SRC_PATH))
            {
                Directory.CreateDirectory(XConfigDefine.DEFAULT_BOTH_SRC_PATH);
            }

            if (!Directory.Exists(XConfigDefine.DEFAULT_SERVER_CONFIG_PATH))
            {
                Directory.CreateDirectory(XConfigDefine.DEFAULT_SERVER_CONFIG_PATH);
            }

            if (!Directory.Exists(XConfigDefine.DEFAULT_SERVER_SRC_PATH))
            {
                Directory.CreateDirectory(XConfigDefine.DEFAULT_SERVER_SRC_PATH);
            }
        }


        /// <summary>
        /// 获取相对路径
        /// </summary>
        /// <param name="basePath">基于的路径</param>
        /// <param name="targetPath">目标路径</param>
        /// <returns>targetPath相对于basePath的路径</returns>
        internal static string GetRelativePath(string basePath, string targetPath)
        {
            // Empty input yields an empty string rather than an exception.
            if (string.IsNullOrEmpty(basePath) || string.IsNullOrEmpty(targetPath))
            {
                return String.Empty;
            }
            // A relative target is returned unchanged, since Uri needs absolute paths.
            if (!Path.IsPathRooted(targetPath))
            {
                return targetPath;
            }

            try
            {
                // Example: base C:/tool/ and target C:/tool/Excel/A.xlsx give Excel/A.xlsx;
                // MakeRelativeUri treats a base without a trailing separator as a file and drops
                // its last segment.
                Uri baseUri = new Uri(basePath);
                Uri targetUri = new Uri(targetPath);

                // UnescapeDataString turns escapes such as %20 back into spaces.
                return Uri.UnescapeDataString(baseUri.MakeRelativeUri(targetUri).ToString());
            }
            catch (System.Exception)
            {
                // Any Uri parsing failure also gives an empty string.
                return String.Empty;
            }
        }

        /// <summary>
        /// Makes a path relative to the application's base directory, but only when it exists on
        /// disk and is rooted; otherwise it is returned unchanged.
        /// </summary>
        internal static string GetRelativePath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath))
            {
                return String.Empty;
            }

            if (File.Exists(sPath) || Directory.Exists(sPath))
            {
                if (Path.IsPathRooted(sPath))
                {
                    return GetRelativePath(AppDomain.CurrentDomain.BaseDirectory, sPath);
                }
            }

            return sPath;
        }

        /// <summary>
        /// An existing relative path is expanded against the current working directory; missing or
        /// already rooted paths pass through unchanged.
        /// </summary>
        internal static string GetFullPath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath))
            {
                return String.Empty;
            }

            if (File.Exists(sPath) || Directory.Exists(sPath))
            {
                if (!Path.IsPathRooted(sPath))
                {
                    return Path.GetFullPath(sPath);
                }
            }

            return sPath;
        }

        /// <summary>
        /// Returns the registered workbook paths in the sorted key order, each made relative to the
        /// base directory where possible.
        /// </summary>
        internal object[] GetAllFile()
        {
            System.Collections.ArrayList file = new System.Collections.ArrayList(m_AllExcelFile.Keys.Count);
            foreach (string item in m_AllExcelFile.Keys)
            {
                file.Add(GetRelativePath(item));
            }
            return file.ToArray();
        }

        /// <summary>
        /// Lists the .xlsx files directly under EXCEL_DIR plus the region name, and one level down
        /// in subdirectories whose names start with A to Z. It returns false with an empty map when
        /// there is no region or when listing throws, for example because the region directory does
        /// not exist.
        /// </summary>
        internal bool LoadRegionXlsx(string regionName)
        {
            TraceLog.Log(ELogType.DEBUG, "LoadRegionXlsx.region {0}", regionName);
            // Cleared first so that a failed or empty region keeps no overrides from an earlier
            // call.
            m_RegionFileList.Clear();
            if (string.IsNullOrEmpty(regionName))
            {
                return false;
            }
            try
            {
                //大区regionName的配置文件目录
                string regionDir = XConfigDefine.EXCEL_DIR + regionName;
                // The region name is appended to EXCEL_DIR without adding a separator.
                m_fileList = Directory.GetFiles(regionDir, "*.xlsx");
                string[] excelDirs = Directory.GetDirectories(regionDir);
                foreach (string subDir in excelDirs)
                {
                    var subDirName = Path.GetFileName(subDir);
                    TraceLog.Trace("sub dir: {0}", subDir);
                    TraceLog.Trace("sub dir name: {0}", subDirName);
                    if (string.IsNullOrEmpty(subDirName))
                        continue;
                    // Only subdirectories starting with an uppercase ASCII letter are searched:
                    // Item is included, but item or _old are not.
                    if (subDirName[0] <= 'Z' && subDirName[0] >= 'A')
                        m_fileList = m_fileList.Concat(Directory.GetFiles(subDir, "*.xlsx")).ToArray();
                }

                string fileName = "";
                foreach (string filePath in m_fileList)
                {
                    // Any path containing ~ is skipped, which excludes Excel's ~$ lock files along
                    // with any directory name that has a tilde.
                    if (filePath.IndexOf("~", StringComparison.Ordinal) > -1)
                        continue;
                    fileName = Path.GetFileName(filePath);
                    // When file names repeat across subdirectories, the first path found is kept.
                    if (!m_RegionFileList.ContainsKey(fileName))
                    {
                        m_RegionFileList.Add(fileName,filePath);
                        TraceLog.Log(ELogType.DEBUG, "region {0} load fileName {1} filePath {2}",regionName,fileName,filePath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                TraceLog.Trace("{0}", ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false on an empty name or on any exception, which is logged. Entries added
        /// before a failure stay, and the MD5 records are then not loaded.
        /// </summary>
        internal bool Load(string sFileName)
        {
            if (string.IsNullOrEmpty(sFileName)) return false;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sFileName);

                // Each setting is read as a child of the root ExcelConfigExport element; a missing
                // path node gives null.
                XmlNode xmlNode = xmlDoc.SelectSingleNode("ExcelConfigExport");

                string cliPath = xmlNode.SelectSingleNode("ClientCfgPath")?.InnerText;
                string cliSrcPath = xmlNode.SelectSingleNode("ClientSrcPath")?.InnerText;
                string svrPath = xmlNode.SelectSingleNode("ServerCfgPath")?.InnerText;
                string svrSrcPath = xmlNode.SelectSingleNode("ServerSrcPath")?.InnerText;
                string allCfgPath = xmlNode.SelectSingleNode("AllCfgPath")?.InnerText;
                InternalURL = xmlNode.SelectSingleNode("InterinalServer")?.InnerText;
                // Only the exact text 1 turns QuickExport or IsBin on.
                QuickExport = xmlNode.SelectSingleNode("QuickExport").InnerText.Equals("1");
                IsBin = xmlNode.SelectSingleNode("IsBin").InnerText.Equals("1");

                // SetPath also creates the output directories, so they exist before any export
                // writes to them.
                SetPath(cliPath, svrPath, cliSrcPath, svrSrcPath, allCfgPath);

                //支持分工作簿导出
                //配置表目录
                string excelDir = XConfigDefine.EXCEL_DIR;
                // Runs the same one-level scan as LoadRegionXlsx, applied to EXCEL_DIR itself.
                m_fileList = Directory.GetFiles(excelDir, "*.xlsx");
                string[] subDirs = Directory.GetDirectories(excelDir);
                foreach (string subDir in subDirs)
                {
                    var subDirName = Path.GetFileName(subDir);
                    TraceLog.Trace("sub dir: {0}", subDir);
                    TraceLog.Trace("sub dir name: {0}", subDirName);
                    if (string.IsNullOrEmpty(subDirName))
                        continue;
                    if (subDirName[0] <= 'Z' && subDirName[0] >= 'A')
                        m_fileList = m_fileList.Concat(Directory.GetFiles(subDir, "*.xlsx")).ToArray();
                }
                
                foreach (string filePath in m_fileList)
                {
                    if (filePath.IndexOf("~", StringComparison.Ordinal) > -1)
                        continue;
                    // Paths containing $ are also skipped.
                    if (filePath.IndexOf("$", StringComparison.Ordinal) > -1)
                        continue;
                    
                    TraceLog.Trace("filePath:{0}", filePath);
                    string fileName = Path.GetFileName(filePath);
                    // The class name is the file name without .xlsx, plus Desc unless the name
                    // already contains Desc: Item.xlsx gives ItemDesc, while ItemDesc.xlsx stays
                    // ItemDesc.
                    string sClassName = fileName.Replace(".xlsx", "");
                    if (fileName.IndexOf("Desc", StringComparison.Ordinal) < 0)
                    {
                        sClassName = sClassName + "Desc";
                    }

                    string excelFile = filePath;
                    string excelName = fileName;
                    // Every workbook is registered here with the share type CS.
                    string share = "CS";
                    //如果是大区的表则采用大区加载逻辑
                    if (excelFile != "")
                    {
                        // A region workbook with the same file name replaces the default path, so
                        // the region copy is the one exported and hashed.
                        if (m_RegionFileList.ContainsKey(fileName))
                        {
                            TraceLog.Log(ELogType.DEBUG,"change className {0} excelfile {1} To changeExcelFile {2}",sClassName,excelFile,m_RegionFileList[fileName]);
                            excelFile = m_RegionFileList[fileName];
                        }
                    }

                    // Registered once per path; CheckFile receives the class name and the file's
                    // last write time before the entry is added.
                    if (!m_AllExcelFile.ContainsKey(excelFile))
                    {
                        FileInfo file = new FileInfo(excelFile);
                        ExportToolUtils.CheckFile(sClassName, file.LastWriteTime);
                        m_AllExcelFile.Add(excelFile, new XExportInfo(excelFile, sClassName, excelName, share));
                    }
                    TraceLog.Log(ELogType.DEBUG,"className {0} excelfile {1}",sClassName,excelFile);
                    // Every scanned file is appended, even one already registered. For example,
                    // A/Item.xlsx and B/Item.xlsx both land under ItemDesc.
                    if (!m_RepeatList.ContainsKey(sClassName))
                    {
                        List<string> data = new List<string>();
                        data.Add(excelFile);
                        m_RepeatList.Add(sClassName, data);
                    }
                    else
                    {
                        if (m_RepeatList.TryGetValue(sClassName, out var data))
                        {
                            data.Add(excelFile);
                        }
                    }
                }

                // Must come after the scan, because LoadMd5File drops records for workbooks that
                // are not in m_AllExcelFile.
                LoadMd5File();
            }
            catch (System.Exception ex)
            {
                TraceLog.Trace("{0}", ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// File name stem of the enum workbook that BuildEnum loads.
        /// </summary>
        public static string EnumDesc = "EnumDesc";
        
        /// <summary>
        /// Enum Desc 存储
        /// 示例 LeftOrRight.Left = 1;
        /// Map["LeftOrRight"]["Left"]=1;
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> EnumGroup = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// 公共Key
        /// </summary>
        public static HashSet<string> CommonKeys = new HashSet<string>();

        /// <summary>
        /// 公共Key描述
        /// </summary>
        public static Dictionary<string, string> CommonKeysDesc = new Dictionary<string, string>();

        /// <summary>
        /// 特殊公共Key，处理Id问题
        /// 如 AnyId（任意道具id）
        /// </summary>
        public static Dictionary<string, string> ItemIdKeys = new Dictionary<string, string>();

        /// <summary>
        /// 充值配置 充值金额、充值钻石数是固定值key，必须特殊处理
        /// </summary>
        public static Dictionary<string, KeyValuePair<string,string>> PayDiamondKeys = new Dictionary<string, KeyValuePair<string, string>>();

        /// <summary>
        /// 公共Key引用 一般是1对多的公共表
        /// </summary>
        public static Dictionary<string, Dictionary<string, HashSet<object>>> RefIndexList =
            new Dictionary<string, Dictionary<string, HashSet<object>>>();
        
        /// <summary>
        /// 配置表文件 标题字段Type 如ID
        /// </summary>
        public static Dictionary<string, Dictionary<string,string>> AllDescTitleTypeList = 
            new Dictionary<string, Dictionary<string, string>>();
        
        /// <summary>
        /// 是客户端导出
        /// </summary>
        public static bool IsClient = true;

        /// <summary>
        /// 修正数组名 NpcList[] -> NpcList
        /// </summary>
        public static string GetRealTitleType(string refKey)
        {
            // Rewrites only keys with a dot after the first character. Example: for Npc.NpcList[],
            // if AllDescTitleTypeList has file Npc with field NpcList of type NpcId_key, the
            // result is NpcId[]. An unknown file or field returns the key unchanged, and only the
            // first two dot-separated parts are used.
            if (refKey.IndexOf(".", StringComparison.Ordinal) > 0)
            {
                var split = refKey.Split(".");
                var refFile = split[0];
                string arraySuffix = "";
                AllDescTitleTypeList.TryGetValue(refFile, out var descList);
                if (descList != null)
                {
                    var refField = split[1];
                    
                    //字段带 []结尾
                    if (refField.IndexOf("[", StringComparison.Ordinal) > 0)
                    {
                        // Brackets are stripped for the lookup and restored afterwards as a []
                        // suffix on the result.
                        refField = refField.Replace("[", "").Replace("]", "");
                        arraySuffix = "[]";
                    }
                    
                    if(descList.ContainsKey(refField))
                    {
                        refField = descList[refField].Replace("_key", "");
                        refKey = refField + arraySuffix;
                    }
                    
                    
                }
            }

            return refKey;
        }
        
        /// <summary>
        /// 是否是枚举字段 
        /// </summary>
        /// <param name="name">truename may array like A[] or B</param>
        /// <param name="realName">real name A or B</param>
        /// <returns></returns>
        public static bool IsEnumKey(string name,out string realName)
        {
            // Removes every [ and ], so A[] gives the real name A; realName is always set, even
            // when false is returned.
            if (name.Contains("["))
            {
                realName = name.Replace("[", "").Replace("]", "");
            }
            else
            {
                realName = name;
            }

            return EnumGroup.ContainsKey(realName);
        }
        
        /// <summary>
        /// 检测引用表格中是否有环路
        /// </summary>
        /// <returns></returns>
        public static bool ExistRefLoopCheck()
        {
            
            // Builds a graph from RefIndexList. The part of each key before the first dot is a
            // node, and the inner dictionary's keys are its neighbours; keys with the same prefix
            // merge their neighbour lists.
            Dictionary<string,List<string>> refList = new Dictionary<string, List<string>>();
            foreach (var refPair in RefIndexList)
            {
                string refKey = refPair.Key;
                Dictionary<string,HashSet<object>> refIdxList = refPair.Value;
                var refSplit = refKey.Split('.');
                var refField = refSplit[0];
                refList.TryAdd(refField, new List<string>());
                foreach (var sKey in refIdxList)
                {
                    refList[refField].Add(sKey.Key);
                }
            }
            // Tries every node as a start; at the first cycle found, it prints the path to the
            // console and returns true.
            foreach (var refFile in refList.Keys)
            {
                
                var path = "";
                if (HasCycle(refList, refFile,new HashSet<string>(), ref path))
                {
                    Console.WriteLine(path);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// 深度优先 环路检测
        /// </summary>
        /// <param name="refList"></param>
        /// <param name="current"></param>
        /// <param name="visited"></param>
        /// <param name="path">环路路径记录，用于查询问题</param>
        /// <returns></returns>
        static bool HasCycle(Dictionary<string,List<string>> refList,string current, HashSet<string> visited,ref string path)
        {
            // visited holds only the current recursion path, since a node is added on entry and
            // removed on the way out. Meeting a node already on the path means a cycle, while a
            // node reached by two separate routes does not. Example: with A->B and B->A, the walk
            // visits A, then B, then A again and returns true.
            if(visited.Contains(current))
                return true;
            visited.Add(current);
            if (refList.TryGetValue(current, out var neighbours))
            {
                foreach (var neighbour in neighbours)
                {
                    path += current+"--->";
                    if (HasCycle(refList, neighbour, visited, ref path))
                    {
                        return true;
                    }
                }
            }

            visited.Remove(current);
            return false;
        }

        /// <summary>
        /// Loads EXCEL_DIR plus EnumDesc.xlsx through XExcelConfigLoader and returns what
        /// DoEnumExport returns; any exception is logged as an error and gives false.
        /// </summary>
        public bool BuildEnum()
        {
            try
            {
                string excelDir = XConfigDefine.EXCEL_DIR;
                string descName = excelDir + EnumDesc + ".xlsx";
                List<string> desc = new List<string> { descName };
                XExcelConfig excelConfig = XExcelConfigLoader.LoadExcel("EnumDesc", desc, TraceLog.Log);
                return excelConfig.DoEnumExport();
            }
            catch (Exception ex)
            {
                TraceLog.Log(ELogType.ERROR,"ExportEnumDesc Error:{0}",ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// An empty key or a value of 0 is ignored, because 0 is reserved for the None entry every
        /// new group starts with. The keys None and Size throw, and a repeated key overwrites its
        /// earlier value. Example: PutEnum("LeftOrRight", "Left", 1) gives {None: 0, Left: 1}.
        /// </summary>
        public static void PutEnum(string descName, string key, int value)
        {
            if (string.IsNullOrEmpty(key) || value == 0)
            {
                return;
            }

            if (key.Equals("None") || key.Equals("Size"))
            {
                throw new AggregateException("Enum key must be invalid ,Type=" + descName);
            }

            EnumGroup.TryGetValue(descName, out var dictionary);
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, int> { { "None", 0 } };
                EnumGroup[descName] = dictionary;
            }

            dictionary[key] = value;
        }

        /// <summary>
        /// Reads the previous export's records. The first line must parse to MD5FileVer, and each
        /// later line needs at least ten tab-separated fields with the Excel path first. Lines for
        /// unregistered workbooks are skipped, and a repeated path keeps its first record.
        /// </summary>
        internal void LoadMd5File()
        {
            //上次导出所生成的md5文件
            if (!File.Exists(XConfigDefine.EXPORT_MD5_FILE))
            {
                TraceLog.Log(ELogType.DEBUG, "{0} not exist", XConfigDefine.EXPORT_MD5_FILE);
                return;
            }

            int lineCnt = 0;
            using (StreamReader fp = new StreamReader(XConfigDefine.EXPORT_MD5_FILE))
            {
                string sLine;
                while ((sLine = fp.ReadLine()) != null)
                {
                    lineCnt++;
                    if (lineCnt == 1)//检查文本版本
                    {
                        if (!int.TryParse(sLine, out int revision))
                        {
                            // An unreadable or different version abandons the whole file, so with
                            // quick export on, every workbook counts as changed for lack of a
                            // record.
                            return;
                        }
                        if (revision != MD5FileVer)
                        {
                            return;
                        }
                        continue;
                    }
                    // Fields map by position onto the MD5Node initializer below; any fields past
                    // the tenth are ignored.
                    string[] field = sLine.Split('\t');
                    if (field.Length < 10)
                    {
                        continue;
                    }

                    if (!m_AllExcelFile.ContainsKey(field[0]))
                    {
                        continue;
                    }

                    if (!m_FileMD5.ContainsKey(field[0]))
                    {
                        m_FileMD5.Add(field[0], new MD5Node
                        {
                            excel = field[0],
                            excelMd5 = field[1],
                            clientTxt = field[2],
                            clientTxtMd5 = field[3],
                            clientCode = field[4],
                            clientCodeMd5 = field[5],
                            serverTxt = field[6],
                            serverTxtMd5 = field[7],
                            serverCode = field[8],
                            serverCodeMd5 = field[9]
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when quick export is on, a stored record exists, a fresh node can be
        /// built and CompareTo finds it equal. The fresh node hashes the workbook and all four
        /// generated outputs, so editing an output also counts as a change.
        /// </summary>
        internal bool IsFileMD5Changed(XExportInfo info)
        {
            if (!QuickExport)
            {
                return true;
            }

            if (!m_FileMD5.TryGetValue(info.ExcelFile, out MD5Node oldNode))
            {
                TraceLog.Log(ELogType.DEBUG, "{0} md5 node not exist", info.ExcelFile);
                return true;//md5文件中根本就没有这个文件的记录了，显然是修改过。
            }

            MD5Node newNode = CreateMD5Node(info);
            if (newNode == null)
            {
                TraceLog.Log(ELogType.DEBUG, "{0} md5 node create failed", info.ExcelFile);
                return true;
            }

            return 0 != newNode.CompareTo(oldNode);
        }

        /// <summary>
        /// Removes the old record before rehashing; if no new node can be built, the workbook is
        /// left without a record and counts as changed on the next quick export.
        /// </summary>
        internal void UpdateMD5Node(XExportInfo info)
        {
            m_FileMD5.Remove(info.ExcelFile);

            var newNode = CreateMD5Node(info);
            if (newNode != null)
            {
                m_FileMD5.Add(info.ExcelFile, newNode);
            }
        }

        /// <summary>
        /// Hashes the workbook, then the client and server .txt configs and .cs sources named after
        /// the class under the static output paths, e.g. ItemDesc gives CliCfgPath/ItemDesc.txt.
        /// One MD5 instance is reused for all five files, and null is returned if any hash comes
        /// back empty.
        /// </summary>
        internal MD5Node CreateMD5Node(XExportInfo info)
        {
            MD5Node node = new MD5Node();

            string excelFileName;
            string md5Str;

            using (MD5 md5 = MD5.Create())
            {
                excelFileName = info.ExcelFile;
                md5Str = GetFileMd5(md5, excelFileName);
                if (string.IsNullOrEmpty(md5Str))
                {
                    return null;
                }
                node.excel = excelFileName;
                node.excelMd5 = md5Str;

                excelFileName = CliCfgPath + "/" + info.ClassName + ".txt";
                md5Str = GetFileMd5(md5, excelFileName);
                if (string.IsNullOrEmpty(md5Str))
                {
                    return null;
                }
                node.clientTxt = excelFileName;
                node.clientTxtMd5 = md5Str;

                excelFileName = CliSrcPath + "/" + info.ClassName + ".cs";
                md5Str = GetFileMd5(md5, excelFileName);
                if (string.IsNullOrEmpty(md5Str))
                {
                    return null;
                }
                node.clientCode = excelFileName;
                node.clientCodeMd5 = md5Str;

                excelFileName = SvrCfgPath + "/" + info.ClassName + ".txt";
                md5Str = GetFileMd5(md5, excelFileName);
                if (string.IsNullOrEmpty(md5Str))
                {
                    return null;
                }
                node.serverTxt = excelFileName;
                node.serverTxtMd5 = md5Str;

                excelFileName = SvrSrcPath + "/" + info.ClassName + ".cs";
                md5Str = GetFileMd5(md5, excelFileName);
                if (string.IsNullOrEmpty(md5Str))
                {
                    return null;
                }
                node.serverCode = excelFileName;
                node.serverCodeMd5 = md5Str;
            }

            return node;
        }

        internal string GetFileMd5(MD5 md5, string filePath)
        {
            if (File.Exists(filePath))
            {
                // Opened with FileShare.ReadWrite, so a file that is still open elsewhere, such as
                // a workbook open in Excel, can still be read.
                using (FileStream file = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The digest bytes become 32 lowercase hex characters once BitConverter's
                    // dashes are removed.
                    return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
                }
            }
            // A missing file hashes to the literal text null rather than an empty string, so that
            // value is stored and compared like any other hash.
            return "null";
        }

        /// <summary>
        /// Overwrites filePath with the version line first, then one line per record from
        /// MD5Node.ToString in the Dictionary's enumeration order. LoadMd5File reads this back and
        /// expects ten tab-separated fields per line.
        /// </summary>
        internal void WriteMD5File(string filePath)
        {
            using (StreamWriter fp = new StreamWriter(filePath))
            {
                //md5文本先写入文本版本
                fp.WriteLine(MD5FileVer);
                foreach (var node in m_FileMD5)
                {
                    fp.WriteLine(node.Value.ToString());
                }
            }
        }
        /// <summary>
        /// Returns null for an unregistered path; keys are the exported paths, so a region workbook
        /// is found under its region path, not the default one.
        /// </summary>
        internal XExportInfo GetConfig(string sExcelFile)
        {
            if (!m_AllExcelFile.ContainsKey(sExcelFile)) return null;
            return m_AllExcelFile[sExcelFile];
        }
    }
}
