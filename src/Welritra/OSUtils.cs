/*
 * Tells Windows from Linux by checking whether a C: or D: directory exists. The answer is cached
 * in m_osType after the first check, so later calls skip the file system.
 */
using System.IO;

namespace Welritra
{
    public static class OSUtils
    {
        static OSType m_osType = OSType.None;

        #region 检查操作系统类型

        public static bool IsWindows()
        {
            Init();

            if (m_osType == OSType.Windows)
            {
                return true;
            }
            return false;
        }


        private static void Init()
        {
            if (m_osType != OSType.None)
            {
                return;
            }

            if (Directory.Exists(@"C:") || Directory.Exists(@"D:"))
            {
                m_osType = OSType.Windows;
            }
            else
            {
                m_osType = OSType.Linux;
            }
        }

        /// <summary>
        /// Returns a backslash on Windows and a forward slash otherwise, using the same cached
        /// check.
        /// </summary>
        public static string GetFilePathSeparator()
        {
            if (IsWindows())
            {
                return @"\";
            }
            else
            {
                return @"/";
            }
        }
        #endregion

    }
}
