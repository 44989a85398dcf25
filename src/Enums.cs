namespace TCPUDP
{
    /// <summary>
    /// 连接的工作状态。None is the state of a connection that has not been opened yet:
    /// ConnectServer does nothing while the state is Close, and ChangeState ignores None.
    /// </summary>
    internal enum WorkTypeState
    {
        None,
        Open,
        Close,
        Error
    }

    /// <summary>
    /// 连接的模式：客户端、服务端、服务端接受的客户端
    /// </summary>
    internal enum ModeState
    {
        Client,
        Server,
        ServerClient
    }

    /// <summary>
    /// 连接使用的协议
    /// </summary>
    internal enum MyconnType
    {
        TCP,
        UDP,
        UDP组播
    }

    /// <summary>
    /// 刷新连接列表的方式
    /// </summary>
    internal enum RefreshType
    {
        Create,
        Open,
        Error,
        Close,
        Delete
    }

    /// <summary>
    /// 快捷键的种类，其值是Program.MyShortcutKeys的下标
    /// </summary>
    internal enum ShortcutKeyType : byte
    {
        CreateConnKey,
        CreateServerKey,
        StartServerKey,
        StopServerKey,
        DelKey,
        ConnectKey,
        DisConnectKey,
        DisConnectAllKey,
        DelAllKey,
        ExitKey
    }
}
