/*
 * On construction, collects the .txt files directly inside
 * ExcelConfigExport.XExportXmlCfg.AllCfgPath into m_fileList. Subfolders are not searched.
 * Handle writes T.bin beside each T.txt, the rows' internal ids first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelConfigExport;
using Welritra;

namespace ExcelExport
{
    internal class ExportMgr
    {
        public string[] m_fileList;
        public string m_dataPath= ExcelConfigExport.XExportXmlCfg.AllCfgPath;//目标配置文件路径
        public ExportMgr()
        {
            m_fileList = Directory.GetFiles(m_dataPath, "*.txt");
            //找到所有路径文件
        }
        public void Handle()
        {
            foreach (string fileName in m_fileList)
            {
                string[] lines = File.ReadAllLines(fileName);
                string tableName = Path.GetFileNameWithoutExtension(fileName);
                string[] bodys = lines.Skip(2).Where(line => line.Length > 0).ToArray();
                List<string> ids = bodys.Select(line => line.Split('\t')[0]).ToList();
                List<int> internalIds = string.IsNullOrEmpty(XExportXmlCfg.InternalURL)
                    ? ExportToolUtils.GetInternalId(tableName, ids)
                    : HttpUtils.GetInternalId(tableName, ids);
                string[] titles = new[] { "InternalId" }.Concat(lines[0].Split('\t')).ToArray();
                string[] types = new[] { "int" }.Concat(lines[1].Split('\t')).ToArray();
                new XExportToBin(Path.ChangeExtension(fileName, ".bin"), titles, types, bodys, internalIds).ExportTxtToBin();
            }

        }
    }
}
