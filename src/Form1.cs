/*
 * The main window lays out the docking panels, with a connection tree and a property panel below
 * it, and turns its menu into actions on the connection selected in the tree. Menu items are
 * enabled by copying the Enabled state of the tree's context menu after the tree updates it. Each
 * handler checks the selected connection's mode and state again before acting. Language changes
 * set Program.cultureInfo and relabel every window. Closing stops the servers, closes the
 * connections and saves settings.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TCPUDP
{
    /// <summary>
    /// 主窗口：菜单、连接列表、属性面板与每个连接的文档窗口。The handlers are also called by
    /// DummyWorkerWindow with null sender and args, and act on its selected connection.
    /// </summary>
    internal class Form1 : Form
    {
        private System.ComponentModel.IContainer components = null;
        internal DockPanel dockPanel;
        internal DummyWorkerWindow m_workerWindow;
        internal DummyPropertyWindow m_propertyWindow;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem m_Conn;
        private ToolStripMenuItem m_NewClient;
        private ToolStripMenuItem m_NewServer;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem m_StartServer;
        private ToolStripMenuItem m_StopServer;
        private ToolStripMenuItem m_DelServer;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem m_Connect;
        private ToolStripMenuItem m_DisConnect;
        private ToolStripMenuItem m_DisconnectAll;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem m_DelConnect;
        private ToolStripMenuItem m_DelAllConnect;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem m_Exit;
        private ToolStripMenuItem m_Language;
        private ToolStripMenuItem m_Chs;
        private ToolStripMenuItem m_Cht;
        private ToolStripMenuItem m_English;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dockPanel = new DockPanel();
            this.menuStrip1 = new MenuStrip();
            this.m_Conn = new ToolStripMenuItem();
            this.m_NewClient = new ToolStripMenuItem();
            this.m_NewServer = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.m_StartServer = new ToolStripMenuItem();
            this.m_StopServer = new ToolStripMenuItem();
            this.m_DelServer = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.m_Connect = new ToolStripMenuItem();
            this.m_DisConnect = new ToolStripMenuItem();
            this.m_DisconnectAll = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.m_DelConnect = new ToolStripMenuItem();
            this.m_DelAllConnect = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.m_Exit = new ToolStripMenuItem();
            this.m_Language = new ToolStripMenuItem();
            this.m_Chs = new ToolStripMenuItem();
            this.m_Cht = new ToolStripMenuItem();
            this.m_English = new ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dockPanel
            // 
            this.dockPanel.Dock = DockStyle.Fill;
            this.dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            this.dockPanel.Location = new Point(0, 24);
            this.dockPanel.Name = "dockPanel";
            this.dockPanel.Size = new Size(792, 542);
            this.dockPanel.TabIndex = 1;
            this.dockPanel.Theme = new PlainTheme();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.m_Conn,
            this.m_Language});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(792, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // m_Conn
            // 
            this.m_Conn.DropDownItems.AddRange(new ToolStripItem[] {
            this.m_NewClient,
            this.m_NewServer,
            this.toolStripSeparator1,
            this.m_StartServer,
            this.m_StopServer,
            this.m_DelServer,
            this.toolStripSeparator2,
            this.m_Connect,
            this.m_DisConnect,
            this.m_DisconnectAll,
            this.toolStripSeparator3,
            this.m_DelConnect,
            this.m_DelAllConnect,
            this.toolStripSeparator4,
            this.m_Exit});
            this.m_Conn.Name = "m_Conn";
            this.m_Conn.Size = new Size(59, 20);
            // 
            // m_NewClient
            // 
            this.m_NewClient.Image = Properties.Resources.CreateConn;
            this.m_NewClient.Name = "m_NewClient";
            this.m_NewClient.Size = new Size(162, 22);
            this.m_NewClient.Click += new EventHandler(this.m_NewClient_Click);
            // 
            // m_NewServer
            // 
            this.m_NewServer.Image = Properties.Resources.Server;
            this.m_NewServer.Name = "m_NewServer";
            this.m_NewServer.Size = new Size(162, 22);
            this.m_NewServer.Click += new EventHandler(this.m_NewServer_Click);
            // 
            // m_StartServer
            // 
            this.m_StartServer.Enabled = false;
            this.m_StartServer.Image = Properties.Resources.start;
            this.m_StartServer.Name = "m_StartServer";
            this.m_StartServer.Size = new Size(162, 22);
            this.m_StartServer.Click += new EventHandler(this.m_StartServer_Click);
            // 
            // m_StopServer
            // 
            this.m_StopServer.Enabled = false;
            this.m_StopServer.Image = Properties.Resources.Stop;
            this.m_StopServer.Name = "m_StopServer";
            this.m_StopServer.Size = new Size(162, 22);
            this.m_StopServer.Click += new EventHandler(this.m_StopServer_Click);
            // 
            // m_DelServer
            // 
            this.m_DelServer.Enabled = false;
            this.m_DelServer.Image = Properties.Resources.DelServer;
            this.m_DelServer.Name = "m_DelServer";
            this.m_DelServer.Size = new Size(162, 22);
            this.m_DelServer.Click += new EventHandler(this.m_DelServer_Click);
            // 
            // m_Connect
            // 
            this.m_Connect.Enabled = false;
            this.m_Connect.Image = Properties.Resources.connect;
            this.m_Connect.Name = "m_Connect";
            this.m_Connect.Size = new Size(162, 22);
            this.m_Connect.Click += new EventHandler(this.m_Connect_Click);
            // 
            // m_DisConnect
            // 
            this.m_DisConnect.Enabled = false;
            this.m_DisConnect.Image = Properties.Resources.DisConnect;
            this.m_DisConnect.Name = "m_DisConnect";
            this.m_DisConnect.Size = new Size(162, 22);
            this.m_DisConnect.Click += new EventHandler(this.m_DisConnect_Click);
            // 
            // m_DisconnectAll
            // 
            this.m_DisconnectAll.Enabled = false;
            this.m_DisconnectAll.Image = Properties.Resources.DisConnectAll;
            this.m_DisconnectAll.Name = "m_DisconnectAll";
            this.m_DisconnectAll.Size = new Size(162, 22);
            this.m_DisconnectAll.Click += new EventHandler(this.m_DisconnectAll_Click);
            // 
            // m_DelConnect
            // 
            this.m_DelConnect.Enabled = false;
            this.m_DelConnect.Image = Properties.Resources.DelClient;
            this.m_DelConnect.Name = "m_DelConnect";
            this.m_DelConnect.Size = new Size(162, 22);
            this.m_DelConnect.Click += new EventHandler(this.m_DelConnect_Click);
            // 
            // m_DelAllConnect
            // 
            this.m_DelAllConnect.Enabled = false;
            this.m_DelAllConnect.Image = Properties.Resources.DelAllClient;
            this.m_DelAllConnect.Name = "m_DelAllConnect";
            this.m_DelAllConnect.Size = new Size(162, 22);
            this.m_DelAllConnect.Click += new EventHandler(this.m_DelAllConnect_Click);
            // 
            // m_Exit
            // 
            this.m_Exit.Image = Properties.Resources.Exit;
            this.m_Exit.Name = "m_Exit";
            this.m_Exit.Size = new Size(162, 22);
            this.m_Exit.Click += new EventHandler(this.m_Exit_Click);
            // 
            // m_Language
            // 
            this.m_Language.DropDownItems.AddRange(new ToolStripItem[] {
            this.m_Chs,
            this.m_Cht,
            this.m_English});
            this.m_Language.Name = "m_Language";
            this.m_Language.Size = new Size(71, 20);
            // 
            // m_Chs
            // 
            this.m_Chs.Name = "m_Chs";
            this.m_Chs.Size = new Size(124, 22);
            this.m_Chs.Tag = "zh-CHS";
            this.m_Chs.Text = "简体中文";
            this.m_Chs.Click += new EventHandler(this.m_Language_Click);
            // 
            // m_Cht
            // 
            this.m_Cht.Name = "m_Cht";
            this.m_Cht.Size = new Size(124, 22);
            this.m_Cht.Tag = "zh-CHT";
            this.m_Cht.Text = "繁體中文";
            this.m_Cht.Click += new EventHandler(this.m_Language_Click);
            // 
            // m_English
            // 
            this.m_English.Name = "m_English";
            this.m_English.Size = new Size(124, 22);
            this.m_English.Tag = "en";
            this.m_English.Text = "English";
            this.m_English.Click += new EventHandler(this.m_Language_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(792, 566);
            this.Controls.Add(this.dockPanel);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The connection tree is docked right, the property panel below it.
        /// </summary>
        public Form1()
        {
            // The tree must be shown in the dock panel before the property panel can be docked
            // into its pane.
            InitializeComponent();
            m_workerWindow = new DummyWorkerWindow();
            m_propertyWindow = new DummyPropertyWindow();
            m_workerWindow.Show(dockPanel);
            // 0.4 gives the property panel 40 percent of the pane, below the tree.
            m_propertyWindow.Show(m_workerWindow.Pane, DockAlignment.Bottom, 0.4);
            RefreshLanguage();
        }

        internal void RefreshLanguage()
        {
            // zh-CHS and zh-CHT match the menu tags; any other name, en included, gets English.
            // Each & marks the access key of an item.
            switch (Program.cultureInfo.Name)
            {
                case "zh-CHS"://简体
                    this.Text = "TCP/UDP 测试工具";
                    m_Conn.Text = "连接(&F)";
                    m_NewClient.Text = "创建连接(&C)";
                    m_NewServer.Text = "创建服务器(&S)";
                    m_StartServer.Text = "启动服务器(&T)";
                    m_StopServer.Text = "停止服务器(&O)";
                    m_DelServer.Text = "删除服务器(&D)";
                    m_Connect.Text = "连接(&N)";
                    m_DisConnect.Text = "断开(&I)";
                    m_DisconnectAll.Text = "全部断开(&A)";
                    m_DelConnect.Text = "删除连接(&E)";
                    m_DelAllConnect.Text = "删除所有连接(&L)";
                    m_Exit.Text = "退出(&Q)";
                    m_Language.Text = "语言(&G)";
                    break;
                case "zh-CHT"://繁体
                    this.Text = "TCP/UDP 測試工具";
                    m_Conn.Text = "連接(&F)";
                    m_NewClient.Text = "創建連接(&C)";
                    m_NewServer.Text = "創建伺服器(&S)";
                    m_StartServer.Text = "啟動伺服器(&T)";
                    m_StopServer.Text = "停止伺服器(&O)";
                    m_DelServer.Text = "刪除伺服器(&D)";
                    m_Connect.Text = "連接(&N)";
                    m_DisConnect.Text = "斷開(&I)";
                    m_DisconnectAll.Text = "全部斷開(&A)";
                    m_DelConnect.Text = "刪除連接(&E)";
                    m_DelAllConnect.Text = "刪除所有連接(&L)";
                    m_Exit.Text = "退出(&Q)";
                    m_Language.Text = "語言(&G)";
                    break;
                default://英文
                    this.Text = "TCP/UDP Test Tool";
                    m_Conn.Text = "&File";
                    m_NewClient.Text = "Create &Client";
                    m_NewServer.Text = "Create &Server";
                    m_StartServer.Text = "S&tart Server";
                    m_StopServer.Text = "St&op Server";
                    m_DelServer.Text = "&Delete Server";
                    m_Connect.Text = "Co&nnect";
                    m_DisConnect.Text = "D&isconnect";
                    m_DisconnectAll.Text = "Disconnect &All";
                    m_DelConnect.Text = "D&elete Client";
                    m_DelAllConnect.Text = "De&lete All";
                    m_Exit.Text = "&Quit";
                    m_Language.Text = "&Language";
                    break;
            }
        }

        /// <summary>
        /// 当前的文档窗口；设置时显示该窗口(包括被用户关闭而隐藏的)
        /// </summary>
        internal DummyMain ActiveMain
        {
            get
            {
                // Null when no document is active or the active one is not a connection window.
                return dockPanel.ActiveDocument as DummyMain;
            }
            set
            {
                // Show brings back a window hidden by the user's close; value must not be null.
                value.Show(dockPanel);
            }
        }

        private delegate void ChangeMenuDele(MyConnection m);
        /// <summary>
        /// The connection tree decides which items apply (changeMenu); the main menu follows it.
        /// </summary>
        internal void ChangeMenu(MyConnection m)
        {
            // Connection changes can come from socket threads, so the work is moved to the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new ChangeMenuDele(ChangeMenu), m);
                return;
            }
            // The tree's context menu is updated first and then read, so this order matters.
            m_workerWindow.ChangeMenu(m);
            // The tree and its items are found by name, so these strings must match the tree
            // window's control and item names.
            ToolStripItemCollection c = ((TreeView)m_workerWindow.Controls["treeView1"]).ContextMenuStrip.Items;
            m_StartServer.Enabled = c["c_StartServer"].Enabled;
            m_StopServer.Enabled = c["c_StopServer"].Enabled;
            m_DelServer.Enabled = c["c_DelServer"].Enabled;
            m_Connect.Enabled = c["c_Connect"].Enabled;
            m_DisConnect.Enabled = c["c_Disconnect"].Enabled;
            m_DisconnectAll.Enabled = c["c_DisAllconnect"].Enabled;
            m_DelConnect.Enabled = c["c_DelClient"].Enabled;
            m_DelAllConnect.Enabled = c["c_DelAllClient"].Enabled;
        }

        /// <summary>
        /// The selected connection when its mode is one of modes, else null.
        /// </summary>
        private MyConnection selected(params ModeState[] modes)
        {
            MyConnection m = m_workerWindow.SelectedMyConn;
            // Example: with a ServerClient selected, selected(Client) returns null, while
            // selected(Client, ServerClient) returns it.
            return (m != null && Array.IndexOf(modes, m.Mode) >= 0) ? m : null;
        }

        internal void m_NewClient_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so the handler returns only after it closes.
            new NewConnForm(ModeState.Client).ShowDialog(this);
        }

        internal void m_NewServer_Click(object sender, EventArgs e)
        {
            new NewConnForm(ModeState.Server).ShowDialog(this);
        }

        /// <summary>
        /// StartServer blocks while a TCP server runs, so it gets a thread of its own.
        /// </summary>
        internal void m_StartServer_Click(object sender, EventArgs e)
        {
            MyConnection m = selected(ModeState.Server);
            // Not started again while already open; the connection is passed as the thread
            // argument.
            if (m != null && m.WorkType != WorkTypeState.Open)
            {
                Thread t = new Thread(new ParameterizedThreadStart(m.StartServer));
                // A background thread does not keep the process alive after the main window
                // closes.
                t.IsBackground = true;
                t.Start(m);
            }
        }

        internal void m_StopServer_Click(object sender, EventArgs e)
        {
            MyConnection m = selected(ModeState.Server);
            if (m != null && m.WorkType == WorkTypeState.Open)
            {
                Program.StopServer(m);
            }
        }

        internal void m_DelServer_Click(object sender, EventArgs e)
        {
            MyConnection m = selected(ModeState.Server);
            if (m != null)
            {
                // Removal is left to RefreshWorker with Delete.
                m_workerWindow.RefreshWorker(m, RefreshType.Delete);
            }
        }

        internal void m_Connect_Click(object sender, EventArgs e)
        {
            MyConnection m = selected(ModeState.Client);
            if (m != null && m.WorkType != WorkTypeState.Open)
            {
                // Goes through the window, which resets a closed connection to None before
                // ConnectServer.
                m.DocForm.Connect();
            }
        }

        internal void m_DisConnect_Click(object sender, EventArgs e)
        {
            MyConnection m = selected(ModeState.Client, ModeState.ServerClient);
            if (m != null && m.WorkType == WorkTypeState.Open)
            {
                m.DisConnectServer();
            }
        }

        internal void m_DisconnectAll_Click(object sender, EventArgs e)
        {
            // ToArray takes a copy first, so the loop does not run over a list that disconnecting
            // may change.
            foreach (MyConnection m in Program.Clients.ToArray())
            {
                if (m.WorkType == WorkTypeState.Open)
                {
                    m.DisConnectServer();
                }
            }
            // Server-side clients are disconnected whatever their state, unlike the clients above.
            foreach (MyConnection m in Program.ServerClients.ToArray())
            {
                m.DisConnectServer();
            }
        }

        internal void m_DelConnect_Click(object sender, EventArgs e)
        {
            MyConnection m = selected(ModeState.Client, ModeState.ServerClient);
            if (m != null)
            {
                // The connection is closed before RefreshWorker removes it.
                m.Close();
                m_workerWindow.RefreshWorker(m, RefreshType.Delete);
            }
        }

        internal void m_DelAllConnect_Click(object sender, EventArgs e)
        {
            // Server-side clients are handled first, then clients, each closed and then removed.
            foreach (MyConnection m in Program.ServerClients.ToArray())
            {
                m.Close();
                m_workerWindow.RefreshWorker(m, RefreshType.Delete);
            }
            foreach (MyConnection m in Program.Clients.ToArray())
            {
                m.Close();
                m_workerWindow.RefreshWorker(m, RefreshType.Delete);
            }
        }

        internal void m_Exit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 退出时关闭全部连接并保存设置
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Servers are stopped first, then clients and server-side clients are closed. Settings
            // are saved before the base call raises FormClosing.
            foreach (MyConnection m in Program.Servers.ToArray())
            {
                Program.StopServer(m);
            }
            foreach (MyConnection m in Program.Clients.ToArray())
            {
                m.Close();
            }
            foreach (MyConnection m in Program.ServerClients.ToArray())
            {
                m.Close();
            }
            Program.SaveSettings();
            base.OnFormClosing(e);
        }

        private void m_Language_Click(object sender, EventArgs e)
        {
            // The clicked item's Tag holds the culture name; for example, m_Cht gives zh-CHT.
            Program.cultureInfo = new CultureInfo((string)((ToolStripItem)sender).Tag);
            RefreshLanguage();
            m_workerWindow.RefreshLanguage();
            m_propertyWindow.RefreshLanguage();
            // Every connection window among the dock panel's contents is relabeled as well.
            foreach (IDockContent content in dockPanel.Contents)
            {
                if (content is DummyMain)
                {
                    ((DummyMain)content).RefreshLanguage();
                }
            }
        }
    }
}
