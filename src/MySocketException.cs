using System;
using System.Net.Sockets;

namespace TCPUDP{
    /// <summary>
    /// 自定义的异常，包装底层异常并沿用其消息
    /// </summary>
    internal class MySocketException : Exception {
        /// <summary>
        /// 使用内部异常创建
        /// </summary>
        /// <param name="inner">内部异常</param>
        internal MySocketException(Exception inner)
            : base(inner.Message, inner) {
        }
    }
}
