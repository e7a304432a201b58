/*
 * Reads one table from a binary blob laid out as follows: a 4-byte little-endian length and the
 * UTF-8 column names, a 4-byte length and the UTF-8 column types, a 4-byte row width, a 4-byte row
 * count, the fixed-width row body, and a block of string bytes. The constructor parses the header,
 * slices out the body and string block, and precomputes where each column sits in a row and where
 * each row sits in the body. Callers step through rows with Begin and Next. Cells are read either
 * by column name or in order through the ...ByIndex getters, which share a column cursor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Welritra
{
    public class TabBinFile
    {
        string FileName;
        string[] Titles;
        string[] Types;
        int LineLength;
        int LineCount;
        int[] LinePosList;
        int[] ColPosList;
        int ColCount;
        public int CurrentLine {get; private set; }

        /// <summary>
        /// Splitting uses the separate characters '*' and '$' with empty entries removed, so
        /// "id*$*name" becomes {"id", "name"}; a name containing either character would itself be
        /// split.
        /// </summary>
        private string m_splitFlag = "*$*";

        byte[] m_bodyBlock;
        List<Byte> m_stringBlock;
        int headerLength = 0;

        

        int CurrentColIndex = 0;
        public TabBinFile(string strFileName, byte[]  content)
        {
            FileName = strFileName;
            GetHeader(content);
            // The body starts 4 bytes past headerLength, because GetHeader points headerLength at
            // the row-count field without adding its 4 bytes. Everything after the body becomes
            // the string block.
            int bodyLength = LineCount * LineLength;
            m_bodyBlock = content.Skip(4 + headerLength).Take(bodyLength).ToArray();
            m_stringBlock = content.Skip(4 + headerLength + bodyLength).Take(content.Length - (4 + headerLength + bodyLength)).ToList();
            // The column count comes from the names but the offsets come from the types, so both
            // lists need matching entries.
            ColCount = Titles.Length;
            SetPos();

            Begin();
        }

        #region common
        public void Begin()
        {
            // -1 means before the first row, so the first Next moves to row 0.
            CurrentLine = -1;
        }

        /// <summary>
        /// Getters should only be used after a Next that returned true; once past the last row,
        /// CurrentLine equals LineCount.
        /// </summary>
        public bool Next()
        {
            CurrentLine++;
            if (CurrentLine < LineCount)
                return true;
            else
                return false;
        }

        /// <summary>
        /// No range check here: the row must lie in 0 to LineCount - 1 before any getter runs.
        /// </summary>
        public void SetCurrentLine(int currentLine)
        {
            CurrentLine = currentLine;
        }

        public void SetCurrentCol(int currentCol)
        {
            CurrentColIndex = currentCol;
        }

        /// <summary>
        /// Works out where each column starts inside a row. The 4-byte integer types take 4 bytes,
        /// long takes 8, and string types take 8: a 4-byte byte length followed by a 4-byte offset
        /// into the string block. Types int, long, string give offsets 0, 4, 12. An unlisted type
        /// takes no bytes and no slot, so the next column reuses its offset.
        /// </summary>
        private void SetPos()
        {
            int pos = 0;
            int col = 0;
            if (ColPosList == null)
            {
                ColPosList = new int[Titles.Length];
            }
            foreach (var item in Types)
            {
                ColPosList[col] = pos;
                switch (item)
                {
                    case "int":
                    case "uint":
                    case "uint_key":
                    case "int_group":
                    case "int_key":
                        pos += 4;
                        col++;
                        break;
                    case "long":
                        pos += 8;
                        col++;
                        break;
                    case "string":
                    case "string_lan":
                    case "string_key":
                        pos += 4;
                        pos += 4;
                        col++;
                        break;
                    default:
                        break;
                }
            }

            if (LinePosList == null)
            {
                LinePosList = new int[LineCount];
            }
            // Row i starts at i * LineLength in the body, e.g. row 3 of 20-byte rows starts at 60.
            for (int i = 0; i < LineCount; i++)
            {
                LinePosList[i] = i * LineLength;
            }
        }

        private void GetHeader(byte[] content)
        {
            // Little-endian: bytes 10 00 00 00 give 16.
            int Titlesize = (content[0] & 0xff) | ((content[1] & 0xff) << 8) | ((content[2] & 0xff) << 16) | ((content[3] & 0xff) << 24);
            headerLength += 4;
            byte[] TitleBytes = content.Skip(headerLength).Take(Titlesize).ToArray();
            headerLength += Titlesize;
            string title = System.Text.Encoding.UTF8.GetString(TitleBytes);
            Titles = title.Split(m_splitFlag.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            //获取列类型
            int Typesize = (content[headerLength] & 0xff) | ((content[1 + headerLength] & 0xff) << 8) | ((content[2 + headerLength] & 0xff) << 16) | ((content[3 + headerLength] & 0xff) << 24);
            headerLength += 4;
            byte[] TypeBytes = content.Skip(headerLength).Take(Typesize).ToArray();
            headerLength += Typesize;
            string type = System.Text.Encoding.UTF8.GetString(TypeBytes);
            Types = type.Split(m_splitFlag.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);


            //获取type列表结束
            //获取每行的长度
            LineLength = (content[headerLength] & 0xff) | ((content[1 + headerLength] & 0xff) << 8) | ((content[2 + headerLength] & 0xff) << 16) | ((content[3 + headerLength] & 0xff) << 24);
            //获取总行长度
            headerLength += 4;
            LineCount = (content[headerLength] & 0xff) | ((content[1 + headerLength] & 0xff) << 8) | ((content[2 + headerLength] & 0xff) << 16) | ((content[3 + headerLength] & 0xff) << 24);
        }


        #endregion

        #region 读取操作
        /// <summary>
        /// Reads the cell under the shared cursor, then advances the cursor, wrapping to 0 after
        /// the last column. Reading every column of a row in order therefore leaves the cursor
        /// ready for the next row. The caller must choose the getter that matches each column's
        /// type, since nothing checks it.
        /// </summary>
        public UInt32 GetuintByIndex()
        {
            int colpos = ColPosList[CurrentColIndex] + LinePosList[CurrentLine];
            if (CurrentColIndex >= (ColCount - 1))
            {
                CurrentColIndex = 0;
            }
            else
            {
                CurrentColIndex++;
            }

            return (UInt32)m_bodyBlock[colpos] & 0xff | ((UInt32)m_bodyBlock[colpos + 1] & 0xff) << 8 | ((UInt32)m_bodyBlock[colpos + 2] & 0xff) << 16 | ((UInt32)m_bodyBlock[colpos + 3] & 0xff) << 24;
        }

        public Int32 GetintByIndex()
        {
            int colpos = ColPosList[CurrentColIndex] + LinePosList[CurrentLine];

            if (CurrentColIndex >= (ColCount - 1))
            {
                CurrentColIndex = 0;
            }
            else
            {
                CurrentColIndex++;
            }

            return (m_bodyBlock[colpos] & 0xff) | ((m_bodyBlock[colpos + 1] & 0xff) << 8) | ((m_bodyBlock[colpos + 2] & 0xff) << 16) | ((m_bodyBlock[colpos + 3] & 0xff) << 24);
        }
        public Int64 GetlongByIndex()
        {
            int colpos = ColPosList[CurrentColIndex] + LinePosList[CurrentLine];

            if (CurrentColIndex >= (ColCount - 1))
            {
                CurrentColIndex = 0;
            }
            else
            {
                CurrentColIndex++;
            }

            return ((long)m_bodyBlock[colpos] & 0xff) | ((long)m_bodyBlock[colpos + 1] & 0xff) << 8 | ((long)m_bodyBlock[colpos + 2] & 0xff) << 16 | ((long)m_bodyBlock[colpos + 3] & 0xff) << 24 | ((long)m_bodyBlock[colpos + 4] & 0xff) << 32 | ((long)m_bodyBlock[colpos + 5] & 0xff) << 40 | ((long)m_bodyBlock[colpos + 6] & 0xff) << 48 | ((long)m_bodyBlock[colpos + 7] & 0xff) << 56;
        }
        public string GetstringByIndex()
        {
            int colpos = ColPosList[CurrentColIndex] + LinePosList[CurrentLine];
            // A string cell holds its UTF-8 byte length, then its start offset in the string
            // block; both are read before the cursor moves.
            int strlen = (m_bodyBlock[colpos] & 0xff) | ((m_bodyBlock[colpos + 1] & 0xff) << 8) | ((m_bodyBlock[colpos + 2] & 0xff) << 16) | ((m_bodyBlock[colpos + 3] & 0xff) << 24);
            colpos += 4;
            int stringposition = (m_bodyBlock[colpos] & 0xff) | ((m_bodyBlock[colpos + 1] & 0xff) << 8) | ((m_bodyBlock[colpos + 2] & 0xff) << 16) | ((m_bodyBlock[colpos + 3] & 0xff) << 24);


            if (CurrentColIndex >= (ColCount - 1))
            {
                CurrentColIndex = 0;
            }
            else
            {
                CurrentColIndex++;
            }

            return GetParseStringPos(strlen, stringposition);
        }

        /// <summary>
        /// Takes strLen bytes starting at position in the string block and decodes them as UTF-8; a
        /// length of 0 gives "".
        /// </summary>
        private string GetParseStringPos(int strLen, int position)
        {
            return System.Text.Encoding.UTF8.GetString(m_stringBlock.Skip(position).Take(strLen).ToArray());
        }

        private int FromBinaryToInt(byte[] binaryBits, int offset = 0)
        {
            return (binaryBits[offset] & 0xff) | ((binaryBits[offset + 1] & 0xff) << 8) | ((binaryBits[offset + 2] & 0xff) << 16) | ((binaryBits[offset + 3] & 0xff) << 24);
        }
        private long FromBinaryToLong(byte[] binaryBits, int offset = 0)
        {
            return (long)(binaryBits[offset] & 0xff) | ((long)(binaryBits[offset + 1] & 0xff) << 8) | ((long)(binaryBits[offset + 2] & 0xff) << 16) | ((long)(binaryBits[offset + 3] & 0xff) << 24) | ((long)(binaryBits[offset + 4] & 0xff) << 32) | ((long)(binaryBits[offset + 5] & 0xff) << 40) | ((long)(binaryBits[offset + 6] & 0xff) << 48) | ((long)(binaryBits[offset + 7] & 0xff) << 56);
        }

        public UInt32 Getuint(string strColName)
        {
            // Lookup by name takes the first exact match and leaves the sequential cursor
            // untouched; an unknown name is logged and read as 0.
            int colnum = Array.IndexOf(Titles, strColName);
            if (colnum < 0)
            {
                TraceLog.Error("TabBinFile: read data error, file:{0}, colName:{1}", FileName, strColName);
                return 0;
            }
            int colpos = ColPosList[colnum] + LinePosList[CurrentLine];
            return (UInt32)FromBinaryToInt(m_bodyBlock.Skip(colpos).Take(4).ToArray(), 0);
        }

        public Int32 Getint(string strColName)
        {
            int colnum = Array.IndexOf(Titles, strColName);
            if (colnum < 0)
            {
                TraceLog.Error("TabBinFile: read data error, file:{0}, colName:{1}", FileName, strColName);
                return 0;
            }
            int colpos = ColPosList[colnum] + LinePosList[CurrentLine];
            return FromBinaryToInt(m_bodyBlock.Skip(colpos).Take(4).ToArray(), 0);
        }
        public Int64 Getlong(string strColName)
        {
            int colnum = Array.IndexOf(Titles, strColName);
            if (colnum < 0)
            {
                TraceLog.Error("TabBinFile: read data error, file:{0}, colName:{1}", FileName, strColName);
                return 0;
            }
            int colpos = ColPosList[colnum] + LinePosList[CurrentLine];
            return FromBinaryToLong(m_bodyBlock.Skip(colpos).Take(8).ToArray(), 0);
        }
        public string Getstring(string strColName)
        {
            int colnum = Array.IndexOf(Titles, strColName);
            if (colnum < 0)
            {
                TraceLog.Error("TabBinFile: read data error, file:{0}, colName:{1}", FileName, strColName);
                // An unknown column yields an empty string rather than null.
                return "";
            }
            int colpos = ColPosList[colnum] + LinePosList[CurrentLine];
            int strlen = FromBinaryToInt(m_bodyBlock.Skip(colpos).Take(4).ToArray(), 0);
            colpos += 4;
            int stringposition = FromBinaryToInt(m_bodyBlock.Skip(colpos).Take(4).ToArray(), 0);

            return GetParseStringPos(strlen, stringposition);
        }
        #endregion
    }
}
