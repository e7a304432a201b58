/*
 * Opens each listed workbook, picks the NPOI reader from the file extension, and walks its sheets,
 * skipping unnamed sheets and sheets whose names start with an underscore. LoadExcel feeds every
 * remaining sheet of every file into one XExcelConfig and returns it, or null on any failure.
 * LoadExcelTitle parses only the sheet headers and then builds a worksheet per sheet.
 * MergeLanguage hands the work to ExcelData. Each entry point replaces the shared static LogEvent
 * with its caller's handler, so log output goes to whoever called last.
 */
using System;

namespace ExcelConfigExport
{

public static class XExcelConfigLoader
{
    private static NPOI.SS.UserModel.IWorkbook m_workbook;

    /// <summary>
    /// Static and shared by all callers; the entry methods assign it with =, which drops any
    /// earlier subscribers.
    /// </summary>
    public static event LogEventHandler LogEvent;
    public static void Log(ELogType t, string format, params object[] args)
    {
        // With no subscriber, logging does nothing.
        if(LogEvent != null) 
        {
            LogEvent(t,format,args);
        }
    }
    /// <param name="className">类名</param>
    /// <param name="ListFileName">文件列表</param>
    public static XExcelConfig LoadExcel(string className,System.Collections.Generic.List<string> ListFileName, LogEventHandler handler)
    {
        LogEvent = handler;
        NPOI.SS.UserModel.IWorkbook workbook = null;
        // An empty list returns null before any file is opened; a null list throws here, outside
        // the try.
        if(ListFileName.Count == 0)
            return null;
        // AddOneWorkSheet advances row and col by ref, so the catch block can report the cell
        // where parsing stopped.
        int row = 0;
        int col = 0;
        string sheetname = "";
        try
        {
            XExcelConfig ret = null;

            // One dictionary is passed to every sheet of every file, so whatever AddOneWorkSheet
            // records in it carries across files.
            System.Collections.Generic.Dictionary<string, int> type = new System.Collections.Generic.Dictionary<string, int>();
            foreach (string one in ListFileName)
            {
                string filepath = XExportXmlCfg.GetRelativePath(one);
                Log(ELogType.DEBUG,"载入文件, 文件名:{0}",filepath);
                if (workbook != null)
                    workbook.Close();
                workbook = null;
                var stream = System.IO.File.Open(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                // ".xlsx" is tested first because ".xls" is a substring of it: "a.xlsx" would
                // match both tests. Because the test is > 0, an extension at index 0 does not
                // count.
                if (filepath.IndexOf(".xlsx") > 0)
                    workbook =new NPOI.XSSF.UserModel.XSSFWorkbook(stream); //XSSFWorkbook 适用XLSX格式，HSSFWorkbook 适用XLS格式
                else if(filepath.IndexOf(".xls") > 0)
                    workbook =new NPOI.HSSF.UserModel.HSSFWorkbook(stream); //XSSFWorkbook 适用XLSX格式，HSSFWorkbook 适用XLS格式
                stream.Close();

                if (null == workbook)
                {
                    Log(ELogType.ERROR,"XExcelConfigLoader.LoadExcel1 载入文件失败, 文件名:{0}",filepath);
                    return null;
                }

                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    NPOI.SS.UserModel.ISheet sheet = workbook.GetSheetAt(i);
                    if (string.IsNullOrEmpty(sheet.SheetName))
                        continue;
                    if (sheet.SheetName[0] == '_') //sheetname不能Replace掉下滑线, 因为sheet里会以名称生成P__XX的数据类型
                        continue;
                    sheetname = sheet.SheetName;
                    // The result is created lazily, so if every sheet in every file is skipped,
                    // the method returns null.
                    if (ret == null)
                    {
                        ret = new XExcelConfig();
                    }
                    // Passes true as the last argument, where LoadExcelTitle passes false. On
                    // failure, all file names are joined with " & ", e.g. "a.xlsx & b.xls", and
                    // null is returned, which discards the sheets already loaded.
                    if(!ret.AddOneWorkSheet(className,workbook,sheet, type, ref row, ref col, true)){
                        string filetxt = "";
                        foreach(string s in ListFileName)
                        {
                            if(filetxt == "")
                                filetxt = s;
                            else
                                filetxt = filetxt + " & "  +  s;
                        }
                        Log(ELogType.ERROR,"XExcelConfigLoader.LoadExcel2 载入文件失败, 文件名:{0}",filetxt);
                        return null;
                    }
                }
            }

            return ret;

        }
        catch (Exception ex)
        {
            // Always names the first file in the list; sheetname, row and col hold the last values
            // set before the exception.
            Log(ELogType.ERROR,"载入文件失败, 文件名:{0} sheetName {1} row {2} col {3}, Message: {4}",ListFileName[0],sheetname,row,col,ex.Message);
            Log(ELogType.ERROR,"source {0} stacktrace {1}",ex.Source,ex.StackTrace);
            workbook = null;
        }
        finally
        {
            // Runs on success, on early return and after the catch.
            if (workbook != null)
                workbook.Close();
            workbook = null;
        }
        return null;
    }


    public static void LoadExcelTitle(string clazz,System.Collections.Generic.List<string> ListFileName, LogEventHandler handler)
    {
        LogEvent = handler;
        NPOI.SS.UserModel.IWorkbook workbook = null;
        if(ListFileName.Count == 0)
            return;
        int row = 0;
        int col = 0;
        string sheetname = "";
        try
        {
            XExcelConfig ret = null;

            foreach (string one in ListFileName)
            {
                string filepath = XExportXmlCfg.GetRelativePath(one);
                Log(ELogType.DEBUG,"载入文件, 文件名:{0}", filepath);
                if (workbook != null)
                    workbook.Close();
                workbook = null;
                var stream = System.IO.File.Open(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                if (filepath.IndexOf(".xlsx") > 0)
                    workbook =new NPOI.XSSF.UserModel.XSSFWorkbook(stream); //XSSFWorkbook 适用XLSX格式，HSSFWorkbook 适用XLS格式
                else if(filepath.IndexOf(".xls") > 0)
                    workbook =new NPOI.HSSF.UserModel.HSSFWorkbook(stream); //XSSFWorkbook 适用XLSX格式，HSSFWorkbook 适用XLS格式
                stream.Close();

                if (null == workbook)
                {
                    Log(ELogType.ERROR,"XExcelConfigLoader.LoadExcelTitle 载入文件失败, 文件名:{0}",filepath);
                    return;
                }

                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    NPOI.SS.UserModel.ISheet sheet = workbook.GetSheetAt(i);
                    if (string.IsNullOrEmpty(sheet.SheetName))
                        continue;
                    if (sheet.SheetName[0] == '_') //sheetname不能Replace掉下滑线, 因为sheet里会以名称生成P__XX的数据类型
                        continue;
                    sheetname = sheet.SheetName;
                    if (ret == null)
                    {
                        ret = new XExcelConfig();
                    }
                    // Each sheet gets a fresh dictionary here, unlike LoadExcel, and the success
                    // result is ignored. BuildWorksheet is then called on the same sheet.
                    ret.AddOneWorkSheet(clazz,workbook,sheet,new System.Collections.Generic.Dictionary<string, int>(),ref row, ref col,false);//此处解析title
                    XExcelConfig.BuildWorksheet(clazz,sheet);
                }
            }
        }
        catch (Exception ex)
        {
            Log(ELogType.ERROR,"载入文件失败, 文件名:{0} sheetName {1} row {2} col {3}, Message: {4}",ListFileName[0],sheetname,row,col,ex.Message);
            Log(ELogType.ERROR,"source {0} stacktrace {1}",ex.Source,ex.StackTrace);
            workbook = null;
            // Unlike LoadExcel, this logs and then rethrows, so the caller sees the failure. The
            // finally block runs before the exception leaves.
            throw ex;
        }
        finally
        {
            if (workbook != null)
                workbook.Close();
            workbook = null;
        }
    }

    /// <summary>
    /// If m_workbook is already null, this only clears the field.
    /// </summary>
    public static void Close()
    {
        if (m_workbook != null)
            m_workbook.Close();
        m_workbook = null;
    }

    /// <summary>
    /// Reads both workbooks and merges the listed language columns from src into dst, matching rows
    /// on the "keyword" column. The result is written to resultFile. Exceptions are logged and not
    /// rethrown.
    /// </summary>
    public static void MergeLanguage(string srcFile,string dstFile,string resultFile,string[] languages,int fillMode, LogEventHandler handler)
    {
        LogEvent = handler;
        try
        {
            ExcelData src = new ExcelData(srcFile);
            ExcelData dst = new ExcelData(dstFile);
            dst.Merge(src,"keyword",languages,fillMode);
            dst.Write(resultFile);
        }
        catch (Exception ex)
        {
            Log(ELogType.ERROR,"Message: {0} source {1} stacktrace {2}",ex.Message,ex.Source,ex.StackTrace);
            m_workbook = null;
        }
    }
}

}
