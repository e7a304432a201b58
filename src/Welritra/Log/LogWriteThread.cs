/*
 * Moves log lines from any thread onto disk through one background thread. Callers enqueue
 * LogWriteRecord entries under locker. WorkThreadFun drains the queue, writes each line through a
 * cached StreamWriter per path, rolls files over when they outgrow LogDefaultParam.ShiftFileSize,
 * and sleeps 10 ms when nothing was queued. Start must run before lines reach disk. ForceClose or
 * Dispose stops intake, waits for the thread to exit, writes what is left on the calling thread
 * and then closes every file.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.IO;

namespace Welritra.Log
{
    //日志写入队列记录
    internal class LogWriteRecord
    {
        public LogWriteRecord()
        {
        }
        //日志文件全路径
        public String FilePathName;
        //要记录的日志
        public String LogMessage;
        //是否日志文件轮转
        public Boolean ShiftFile;
    }

    //日志文件缓存
    internal class LogFileCache
    {
        /// <summary>
        /// Per-path state owned by the writer thread. FileLength is read from disk when the file is
        /// opened, then grows by each message's character count.
        /// </summary>
        public LogFileCache()
        {

        }
        //日志文件打开失败
        public Boolean OpenFailed;

        //日志文件全路径
        public String FilePathName;

        //日志文件已写入的大小
        public Int64 FileLength;

        //文件流，已经打开的文件
        public StreamWriter Writer;

        //写日志的时间
        public Int64 LastWriteTime;
    }

    //日志线程，后台线程从队列中取出日志写入文件
    //会轮转日志
    internal class LogWriteThread : Singleton<LogWriteThread>, IDisposable
    {
        //写日志的线程
        private Thread m_writeThread;
        //日志队列
        private Queue<LogWriteRecord> m_logQueue = new Queue<LogWriteRecord>();
        //日志文件访问缓存
        private Dictionary<String, LogFileCache> m_fileCache = new Dictionary<String, LogFileCache>();
        //上一次检测超时文件关闭时间
        private long m_lastCheckTimeoutTime = 0;
        //是否关闭，不再接受日志写入
        private Boolean m_isClosed = false;

        /// <summary>
        /// Guards m_logQueue only. The file cache is touched by the writer thread, or by ForceClose
        /// after that thread has exited.
        /// </summary>
        private object locker = new object();

        //释放，强制关闭
        public void Dispose()
        {
            ForceClose();
        }

        //启动
        public void Start() 
        {
            //设置为启动, 从此可以开始接受日志输出
            m_isClosed = false;
            
            //准备后台线程
            if (m_writeThread == null)
            {
                // A second Start while the thread exists only reopens intake. A new thread is
                // created only after ForceClose has cleared the old one.
                m_writeThread = new Thread(new ThreadStart(WorkThreadFun));
                m_writeThread.IsBackground = true;
                m_writeThread.Start();
            }

        }

        //强制关闭
        public void ForceClose() 
        {
            // Set before waiting, because the loop in WorkThreadFun checks this flag on each pass.
            // WriteLog also starts dropping new lines at once.
            m_isClosed = true;

            //日志线程为空，什么也不做
            if (m_writeThread == null)
                return;

            //等线程自然死亡
            while (m_writeThread.IsAlive)
            {
                Thread.Sleep(1);
            }

            //释放
            m_writeThread = null;

            //正常写日志线程已死，处理一下缓存中的最后的日志
            WriteAllLogInQueue();

            //关闭所有日志文件
            CloseAllFile();
        }

        //写日志
        public void WriteLog(String filepathname, String message, Boolean shiftFile) 
        {
            // Lines written after ForceClose are discarded without notice.
            if (m_isClosed)
                return;
            //构造日志记录
            LogWriteRecord record = new LogWriteRecord();
            record.FilePathName = filepathname;
            record.LogMessage = message;
            record.ShiftFile = shiftFile;
            lock (locker)
            {
                //加上日志队列
                m_logQueue.Enqueue(record);
            }
        }

        //日志线程
        private void WorkThreadFun() 
        {
            // Any exception from writing or closing files is swallowed, so the thread keeps
            // running. The record being written when it was thrown is lost, since it had already
            // been dequeued.
            while (!m_isClosed)
            {
                try
                {
                    int qcount = WriteAllLogInQueue();

                    //空闲，睡眠
                    if (qcount == 0)
                    {
                        Thread.Sleep(10);
                    }

                    //定时检测日志文件超时，关闭
                    TickCloseTimeoutFile();
                }
                catch (System.Exception)
                {
                }

            }
        }

        //写队列中的全部日志
        private int WriteAllLogInQueue()
        {
            // Only the dequeue is locked. The write happens outside the lock, so producers are not
            // blocked by disk I/O. The return value is the number of lines written, which the
            // caller uses to decide whether to sleep.
            int qcount = 0;
            while (m_logQueue.Count > 0)
            {
                LogWriteRecord record;
                lock (locker)
                {
                    //取出一条日志写入
                    record = m_logQueue.Dequeue();
                }
                qcount++;

                //写日志
                WriteLogRecord(record);
            }

            return qcount;
        }

        //写一条日志
        private void WriteLogRecord(LogWriteRecord record)
        {
            // The rollover check runs after opening and before writing. So a file can pass the
            // limit by one message, and the next line then lands in a fresh file.
            LogFileCache fileCache;
            //日志文件缓存里没有，就创建缓存项
            if (!m_fileCache.TryGetValue(record.FilePathName, out fileCache))
            {
                fileCache = new LogFileCache();
                fileCache.FilePathName = record.FilePathName;
                fileCache.FileLength = 0;
                fileCache.OpenFailed = false;
                m_fileCache.Add(record.FilePathName, fileCache);
            }

            //准备日志文件
            OpenFile(fileCache);
            //如果需要File备份，检查并备份文件
            if (record.ShiftFile)
            {
                ShiftFile(fileCache);
            }


            //写日志
            if(fileCache.Writer != null)
            {
                fileCache.Writer.Write(record.LogMessage);
                fileCache.FileLength += record.LogMessage.Length;
                fileCache.Writer.Flush();
            }
        }

        //打开日志文件
        private void OpenFile(LogFileCache fileCache)
        {
            if (fileCache.OpenFailed || fileCache.Writer != null)
                return;

            // File.Create is disposed at once, only to make sure the file exists. The real stream
            // is opened in append mode with read sharing, so other processes can read the log
            // while it is being written.
            try
            {
                if (!File.Exists(fileCache.FilePathName))
                {
                    using (File.Create(fileCache.FilePathName))
                    {
                        //确保文件关闭
                    }
                }

                //打开文件
                FileStream fs = new FileStream(fileCache.FilePathName, FileMode.Append, FileAccess.Write, FileShare.Read);

                fileCache.Writer = new StreamWriter(fs);

                //查看已经写入了文件的大小
                FileInfo fileInfo = new FileInfo(fileCache.FilePathName);
                // Taking the length from disk makes rollover count the text left by earlier runs.
                fileCache.FileLength = fileInfo.Length;
            }
            catch (System.Exception)
            {
                // A file that can't be created or opened leaves Writer null, and is marked failed below.
            }

            //通过设置为永久失败，避免反复打开
            if (fileCache.Writer == null)
            {
                fileCache.OpenFailed = true;
            }
        }

        //备份日志文件
        private void ShiftFile(LogFileCache fileCache)
        {
            //如果日志文件未成功打开，不备份；
            if (fileCache.OpenFailed || fileCache.Writer == null)
                return;
            //大小不限制不备份；
            if (LogDefaultParam.ShiftFileSize == 0)
                return;
            //文件大小未超过最大值，不备份
            if (fileCache.FileLength <= LogDefaultParam.ShiftFileSize)
                return;

            //先关闭文件
            fileCache.Writer.Dispose();
            fileCache.Writer = null;

            //备份文件
            try
            {
                //LogDefaultParam.ShiftFileCount应当为5，LogDefaultParam.ShiftFileSize为50M
                for (int i = LogDefaultParam.ShiftFileCount; i > 0; i--)
                {
                    // Renames run from the oldest slot down. With ShiftFileCount 5, path.04
                    // replaces path.05, then .03 moves to .04, .02 to .03 and .01 to .02. Finally,
                    // with src_idx 0, the live file itself becomes path.01. Indexes below 10 get a
                    // leading zero, while slot 12 would be path.12.
                    string dstFile = fileCache.FilePathName;
                    if (i > 0 && i < 10)
                    {
                        dstFile += (".0" + i.ToString());
                    }
                    else
                    {
                        dstFile += ("." + i.ToString());
                    }

                    string srcFile = fileCache.FilePathName;
                    int src_idx = i - 1;
                    if (src_idx > 0 && src_idx < 10)
                    {
                        srcFile += (".0" + src_idx.ToString());
                    }
                    else if (src_idx >= 10)
                    {
                        srcFile += ("." + src_idx.ToString());
                    }

                    // An existing target is deleted first, because File.Move throws when the
                    // destination exists.
                    if (File.Exists(srcFile))
                    {
                        if (File.Exists(dstFile))
                            File.Delete(dstFile);
                        //需要备份
                        File.Move(srcFile, dstFile);
                    }
                }
            }
            catch
            {
            }

            //更新大小
            fileCache.FileLength = 0;
            //再次打开文件
            OpenFile(fileCache);
        }

        //定时检测日志文件超时，关闭
        private void TickCloseTimeoutFile()
        {
            long nowTime = 0;
            if (nowTime - m_lastCheckTimeoutTime < 60)
                return;

            m_lastCheckTimeoutTime = nowTime;

            //遍历所有文件缓存项, 超时将被临时关闭
            List<String> removeFileList = new List<string>();
            // Entries idle for at least CloseTimeoutLogFileTime since LastWriteTime are closed and
            // dropped. Removal waits for a second loop because a Dictionary cannot be changed
            // while it is being enumerated. A dropped path is reopened on its next write.
            foreach (LogFileCache fileCache in m_fileCache.Values)
            {
                //时间不超时，跳过
                if (nowTime - fileCache.LastWriteTime < LogDefaultParam.CloseTimeoutLogFileTime)
                {
                    continue;
                }

                if (fileCache.Writer != null)
                {
                    fileCache.Writer.Flush();
                    fileCache.Writer.Dispose();
                }
				
                fileCache.Writer = null;
                removeFileList.Add(fileCache.FilePathName);
            }

            //没有超时文件，跳出
            if (removeFileList.Count <= 0)
            {
                return;
            }

            //从缓存中删除超时的项，后面写日志会再次打开
            foreach (String filepath in removeFileList)
            {
                m_fileCache.Remove(filepath);
            }

        }

        //关闭所有日志文件
        private void CloseAllFile()
        {
            // Flushes and disposes every writer, then empties the cache. ForceClose calls this
            // only after the final drain.
            foreach (LogFileCache fileCache in m_fileCache.Values)
            {
                if (fileCache.Writer != null)
                {
                    fileCache.Writer.Flush();
                    fileCache.Writer.Dispose();
                    fileCache.Writer = null;
                }
            }
            m_fileCache.Clear();
        }
    }
}
