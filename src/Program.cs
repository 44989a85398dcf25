/*
 * Starts the application and holds its global state: the connection lists by role, the settings
 * loaded from Settings.xml beside the executable, the culture and the shortcut table. Main loads
 * the settings before it builds Form1, so the values are set before the form exists. When a TCP
 * server accepts a socket or a UDP server hears a sender, an AddServerClient overload moves to the
 * UI thread with Invoke, finds or reuses a connection, and hands it to addServerClient.
 * addServerClient registers the connection and opens or reactivates its window. StopServer gives
 * the server stopServerClients as a callback, so the clients it accepted are closed along with it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace TCPUDP
{
    /// <summary>
    /// 程序入口，保存全部连接与设置
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// 程序所在的目录，设置文件与Log目录都在其下
        /// </summary>
        internal static string PATH = Application.StartupPath;
        internal static Form1 form1;
        /// <summary>
        /// Each list holds one role; NewConnForm.ListOf picks among them by ModeState.
        /// </summary>
        internal static List<MyConnection> Servers = new List<MyConnection>();
        internal static List<MyConnection> Clients = new List<MyConnection>();
        internal static List<MyConnection> ServerClients = new List<MyConnection>();
        /// <summary>
        /// 出错后保留窗口的服务端客户端(USINGBEFORE)
        /// </summary>
        internal static List<MyConnection> ErrorServerClients = new List<MyConnection>();
        /// <summary>
        /// These settings fields are filled by LoadSettings and written back by SaveSettings.
        /// </summary>
        internal static int BUFFER_SIZE;
        internal static bool ISLOG;
        internal static bool ISRETRY;
        internal static int RETRYTIMES;
        /// <summary>
        /// 重连间隔，单位秒
        /// </summary>
        internal static int RETRYTIMEOUT;
        /// <summary>
        /// UDP服务端为每个发送方建立一个客户端
        /// </summary>
        internal static bool ISEVERYONE;
        /// <summary>
        /// 同一地址重新连入时使用出错前的窗口
        /// </summary>
        internal static bool USINGBEFORE;
        /// <summary>
        /// Forms and messages compare only its Name with zh-CHS and zh-CHT; any other culture shows
        /// English.
        /// </summary>
        internal static CultureInfo cultureInfo;
        /// <summary>
        /// 按ShortcutKeyType的值排列的快捷键
        /// </summary>
        internal static MyShortcutKey[] MyShortcutKeys = new MyShortcutKey[]
        {
            new MyShortcutKey(false, true, false, Keys.N),
            new MyShortcutKey(false, true, false, Keys.S),
            new MyShortcutKey(false, false, false, Keys.F5),
            new MyShortcutKey(false, false, true, Keys.F5),
            new MyShortcutKey(false, false, false, Keys.Delete),
            new MyShortcutKey(false, true, false, Keys.O),
            new MyShortcutKey(false, true, false, Keys.D),
            new MyShortcutKey(false, true, true, Keys.D),
            new MyShortcutKey(false, false, true, Keys.Delete),
            new MyShortcutKey(false, true, false, Keys.Q)
        };

        [STAThread]
        private static void Main()
        {
            // Visual styles must be enabled before any control is created.
            Application.EnableVisualStyles();
            LoadSettings();
            form1 = new Form1();
            Application.Run(form1);
        }

        private static string SettingsFile
        {
            get
            {
                return PATH + @"\Settings.xml";
            }
        }

        /// <summary>
        /// 读取设置，缺少或无法解析的值使用默认值
        /// </summary>
        internal static void LoadSettings()
        {
            MySettings settings = new MySettings(SettingsFile);
            // Defaults are buffer size 1024, no log, no retry, 0 retries, a 5-second interval, one
            // client per UDP sender and no window reuse.
            BUFFER_SIZE = GetInt(settings, "BUFFER_SIZE", 1024);
            ISLOG = GetBool(settings, "ISLOG", false);
            ISRETRY = GetBool(settings, "ISRETRY", false);
            RETRYTIMES = GetInt(settings, "RETRYTIMES", 0);
            RETRYTIMEOUT = GetInt(settings, "RETRYTIMEOUT", 5);
            ISEVERYONE = GetBool(settings, "ISEVERYONE", true);
            USINGBEFORE = GetBool(settings, "USINGBEFORE", false);
            // A Language value the CultureInfo constructor rejects falls back to CurrentUICulture
            // instead of stopping startup.
            try
            {
                cultureInfo = new CultureInfo(settings.GetValue("Language"));
            }
            catch
            {
                cultureInfo = CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        internal static void SaveSettings()
        {
            MySettings settings = new MySettings(SettingsFile);
            // bool.ToString writes True or False, which GetBool's bool.TryParse reads back, and
            // the culture Name round-trips through the CultureInfo constructor.
            settings.SetValue("BUFFER_SIZE", BUFFER_SIZE.ToString());
            settings.SetValue("ISLOG", ISLOG.ToString());
            settings.SetValue("ISRETRY", ISRETRY.ToString());
            settings.SetValue("RETRYTIMES", RETRYTIMES.ToString());
            settings.SetValue("RETRYTIMEOUT", RETRYTIMEOUT.ToString());
            settings.SetValue("ISEVERYONE", ISEVERYONE.ToString());
            settings.SetValue("USINGBEFORE", USINGBEFORE.ToString());
            settings.SetValue("Language", cultureInfo.Name);
            settings.Save();
        }

        private static int GetInt(MySettings settings, string types, int defaultValue)
        {
            int value;
            // Text TryParse can't read, such as "abc" or a number beyond int range, gives
            // defaultValue.
            return int.TryParse(settings.GetValue(types), out value) ? value : defaultValue;
        }

        private static bool GetBool(MySettings settings, string types, bool defaultValue)
        {
            bool value;
            return bool.TryParse(settings.GetValue(types), out value) ? value : defaultValue;
        }

        internal static string GetLocalName(MySocket s)
        {
            // An unset end point gives an empty string instead of throwing.
            return s.LocalPoint == null ? "" : s.LocalPoint.ToString();
        }

        internal static string GetRemoteName(MySocket s)
        {
            return s.RemotePoint == null ? "" : s.RemotePoint.ToString();
        }

        private delegate MyConnection AddServerClientDel(MyConnection server, Socket s);

        /// <summary>
        /// TCP服务端接受的套接字成为名为"ip:port"的客户端。USINGBEFORE时同一地址取回出错前的窗口。
        /// Called on a socket thread: the window is built on the UI thread.
        /// </summary>
        internal static MyConnection AddServerClient(MyConnection server, Socket s)
        {
            if (form1.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run this same method, then returns its
                // result, so the socket thread gets the connection synchronously.
                return (MyConnection)form1.Invoke(new AddServerClientDel(AddServerClient), server, s);
            }
            IPEndPoint remote = (IPEndPoint)s.RemoteEndPoint;
            MyConnection conn = null;
            if (USINGBEFORE)
            {
                conn = ErrorServerClients.Find(delegate (MyConnection e)
                {
                    // The port is ignored, so a client reconnecting from another port of the same
                    // host still matches, provided its old window is still alive.
                    return e.ServerConn == server && e.RemotePoint.Address.Equals(remote.Address)
                        && e.DocForm != null && !e.DocForm.IsDisposed;
                });
                // Removing null when nothing matched just returns false; a match is taken out so
                // it cannot be handed out twice.
                ErrorServerClients.Remove(conn);
            }
            return addServerClient(server, s, remote, conn);
        }

        private delegate MyConnection AddUdpServerClientDel(MyConnection server, EndPoint ep);

        /// <summary>
        /// UDP服务端收到数据时取得发送方的客户端：ISEVERYONE时每个发送方一个，否则整个服务端一个。
        /// The accepted client shares the server's socket.
        /// </summary>
        internal static MyConnection AddServerClient(MyConnection server, EndPoint ep)
        {
            if (form1.InvokeRequired)
            {
                return (MyConnection)form1.Invoke(new AddUdpServerClientDel(AddServerClient), server, ep);
            }
            IPEndPoint remote = (IPEndPoint)ep;
            MyConnection conn = ServerClients.Find(delegate (MyConnection c)
            {
                // With ISEVERYONE false, any client of this server matches, so all senders share
                // the one named after the first; with it true, address and port must both match.
                return c.ServerConn == server && (!ISEVERYONE || c.RemotePoint.Equals(remote));
            });
            if (conn != null)
            {
                return conn;
            }
            // The new client shares the server's socket, and its end point is a fresh IPEndPoint
            // rather than ep itself.
            return addServerClient(server, server.WorkSocket, new IPEndPoint(remote.Address, remote.Port), null);
        }

        /// <summary>
        /// 加入服务端客户端列表并打开其窗口；before是出错前保留的连接，或为null
        /// </summary>
        private static MyConnection addServerClient(MyConnection server, Socket s, IPEndPoint remote, MyConnection before)
        {
            // Reusing before keeps its existing DocForm, while the fields set below are
            // overwritten.
            MyConnection conn = before ?? new MyConnection();
            conn.Mode = ModeState.ServerClient;
            conn.PType = server.PType;
            conn.ServerConn = server;
            conn.WorkSocket = s;
            conn.LocalPoint = server.LocalPoint;
            conn.RemotePoint = remote;
            conn.Name = remote.Address + ":" + remote.Port;
            ServerClients.Add(conn);
            // Only a new client gets a window from DummyMain; a reused one is retitled and brought
            // forward through ActiveMain.
            if (before == null)
            {
                new DummyMain(conn);
            }
            else
            {
                conn.DocForm.Text = conn.DocForm.TabText = conn.Name;
                form1.ActiveMain = conn.DocForm;
            }
            form1.m_workerWindow.RefreshWorker(conn, RefreshType.Create);
            // Unlike NewConnForm.CreateConn, the entry is also marked Open at once.
            form1.m_workerWindow.ChangeState(conn, WorkTypeState.Open);
            return conn;
        }

        /// <summary>
        /// 停止服务端，并断开、移除它接受的客户端
        /// </summary>
        internal static void StopServer(MyConnection server)
        {
            // server is passed both as target and as argument, and stopServerClients matches
            // clients against the object it receives.
            server.StopServer(server, new MySocket.StopServerDel(stopServerClients));
        }

        private static void stopServerClients(object o)
        {
            // ServerConn == o compares references; FindAll returns a separate list, so the loop
            // doesn't iterate ServerClients itself while clients are closed.
            foreach (MyConnection conn in ServerClients.FindAll(delegate (MyConnection c) { return c.ServerConn == o; }))
            {
                conn.Close();
                form1.m_workerWindow.ChangeState(conn, WorkTypeState.Close);
            }
        }
    }
}
