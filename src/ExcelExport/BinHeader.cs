/*
 * Holds a content length, a line count, and per-column title and type arrays.
 */
using ExcelExport;
using ExcelConfigExport;

namespace ExcelExport
{
	public struct BinHeader
	{
		public int ContentLength;
		public int LineCount;
		public string[] Titles;
		public string[] Types;
	}
	
}
