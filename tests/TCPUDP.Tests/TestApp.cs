/*
 * Test base class that opens the program's main form in a fresh temporary settings folder after
 * emptying the static connection lists in Program. Tests drive the form through its menu handlers,
 * and reach private fields and methods through reflection. A WinForms timer closes every message
 * box as it appears and records its text. Dispose disconnects everything, stops the servers and
 * deletes the folder. It then fails the test if any message box appeared that Messages did not
 * collect. Parallel test runs are disabled because every test shares Program's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TCPUDP.Tests
{
    /// <summary>
    /// Starts the program as Main does, on the test's thread, with its settings in a folder of
    /// its own, and waits for socket callbacks by pumping that thread's messages.
    /// </summary>
    public abstract class TestApp : IDisposable
    {
        internal Form1 form;
        private List<string> shown = new List<string>();
        private System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();

        protected TestApp()
        {
            // The "N" format gives 32 hex digits without dashes, so each test gets a folder of its
            // own and no settings carry over from another test.
            Program.PATH = Path.Combine(Path.GetTempPath(), "tcpudp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Program.PATH);
            // These lists are static and live for the whole test process, so they are emptied
            // before each test starts.
            Program.Servers.Clear();
            Program.Clients.Clear();
            Program.ServerClients.Clear();
            Program.ErrorServerClients.Clear();
            Program.LoadSettings();
            Program.cultureInfo = new System.Globalization.CultureInfo("en");
            form = Program.form1 = new Form1();
            form.Show();
            closer.Interval = 50;
            // The timer only ticks while the test thread pumps messages, inside WaitFor or Pump.
            // The modal box is closed there so it cannot block the test.
            closer.Tick += delegate
            {
                // OpenForms is copied with ToArray because closing a form changes the collection
                // while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        // The box is found by its type name and its text is read from the private
                        // field msgbox_text.
                        shown.Add(Get<string>(f, "msgbox_text"));
                        f.Close();
                    }
                }
            };
            closer.Start();
        }

        public void Dispose()
        {
            // Pending socket callbacks are handled first, so teardown does not run in the middle
            // of one.
            Pump(100);
            form.m_DelAllConnect_Click(null, null);
            // The loop runs over a copy, so Servers can change while StopServer runs.
            foreach (MyConnection s in Program.Servers.ToArray())
            {
                Program.StopServer(s);
            }
            Pump(100);
            form.Dispose();
            closer.Dispose();
            Directory.Delete(Program.PATH, true);
            // This check runs after the folder is deleted, so a failure here still leaves no files
            // behind.
            Assert.Empty(shown);
        }

        /// <summary>
        /// Creates a server and starts it from the menu, as a user does.
        /// </summary>
        internal MyConnection StartServer(MyconnType type, int port, string group = "")
        {
            MyConnection s = NewConnForm.CreateConn(ModeState.Server, type, "127.0.0.1", port.ToString(), "", group);
            Select(s);
            form.m_StartServer_Click(null, null);
            // Waits up to 5 s for the server to open and for its tree icon to become 6. The new
            // server is taken to be the first node under root 1, the servers root in a fresh form.
            Assert.True(WaitFor(() => s.WorkType == WorkTypeState.Open && Tree.Nodes[1].Nodes[0].ImageIndex == 6));
            return s;
        }

        /// <summary>
        /// Creates a client of 127.0.0.1:port (of group:port for multicast) and connects it from
        /// the menu.
        /// </summary>
        internal MyConnection Connect(int port, MyconnType type = MyconnType.TCP, string localPort = "0", string group = "")
        {
            // Connect does not wait for the connection to open; callers wait on WorkType
            // themselves.
            MyConnection c = NewConnForm.CreateConn(ModeState.Client, type, "127.0.0.1", port.ToString(), localPort, group);
            Select(c);
            form.m_Connect_Click(null, null);
            return c;
        }

        /// <summary>
        /// A TCP listener on 127.0.0.1, kept in peer, and a client connected to it.
        /// </summary>
        internal TcpListener peer;

        internal MyConnection Open()
        {
            // Port 0 lets the OS choose the port, which is read back from LocalEndpoint. The
            // listener never accepts here, so the test accepts from peer itself.
            peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            MyConnection c = Connect(((IPEndPoint)peer.LocalEndpoint).Port);
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Open));
            return c;
        }

        /// <summary>
        /// Polls the condition, then pumps messages and sleeps 10 ms between checks. It returns
        /// false once the deadline passes with the condition still false, so the default 5000 ms
        /// allows about 500 checks.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        internal static void Pump(int ms)
        {
            // The condition is never true, so this always pumps for the full ms.
            WaitFor(() => false, ms);
        }

        internal static T Get<T>(object o, string name)
        {
            // Only non-public instance fields declared on the runtime type are found. If the name
            // is missing, GetField returns null and the call throws.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        internal static void Call(object o, string name, params object[] args)
        {
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// The texts of the message boxes that action showed; each was closed at once.
        /// </summary>
        internal List<string> Messages(Action action)
        {
            // The list is cleared before and after the action, so these boxes are neither mixed
            // with earlier ones nor counted again by Dispose.
            shown.Clear();
            action();
            // 200 ms covers several 50 ms timer ticks, so boxes shown by the action are collected.
            Pump(200);
            List<string> texts = new List<string>(shown);
            shown.Clear();
            return texts;
        }

        /// <summary>
        /// Returns a port the OS just had free and then released it. Another socket could take it
        /// before the test binds.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        internal TreeView Tree
        {
            get { return (TreeView)form.m_workerWindow.Controls["treeView1"]; }
        }

        internal static string Received(MyConnection m)
        {
            return Get<TextBox>(m.DocForm, "txtReceive").Text;
        }

        internal static void Select(MyConnection m)
        {
            Program.form1.m_workerWindow.SelectedMyConn = m;
        }

        internal static void Send(MyConnection m, string text)
        {
            // Clearing first makes the send box hold exactly text. btnSend_Click is then invoked
            // with a null sender and null arguments.
            Get<BTextBox>(m.DocForm, "txtSend").Clear();
            Get<BTextBox>(m.DocForm, "txtSend").AppendText(text);
            Call(m.DocForm, "btnSend_Click", null, null);
        }

        /// <summary>
        /// Reads what a peer has been sent until count bytes are there, pumping meanwhile.
        /// </summary>
        internal static string Read(NetworkStream s, int count, int ms = 5000)
        {
            // Encoding.Default matches the encoding the tests use to build the texts they send.
            return Encoding.Default.GetString(ReadBytes(s, count, ms));
        }

        internal static byte[] ReadBytes(NetworkStream s, int count, int ms = 5000)
        {
            MemoryStream got = new MemoryStream();
            byte[] b = new byte[65536];
            WaitFor(() =>
            {
                // Drains every byte available on each poll. Only the count that Read returns is
                // copied out of b.
                while (s.DataAvailable)
                {
                    got.Write(b, 0, s.Read(b, 0, b.Length));
                }
                return got.Length >= count;
            }, ms);
            // This can return more than count bytes, or fewer if the wait timed out.
            return got.ToArray();
        }
    }
}
