/*
 * Loads the first sheet of an Excel workbook and reads its fixed header rows (field name, share
 * type, data type, description) into a column map. It can then copy column values into this sheet
 * from another ExcelData, matching rows by a key column. Merge drives that flow: it asks the
 * source to build a key-to-row index with CreatIndexes, appends any missing column with CreateCol,
 * then finds each target row's key in the source through GetCell. Row count, column positions and
 * the next free column index are shared state: Init sets them and CreateCol advances them. Every
 * change stays in the in-memory workbook until Write saves it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace ExcelConfigExport
{
    public class ExcelData
    {
        private IWorkbook m_workbook = null;
        private ISheet m_worksheet = null;

        private FileStream m_fs;
        /// <summary>
        /// For each key column name, maps the text of each cell in that column to the first row
        /// index holding that text; CreatIndexes fills it lazily and GetCell reads it.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> m_indexs = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Column name to header info; names are unique, because Init throws on a repeated name and
        /// the Add in CreateCol throws as well.
        /// </summary>
        private Dictionary<string, XExcelColInfo> m_colInfoMap = new Dictionary<string, XExcelColInfo>();
        /// <summary>
        /// LastRowNum plus one, the row count including the header rows; CreatIndexes and Merge
        /// scan rows below this bound.
        /// </summary>
        private int m_nRowNum;
        /// <summary>
        /// Starts at the header row's LastCellNum; CreateCol uses it as the index of the next
        /// appended column, then increments it.
        /// </summary>
        private int m_nColNum;

        public ExcelData(string File)
        {
            // Only sheet 0 is read; any other sheets stay in the workbook untouched and are
            // written back by Write.
            m_workbook = OpenExcel(File);
            m_worksheet = m_workbook.GetSheetAt(0);
            Init(m_workbook, m_worksheet);
        }
        
        public void Log(ELogType t, string format, params object[] args)
        {
            XExcelConfigLoader.Log(t, format, args);
        }

        bool Init(IWorkbook workbook, ISheet worksheet)
        {
            // LastRowNum is zero-based, so a sheet whose last row has index 9 gives rowNum 10.
            int rowNum = worksheet.LastRowNum + 1;
            IRow headerRow = worksheet.GetRow((int)EConfigHeadType.CodeName); // 表头 名字
            if (headerRow == null)
            {
                Log(ELogType.DEBUG, "配置表单{0}为空", worksheet.SheetName);
                return false;
            }
            int colNum = headerRow.LastCellNum; // 字段名

            m_nRowNum = rowNum;
            m_nColNum = colNum;

            Log(ELogType.INFO, "--4>: 开始加载配置表单文件, 表单名:{0}, 总行数:{1} 总列数:{2}", worksheet.SheetName, rowNum, colNum);

            if (rowNum < 3 || colNum < 1)
            {
                Log(ELogType.ERROR, "数据表格式有误");
                return false;
            }

            IRow clientRow = worksheet.GetRow((int)EConfigHeadType.ShareType);//客户端服务端支持
            IRow typeRow = worksheet.GetRow((int)EConfigHeadType.DataType); //类型
            IRow desRow = worksheet.GetRow((int)EConfigHeadType.Desc); //列描述

            for (int i=0;i<=colNum;i++)
            {
                ICell cell = headerRow.GetCell(i);
                if (cell == null)
                    continue;
                if (string.IsNullOrWhiteSpace(cell.ToString()))
                    continue;

                // A column whose share-type cell is missing, or holds the literal text "skip", is
                // left out of the column map, so lookups by its name fail as if the column were
                // absent.
                ICell clientCell = clientRow.GetCell(i);
                var share = clientCell != null ? clientCell.ToString() : "skip";
                if (share == "skip")//客户端才要拿到的数据
                    continue;

                ICell typeCell = typeRow.GetCell(i);
                // The description row is optional, hence the null-conditional; a missing type or
                // description cell becomes an empty string.
                ICell desCell = desRow?.GetCell(i);
                XExcelColInfo info = new XExcelColInfo
                {
                    colName = cell.ToString(),
                    colIndex = i,
                    colShareType = share,
                    colType = typeCell != null ? typeCell.ToString() : "",
                    desc = desCell != null ? desCell.ToString() : "",
                };

                if(!m_colInfoMap.TryAdd(info.colName, info))
                {
                    Log(ELogType.ERROR, "ExcelData.Init repeat col name {0}", info.colName);
                    throw new Exception("ExcelData.Init repeat col name "+info.colName);
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the column by name, then the row through the index built for colkeyName. It
        /// returns null if the column is unknown, if CreatIndexes never ran for colkeyName, or if
        /// no row has colKey. Example: with an index on "id" where "1001" sits in row 5,
        /// GetCell("id", "1001", "name") returns row 5's cell in the "name" column.
        /// </summary>
        public ICell GetCell(string colkeyName, string colKey, string col)
        {
            int colIndex = GetColIndex(col);
            if (colIndex < 0)
            {
                return null;
            }

            if (m_indexs.TryGetValue(colkeyName, out Dictionary<string, int> map))
            {
                if (map.TryGetValue(colKey, out int rowIndex))
                {
                    return m_worksheet.GetRow(rowIndex).GetCell(colIndex);
                }
            }
            return null;
        }

        public int GetColIndex(string colName)
        {
            if (!m_colInfoMap.TryGetValue(colName, out XExcelColInfo info))
            {
                return -1;
            }
            return info.colIndex;
        }
        /// <summary>
        /// Scans every row from 0, header rows included, keyed by each cell's displayed text;
        /// TryAdd keeps the first row for a repeated value. A second call for the same column does
        /// nothing, and an unknown column builds no index, so later GetCell calls for it return
        /// null.
        /// </summary>
        public void CreatIndexes(string colkey)
        {
            if (m_indexs.ContainsKey(colkey))
            {
                return;
            }
            int colIndex = GetColIndex(colkey);
            if (colIndex < 0)
            {
                return;
            }
            Dictionary<string, int> map = new Dictionary<string, int>();
            for (int i = 0; i < m_nRowNum; i++)
            {
                ICell cell = m_worksheet.GetRow(i)?.GetCell(colIndex);
                if (cell == null)
                    continue;
                map.TryAdd(cell.ToString(), i);
                Log(ELogType.DEBUG, "CreatIndexes {0} {1}", colkey, cell.ToString());
            }
            m_indexs.Add(colkey, map);
        }
        public XExcelColInfo GetColInfo(string colName)
        {
            if (m_colInfoMap.TryGetValue(colName, out XExcelColInfo info))
            {
                return info;
            }
            return null;
        }

        /// <summary>
        /// Appends the column at m_nColNum and writes its name, share type, type and description
        /// into the four header rows, creating the description row if the sheet lacks one. It
        /// returns a new info holding the real column index and registers it in the column map.
        /// </summary>
        public XExcelColInfo CreateCol(XExcelColInfo info)
        {
            IRow headerRow = m_worksheet.GetRow((int)EConfigHeadType.CodeName); //名字
            IRow clientRow = m_worksheet.GetRow((int)EConfigHeadType.ShareType); //客户端服务端支持
            IRow typeRow = m_worksheet.GetRow((int)EConfigHeadType.DataType); //类型
            IRow desRow = m_worksheet.GetRow((int)EConfigHeadType.Desc) ?? m_worksheet.CreateRow((int)EConfigHeadType.Desc); //列描述
            var cell = headerRow.CreateCell(m_nColNum++);
            cell.SetCellValue(info.colName);
            var shareCell = clientRow.CreateCell(cell.ColumnIndex);
            shareCell.SetCellValue(info.colShareType);
            var typeCell = typeRow.CreateCell(cell.ColumnIndex);
            typeCell.SetCellValue(info.colType);
            var descCell = desRow.CreateCell(cell.ColumnIndex);
            descCell.SetCellValue(info.desc);
            XExcelColInfo cc = new XExcelColInfo
            {
                colName = info.colName,
                colIndex = cell.ColumnIndex,
                colType = info.colType,
                colShareType = info.colShareType,
                desc = info.desc
            };
            m_colInfoMap.Add(cc.colName, cc);
            return cc;
        }
        
        public void Merge(ExcelData otherData, string colkey, string[] cols, int fillMode)
        {
            // The source index must exist before the loop, or otherData.GetCell below finds no
            // rows; colIndex is the key column of this sheet, not of the source.
            otherData.CreatIndexes(colkey);
            int colIndex = GetColIndex(colkey);
            if (colIndex < 0)
            {
                return;
            }

            foreach (string col in cols)
            {
                Log(ELogType.INFO, "开始合并列：{0}", col);
                XExcelColInfo other = otherData.GetColInfo(col);
                if (other == null)
                {
                    Log(ELogType.ERROR, "不存在该列：{0}", col);
                    continue;
                }

                XExcelColInfo self = GetColInfo(col);
                if (self == null)
                {
                    self = CreateCol(other);
                }
                

                // Data rows start after the header rows, at EConfigHeadType.Count; a row with no
                // cell in the key column is skipped.
                for (var i = (int)EConfigHeadType.Count; i < m_nRowNum; i++)
                {
                    IRow row = m_worksheet.GetRow(i);
                    if (row?.GetCell(colIndex) == null)
                        continue;
                    string key = row.GetCell(colIndex).ToString();
                    ICell cell = row.GetCell(self.colIndex);

                    // In OnlyBlank mode, a target cell that already has text is kept, while a cell
                    // holding only spaces counts as blank and is overwritten.
                    if (fillMode == (int)ExcelMergeFillMode.OnlyBlank && cell != null && !string.IsNullOrEmpty(cell.ToString()) && !string.IsNullOrWhiteSpace(cell.ToString()))
                    {
                        //如果是水号的方式，则原表中有内容，就不需要填充水号内容了
                        continue;
                    }

                    // The target cell is created before the source lookup, so a row whose key is
                    // missing in the source still ends up with an empty cell.
                    if (cell == null)
                    {
                        cell = row.CreateCell(self.colIndex);
                    }

                    ICell otherCell = otherData.GetCell(colkey, key, col);
                    if( cell != null && otherCell != null)
                    {
                        bool isWarn = false;
                        // A formula is copied as its cached result, not as a formula. Numeric and
                        // string values copy directly; any other type, such as boolean, error or
                        // blank, is written as its displayed text, typed as string, and logged as
                        // a WARN.
                        CellType otherType = otherCell.CellType == CellType.Formula ? otherCell.CachedFormulaResultType : otherCell.CellType;
                        cell.SetCellType(otherType);
                        if (otherType == CellType.Numeric)
                        {
                            cell.SetCellValue(otherCell.NumericCellValue);
                        }
                        else if (otherType == CellType.String)
                        {
                            cell.SetCellValue(otherCell.StringCellValue);
                        }
                        else
                        {
                            isWarn = true;
                            cell.SetCellValue(otherCell.ToString());
                            cell.SetCellType(CellType.String);
                        }

                        if (isWarn)
                        {
                            Log(ELogType.WARN, "合并 WARN {0}-{1} 强制string", col, key);
                        }
                        else
                        {
                            Log(ELogType.INFO, "合并  {0}-{1}", col, key);
                        }
                    }
                }
            }
        }

        IWorkbook OpenExcel(string sFileName)
        {
            IWorkbook wb = null;
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            m_fs = File.Open(sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // ".xlsx" is tested before ".xls" because ".xls" is a substring of ".xlsx"; IndexOf >
            // 0 requires some name before the extension, and any other name leaves wb null.
            if (sFileName.IndexOf(".xlsx") > 0) // 2007版本
                wb = new XSSFWorkbook(m_fs);
            else if (sFileName.IndexOf(".xls") > 0) // 2003版本
                wb = new HSSFWorkbook(m_fs);
            m_fs.Close();

            if (wb == null)
            {
                Log(ELogType.ERROR, "ExcelData.OpenExcel 载入文件失败, 文件名:{0}", sFileName);
                return null;
            }
            return wb;
        }

        public void Write(string file)
        {
            if (m_workbook != null)
            {
                // FileMode.Create overwrites an existing file; the whole workbook is written,
                // including appended columns and merged cells.
                FileStream localFS = File.Open(file, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                m_workbook.Write(localFS);
                localFS.Close();
            }
        }
        
    }
}
