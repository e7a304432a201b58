namespace ExcelConfigExport
{  
    #region 表头信息
    public enum EConfigHeadType
    {
        Begin = 0,
        CodeName = 0, // 表头里的名称，为生成的类的属性名，为生成表的列索引
        DataType = 1, // 为C#的数据类型
        ShareType = 2,// 指出这条属性，着被生成在哪里
        Desc = 3,     // 注释，暂时没有在生成的类里使用
        Count = 4,    // Max
    };

    // 标明这个列是被生成在哪里的枚举
    public enum EConfigShareFlag
    {
        None = 0,       // 不向客户端和 服务器生成
        Client = 1 << 1,    // 向客户端生成
        Server = 1 << 2,    // 向服务器生成
        Both = Client| Server,// 向客户端和服务器生成
        Skip = 1 << 3,    // 跳过该列
    }
  
    #endregion

    #region 导出设置
    /// <summary>
    /// 配置到处类型
    /// </summary>
    public enum ECfgMgrType
    {
        None = 0,       // 没有主键
        NoKeyList =1,    // 没有主键
        OneKeyMgr,      // 一个主键
        TwoKeyMgr,      // 两个主键
        OneGroupMgr,    // 一个主键，一个分组
    }

    public enum ECodeLanguageType
    {
        Language_CS = 0,     // 导出的类是 C# 的类
    }
    #endregion

    #region 导出
    // 日志类型
    public enum ELogType
    {
        INFO = 0,
        DEBUG,
        WARN,
        ERROR,
        FATAL,
    }

    // 日志回调
    public delegate void LogEventHandler(ELogType t, string format, params object[] args);

    /// <summary>
    /// 合并表枚举
    /// </summary>
    public enum ExcelMergeFillMode
    {
        Cover,//覆盖合并
        OnlyBlank,//只对没有填写的合并
    }

    #endregion
}
