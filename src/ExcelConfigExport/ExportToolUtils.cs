/*
 * Keeps bookkeeping between export runs in JSON files two directories above the working directory:
 * last-seen modification times per table, cross-table reference indexes and table groups. Load
 * reads all of these, plus the HttpUtils id cache. CheckFile compares each table's timestamp and
 * collects the changed names in changeFiles; GetChangeRefDesc follows the reference index to the
 * tables that depend on them; Save writes the state back. Apart from the HttpUtils calls, each
 * load and save returns at once on non-Windows systems, leaving the in-memory defaults. A local
 * FNV-1a hash also turns string ids into ints.
 */
using NPOI.SS.Formula.PTG;
using Welritra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Runtime.InteropServices;

namespace ExcelConfigExport
{
    public class ExportToolUtils
    {
        const string FileInfoName = "../../desc_file_info_1.json";
        const string RefFileInfoName = "../../desc_ref_1.json";
        const string GroupFileName = "../../desc_group_1.json";

        static long MaxResponseContentBufferSize = 256000;
        static string DefaultUserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/36.0.1985.143 Safari/537.36";

        static Dictionary<string, List<int>> _internalIdMap = new Dictionary<string, List<int>>();


        static bool change = false;
        //减少比较变化文件时的消耗，默认不使用该功能，仅声谱组打包需求时使用该功能  
        public static bool UseChange = false;
        /// <summary>
        /// Keyed by table file name with its extension; the inner keys are names of tables that
        /// table references, which GetRefDesc matches against, each with a set of values. It
        /// persists in desc_ref_1.json.
        /// </summary>
        public static Dictionary<string, Dictionary<string, HashSet<object>>> RefIndexList = new Dictionary<string, Dictionary<string, HashSet<object>>>();
        //记录分组结果，key为组号，hashset为该组包含的excel文件名称（去掉了后缀名）
        public static Dictionary<int, HashSet<string>> m_GroupExcelFile=new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// Table name without extension mapped to its last seen modification time in Unix seconds.
        /// </summary>
        static Dictionary<string, long> descFileInfo = new Dictionary<string, long>();
        //本次变化文件
        public static HashSet<string> changeFiles = new HashSet<string>
        {
            "UnlockSystemDesc",
            "CommParamDesc",
        };

        public static void Load()
        {
            LoadFileInfo();
            LoadRefFile();
            LoadGroupFile();
            HttpUtils.Load();
        }
        /// <summary>
        /// If the file is missing, the map stays empty, so CheckFile reports every table as changed
        /// on a first run.
        /// </summary>
        static void LoadFileInfo()
        {
            if (!OSUtils.IsWindows()) return;
            if (!File.Exists(FileInfoName))
            {
                //go on
                return;
            }
            using (FileStream fs = new FileStream(FileInfoName, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader s = new StreamReader(fs))
                {
                    string json = s.ReadToEnd();
                    descFileInfo = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, long>>(json);
                }
            }
        }

        static void SaveFileInfo()
        {
            if (!OSUtils.IsWindows()) return;
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            string curJsonInfo = System.Text.Json.JsonSerializer.Serialize(descFileInfo, options);
            File.WriteAllText(FileInfoName, curJsonInfo);
        }

        public static void CheckFile(string FileName, DateTime fileInfo)
        {
            if (!OSUtils.IsWindows()) return;
            // A DateTimeOffset built from a local or unspecified DateTime takes the local offset;
            // precision is whole seconds, so two edits within the same second compare equal.
            long timestamp = (new DateTimeOffset(fileInfo)).ToUnixTimeSeconds();
            // Keeps the text before the first dot: "ItemDesc.xlsx" gives "ItemDesc", and
            // "a.b.xlsx" gives "a".
            FileName = FileName.Split(".")[0];
            if (descFileInfo.TryGetValue(FileName, out long time))
            {
                if (time == timestamp)
                {
                    //无变化
                    return;
                }
            }
            // For a new or changed table, the timestamp is stored so SaveFileInfo persists it, and
            // the name joins changeFiles.
            change = true;
            descFileInfo[FileName] = timestamp;
            Console.WriteLine("本次变化文件：{0}................................", FileName);
            changeFiles.Add(FileName);
        }

        public static bool IsChangeFile(string fileName)
        {
            // With UseChange off, every file counts as changed, whatever CheckFile found.
            if (!UseChange)
                return true;
            return changeFiles.Contains(fileName);
        }

        public static bool IsUseChange()
        {
            return UseChange;
        }
        public static bool IsChange()
        {
            // changeFiles starts with two names, so this stays true unless something removes them.
            return changeFiles.Count > 0;
        }
        public static void SaveRefFile()
        {
            if (!OSUtils.IsWindows()) return;
            // Entries from XExportXmlCfg.RefIndexList replace those with the same key; other keys
            // loaded from the previous run are kept.
            foreach (var kp in XExportXmlCfg.RefIndexList)
            {
                RefIndexList[kp.Key] = kp.Value;
            }
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            string curJsonInfo = System.Text.Json.JsonSerializer.Serialize(RefIndexList, options);
            File.WriteAllText(RefFileInfoName, curJsonInfo);
        }

        public static void LoadRefFile()
        {
            if (!OSUtils.IsWindows()) return;
            if (!File.Exists(RefFileInfoName))
            {
                // go on
                return;
            }

            using (FileStream fs = new FileStream(RefFileInfoName, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader s = new StreamReader(fs))
                {
                    string json = s.ReadToEnd();
                    RefIndexList = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, HashSet<object>>>>(json);
                }
            }
        }
        /// <summary>
        /// 加载之前导出的分组文件
        /// </summary>
        public static void LoadGroupFile()
        {
            if (!OSUtils.IsWindows()) return;
            if (!File.Exists(GroupFileName))
            {
                // go on
                return;
            }

            using (FileStream fs = new FileStream(GroupFileName, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader s = new StreamReader(fs))
                {
                    string json = s.ReadToEnd();
                    m_GroupExcelFile = System.Text.Json.JsonSerializer.Deserialize<Dictionary<int,HashSet<string>>> (json);
                }
            }
        }
        /// <summary>
        /// 将分组结果保存
        /// </summary>
        public static void SaveGroupFile()
        {
            if (!OSUtils.IsWindows()) return;
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            string curJsonInfo = System.Text.Json.JsonSerializer.Serialize(m_GroupExcelFile, options);
            File.WriteAllText(GroupFileName, curJsonInfo);
            // The map is cleared after writing, so a second SaveGroupFile in the same run writes
            // an empty object.
            m_GroupExcelFile.Clear();
        }

        /// <summary>
        /// The internal id cache is always saved; timestamps, references and groups only when
        /// allSave is true.
        /// </summary>
        public static void Save(bool allSave)
        {
            SaveInternalFile();
            if (!allSave)
                return;
            SaveFileInfo();
            SaveRefFile();
            SaveGroupFile();
        }


        static void SaveInternalFile()
        {
            HttpUtils.Save();
        }

        /// <summary>
        /// Returns the tables that reference a changed table, directly or through others, minus the
        /// changed tables themselves. Example: A changed, B references A and C references B, so
        /// tables becomes {A, B, C} and the result is {B, C}.
        /// </summary>
        public static HashSet<string> GetChangeRefDesc()
        {
            HashSet<string> tables = new HashSet<string>();
            if (!OSUtils.IsWindows()) return tables;
            foreach (var kp in XExportXmlCfg.RefIndexList)
            {
                RefIndexList[kp.Key] = kp.Value;
            }
            var refDesc = changeFiles.ToList();
            LoadChangeRefDesc(tables, refDesc);

            HashSet<string> results = new HashSet<string>();
            foreach (var table in tables)
            {
                bool isHave = changeFiles.TryGetValue(table, out _);
                if (isHave) continue;
                results.Add(table);
            }
            return results;
        }
        /// <summary>
        /// tables doubles as a visited set: when Add returns false the name was already expanded,
        /// which stops the recursion on reference cycles.
        /// </summary>
        static void LoadChangeRefDesc(HashSet<string> tables, List<string> refDesc)
        {
            if (refDesc.Count == 0)
                return;
            foreach (var file in refDesc)
            {
                if (!tables.Add(file))
                    continue;
                var refTables = GetRefDesc(file);
                LoadChangeRefDesc(tables, refTables);
            }
        }

        /// <summary>
        /// Reverse lookup: collects every table whose reference map has file as a key, with the
        /// extension stripped from the table's own name.
        /// </summary>
        static List<string> GetRefDesc(string file)
        {
            List<string> tables = new List<string>();
            foreach (var kp in RefIndexList)
            {
                bool isHave = kp.Value.TryGetValue(file, out _);
                if (!isHave)
                {
                    continue;
                }
                tables.Add(kp.Key.Split(".")[0]);
            }
            return tables;
        }

        //C#的string本身就是一个unicode码。就是两个字节length*2，原来的方法只考虑了操作一个字节。
        public static unsafe int FNV1aHashUnsafe(string input)
        {
            // Hashes each char as two bytes in the machine's byte order, so on little-endian
            // hardware "A" (U+0041) feeds 0x41 then 0x00. Multiplication wraps modulo 2^32, and an
            // empty string returns the offset basis, which the cast turns into -2128831035.
            const uint FnvPrime = 16777619;
            const uint FnvOffsetBasis = 2166136261;
            uint hash = FnvOffsetBasis;
            fixed (char* chars = input)
            {
                byte* bytes = (byte*)chars;
                int byteLength = input.Length * 2;
                for (int i = 0; i < byteLength; i++)
                {
                    hash ^= bytes[i];
                    hash *= FnvPrime;
                }
            }
            return (int)hash;
        }

        /// <summary>
        /// Caches per table name: once a table is cached, later calls return that same list
        /// instance whatever ids are passed, and callers share it. Empty ids returns a fresh empty
        /// list and caches nothing.
        /// </summary>
        public static List<int> GetInternalId(string tableName, List<string> ids)
        {
            List<int> results = new List<int>();
            if (ids.Count == 0)
                return results;

            if(_internalIdMap.TryGetValue(tableName,out List<int> result))
                return result;
            foreach (string id in ids)
            {
                results.Add(ExportToolUtils.FNV1aHashUnsafe(id));
            }
            _internalIdMap.Add(tableName,results);
            return results;
        }
    }
}
