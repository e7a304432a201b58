/*
 * Loads game configuration tables by mapping each registered file name to an IConfigManager and
 * feeding it that file's contents. The constructor of the single Singleton instance reads a format
 * flag file, which decides whether later loads read raw bytes for InitBin or text for Init.
 * Callers register managers, may change the base directory, then call ReadAllConfig, ReadOneConfig
 * or ReloadConfig. Each of these ends in ReadConfig, which runs Init or InitBin, then
 * ReadComplete, then checks the manager's error count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Welritra {
    public class GameConfigMgr : Singleton<GameConfigMgr> 
    {
        /// <summary>
        /// Keyed by file name, which is also appended to the base directory to form the path.
        /// Registering the same name again replaces the earlier manager.
        /// </summary>
        private Dictionary<string, IConfigManager> m_allConfigMgr = new Dictionary<string, IConfigManager>();
        /// <summary>
        /// Paths are built by plain concatenation, so this must end with a separator:
        /// "../cfg/data/" + "item.txt" gives "../cfg/data/item.txt".
        /// </summary>
        private string filePath = "../cfg/data/";
        public bool m_isBin = false;
        public int sumTime = 0;
        public GameConfigMgr()
        {
            // IsBin records its outcome in m_isBin; its return value is not read here.
            IsBin();
            if (m_isBin)
            {
                RegisterAllBin();
            } else
            {
            }
        } 

        /// <summary>
        /// Adds a table's manager under its file name: the generated DescHelper.RegisterAll calls it.
        /// </summary>
        public void Register(string fileName, IConfigManager configMgr)
        {
            m_allConfigMgr[fileName] = configMgr;
        }

        /// <summary>
        /// Only loads started after this call use the new directory.
        /// </summary>
        public void SetFilePath(string path)
        {
            filePath = path;
        }

        private bool IsBin()
        {
            string fileName = "../cfg/welritra/ExcleFormat.txt";
            if (!File.Exists(fileName))
            {
                TraceLog.Debug("Config of bin is not Exists!");
                return false;
            }
            // The second ':'-separated piece is parsed as an integer, so "format:1" turns binary
            // loading on. Other numbers or no ':' leave it off, and a non-numeric piece makes
            // Convert.ToInt32 throw.
            string[] contents = File.ReadAllText(fileName).Split(":");
            if (contents.Length > 1)
            {
                int isBin = Convert.ToInt32(contents[1]);
                if (isBin == 1)
                {
                    m_isBin = true;
                }
            }
            return false;
        }

        void RegisterAllBin()
        {

        }

        public void ReadAllConfig()
        {
            foreach (KeyValuePair<String, IConfigManager> desc in m_allConfigMgr)
            {
                String fullPath = filePath + desc.Key;

                if (ReadConfig(desc.Value, desc.Key, fullPath) != 0)
                {
                    TraceLog.Error("GameConfigMgr.ReadConfig desc file {0} read failed", desc.Key);
                }
            }
        }

        /// <summary>
        /// Each registered file is looked for under every given directory in order, and is read
        /// once for each directory where it exists. Missing copies are skipped silently, and an
        /// empty array reads nothing.
        /// </summary>
        public void ReadAllConfig(params string[] fullPath)
        {
            foreach (KeyValuePair<String, IConfigManager> desc in m_allConfigMgr)
            {
                if (fullPath.Length > 0)
                {
                    for (int i = 0; i < fullPath.Length; i++)
                    {
                        String fullPathConfigFile = fullPath[i] + desc.Key;

                        if (!File.Exists(fullPathConfigFile))
                        {
                            continue;
                        }

                        if (ReadConfig(desc.Value, desc.Key, fullPathConfigFile) != 0)
                        {
                            TraceLog.Error("GameConfigMgr.ReadConfig desc file {0} read failed", desc.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the given names that have no registered manager and logs each one; a name listed
        /// twice is counted twice.
        /// </summary>
        public Int32 CheckAllConfig(List<String> filenameList)
        {
            Int32 numErr = 0;
            foreach (String filename in filenameList)
            {
                if (!m_allConfigMgr.ContainsKey(filename))
                {
                    ++numErr;
                    TraceLog.Error("GameConfigMgr.CheckAllConfig desc file {0} not register", filename);
                }
            }
            return numErr;
        }

        public void ReadOneConfig(string filename)
        {
            IConfigManager configMgr = null;
            if (!m_allConfigMgr.TryGetValue(filename, out configMgr))
            {
                string msg = string.Format("GameConfigMgr.ReadConfig desc file {0} not in config file list ", filename);

                TraceLog.Error(msg);

                // On Windows an unknown name ends in an exception after a two-second pause;
                // elsewhere it is only logged.
                if (OSUtils.IsWindows())
                {
                    // 挂起两秒，避免log立即写文件一下子退出导致log丢失
                    System.Threading.Thread.Sleep(2000);

                    throw new Exception(msg);
                }

                return;
            }

            String fullPath = filePath + filename;
            ReadConfig(configMgr, filename, fullPath);
        }


        /// <summary>
        /// Returns 0 on success, and -1 when the file is missing, Init or InitBin returns false, or
        /// errors remain after ReadComplete; on Windows that last case throws instead.
        /// </summary>
        private int ReadConfig(IConfigManager configMgr, string filename, string fullPath)
        {
            bool bInitSucceed;
            if (m_isBin)
            {
                if (!File.Exists(fullPath))
                {
                    TraceLog.Error("GameConfigMgr.ReadConfig desc file {0} not exists, fullPath:{1}", filename, fullPath);
                    return -1;
                }

                Byte[] allBytes = File.ReadAllBytes(fullPath);
                bInitSucceed = configMgr.InitBin(filename, allBytes);
            }
            else
            {
                if (!File.Exists(fullPath))
                {
                    TraceLog.Error("GameConfigMgr.ReadConfig desc file {0} not exists, fullPath:{1}", filename, fullPath);
                    return -1;
                }

                string fileContent = File.ReadAllText(fullPath);
                bInitSucceed = configMgr.Init(filename, fileContent);
            }

            if (!bInitSucceed)
            {
                TraceLog.Error("GameConfigMgr.ReadConfig desc file {0} read failed", filename);
                return -1;
            }


            // ReadComplete runs before the count is read, so errors it records are caught below.
            configMgr.ReadComplete();

            if (configMgr.GetErrorCount() > 0)
            {
                if (OSUtils.IsWindows())
                {
                    string msg = string.Format("GameConfigMgr.ReadConfig desc file {0} error count {1} ", filename, configMgr.GetErrorCount());

                    TraceLog.Error(msg);

                    // 挂起两秒，避免log立即写文件一下子退出导致log丢失
                    System.Threading.Thread.Sleep(2000);


                    throw new Exception(msg);
                }

                return -1;
            }


            TraceLog.Debug("GameConfigMgr.ReadConfig desc file {0} read success", filename);

            return 0;
        }

        /// <summary>
        /// Matches the manager by reference, then rereads the first key mapped to it from the
        /// current base directory; an unregistered manager causes nothing to happen.
        /// </summary>
        public void ReloadConfig(IConfigManager configMgr)
        {
            string fullPath = String.Empty;
            foreach (KeyValuePair<String, IConfigManager> desc in m_allConfigMgr)
            {
                if (desc.Value == configMgr)
                {
                    fullPath = filePath + desc.Key;

                    TraceLog.Debug("GameConfigMgr.ReloadConfig desc file {0} reload begin", desc.Key);

                    ReadConfig(configMgr, desc.Key, fullPath);

                    break;
                }
            }
        }
    }

}
