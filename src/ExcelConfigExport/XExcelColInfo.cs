/*
 * Holds one spreadsheet column's name, index, type, share type and description.
 */
namespace ExcelConfigExport
{
    public class XExcelColInfo
    {
        public string colName;
        public int colIndex;
        public string colType;
        public string colShareType;
        public string desc;
    }
}
