/*
 * Connects the state-change and listen callbacks of the MySocket base class to the user interface.
 * State changes go to the worker window. Each accepted TCP socket or incoming UDP datagram is
 * registered through Program.AddServerClient, which returns the client connection. Data is shown
 * only when that connection has a DocForm that is not disposed.
 */
using System.Net;
using System.Net.Sockets;

namespace TCPUDP
{
    internal class MyConnection : MySocket
    {
        private string name;
        private DummyMain docForm;
        private MyConnection serverConn;
        private bool isAuto;

        internal MyConnection()
        {
            // Points the delegate fields inherited from MySocket at this instance's private
            // handlers, so calls through them reach this connection.
            ChangeStateMethod = new ChangeStateDel(this.changeState);
            tcpListenCallBackDelMethod = new TCPListenCallBackDel(this.tcpListenCallBack);
            udpListenCallBackDelMethod = new UDPListenCallBackDel(this.udpListenCallBack);
        }

        private void changeState(WorkTypeState state)
        {
            Program.form1.m_workerWindow.ChangeState(this, state);
        }

        internal DummyMain DocForm
        {
            get
            {
                return this.docForm;
            }
            set
            {
                this.docForm = value;
            }
        }

        internal bool IsAuto
        {
            get
            {
                return this.isAuto;
            }
            set
            {
                this.isAuto = value;
            }
        }

        internal string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        internal MyConnection ServerConn
        {
            get
            {
                return this.serverConn;
            }
            set
            {
                this.serverConn = value;
            }
        }

        private void tcpListenCallBack(object o, Socket s)
        {
            // The listening connection arrives as an object and is cast, so any other type throws
            // InvalidCastException.
            MyConnection server = (MyConnection)o;
            MyConnection conn = Program.AddServerClient(server, s);
            // AddServerClient may return null, and the client may have no window or a closed one;
            // data is read only when a live window exists.
            if ((conn != null) && (conn.DocForm != null))
            {
                if (!conn.DocForm.IsDisposed)
                {
                    conn.DocForm.ReceiveData();
                }
            }
        }

        private void udpListenCallBack(byte[] data, int length, EndPoint ep)
        {
            // For UDP this connection is itself the server, and the sender's endpoint identifies
            // the client.
            MyConnection conn = Program.AddServerClient(this, ep);
            if ((conn == null) || (conn.DocForm == null) || conn.DocForm.IsDisposed)
            {
                // As for TCP, a datagram for a client without an open window is not shown.
                return;
            }
            // When one window is shared by all senders (ISEVERYONE off), each datagram is shown
            // with its sender's address and port.
            if (!Program.ISEVERYONE)
            {
                IPEndPoint ipe = (IPEndPoint)ep;
                conn.docForm.receiveData(data, length, ipe.Address.ToString() + ":" + ipe.Port);
            }
            else
            {
                conn.docForm.receiveData(data, length);
            }
        }
    }
}
