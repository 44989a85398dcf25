using System;

namespace TCPUDP
{
    /// <summary>
    /// 在连接列表中找不到连接对应的节点
    /// </summary>
    internal class CanNotFindNodeException : Exception
    {
    }
}
