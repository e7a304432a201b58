/*
 * On construction, collects the .txt files directly inside
 * ExcelConfigExport.XExportXmlCfg.AllCfgPath into m_fileList. Subfolders are not searched.
 */
using System.IO;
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
        public void Hanlde()
        {
            foreach (string fileName in m_fileList)
            {

            }

        }
    }
}
