/*
 * Runs one socket as a TCP listener, a TCP client or a UDP/multicast endpoint through Begin/End
 * asynchronous calls, and reports results through delegate fields that the owner assigns. The
 * owner first sets the properties (PType, Mode, LocalPoint, RemotePoint, GroupIP). StartServer or
 * ConnectServer then creates workSocket, and ReceiveData starts a receive loop in which each
 * callback hands the bytes on and arms the next receive. Sends run as chains of chunks: SendData
 * issues the first chunk, and each send callback issues the next one from the file stream or the
 * byte array. The callbacks share sentCount, isSendStop and isSendPause. A SocketException usually
 * leads to a log entry, the socket being closed through close, an Error state and a call to
 * SocketErrorMethod.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TCPUDP
{
    /// <summary>
    /// 此类使用了异步通讯编程模型
    /// 工作原理:使用回调的方式实现异步通讯,就是让系统提供异步通信服务,而在应用层中主宰消息的发送与处理
    /// </summary>
    class MySocket
    {
        #region MyRegion
        /// <summary>
        /// Static, so the lock in ConnectServer serializes socket creation across every MySocket
        /// instance, not just within this one.
        /// </summary>
        private static Object SynObject = new Object();
        #endregion
        /// <summary>
        /// Receives the sender address of each UDP datagram through the ref parameter of
        /// BeginReceiveFrom/EndReceiveFrom. It starts as Any:0, and ConnectServer resets it to that
        /// for UDP. In Server mode it tells udpListenCallBackDelMethod which peer sent the data.
        /// </summary>
        private EndPoint tempRemoteRevEP = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// 当TCP Server接收到Client远端连接时发生
        /// </summary>
        /// <param name="s">与客户端通讯的套接字</param>
        internal delegate void TCPListenCallBackDel(object o, Socket s);
        /// <summary>
        /// Called from listen_Callback with the object that was passed to StartServer and the newly
        /// accepted socket. If it is null, the accepted socket is handed to no one.
        /// </summary>
        internal TCPListenCallBackDel tcpListenCallBackDelMethod;

        internal delegate void UDPListenCallBackDel(byte[] data, int length, EndPoint ep);
        /// <summary>
        /// Receives UDP data only in Server mode, together with the datagram's sender. The array is
        /// the reused receive buffer and holds this datagram only until the delegate returns,
        /// because the next receive is armed right after.
        /// </summary>
        internal UDPListenCallBackDel udpListenCallBackDelMethod;

        /// <summary>
        /// 套接字发送数据时产生异常。
        /// </summary>
        /// <param name="e"></param>
        internal delegate void SocketErrorDel(SocketException e);
        /// <summary>
        /// Called after a SocketException, always after ChangeStateMethod has reported Error, so
        /// handlers see the Error state first.
        /// </summary>
        internal SocketErrorDel SocketErrorMethod;

        internal delegate void ChangeStateDel(WorkTypeState worktypeState);
        /// <summary>
        /// Sink for the Open, Close and Error states. Every call site checks it for null, so it may
        /// be left unset.
        /// </summary>
        internal ChangeStateDel ChangeStateMethod;

        internal delegate void StopSendDel(int sendSize, bool isOver);
        /// <summary>
        /// Called after each completed send chunk with that chunk's byte count and false, then once
        /// with 0 and true when a transfer finishes or is stopped. It is called without a null
        /// check, so it must be set before any SendData.
        /// </summary>
        internal StopSendDel MethodAfterSendStop;

        internal delegate void ReceiveDataDele(byte[] data, int length);
        /// <summary>
        /// Receives TCP data, and UDP data when Mode is not Server, with the shared receive buffer
        /// and the number of valid bytes in it. It is called without a null check.
        /// </summary>
        internal ReceiveDataDele receiveMethod;

        internal delegate void ConnectedDel(bool isConnected);
        /// <summary>
        /// Given true when a TCP connect completes or a UDP socket has been created, and false when
        /// connecting fails. Only the UDP path checks it for null, so it must be set before
        /// connecting over TCP.
        /// </summary>
        internal ConnectedDel ConnectedMethod;

        internal delegate void DisConnectedDel();
        /// <summary>
        /// Raised at the very end of DisConnectServer, after the state change and the log entry.
        /// </summary>
        internal DisConnectedDel DisConnectedMethod;

        /// <summary>
        /// Type of the callback that StopServer invokes with its object argument after stopping.
        /// </summary>
        internal delegate void StopServerDel(object o);

        /// <summary>
        /// Source for the file send chain. The callbacks keep reading from the stream's current
        /// position, so nothing else should read it while a transfer runs.
        /// </summary>
        private FileStream sendFileStream;
        /// <summary>
        /// Array for the byte send chain. The callbacks slice it from offset sentCount, so it must
        /// stay unchanged until the transfer reports completion.
        /// </summary>
        private byte[] sendStringStream;

        /// <summary>
        /// Bytes confirmed as sent in the current transfer. It is reset to 0 when SendData starts
        /// and when a transfer ends or is stopped.
        /// </summary>
        private long sentCount = 0;

        internal long SendCount { get { return sentCount; } }

        /// <summary>
        /// Polled by the send callbacks only after a chunk completes. When it is true, the chain
        /// ends with MethodAfterSendStop(0, true) and the flag clears itself, so one request stops
        /// one transfer.
        /// </summary>
        private bool isSendStop;
        internal bool IsSendStop
        {
            get
            {
                return isSendStop;
            }
            set
            {
                isSendStop = value;
            }
        }

        /// <summary>
        /// Read only by ConnectServer, for TCP, to set the BsdUrgent option before connecting.
        /// </summary>
        private bool isBsdUrgent;
        internal bool IsBsdUrgent
        {
            get
            {
                return isBsdUrgent;
            }
            set
            {
                isBsdUrgent = value;
            }
        }

        /// <summary>
        /// While this is true, each send callback sleeps in 500 ms steps on its own thread before
        /// issuing the next chunk, so a transfer halts between chunks rather than in the middle of
        /// one.
        /// </summary>
        private bool isSendPause;
        internal bool IsSendPause
        {
            get
            {
                return isSendPause;
            }
            set
            {
                isSendPause = value;
            }
        }

        /// <summary>
        /// The socket this object drives: the listener for a TCP server, the connecting socket for
        /// a TCP client, or the datagram socket for UDP. StartServer and ConnectServer assign it,
        /// and close treats it differently from other sockets.
        /// </summary>
        private Socket workSocket;
        internal Socket WorkSocket
        {
            get
            {
                return workSocket;
            }
            set
            {
                workSocket = value;
            }
        }

        /// <summary>
        /// Endpoint bound before listening, connecting or receiving. Its address family also sets
        /// the family of every socket created here.
        /// </summary>
        private IPEndPoint localPoint;
        internal IPEndPoint LocalPoint
        {
            get
            {
                return localPoint;
            }
            set
            {
                localPoint = value;
            }
        }

        /// <summary>
        /// Target of BeginConnect for TCP and of every BeginSendTo for UDP.
        /// </summary>
        private IPEndPoint remotePoint;
        internal IPEndPoint RemotePoint
        {
            get
            {
                return remotePoint;
            }
            set
            {
                remotePoint = value;
            }
        }

        /// <summary>
        /// Selects the branch in StartServer, ConnectServer, ReceiveData, StopServer and close. The
        /// send methods branch on the socket's own ProtocolType instead, so UDP组播 sends take the
        /// UDP path.
        /// </summary>
        private MyconnType protocolType;
        internal MyconnType PType
        {
            get
            {
                return protocolType;
            }
            set
            {
                protocolType = value;
            }
        }

        /// <summary>
        /// Stop flag for the accept loop in StartServer. StartServer sets it false before looping,
        /// StopServer sets it true before closing the listener, and a SocketException raised in
        /// StartServer while it is true is treated as a user stop.
        /// </summary>
        private bool isClose;
        internal bool IsClose
        {
            get
            {
                return isClose;
            }
            set
            {
                isClose = value;
            }
        }
        /// <summary>
        /// Decides where UDP data goes (Server mode also passes the sender), whether close leaves a
        /// UDP workSocket open (ServerClient), and which state DisConnectServer reports.
        /// </summary>
        private ModeState mode;
        internal ModeState Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        /// <summary>
        /// When this is Close, ConnectServer creates and reports nothing.
        /// </summary>
        private WorkTypeState workType;
        internal WorkTypeState WorkType
        {
            get
            {
                return workType;
            }
            set
            {
                workType = value;
            }
        }

        /// <summary>
        /// Multicast group joined in ReceiveData for UDP组播 and unused otherwise.
        /// </summary>
        private IPAddress groupIP;
        internal IPAddress GroupIP
        {
            get
            {
                return groupIP;
            }
            set
            {
                groupIP = value;
            }
        }

        /// <summary>
        /// Does nothing itself; all configuration comes through the properties, which have to be
        /// set before StartServer or ConnectServer.
        /// </summary>
        internal MySocket()
        {
        }

        /// <summary>
        /// 启动接受数据循环
        /// </summary>
        internal void ReceiveData()
        {
            // A new StateObject per receive loop. Every receive in that loop reuses its RevData
            // buffer, and the state also carries the socket to the callback.
            StateObject state = new StateObject();
            try
            {
                state.WorkSocket = workSocket;
                switch (PType)
                {
                    case MyconnType.TCP:
                        // TCP needs no bind here; the socket is expected to be connected already.
                        workSocket.BeginReceive(state.RevData, 0, state.Buffer_Size, SocketFlags.None, Read_CallbackByTCP, state);
                        break;
                    case MyconnType.UDP:
                        // Sockets created by ConnectServer for UDP are unbound, so they are bound
                        // to localPoint here, before the first BeginReceiveFrom, which needs a
                        // bound socket.
                        workSocket.Bind(localPoint);
                        workSocket.BeginReceiveFrom(state.RevData, 0, state.Buffer_Size, SocketFlags.None, ref tempRemoteRevEP, Read_CallbackByUDP, state);
                        //UDP是无连接的
                        if (ChangeStateMethod != null)
                        {
                            ChangeStateMethod(WorkTypeState.Open);
                        }
                        break;
                    case MyconnType.UDP组播:
                        workSocket.Bind(localPoint);
                        // Joins groupIP on the interface whose address the socket was just bound
                        // to. This reads LocalEndPoint after Bind, so binding to IPAddress.Any
                        // leaves the choice of interface to the system.
                        workSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(groupIP, ((IPEndPoint)workSocket.LocalEndPoint).Address));
                        workSocket.BeginReceiveFrom(state.RevData, 0, state.Buffer_Size, SocketFlags.None, ref tempRemoteRevEP, Read_CallbackByUDP, state);
                        if (ChangeStateMethod != null)
                        {
                            ChangeStateMethod(WorkTypeState.Open);
                        }
                        break;

                }
            }
            catch (SocketException e)
            {
                // If starting to receive fails, the socket is closed and Error and then the
                // exception are reported. A socket that is already disposed is ignored, and any
                // other exception is only logged.
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Receive Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Receive Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }
        }

        /// <summary>
        /// 异步接受TCP数据回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void Read_CallbackByTCP(IAsyncResult ar)
        {
            // The socket is taken from the state rather than from workSocket, so the loop stays
            // tied to the socket it started on.
            StateObject state = (StateObject)ar.AsyncState;
            Socket s = state.WorkSocket;
            try
            {
                // EndReceive returns the byte count; 0 means the peer shut the connection down.
                int revLen = s.EndReceive(ar);
                if (revLen > 0)
                {
                    // The next BeginReceive is armed only after receiveMethod returns, so the
                    // handler may read RevData directly but must copy anything it keeps.
                    receiveMethod(state.RevData, revLen);
                    s.BeginReceive(state.RevData, 0, state.Buffer_Size, SocketFlags.None, Read_CallbackByTCP, state);
                }
                else
                {//接受数据为零
                    // A zero-byte read is treated as a lost connection and reported as Error, not
                    // Close.
                    close(workSocket);
                    if (ChangeStateMethod != null)
                    {
                        ChangeStateMethod(WorkTypeState.Error);
                    }
                }
            }
            catch (SocketException e)
            {
                // Receive errors close the socket, and the loop ends there because no new receive
                // is armed.
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ReceiveData Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(s);
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ReceiveData Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }

        }

        /// <summary>
        /// 异步接受UDP数据回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void Read_CallbackByUDP(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket s = state.WorkSocket;
            try
            {
                // EndReceiveFrom overwrites tempRemoteRevEP with this datagram's sender before the
                // data is dispatched.
                int revLen = s.EndReceiveFrom(ar, ref tempRemoteRevEP);
                if (revLen > 0)
                {
                    // Server mode hands the data and its sender to udpListenCallBackDelMethod;
                    // every other mode hands the data to receiveMethod.
                    if (mode == ModeState.Server)
                    {
                        udpListenCallBackDelMethod(state.RevData, revLen, tempRemoteRevEP);
                    }
                    else
                    {
                        receiveMethod(state.RevData, revLen);
                    }
                    // Re-arming after dispatch reuses the same buffer and endpoint field, so both
                    // are valid only inside the delegate call.
                    s.BeginReceiveFrom(state.RevData, 0, state.Buffer_Size, SocketFlags.None, ref tempRemoteRevEP, Read_CallbackByUDP, state);
                }
            }
            catch (SocketException e)
            {
                // For this one error code the loop re-arms the receive with the same state and
                // does not close, log or report anything; a socket closed meanwhile ends it. Any
                // other SocketException ends UDP reception for this socket.
                if (e.SocketErrorCode == SocketError.ConnectionReset)
                {
                    try
                    {
                        s.BeginReceiveFrom(state.RevData, 0, state.Buffer_Size, SocketFlags.None, ref tempRemoteRevEP, Read_CallbackByUDP, state);
                    }
                    catch (ObjectDisposedException )
                    {
                    }
                }
                else
                {
                    Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ReceiveData Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                    close(s);
                    if (ChangeStateMethod != null)
                    {
                        ChangeStateMethod(WorkTypeState.Error);
                    }
                    if (SocketErrorMethod != null)
                    {
                        SocketErrorMethod(e);
                    }
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ReceiveData Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }
        }

        /// <summary>
        /// 启动服务端
        /// </summary>
        internal void StartServer(object o)
        {
            try
            {
                switch (protocolType)
                {
                    case MyconnType.TCP:
                        // Creates a new listening socket on each call, in the address family of
                        // localPoint.
                        workSocket = new Socket(localPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        // DontLinger set to true makes closing the socket not wait for unsent
                        // data.
                        workSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);
                        workSocket.Bind(localPoint);
                        // Lets the system queue up to 1000 pending connections before they are
                        // accepted.
                        workSocket.Listen(1000);
                        if (ChangeStateMethod != null)
                        {
                            ChangeStateMethod(WorkTypeState.Open);
                        }
                        isClose = false;//表示套接字正在运行
                        // Only one BeginAccept is outstanding at a time: allDone is reset, an
                        // accept is posted, and this thread blocks until listen_Callback sets the
                        // event. The loop then checks isClose and posts the next accept, so the
                        // calling thread stays blocked for the server's whole lifetime.
                        while (!isClose)
                        {
                            allDone.Reset();
                            workSocket.BeginAccept(listen_Callback, o);
                            allDone.WaitOne();
                        }
                        break;
                    case MyconnType.UDP:
                    case MyconnType.UDP组播:
                        isBsdUrgent = false;

                        // ConnectServer creates the unbound datagram socket and reports it as
                        // connected; ReceiveData then binds it and starts the receive loop. That
                        // is why the two calls must come in this order.
                        ConnectServer();
                        ReceiveData();

                        break;
                }
            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Remote Connect to me Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                // When StopServer has set isClose, the exception comes from closing the listener
                // and is only logged.
                if (!isClose)
                {
                    //不是用户关闭服务器,显示错误信息
                    if (ChangeStateMethod != null)
                    {
                        ChangeStateMethod(WorkTypeState.Error);
                    }
                    // Close runs before the message box, so the socket is released while the modal
                    // dialog blocks this thread.
                    Close();
                    MessageBox.Show(e.Message);
                    if (SocketErrorMethod != null)
                    {
                        SocketErrorMethod(e);
                    }
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// Hand-off signal between StartServer's accept loop and listen_Callback. It is a
        /// manual-reset event, so StartServer resets it before each accept.
        /// </summary>
        private ManualResetEvent allDone = new ManualResetEvent(false);

        /// <summary>
        /// 异步接受回调
        /// </summary>
        /// <param name="ar"></param>
        private void listen_Callback(IAsyncResult ar)
        {
            try
            {
                // Set comes first so the accept loop wakes even when EndAccept throws. After
                // StopServer closes the listener, EndAccept fails, the exception is swallowed
                // below, and the loop sees isClose as true and ends.
                allDone.Set();
                object o = ar.AsyncState;
                // EndAccept is called on workSocket; the async state carries StartServer's
                // argument, not the listener.
                Socket s = workSocket.EndAccept(ar);
                if (tcpListenCallBackDelMethod != null)
                {
                    // From here on the accepted socket belongs to the handler; this class keeps no
                    // reference to it.
                    tcpListenCallBackDelMethod(o, s);
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// 停止server
        /// </summary>
        internal void StopServer(object o, StopServerDel stopServerMethod)
        {
            // Only TCP has an accept loop to end; UDP stops by disconnecting its single socket.
            if (protocolType == MyconnType.TCP)
            {
                if (workSocket != null)
                {
                    try
                    {
                        // Guards against a second stop: only the first call made while the server
                        // is running closes the socket and reports.
                        if (!isClose)
                        {
                            // isClose is set before the close so that both the accept loop and
                            // StartServer's error handler see a user stop.
                            isClose = true;
                            close(workSocket);
                            if (stopServerMethod != null)
                            {
                                // stopServerMethod runs before the Close state is reported.
                                stopServerMethod(o);
                            }
                            if (ChangeStateMethod != null)
                            {
                                ChangeStateMethod(WorkTypeState.Close);
                            }
                            if (Program.ISLOG)
                                Log.WriteLog(DateTime.Now.ToString("HH:mm:ss") + "-------Stop Server:" + Program.GetLocalName(this));
                        }
                    }
                    catch (SocketException e)
                    {
                        Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Stop Server Error:" + e.Message + "(" + Program.GetLocalName(this) + ")");
                        if (ChangeStateMethod != null)
                        {
                            ChangeStateMethod(WorkTypeState.Error);
                        }
                        if (SocketErrorMethod != null)
                        {
                            SocketErrorMethod(e);
                        }
                    }
                    catch (ObjectDisposedException )
                    {
                    }
                    catch (CanNotFindNodeException )
                    {
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Stop Server Error:" + e.Message + "(" + Program.GetLocalName(this) + ")");
                    }
                }
            }
            else
            {
                // For UDP, the disconnect reports its state change and raises DisConnectedMethod
                // before stopServerMethod runs.
                DisConnectServer();
                if (stopServerMethod != null)
                {
                    stopServerMethod(o);
                }
            }
        }

        /// <summary>
        /// 发送文件
        /// </summary>
        /// <param name="fileStream">要发送的文件流</param>
        internal void SendData(FileStream fileStream)
        {
            // Starts a new transfer: sentCount goes back to 0, and the stream is kept for the
            // callbacks, which read on from where this first read ends.
            sentCount = 0;//已发送字节数
            sendFileStream = fileStream;
            try
            {
                Socket s = workSocket;
                int fileLen = 0;

                // Branches on the socket's actual protocol, so a UDP组播 socket takes the UDP branch
                // and sends to remotePoint.
                switch (s.ProtocolType)//根据套接字的使用协议分类发送文件
                {
                    case ProtocolType.Tcp:
                        StateObject state = new StateObject();
                        state.WorkSocket = s;
                        byte[] fileByteStream = new byte[state.Buffer_Size];
                        // Reads up to one buffer; a read of 0 means the file is empty or the
                        // stream is already at its end.
                        if ((fileLen = sendFileStream.Read(fileByteStream, 0, state.Buffer_Size)) > 0)
                        //把字节读入到fileByteStream中,返回数据字节数
                        {
                            s.BeginSend(fileByteStream, 0, fileLen, SocketFlags.None, sendFileCallbackByTCP, state);
                            //从fileByteStream的第0个位置开始,取fileLen长度的数据字节到远程设备,
                            //完成后调用sendFileCallbackByTCP,发送结果保存到state中
                        }
                        else
                        {//文件传送完毕
                            // An empty file completes at once with (0, true) and sends nothing.
                            MethodAfterSendStop(0, true);
                            sentCount = 0;
                            return;
                        }
                        break;
                    case ProtocolType.Udp:
                        StateObject state2 = new StateObject();
                        state2.WorkSocket = s;
                        byte[] fileByteStream2 = new byte[state2.Buffer_Size];
                        if ((fileLen = sendFileStream.Read(fileByteStream2, 0, state2.Buffer_Size)) > 0)
                        {
                            // Each chunk goes to remotePoint as a single datagram of at most
                            // Buffer_Size bytes.
                            s.BeginSendTo(fileByteStream2, 0, fileLen, SocketFlags.None, remotePoint, sendFileCallbackByUDP, state2);
                        }
                        else
                        {//文件传送完毕
                            MethodAfterSendStop(0, true);
                            sentCount = 0;
                            return;
                        }
                        break;
                }
            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data">要发送的数据</param>
        internal void SendData(byte[] data)
        {
            // Starts a byte transfer cut into chunks of at most Buffer_Size bytes, each sent from
            // offset sentCount.
            sentCount = 0;//已发送字节数
            sendStringStream = data;
            try
            {
                Socket s = workSocket;
                int dataLen = 0;

                switch (s.ProtocolType)//根据套接字的使用协议分类发送数据
                {
                    case ProtocolType.Tcp:
                        StateObject state = new StateObject();
                        state.WorkSocket = s;
                        // The first chunk is min(Length, Buffer_Size) bytes from offset 0. With a
                        // 2500-byte array and a buffer size of 1024, this sends 1024. An empty
                        // array sends 0 bytes, and the callback then completes because 0 equals
                        // Length.
                        if (sendStringStream.Length < state.Buffer_Size)
                        {
                            dataLen = sendStringStream.Length;
                        }
                        else
                        {
                            dataLen = state.Buffer_Size;
                        }
                        // On completion, sendStringCallbackByTCP continues and sends the rest.
                        s.BeginSend(sendStringStream, 0, dataLen, SocketFlags.None, sendStringCallbackByTCP, state);
                        break;
                    case ProtocolType.Udp:
                        StateObject state2 = new StateObject();
                        state2.WorkSocket = s;
                        if (sendStringStream.Length < state2.Buffer_Size)
                        {
                            dataLen = sendStringStream.Length;
                        }
                        else
                        {
                            dataLen = state2.Buffer_Size;
                        }
                        // For UDP each chunk is a separate datagram, so a long array reaches the
                        // peer as several datagrams.
                        s.BeginSendTo(sendStringStream, 0, dataLen, SocketFlags.None, remotePoint, sendStringCallbackByUDP, state2);
                        break;
                }
            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }
        }

        /// <summary>
        /// 异步发送文件回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void sendFileCallbackByTCP(IAsyncResult ar)
        {
            // One link in the file send chain: end the previous send, report it, honour stop and
            // pause, then read the next chunk and send it with the same state.
            StateObject state = (StateObject)ar.AsyncState;
            Socket s = state.WorkSocket;
            int fileLen = 0;//已经读取的文件字节数
            try
            {
                int bytesSend = s.EndSend(ar);//异步发送结束
                // Progress is reported before sentCount is updated.
                MethodAfterSendStop(bytesSend, false);//发送数据监视点
                sentCount += bytesSend;
                // Stop is checked only after a chunk completes, so it takes effect between chunks.
                if (isSendStop)
                { //跳出发送
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    isSendStop = false;
                    return;
                }
                // Sleeping here holds this callback's thread. If isSendStop is set during a pause,
                // it is seen only after the next chunk has been sent.
                while (isSendPause)
                {
                    Thread.Sleep(500);
                }
                byte[] fileByteStream = new byte[state.Buffer_Size];
                // End of file (Read returns 0) ends the chain with (0, true) and resets sentCount.
                if ((fileLen = sendFileStream.Read(fileByteStream, 0, state.Buffer_Size)) > 0)
                {
                    //从fileByteStream的第0个位置开始,取fileLen长度的数据字节到远程设备,完成后调用sendFileCallbackByTCP,发送结果保存到state中
                    s.BeginSend(fileByteStream, 0, fileLen, SocketFlags.None, sendFileCallbackByTCP, state);
                }
                else
                {//文件传送完毕
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    return;
                }
            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);

                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }
        }

        /// <summary>
        /// 异步发送文件回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void sendFileCallbackByUDP(IAsyncResult ar)
        {
            // Same chain as sendFileCallbackByTCP, except that each chunk goes out with
            // BeginSendTo to remotePoint as its own datagram.
            StateObject state = (StateObject)ar.AsyncState;
            Socket s = state.WorkSocket;
            int fileLen = 0;//已经读取的文件字节数
            try
            {
                int bytesSend = s.EndSendTo(ar);//异步发送结束
                MethodAfterSendStop(bytesSend, false);//发送数据监视
                sentCount += bytesSend;
                if (isSendStop) //跳出发送
                {
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    isSendStop = false;
                    return;
                }
                while (isSendPause)
                {
                    Thread.Sleep(500);
                }

                byte[] fileByteStream = new byte[state.Buffer_Size];
                if ((fileLen = sendFileStream.Read(fileByteStream, 0, state.Buffer_Size)) > 0)
                {//把字节读入到fileByteStream中,返回数据字节数
                    s.BeginSendTo(fileByteStream, 0, fileLen, SocketFlags.None, remotePoint, sendFileCallbackByUDP, state);
                    //从fileByteStream的第0个位置开始,取fileLen长度的数据字节到远程设备
                    //完成后调用sendFileCallbackByUDP,发送结果保存到state中
                }
                else
                {//文件传送完毕
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    return;
                }
            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);

                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }
        }

        /// <summary>
        /// 异步发送数据回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void sendStringCallbackByTCP(IAsyncResult ar)
        {
            // Continues a byte-array transfer. sentCount, the sum of all confirmed chunks, is both
            // the progress total and the offset of the next chunk.
            StateObject state = (StateObject)ar.AsyncState;
            Socket s = state.WorkSocket;
            int dataLen = 0;//本次发送的字节数
            try
            {
                int bytesSend = s.EndSend(ar);//异步发送结束
                MethodAfterSendStop(bytesSend, false);//发送数据监视
                sentCount += bytesSend;
                if (isSendStop) //跳出发送
                {
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    isSendStop = false;
                    return;
                }
                while (isSendPause)
                {
                    Thread.Sleep(500);
                }
                // sentCount equal to Length means every byte has gone out, so the chain ends with
                // (0, true).
                if (sendStringStream.Length == sentCount)
                {
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    return;
                }
                // Worked example with Length 2500 and a buffer size of 1024. After the first
                // chunk, sentCount is 1024 and 2500 < 2048 is false, so another 1024 bytes go from
                // offset 1024. Then sentCount is 2048 and 2500 < 3072 is true, so the last 452
                // bytes go from offset 2048. The next callback sees 2500 == 2500 and finishes.
                if (sendStringStream.Length < state.Buffer_Size + sentCount)
                {
                    dataLen = sendStringStream.Length - (int)sentCount;
                }
                else
                {
                    dataLen = state.Buffer_Size;
                }

                // Because the offset is sentCount, a chunk that EndSend reports as only partly
                // sent is resumed from the first unsent byte.
                s.BeginSend(sendStringStream, (int)sentCount, dataLen, SocketFlags.None, sendStringCallbackByTCP, state);

            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);

                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }


        }

        /// <summary>
        /// 异步发送数据回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void sendStringCallbackByUDP(IAsyncResult ar)
        {
            // UDP counterpart of sendStringCallbackByTCP; the same offset arithmetic decides each
            // datagram's slice.
            StateObject state = (StateObject)ar.AsyncState;
            Socket s = state.WorkSocket;
            int dataLen = 0;//本次发送的字节数
            try
            {
                int bytesSend = s.EndSendTo(ar);//异步发送结束
                MethodAfterSendStop(bytesSend, false);//发送数据监视
                sentCount += bytesSend;
                if (isSendStop)
                { //跳出发送
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    isSendStop = false;
                    return;
                }
                while (isSendPause)
                {
                    Thread.Sleep(500);
                }
                if (sendStringStream.Length == sentCount)
                {
                    MethodAfterSendStop(0, true);
                    sentCount = 0;
                    return;
                }
                if (sendStringStream.Length < state.Buffer_Size + sentCount)
                {
                    dataLen = sendStringStream.Length - (int)sentCount;
                }
                else
                {
                    dataLen = state.Buffer_Size;
                }

                // Each slice goes to remotePoint as one datagram.
                s.BeginSendTo(sendStringStream, (int)sentCount, dataLen, SocketFlags.None, remotePoint, sendStringCallbackByUDP, state);

            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);

                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                if (SocketErrorMethod != null)
                {
                    SocketErrorMethod(e);
                }
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------Send Data Error:" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
            }

        }

        /// <summary>
        /// 向配置的远端建立主动连接
        /// </summary>
        internal void ConnectServer()
        {
            // The static lock stops two ConnectServer calls, on this instance or another, from
            // creating sockets at the same time.
            lock (SynObject)
            {
                // A workType of Close disables connecting entirely; nothing is created or
                // reported.
                if (workType != WorkTypeState.Close)
                {
                    try
                    {
                        switch (protocolType)
                        {
                            case MyconnType.TCP:
                                // Each call builds a new socket and assigns it to workSocket.
                                workSocket = new Socket(localPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                                workSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);
                                // Binding before BeginConnect makes the outgoing connection use
                                // localPoint as its source address and port.
                                workSocket.Bind(localPoint);//建立连接在绑定
                                if (isBsdUrgent)
                                {
                                    workSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.BsdUrgent, true);
                                }
                                // The socket itself is the async state, so Connect_Callback ends
                                // the connect on the exact socket that started it.
                                workSocket.BeginConnect(remotePoint, Connect_Callback, workSocket);
                                break;//请求连接
                            case MyconnType.UDP:
                            case MyconnType.UDP组播:
                                // UDP has no connect step: the socket is only created here and
                                // left unbound for ReceiveData, and the sender field is reset.
                                workSocket = new Socket(localPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                                tempRemoteRevEP = new IPEndPoint(IPAddress.Any, 0);
                                if (ConnectedMethod != null)
                                {
                                    // Connected is reported right away because there is no
                                    // handshake to wait for.
                                    ConnectedMethod(true);
                                }
                                break;

                        }
                    }
                    catch (SocketException e)
                    {
                        // A failed bind or connect start closes the socket, reports Error and
                        // passes false to ConnectedMethod.
                        Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ConnectServer Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                        close(workSocket);
                        if (ChangeStateMethod != null)
                        {
                            ChangeStateMethod(WorkTypeState.Error);
                        }
                        ConnectedMethod(false);
                    }
                    catch (ObjectDisposedException )
                    {
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ConnectServer Error :" + e.Message);
                    }
                }
            }
        }


        /// <summary>
        /// 与远端建立连接后回调函数。
        /// </summary>
        /// <param name="ar"></param>
        private void Connect_Callback(IAsyncResult ar)
        {
            Socket connSocket = (Socket)ar.AsyncState;
            try
            {
                // If the connection fails, EndConnect throws a SocketException, which the handler
                // below turns into Error and false. Receiving does not start here; ReceiveData has
                // to be called separately.
                connSocket.EndConnect(ar);
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Open);
                }
                ConnectedMethod(true);
            }
            catch (SocketException e)
            {
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ConnectServer Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                close(workSocket);
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
                ConnectedMethod(false);
            }
            catch (ObjectDisposedException )
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------ConnectServer Error :" + e.Message);
            }

        }

        /// <summary>
        /// 断开连接
        /// </summary>
        internal void DisConnectServer()
        {
            // The close is skipped when no socket exists, but the state change, the log entry and
            // DisConnectedMethod below still run.
            if (workSocket != null)
            {
                try
                {
                    close(workSocket);
                }
                catch (SocketException e)
                {
                    Log.WriteError(DateTime.Now.ToString("HH:mm:ss") + "-------DisConnectServer Error :" + e.Message + " Local:" + Program.GetLocalName(this) + " Remote:" + Program.GetRemoteName(this));
                    if (ChangeStateMethod != null)
                    {
                        ChangeStateMethod(WorkTypeState.Error);
                    }
                    if (SocketErrorMethod != null)
                    {
                        SocketErrorMethod(e);
                    }
                }
                catch (ObjectDisposedException )
                {
                }
            }
            // A disconnect counts as a normal Close in Client and Server mode but as Error in
            // ServerClient mode; any other mode reports no state.
            if (mode == ModeState.Client || mode == ModeState.Server)
            {
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Close);
                }
            }
            else if (mode == ModeState.ServerClient)
            {
                if (ChangeStateMethod != null)
                {
                    ChangeStateMethod(WorkTypeState.Error);
                }
            }
            if (Program.ISLOG)
                Log.WriteLog(DateTime.Now.ToString("HH:mm:ss") + "-------DisConnectServer :" + Program.GetLocalName(this));
            if (DisConnectedMethod != null)
            {
                DisConnectedMethod();
            }
        }

        /// <summary>
        /// Entry point to close for the current workSocket, with the same rule for a UDP socket in
        /// ServerClient mode.
        /// </summary>
        internal void Close()
        {
            close(workSocket);
        }


        /// <summary>
        /// Closes a socket quietly: null does nothing and any exception is swallowed.
        /// </summary>
        private void close(Socket s)
        {
            try
            {
                if (s != null)
                {
                    // workSocket is closed only for TCP or when Mode is not ServerClient, so a UDP
                    // workSocket in ServerClient mode stays open. Any other non-null socket is
                    // closed.
                    if (s == workSocket)
                    {
                        //TCP类型,或不是服务端派生的UDP客户端,直接关闭
                        if (PType == MyconnType.TCP || Mode != ModeState.ServerClient)
                        {
                            // Close(0) closes the socket at once without waiting for queued data.
                            s.Close(0);
                        }
                    }
                    else
                    {//不是的话直接关闭
                        s.Close(0);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
