/*
 * Runs a batch export of Excel configuration sheets, or a language merge, for a console entry
 * point. button_Export_Click resets the log, builds the export configuration for a region and
 * starts a background log-writer thread. It then times ExportWithThread, which builds enums, loads
 * sheet titles, rejects reference loops and exports each sheet whose MD5 changed, counting skips
 * and successes in shared fields. ExportMgr then writes generated helper sources for the client
 * and server groups. The MD5 file is written only when at least one sheet was exported.
 */
using System;
using System.Windows;
using ExcelExport;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Welritra;

namespace ExcelConfigExport
{
    public class MainForm
    {
        /// <summary>
        /// Created anew by each button_Export_Click. ExportOne and ExportWithThread read it, so
        /// they need that call to have run first.
        /// </summary>
        XExportXmlCfg m_XmlCfg = null;
        /// <summary>
        /// Never changed in this class, so the export branch below is always taken.
        /// </summary>
        bool m_isUseThread = true;
        bool m_isErrorReturn = false;
        /// <summary>
        /// Guards the GetConfig lookup in ExportOne.
        /// </summary>
        readonly object m_lock = new object();
        /// <summary>
        /// Counts successful exports and MD5-based skips. Neither counter is reset between calls on
        /// the same instance.
        /// </summary>
        int m_exportNum = 0;
        int m_skipNum = 0;

        public void button_Export_Click(object sender, EventArgs e, bool quickExport, string regionName)
        {
            TraceLog.DeleteLogFile();
            XConfigDataUtils.InitDataType();
            m_XmlCfg = new XExportXmlCfg(regionName);
            // QuickExport is static and is only ever set to true here, so it stays on for any
            // later call in the same process.
            if (quickExport)
            {
                XExportXmlCfg.QuickExport = true;
            }

            if (XExportXmlCfg.QuickExport)
            {
                Console.WriteLine("Export_Click QuickExportMode:{0}", XExportXmlCfg.QuickExport);
            }

            if (regionName != "")
            {
                Console.WriteLine("Export_Click regionName:{0}", regionName);
            }

            List<string> outed = new List<string>();
            // A background thread does not keep the process alive; Program signals the log as
            // finished and sleeps briefly before exiting.
            Thread writeLogThread = new Thread(WriteLog);
            writeLogThread.IsBackground = true;
            writeLogThread.Start();
            Stopwatch watch = new Stopwatch();
            watch.Start();
            if (m_isUseThread)
            {
                ExportWithThread();
            }

            watch.Stop();
            Console.WriteLine("*********** Cost time:{0} ************", watch.Elapsed.TotalMilliseconds);

            TraceLog.Log(ELogType.WARN, "转换所有配置文件结束，总共配置文件数量 {0} skip {1} export {2}", m_XmlCfg.m_AllExcelFile.Count,
                m_skipNum, m_exportNum);
            // When nothing was exported, including an early return on an unchanged Windows run,
            // the existing MD5 file is left untouched.
            if (m_exportNum > 0)
            {
                m_XmlCfg.WriteMD5File(XConfigDefine.EXPORT_MD5_FILE);
            }
        }

        /// <summary>
        /// Looks up the export settings by the first workbook name, so an empty or null list
        /// throws. Returns false when the loader yields no config, otherwise the result of
        /// DoExport.
        /// </summary>
        bool ExportOne(List<string> excelName)
        {
            XExportInfo One;
            lock (m_lock)
            {
                // 从中获取重复表
                One = m_XmlCfg.GetConfig(excelName[0]);
            }

            // TraceLog.Log is passed as the LogEventHandler callback for loader messages.
            XExcelConfig exportConfig = XExcelConfigLoader.LoadExcel(One.ClassName, excelName, TraceLog.Log);
            if (null != exportConfig)
            {
                return exportConfig.DoExport(One, true, true);
            }

            return false;
        }

        /// <summary>
        /// Only loads title rows so that later exports can resolve references. Always returns
        /// false, and callers ignore the result.
        /// </summary>
        bool ExportTitleOne(string clazz, List<string> excelName)
        {
            XExcelConfigLoader.LoadExcelTitle(clazz, excelName, TraceLog.Log);
            return false;
        }

        /// <summary>
        /// Reads the merge settings from the JSON file, creates the result directory if needed and
        /// merges the source language sheet into the destination. Only IOException is caught; any
        /// other exception propagates.
        /// </summary>
        public void button_Merge_Language()
        {
            TraceLog.DeleteLogFile();
            try
            {
                Thread writeLogThread = new Thread(WriteLog);
                writeLogThread.IsBackground = true;
                writeLogThread.Start();

                LanguageMergeConfig languageMergeConfig =
                    JsonConfig.parseFile<LanguageMergeConfig>(XConfigDefine.LANGUAGE_JSON_FILE);

                if (!Directory.Exists(languageMergeConfig.resultFilePath))
                {
                    Directory.CreateDirectory(languageMergeConfig.resultFilePath);
                }

                // Result directory and file name are joined with "/", e.g. "out" and "lang.xlsx"
                // give "out/lang.xlsx".
                string exportPath = languageMergeConfig.resultFilePath + "/" + languageMergeConfig.resultFile;

                XExcelConfigLoader.MergeLanguage(languageMergeConfig.srcFile, languageMergeConfig.dstFile, exportPath,
                    languageMergeConfig.selectLanguages, languageMergeConfig.fillMode, TraceLog.Log);
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reports a failed sheet to the log and console, then appends its workbook names to
        /// ../error.log relative to the working directory.
        /// </summary>
        public void HandleFailed(XExportInfo One, List<string> excelName)
        {
            TraceLog.Log(ELogType.ERROR, "转换配置文件ClassName :{0} 失败", One.ClassName);

            // Each name is followed by " # ", e.g. ["A.xlsx","B.xlsx"] gives "A.xlsx # B.xlsx # ".
            // A null list throws here.
            string n = "";
            foreach (var name in excelName)
            {
                n = n + name + " # ";
            }

            Console.WriteLine("******************** 转换配置文件 ExcelName:{0} 失败 ******************************  ", n);
            Console.WriteLine("******************** 转换配置文件 ClassName :{0} 失败 ******************************  ", One.ClassName);
            try
            {
                // FileMode.Append creates the file when it does not exist.
                FileStream fs = new FileStream("../error.log", FileMode.Append);

                byte[] buffer = Encoding.Default.GetBytes("\n error:::::" + n);

                fs.Write(buffer, 0, buffer.Length);
                fs.Flush();
                fs.Close();
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        internal void ExportWithThread()
        {
            // On Windows with change mode on, a run with no changes returns before anything is
            // exported, ExportMgr runs or ExportToolUtils.Save is called.
            if (OSUtils.IsWindows())
            {
                if (!ExportToolUtils.IsChange() && ExportToolUtils.IsUseChange())
                    return;
            }

            List<string> outeds = new List<string>();
            // 这里必须是从同一个表搞枚举，否则考虑枚举表的分离
            // 为了方便枚举，枚举表必须单独放一个excel
            bool canEnum = m_XmlCfg.BuildEnum();
            if (!canEnum)
            {
                throw new InvalidOperationException("枚举定义失败");
            }

            // In change mode only the changed sheets and the sheets that reference them get their
            // titles loaded. Otherwise every sheet does.
            if (OSUtils.IsWindows() && ExportToolUtils.IsUseChange())
            {
                // 首先要处理一下修改的文件，格式都没改的话，引用这可能发现不了
                foreach (var file in ExportToolUtils.changeFiles)
                {
                    // When no workbook list is registered for the name, TryGetValue leaves
                    // excelName null and that null is passed on.
                    m_XmlCfg.m_RepeatList.TryGetValue(file, out var excelName);
                    ExportTitleOne(file, excelName);
                }

                // 再处理引用的表，需要注意引用输出的不需要检查md5，
                // 改了引用表 格式一样，虽然引用表没有改变重生成，但是需要处理引用的表
                foreach (var refDec in ExportToolUtils.GetChangeRefDesc())
                {
                    m_XmlCfg.m_RepeatList.TryGetValue(refDec, out var excelName);
                    ExportTitleOne(refDec, excelName);
                }
            }
            else
            {
                // 首先要读取所有表头，必须要处理好，因为后续有引用
                foreach (XExportInfo One in m_XmlCfg.m_AllExcelFile.Values)
                {
                    m_XmlCfg.m_RepeatList.TryGetValue(One.ClassName, out var excelName);
                    ExportTitleOne(One.ClassName, excelName);
                }
            }

            // Runs after all titles are loaded, since references are only known once titles are
            // read.
            bool failed = XExportXmlCfg.ExistRefLoopCheck();
            if (failed)
            {
                throw new InvalidOperationException("配置表存在循环引用");
            }

            // Combined with &= over the sheets that were actually attempted. Skipped sheets do not
            // affect it.
            var allExported = true;

            // 其次加载数据，如果引用数据没有初始化，则引用为null
            foreach (XExportInfo One in m_XmlCfg.m_AllExcelFile.Values)
            {
                // md5检查，如果数据文件md5没有变化，则跳过转换
                if (!m_XmlCfg.IsFileMD5Changed(One))
                {
                    TraceLog.Trace("{0} md5 not change, skip export", One.ClassName);
                    m_skipNum++;
                    continue;
                }

                // Even with a changed MD5, a Windows run skips any class that
                // ExportToolUtils.IsChangeFile does not report. These skips are not counted in
                // m_skipNum.
                if (OSUtils.IsWindows())
                {
                    if (!ExportToolUtils.IsChangeFile(One.ClassName))
                        continue;
                }

                // Keeps a class from being exported twice in one run.
                if (outeds.Contains(One.ClassName))
                    continue;
                outeds.Add(One.ClassName);
                m_XmlCfg.m_RepeatList.TryGetValue(One.ClassName, out var excelName);
                bool ret = ExportOne(excelName);
                allExported &= ret;
                if (ret)
                {
                    m_exportNum++;
                    // The MD5 node is updated only on success, so a failed sheet still differs
                    // next run and is retried.
                    m_XmlCfg.UpdateMD5Node(One);
                }
                else
                    HandleFailed(One, excelName);
            }

            // Generated sources are written after the per-sheet exports. The binary step runs only
            // when IsBin is set, and Save receives whether every attempted export succeeded.
            ExportMgr();
            if (XExportXmlCfg.IsBin)
                new ExcelExport.ExportMgr().Handle();
            ExportToolUtils.Save(allExported);
        }


        /// <summary>
        /// For each share group present in m_GroupExcelFile (keyed by the flag's int value, Client
        /// 2 and Server 4), writes DescHelper.cs and EnumDescConst.cs. ItemId.cs and
        /// PayDiamondId.cs are written on Windows only when ItemDesc or PayDiamondDesc changed, and
        /// on other systems always.
        /// </summary>
        internal void ExportMgr()
        {
            if (ExportToolUtils.m_GroupExcelFile.TryGetValue((int)EConfigShareFlag.Client, out var clientHash))
            {
                XConfigData.WriteRegisterMgr(EConfigShareFlag.Client, XExportXmlCfg.CliSrcPath + "/DescHelper.cs",
                    clientHash);
                XConfigData.WriteEnumConst(EConfigShareFlag.Client, XExportXmlCfg.CliSrcPath + "/EnumDescConst.cs");
                if (OSUtils.IsWindows() && ExportToolUtils.IsChangeFile("ItemDesc"))
                    XConfigData.WriteItemIdKey(EConfigShareFlag.Client, XExportXmlCfg.CliSrcPath + "/ItemId.cs");
                if (OSUtils.IsWindows() && ExportToolUtils.IsChangeFile("PayDiamondDesc"))
                    XConfigData.WritePayDiamondKey(EConfigShareFlag.Client,
                        XExportXmlCfg.CliSrcPath + "/PayDiamondId.cs");
                if (!OSUtils.IsWindows())
                {
                    XConfigData.WriteItemIdKey(EConfigShareFlag.Client, XExportXmlCfg.CliSrcPath + "/ItemId.cs");
                    XConfigData.WritePayDiamondKey(EConfigShareFlag.Client,
                        XExportXmlCfg.CliSrcPath + "/PayDiamondId.cs");
                }
            }

            if (ExportToolUtils.m_GroupExcelFile.TryGetValue((int)EConfigShareFlag.Server, out var serverHash))
            {
                XConfigData.WriteRegisterMgr(EConfigShareFlag.Server, XExportXmlCfg.SvrSrcPath + "/DescHelper.cs",
                    serverHash);
                XConfigData.WriteEnumConst(EConfigShareFlag.Server, XExportXmlCfg.SvrSrcPath + "/EnumDescConst.cs");
                if (OSUtils.IsWindows() && ExportToolUtils.IsChangeFile("ItemDesc"))
                    XConfigData.WriteItemIdKey(EConfigShareFlag.Server, XExportXmlCfg.SvrSrcPath + "/ItemId.cs");
                if (OSUtils.IsWindows() && ExportToolUtils.IsChangeFile("PayDiamondDesc"))
                    XConfigData.WritePayDiamondKey(EConfigShareFlag.Server,
                        XExportXmlCfg.SvrSrcPath + "/PayDiamondId.cs");
                if (!OSUtils.IsWindows())
                {
                    XConfigData.WriteItemIdKey(EConfigShareFlag.Server, XExportXmlCfg.SvrSrcPath + "/ItemId.cs");
                    XConfigData.WritePayDiamondKey(EConfigShareFlag.Server,
                        XExportXmlCfg.SvrSrcPath + "/PayDiamondId.cs");
                }
            }
        }
        
        public void ExportEnum()
        {
        }

        /// <summary>
        /// Entry point of the background log thread.
        /// </summary>
        void WriteLog()
        {
            TraceLog.WriteLog();
        }
    }

    class XDefine
    {
        /// <summary>
        /// Uses the Windows file-dialog filter form "label|pattern".
        /// </summary>
        public static readonly string EXCEL_FILTER = "Excel文件(*.xlsx)|*.xlsx";
        public static readonly string OPEN_NEW_EXCEL = "==== 加载新的 Excel ====";
    }
}
