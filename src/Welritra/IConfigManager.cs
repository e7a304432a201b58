/*
 * Base type for per-table loaders: GameConfigMgr calls Init or InitBin, then ReadComplete, then
 * GetErrorCount. Both Init methods return false here, so a subclass must override the one in use
 * or every load fails.
 */
namespace Welritra
{
    public class IConfigManager
    {
        protected int m_ErrorCount = 0;
        protected bool m_readKeyOnly = false; // 是否只读主键，在加载时减少解析读取工作量

        public virtual bool Init(string fileName, string fileContent)
        {
            return false;
        }

        public virtual int GetErrorCount()
        {
            return m_ErrorCount;
        }
        public virtual void SetReadKeyOnlyInit( bool readKeyOnly )
        {
            m_readKeyOnly = readKeyOnly;
        }
        public virtual bool IsReadKeyOnly()
        {
            return m_readKeyOnly;
        }
        public virtual void ReadComplete()
        {
        }
        public virtual bool InitBin(string fileName, byte[] fileContent)
        {
            return false;
        }


    }

}
