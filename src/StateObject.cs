/*
 * Pairs a socket with a byte buffer for one send or receive. The buffer size falls back to
 * Program.BUFFER_SIZE whenever it is 0, and the constructor allocates the buffer at that size at
 * once, so a later change to Buffer_Size does not resize an existing buffer.
 */
using System;
using System.Net.Sockets;

namespace TCPUDP {
    /// <summary>
    /// 用于在端口监听或连接状态中传输处理数据的类，根据BUFFER_SIZE分配数据缓冲区
    /// </summary>
    internal class StateObject {
        /// <summary>
        /// 使用的套接字
        /// </summary>
        private Socket workSocket;
        /// <summary>
        /// 发送或接收的数据
        /// </summary>
        private Byte[] revData;
        /// <summary>
        /// 发送或接收数据的大小
        /// </summary>
        private int buffer_size = 0;

        internal int Buffer_Size {
            get {
                // 0 means unset, so assigning 0 later makes the next read return
                // Program.BUFFER_SIZE again.
                if (buffer_size == 0) {
                    buffer_size = Program.BUFFER_SIZE;
                }
                return buffer_size;
            }
            set {
                buffer_size = value;
            }
        }

        /// <summary>
        /// 获取状态对象中的套接字
        /// </summary>
        internal Socket WorkSocket {
            get {
                return workSocket;
            }
            set {
                workSocket = value;
            }
        }

        /// <summary>
        /// 获取或设置发送或接收的数据
        /// </summary>
        internal Byte[] RevData {
            get {
                // A buffer set to null is allocated again at Buffer_Size on the next read.
                if (revData == null) {
                    revData = new Byte[Buffer_Size];
                }
                return revData;
            }
            set {
                revData = value;
            }
        }

        /// <summary>
        /// 新建一个状态对象，根据BUFFER_SIZE设置发送或接收数据的大小
        /// </summary>
        internal StateObject() {
            revData = new Byte[Buffer_Size];
        }
    }
}
