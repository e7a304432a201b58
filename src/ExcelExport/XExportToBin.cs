/*
 * Serialises a table of text rows into a compact little-endian binary file and provides helpers to
 * read such rows back. XExportToBin takes titles, column types, row text and per-row ids, opens
 * the output file at once and precomputes the fixed width of one row from the types;
 * ExportTxtToBin then writes the header and the content, in that order, and closes the stream. The
 * file holds the length-prefixed title line, the length-prefixed type line, the row width, the row
 * count, every fixed-width row, and finally one shared byte block with all variable-length values.
 * Numeric cells are stored inline, while string, array and list cells store a byte length and an
 * offset into that trailing block. Parse supplies the byte conversions in both directions, and its
 * ParseByteLine decodes one row against the type names and the trailing block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ExcelExport
{
/// <summary>
/// Byte conversion helpers shared by the writer and the reader; every multi-byte number here is
/// laid out little-endian, lowest byte first.
/// </summary>
static class Parse
{
    // Extention method
    public static byte[] IntToBinaryBits(this int integer, int resultSize = 32)
    {
        // resultSize is not used; the result is always 4 bytes, lowest byte first, so 258 gives
        // {2, 1, 0, 0} and -1 gives {0xFF, 0xFF, 0xFF, 0xFF}.
        byte[] by = new byte[4];
        by[3] = (byte)((integer >> 24) & 0xFF);
        by[2] = (byte)((integer >> 16) & 0xFF);
        by[1] = (byte)((integer >> 8) & 0xFF);
        by[0] = (byte)(integer & 0xFF);
        return by;
    }

    // Extention method
    public static byte[] LongToBinaryBits(this long integer, int resultSize = 64)
    {
        // Same layout as IntToBinaryBits but 8 bytes, so 1L gives {1, 0, 0, 0, 0, 0, 0, 0};
        // resultSize is not used either.
        byte[] by = new byte[8];

        by[7] = (byte)((integer >> 56) & 0xFF);
        by[6] = (byte)((integer >> 48) & 0xFF);
        by[5] = (byte)((integer >> 40) & 0xFF);
        by[4] = (byte)((integer >> 32) & 0xFF);

        by[3] = (byte)((integer >> 24) & 0xFF);
        by[2] = (byte)((integer >> 16) & 0xFF);
        by[1] = (byte)((integer >> 8) & 0xFF);
        by[0] = (byte)(integer & 0xFF);
        return by;
    }
    public static byte[] UIntArrayToByteArray(uint[] intArray)
    {
        // Null and empty input both give an empty array; otherwise element i fills bytes i*4 to
        // i*4+3, lowest byte first.
        if (intArray == null || intArray.Length == 0)
            return Array.Empty<byte>();

        int size = intArray.Length * 4;
        byte[] by = new byte[size];
        for (int i = 0; i < intArray.Length; i++)
        {
            uint value = intArray[i];
            by[i * 4 + 3] = (byte)((value >> 24) & 0xFF);
            by[i * 4 + 2] = (byte)((value >> 16) & 0xFF);
            by[i * 4 + 1] = (byte)((value >> 8) & 0xFF);
            by[i * 4 + 0] = (byte)(value & 0xFF);
        }
        return by;
    }
    public static byte[] IntArrayToByteArray(int[] intArray)
    {
        if (intArray == null || intArray.Length == 0)
            return Array.Empty<byte>();

        int size = intArray.Length * 4;
        byte[] by = new byte[size];
        for (int i = 0; i < intArray.Length; i++)
        {
            // Widening to long does not change the four low bytes taken, so negative values keep
            // their two's complement form: -2 becomes {0xFE, 0xFF, 0xFF, 0xFF}.
            long value = intArray[i];
            by[i * 4 + 3] = (byte)((value >> 24) & 0xFF);
            by[i * 4 + 2] = (byte)((value >> 16) & 0xFF);
            by[i * 4 + 1] = (byte)((value >> 8) & 0xFF);
            by[i * 4 + 0] = (byte)(value & 0xFF);
        }
        return by;
    }

    public static byte[] LongArrayToByteArray(long[] longArray)
    {
        if (longArray == null || longArray.Length == 0)
            return Array.Empty<byte>();

        // Each element takes 8 bytes at i*8, so {1, 2} gives 16 bytes with 1 at index 0 and 2 at
        // index 8.
        int size = longArray.Length * 8;
        byte[] by = new byte[size];
        for (int i = 0; i < longArray.Length; i++)
        {
            long value = longArray[i];
            by[i * 8 + 7] = (byte)((value >> 56) & 0xFF);
            by[i * 8 + 6] = (byte)((value >> 48) & 0xFF);
            by[i * 8 + 5] = (byte)((value >> 40) & 0xFF);
            by[i * 8 + 4] = (byte)((value >> 32) & 0xFF);
            by[i * 8 + 3] = (byte)((value >> 24) & 0xFF);
            by[i * 8 + 2] = (byte)((value >> 16) & 0xFF);
            by[i * 8 + 1] = (byte)((value >> 8) & 0xFF);
            by[i * 8 + 0] = (byte)(value & 0xFF);
        }
        return by;
    }

    public static Int64 FromBinaryToLong(this byte[] binaryBits, int offset = 0)
    {
        // Inverse of LongToBinaryBits: reads 8 bytes from offset, lowest first, and needs offset +
        // 8 to be within the array or indexing throws.
        return ((Int64)binaryBits[offset]) 
                | (((Int64)binaryBits[offset + 1] & 0xff) << 8) 
                | (((Int64)binaryBits[offset + 2] & 0xff) << 16) 
                | (((Int64)binaryBits[offset + 3] & 0xff) << 24) 
                | (((Int64)binaryBits[offset + 4] & 0xff) << 32) 
                | (((Int64)binaryBits[offset + 5] & 0xff) << 40) 
                | (((Int64)binaryBits[offset + 6] & 0xff) << 48) 
                | (((Int64)binaryBits[offset + 7] & 0xff) << 56);
    }

    public static Int32 FromBinaryToInt(this byte[] binaryBits, int offset = 0)
    {
        // Inverse of IntToBinaryBits; shifting the fourth byte by 24 lands it in the sign bit, so
        // {0xFF, 0xFF, 0xFF, 0xFF} reads back as -1.
        return binaryBits[offset] | (binaryBits[offset + 1] & 0xff) << 8 | (binaryBits[offset + 2] & 0xff) << 16 | (binaryBits[offset + 3] & 0xff) << 24;
    }

    public static byte[] ListIntToByte(List<int> intList)
    {
        byte[] byt = new byte[] { };
        return byt;
    }
    public static byte[] ListStrToByte(List<string> intList)
    {
        byte[] byt = new byte[] { };
        return byt;
    }
    public static byte[] Struct2Byte(BinHeader myHeader)
    {
        // Copies the header through a temporary unmanaged buffer of the marshalled size, so the
        // bytes follow BinHeader's marshalling layout, not its managed layout.
        int size = Marshal.SizeOf(myHeader);
        byte[] arr = new byte[size];
        IntPtr structPtr = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(myHeader, structPtr, false);
        Marshal.Copy(structPtr, arr, 0, size);
        Marshal.FreeHGlobal(structPtr);
        return arr;
    }
    public static BinHeader Byte2Struct(byte[] arr, int length)
    {
        // PtrToStructure reads as many bytes as BinHeader's marshalled size from the buffer, so
        // length has to be at least that size for the copy to hold the whole header.
        IntPtr buffer = Marshal.AllocHGlobal(length);
        Marshal.Copy(arr, 0, buffer, length);
        BinHeader header = (BinHeader)Marshal.PtrToStructure(buffer, typeof(BinHeader));
        Marshal.FreeHGlobal(buffer);
        return header;
    }
    public static byte[] ParseString(string str)
    {
        // Null is encoded the same as an empty string, giving zero bytes, so a null cell still
        // writes a zero length.
        if (str == null) str = "";
        return Encoding.UTF8.GetBytes(str);
    }
    public static string UnParseString(byte[] data)
    {
        // Removes zero bytes from the end only and stops at the first nonzero one, so {0x61, 0x62,
        // 0, 0} decodes to "ab", zeros in the middle are kept and an all-zero input gives "".
        List<byte> list = data.ToList();
        for (int i = data.Length - 1; i >= 0; i--)
        {
            if (data[i] == 0)
            {
                list.RemoveAt(i);
            }
            else
            {
                break;
            }
        }
        data = list.ToArray();
        return Encoding.UTF8.GetString(data);
    }
    /// <summary>
    /// Decodes one fixed-width row back into strings, walking the types in order and advancing a
    /// byte cursor by the same widths GetLineLength assigns. With the type row written by
    /// WriteHeaderLine, json, array, FName, bracketed and enum-list columns arrive as "string", so
    /// they are read as the length and offset pair the writer laid down.
    /// </summary>
    public static string[] ParseByteLine(byte[] line, string[] Titles, string[] Types, byte[] stringBlock)
    {
        string[] res = new string[Titles.Length];
        // skipOffset is the byte cursor inside the row and colIndex the output slot; both advance
        // only when a type is matched.
        int skipOffset = 0;
        int colIndex = 0;
        foreach (string type in Types)
        {
            switch (type)
            {
                case "int":
                case "int_key":
                case "uint":
                case "uint_key":
                case "int_group":
                    {
                        // Integer-like types read 4 bytes at the cursor; uint values come back
                        // through the signed reader, so 0xFFFFFFFF shows as -1.
                        res[colIndex] = Convert.ToString(line.Skip(skipOffset).Take(4).ToArray().FromBinaryToInt(0));
                        skipOffset += 4;
                        colIndex += 1;
                    }
                    break;
                case "long":
                    {
                        res[colIndex] = Convert.ToString(line.Skip(skipOffset).Take(8).ToArray().FromBinaryToLong(0));
                        skipOffset += 8;
                        colIndex += 1;
                    }
                    break;
                case "string":
                    {
                        // String-like cells hold a byte length then a position in stringBlock,
                        // both relative to the start of that block; a pair (3, 2) decodes bytes 2
                        // to 4 of the block.
                        int sLen = line.Skip(skipOffset).Take(4).ToArray().FromBinaryToInt(0);
                        int sPos = line.Skip(skipOffset + 4).Take(4).ToArray().FromBinaryToInt(0);

                        res[colIndex] = UnParseString(stringBlock.Skip(sPos).Take(sLen).ToArray());
                        skipOffset += 4;
                        skipOffset += 4;
                        colIndex += 1;
                    }
                    break;
                case "FName":
                    {
                        int sLen = line.Skip(skipOffset).Take(4).ToArray().FromBinaryToInt(0);
                        int sPos = line.Skip(skipOffset + 4).Take(4).ToArray().FromBinaryToInt(0);

                        res[colIndex] = UnParseString(stringBlock.Skip(sPos).Take(sLen).ToArray());
                        skipOffset += 4;
                        skipOffset += 4;
                        colIndex += 1;
                    }
                    break;
                case "string_lan":
                    {
                        int sLen = line.Skip(skipOffset).Take(4).ToArray().FromBinaryToInt(0);
                        int sPos = line.Skip(skipOffset + 4).Take(4).ToArray().FromBinaryToInt(0);

                        res[colIndex] = UnParseString(stringBlock.Skip(sPos).Take(sLen).ToArray());
                        skipOffset += 4;
                        skipOffset += 4;
                        colIndex += 1;
                    }
                    break;
                case "string_key":
                    {
                        int sLen = line.Skip(skipOffset).Take(4).ToArray().FromBinaryToInt(0);
                        int sPos = line.Skip(skipOffset + 4).Take(4).ToArray().FromBinaryToInt(0);

                        res[colIndex] = UnParseString(stringBlock.Skip(sPos).Take(sLen).ToArray());
                        skipOffset += 4;
                        skipOffset += 4;
                        colIndex += 1;
                    }
                    break;
                // An unmatched type consumes no bytes and leaves colIndex unchanged, so the next
                // decoded value fills the same slot.
                default:
                    break;
            }
        }
        return res;
    }
}

class TypeMgr
{
    public TypeMgr()
    {
    }

}

/// <summary>
/// Writes one table to one binary file: the constructor prepares rows and opens the file, and
/// ExportTxtToBin writes header then content and closes it.
/// </summary>
class XExportToBin
{
    public string[] m_content;
    public string[] m_titles;
    public string[] m_types;
    public ArrayList m_body;
    public int m_lineLength;
    public Dictionary<int, string> m_primitiveTypes;
    public string m_destFullPath;
    /// <summary>
    /// Written as UTF-8 between the items of each header line, never before the first one.
    /// </summary>
    string m_splitFlag = "*$*";
    BinHeader m_header;
    FileStream m_fstream;
    /// <summary>
    /// Shared block of all variable-length cell bytes; each such cell stores its length and the
    /// block's size at the moment it was appended, and the block is written after the last row.
    /// </summary>
    List<byte> m_contentStringList = new List<byte>();

    /// <summary>
    /// Opens the output at once and keeps the stream open until ExportTxtToBin closes it;
    /// internalIds needs at least as many entries as bodys.
    /// </summary>
    public XExportToBin(string outPath, string[] titles, string[] types, string[] bodys, List<int> internalIds)
    {
        {
            m_destFullPath = outPath;
            m_titles = titles;
            m_types = types;
            // 构造body
            m_body = new ArrayList();
            for (int i = 0; i < bodys.Length; i++)
            {
                // Each row is prefixed with its internal id and a tab before splitting; the i-th
                // token is later encoded with the i-th type.
                string[] tokens = (internalIds[i].ToString() + '\t' + bodys[i]).Split(ExcelConfigExport.XConfigDefine.SPLIT_STRING, StringSplitOptions.None);
                m_body.Add(tokens);
            }
            m_body.TrimToSize();
            // Any existing file is deleted first, so the stream opened next starts empty and every
            // write lands at the end.
            if (File.Exists(m_destFullPath))
            { File.Delete(m_destFullPath); }
            m_fstream = File.OpenWrite(m_destFullPath);
            // Depends on m_types being set just above.
            m_lineLength = GetLineLength();
        }
    }
    public void Log(ExcelConfigExport.ELogType t, string format, params object[] args)
    {
        ExcelConfigExport.XExcelConfigLoader.Log(t, format, args);
    }
    /// <summary>
    /// Writes one header line as a 4-byte byte length followed by the UTF-8 items joined with the
    /// separator. For the type line, names are rewritten to the layout they are stored in, which is
    /// what ParseByteLine switches on.
    /// </summary>
    public void WriteHeaderLine(string[] headerLine, bool isType = false)
    {
        List<byte> list = new List<byte>();
        byte[] SplitFlag = Parse.ParseString(m_splitFlag);
        for (int i = 0; i < headerLine.Length; i++)
        {
            string item = headerLine[i];
            if (i > 0)
            {
                list.AddRange(SplitFlag);
            }

            if (isType == true)
            {
                string enumKey;
                // An enum key differing from the item becomes "int[]" and is then turned into
                // "string" by the bracket rule below; an enum key equal to the item becomes "int".
                // For example "int[]" is written as "string", while a plain enum stays a 4-byte
                // "int".
                if (ExcelConfigExport.XExportXmlCfg.IsEnumKey(item, out enumKey))
                {
                    if (!enumKey.Equals(item))
                    {
                        item = "int[]";
                    } else
                    {
                        item = "int";
                    }
                }
            }
            // Every bracketed type is stored as a length and offset pair, so the type line records
            // it as "string".
            if (isType && item.Contains("["))
            {
                item = "string";
            }
            if (isType && (item.Equals("FName") || item.Equals("json") || item.Equals("array")))
                item = "string";
            list.AddRange(Parse.ParseString(item));
        }
        var headerbyte = list.ToArray();
        try
        {
            // Each write first seeks to the end, so output always appends in call order whatever
            // the stream position was.
            m_fstream.Position = m_fstream.Length;


            //先写入表头的大小
            var bytes = Parse.IntToBinaryBits(headerbyte.Length, 32);
            // The prefix is the byte count of the joined line, not the item count.
            m_fstream.Write(bytes, 0, bytes.Length);
        } catch
        {
            Log(ExcelConfigExport.ELogType.ERROR, "文件头长度写入文件错误！error:{0}", m_destFullPath);
            throw;
        }

        try
        {
            //写入表头信息
            m_fstream.Position = m_fstream.Length;
            m_fstream.Write(headerbyte, 0, headerbyte.Length);
        }
        catch
        {
            Log(ExcelConfigExport.ELogType.ERROR, "文件头长度写入文件错误！error:{0}", m_destFullPath);
            throw;
        }

    }

    /// <summary>
    /// Fixes the header order: title line, type line, row width in bytes, then row count, each
    /// count as 4 bytes little-endian. A reader needs this order to find the first row and, after
    /// rowCount times the row width, the start of the shared block.
    /// </summary>
    public void WriteHeader()
    {
        WriteHeaderLine(this.m_titles, false);
        WriteHeaderLine(this.m_types, true);

        // 写入行大小
        try
        {
            //写入每一行的大小
            m_fstream.Position = m_fstream.Length;
            var lineBytes = Parse.IntToBinaryBits(m_lineLength, 32);
            m_fstream.Write(lineBytes, 0, lineBytes.Length);
        }
        catch
        {
            Log(ExcelConfigExport.ELogType.ERROR, "内容行长度写入文件错误！error:{0}", m_destFullPath);
            throw;
        }
        // 写入总行数大小
        try
        {
            m_fstream.Position = m_fstream.Length;
            // m_body.Count is the number of rows written by WriteContent, one per entry.
            var bytes = Parse.IntToBinaryBits(m_body.Count, 32);
            m_fstream.Write(bytes, 0, bytes.Length);
        }
        catch
        {
            Log(ExcelConfigExport.ELogType.ERROR, "内容行数写入文件错误！error:{0}", m_destFullPath);
            throw;
        }
    }

    /// <summary>
    /// Sums the bytes each column takes in a row: 4 for 32-bit integer types, 8 for long, and 8 for
    /// every variable-length type because it stores a 4-byte length and a 4-byte offset. Types not
    /// listed add nothing unless they are enum keys; types {int_key, string, long} give 4 + 8 + 8 =
    /// 20.
    /// </summary>
    public int GetLineLength()
    {
        int length = 0;
        int colIndex = 0;
        foreach (string type in m_types)
        {
            int size = 0;
            switch (type)
            {
                case "int":
                case "int_key":
                case "uint":
                case "uint_key":
                case "int_group":
                    {
                        size = 4;
                    }
                    break;
                case "long":
                    {
                        size = 8;
                    }
                    break;
                // Arrays are not inline; their 8 bytes are the length and offset pair into the
                // shared block.
                case "int[]":
                case "uint[]":
                case "string[]":
                case "long[]":
                    {
                        size = 8;
                    }
                    break;
                case "string":
                    {
                        size = 8;
                    }
                    break;
                case "json":
                    {
                        // json 存储的是字符串
                        size = 8;
                    }
                    break;
                case "array":
                    {
                        // array 存储的是字符串
                        size = 8;
                    }
                    break;
                case "FName":
                    {
                        size = 8;
                    }
                    break;
                case "string_lan":
                    {
                        size = 8;
                    }
                    break;
                case "string_key":
                    {
                        size = 8;
                    }
                    break;
                default:
                    break;
            }
            // The enum check runs after the switch and overrides its size: a differing key means
            // an enum list stored as a pair (8), an equal key a single int (4).
            string enumKey;

            // 其他定义的枚举类型
            if (ExcelConfigExport.XExportXmlCfg.IsEnumKey(type, out enumKey))
            {
                if (!enumKey.Equals(type))
                {
                    size = 8;
                }
                else
                {
                    size = 4;
                }
            }
            // This total has to match the bytes WriteContent emits per row, since the reader steps
            // through rows by this width.
            length += size;
            colIndex += 1;
        }
        return length;
    }

    /// <summary>
    /// Encodes each row into fixed-width bytes and appends it, collecting all variable-length bytes
    /// into m_contentStringList, then appends that block after the last row. Parsing failures such
    /// as Convert.ToInt32 on an empty string throw out of this method and are caught in
    /// ExportTxtToBin.
    /// </summary>
    public void WriteContent()
    {
        Exception error = null;
        int lineIndex = 0;
        foreach (string[] line in m_body)
        {
            lineIndex += 1;
            List<byte> templist = new List<byte>();
            
            // Token i is encoded with type i, so each row must not have more tokens than m_types
            // has entries or indexing throws.
            for (int i = 0; i < line.Length; i++)
            {
                string content = line[i];
                switch (m_types[i])
                {
                    case("int"):
                        {
                            templist.AddRange(Parse.IntToBinaryBits(Convert.ToInt32(content)));
                        }
                        break;
                    case ("int_key"):
                        {
                            templist.AddRange(Parse.IntToBinaryBits(Convert.ToInt32(content)));
                        }
                        break;
                    case ("uint"):
                        {
                            // The unsigned value is cast to int keeping its bits, so "4294967295"
                            // is written as {0xFF, 0xFF, 0xFF, 0xFF}.
                            templist.AddRange(Parse.IntToBinaryBits((int)Convert.ToUInt32(content)));
                        }
                        break;
                    case ("uint_key"):
                        {
                            templist.AddRange(Parse.IntToBinaryBits((int)Convert.ToUInt32(content)));
                        }
                        break;
                    case ("int_group"):
                        {
                            templist.AddRange(Parse.IntToBinaryBits(Convert.ToInt32(content)));
                        }
                        break;
                    case ("long"):
                        {
                            templist.AddRange(Parse.LongToBinaryBits(Convert.ToInt64(content)));
                        }
                        break;
                    case ("string"):
                    case ("string[]"):
                        {
                            // Writes the UTF-8 byte length, then the current block size as offset,
                            // then appends the bytes: "ab" into an empty block gives (2, 0), then
                            // "xyz" gives (3, 2). string[] cells are stored as their raw text, not
                            // split.
                            var array = Parse.ParseString(content);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("long[]"):
                        {
                            // List cells are split on ';' and stored as packed 8-byte values in
                            // the shared block, with the pair holding the byte length, not the
                            // item count.
                            string[] items = content.Split(";", StringSplitOptions.None);
                            int itemLength = items.Length;
                            // Splitting "" gives one empty item, so an empty cell is forced to a
                            // zero-length array and writes length 0.
                            if (string.IsNullOrEmpty(content))
                            {
                                itemLength = 0;
                            }
                            long[] values = new long[itemLength];
                            for (int j = 0; j < items.Length; j++)
                            {
                                // Empty items keep the default 0 in their slot, so "1;;3" gives
                                // {1, 0, 3} and "1;2;" gives {1, 2, 0}.
                                if (string.IsNullOrEmpty(items[j]))
                                {
                                    continue;
                                }
                                else
                                {
                                    values[j] = long.Parse(items[j]);
                                }
                            }    
                            var array = Parse.LongArrayToByteArray(values);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("int[]"):
                        {
                            string[] items = content.Split(";", StringSplitOptions.None);
                            int itemLength = items.Length;
                            if (string.IsNullOrEmpty(content))
                            {
                                itemLength = 0;
                            }
                            int[] values = new int[itemLength];
                            for (int j = 0; j < items.Length; j++)
                            {
                                if (string.IsNullOrEmpty(items[j]))
                                {
                                    continue;
                                }
                                else
                                {
                                    // 处理小数int[] 4.000-> 4
                                    string temp = items[j];
                                    // Anything from the first '.' on is dropped before parsing, so
                                    // "4.000" gives 4 and "-2.5" gives -2.
                                    if(temp.Contains('.'))
                                    {
                                        temp = items[j].Split(".", StringSplitOptions.None)[0];
                                    }
                                    values[j] = int.Parse(temp);
                                }
                            }    
                            var array = Parse.IntArrayToByteArray(values);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("uint[]"):
                        {
                            string[] items = content.Split(";", StringSplitOptions.None);
                            int itemLength = items.Length;
                            if (string.IsNullOrEmpty(content))
                            {
                                itemLength = 0;
                            }
                            uint[] values = new uint[itemLength];
                            for (int j = 0; j < items.Length; j++)
                            {
                                if (string.IsNullOrEmpty(items[j]))
                                {
                                    continue;
                                }
                                else
                                {
                                    values[j] = uint.Parse(items[j]);
                                }
                            }    
                            var array = Parse.UIntArrayToByteArray(values);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("json"):
                        {
                            var array = Parse.ParseString(content);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("array"):
                        {
                            var array = Parse.ParseString(content);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("FName"):
                        {
                            var array = Parse.ParseString(content);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("string_lan"):
                        {
                            var array = Parse.ParseString(content);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    case ("string_key"):
                        {
                            var array = Parse.ParseString(content);
                            templist.AddRange(Parse.IntToBinaryBits(array.Length));
                            // 写入索引
                            templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                            m_contentStringList.AddRange(array);
                        }
                        break;
                    default:
                        break;
                }
                
                string enumKey;
                // Enum columns are matched after the switch: a key differing from the type is
                // written as an int list the same way as int[] but without the decimal handling,
                // and an equal key as a single 4-byte int.
                if (ExcelConfigExport.XExportXmlCfg.IsEnumKey(m_types[i], out enumKey))
                {
                    if (!enumKey.Equals(m_types[i]))
                    {
                        string[] items = content.Split(";", StringSplitOptions.None);
                        int itemLength = items.Length;
                        if (string.IsNullOrEmpty(content))
                        {
                            itemLength = 0;
                        }
                        int[] values = new int[itemLength];
                        for (int j = 0; j < items.Length; j++)
                        {
                            if (string.IsNullOrEmpty(items[j]))
                            {
                                continue;
                            }
                            else
                            {
                                values[j] = int.Parse(items[j]);
                            }
                        }    
                        var array = Parse.IntArrayToByteArray(values);
                        templist.AddRange(Parse.IntToBinaryBits(array.Length));
                        // 写入索引
                        templist.AddRange(Parse.IntToBinaryBits(m_contentStringList.Count()));
                        m_contentStringList.AddRange(array);
                    } else
                    {
                        // A single enum value must already be numeric text; "" throws here.
                        templist.AddRange(Parse.IntToBinaryBits(Convert.ToInt32(content)));
                    }
                }

            }

            // Each row goes out as soon as it is encoded, so rows sit in the same order as m_body.
            var buffer = templist.ToArray();
            m_fstream.Position = m_fstream.Length;
            m_fstream.Write(buffer, 0, buffer.Length);
        }

        if (error != null)
        {
            throw error;
        }

        // The shared block follows the last row, so offsets stored in cells count from this point,
        // which a reader finds at the header end plus row width times row count.
        var strBuffer = m_contentStringList.ToArray();
        m_fstream.Position = m_fstream.Length;
        m_fstream.Write(strBuffer, 0, strBuffer.Length);
    }

    /// <summary>
    /// Entry point after construction: header then content, then the stream is closed; returns true
    /// on success and false after logging any exception.
    /// </summary>
    public bool ExportTxtToBin()
    {
        try
        {
            // Reopens the output when no stream is held; OpenOrCreate does not truncate an
            // existing file.
            if (m_fstream == null)
                m_fstream = new FileStream(m_destFullPath, FileMode.OpenOrCreate);

            this.WriteHeader();

            this.WriteContent();

            m_fstream.Close();
            return true;
        }
        catch (Exception e)
        {
            // A failure leaves whatever was already written in the file; the message carries the
            // path and the full exception text.
            Log(ExcelConfigExport.ELogType.ERROR, "导出 bin 配置文件失败, 文件名:{0}, 错误:{1}", m_destFullPath, e.ToString());
            m_fstream?.Close();
            return false;
        }
    }
}
}
