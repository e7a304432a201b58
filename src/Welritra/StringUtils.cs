/*
 * Converts between byte arrays and hexadecimal text. Each byte becomes two uppercase digits, so
 * {0x0A, 0xFF} gives "0AFF", and a null array gives an empty string.
 */
using System;
using System.Text;

namespace Welritra
{
    public static class StringUtils
    {
        public static bool IsValidEmailAddress(String email)
        {
            return true;
        }

        public static String ToHexString( Byte[] bytes )
        {
            String str = String.Empty;
            if ( bytes != null )
            {
                StringBuilder builder = new StringBuilder();
                for ( int i = 0; i < bytes.Length; i++ )
                {
                    builder.Append( bytes[i].ToString( "X2" ) );
                }
                str = builder.ToString();
            }
            return str;
        }

        public static String ToHexString( Byte[] bytes, Int32 length )
        {
            String str = String.Empty;
            if ( bytes != null )
            {
                StringBuilder builder = new StringBuilder();
                // Stops at the array end or after length bytes, whichever comes first; a length of
                // 0 or less yields "".
                for ( int i = 0; i < bytes.Length && i < length; ++i )
                {
                    builder.Append( bytes[i].ToString( "X2" ) );
                }
                str = builder.ToString();
            }
            return str;
        }

        public static Byte[] HexStringToBytes( String hexString )
        {
            // Spaces are dropped and an odd length gets a trailing '0', so "AB C" becomes "ABC0"
            // and yields {0xAB, 0xC0}. Any non-hex character makes Convert.ToByte throw.
            hexString = hexString.Replace( " ", "" );
            if ( ( hexString.Length % 2 ) != 0 )
                hexString += "0";
            Byte[] returnBytes = new Byte[hexString.Length / 2];
            for ( int i = 0; i < returnBytes.Length; i++ )
                returnBytes[i] = Convert.ToByte( hexString.Substring( i * 2, 2 ), 16 );
            return returnBytes;
        }

    }

}
