/*
 * Shows the program's connections as a dockable tree with two roots: one for client connections,
 * and one for servers, each holding its accepted server-side clients as child nodes. A node holds
 * no reference to its connection. The link is made by matching the node text against
 * MyConnection.Name in Program.Clients, Program.Servers or Program.ServerClients, so those names
 * and node texts must stay equal. ChangeState and RefreshWorker turn connection state changes into
 * icon changes, node removal and document-window updates, then reload the property window and main
 * menu for the current selection. Entry points that touch controls re-run themselves on the UI
 * thread through Invoke, and the context menu and shortcut keys forward to handlers on
 * Program.form1.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
namespace TCPUDP
{
    /// <summary>
    /// InitializeComponent sets this window to dock on the right by default and to hide rather than
    /// be destroyed when the user closes it, through DockContent's HideOnClose.
    /// </summary>
    public class DummyWorkerWindow : DockContent
    {
        /// <summary>
        /// Container that owns the context menu and image list, so Dispose can release both with
        /// one call.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TreeView treeView1;
        private ImageList imageList1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem c_NewClient;
        private ToolStripMenuItem c_NewServer;
        private ToolStripMenuItem c_StartServer;
        private ToolStripMenuItem c_StopServer;
        private ToolStripMenuItem c_DelServer;
        private ToolStripMenuItem c_Connect;
        private ToolStripMenuItem c_Disconnect;
        private ToolStripMenuItem c_DisAllconnect;
        private ToolStripMenuItem c_DelClient;
        private ToolStripMenuItem c_DelAllClient;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem c_Exit;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        /// <summary>
        /// Root for Client-mode connections. Its children switch between images 2, 3 and 4 as the
        /// connection changes state.
        /// </summary>
        private TreeNode clientTreeNode;
        /// <summary>
        /// Root for servers. Each server child uses image 5, 6 or 3, and holds that server's
        /// ServerClient nodes as its own children.
        /// </summary>
        private TreeNode serverTreeNode;

        /// <summary>
        /// Standard form disposal: components is released only on an explicit dispose, then the
        /// DockContent base cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup. Every connection-specific menu item starts disabled; only create
        /// client, create server and exit can be used until changeMenu enables the others. The
        /// image list keys fix the indexes used in refreshWorker: 0 Server, 1 Client, 2 DisConn, 3
        /// Error, 4 Connect, 5 Server_Off, 6 Server_on. The menu texts assigned here are replaced
        /// by RefreshLanguage, which the constructor calls straight after.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DummyWorkerWindow));
            this.treeView1 = new TreeView();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.c_NewClient = new ToolStripMenuItem();
            this.c_NewServer = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.c_StartServer = new ToolStripMenuItem();
            this.c_StopServer = new ToolStripMenuItem();
            this.c_DelServer = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.c_Connect = new ToolStripMenuItem();
            this.c_Disconnect = new ToolStripMenuItem();
            this.c_DisAllconnect = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.c_DelClient = new ToolStripMenuItem();
            this.c_DelAllClient = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.c_Exit = new ToolStripMenuItem();
            this.imageList1 = new ImageList(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.ContextMenuStrip = this.contextMenuStrip1;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new Size(217, 246);
            this.treeView1.TabIndex = 0;
            this.treeView1.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            this.treeView1.KeyDown += new KeyEventHandler(this.treeView1_KeyDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.c_NewClient,
            this.c_NewServer,
            this.toolStripSeparator2,
            this.c_StartServer,
            this.c_StopServer,
            this.c_DelServer,
            this.toolStripSeparator1,
            this.c_Connect,
            this.c_Disconnect,
            this.c_DisAllconnect,
            this.toolStripSeparator3,
            this.c_DelClient,
            this.c_DelAllClient,
            this.toolStripSeparator4,
            this.c_Exit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(163, 292);
            // 
            // c_NewClient
            // 
            this.c_NewClient.Image = Properties.Resources.CreateConn;
            this.c_NewClient.Name = "c_NewClient";
            this.c_NewClient.Size = new Size(162, 22);
            this.c_NewClient.Text = "创建连接(&C)";
            this.c_NewClient.Click += new EventHandler(this.c_NewClient_Click);
            // 
            // c_NewServer
            // 
            this.c_NewServer.Image = Properties.Resources.Server;
            this.c_NewServer.Name = "c_NewServer";
            this.c_NewServer.Size = new Size(162, 22);
            this.c_NewServer.Text = "创建服务器(&S)";
            this.c_NewServer.Click += new EventHandler(this.c_NewServer_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(159, 6);
            // 
            // c_StartServer
            // 
            this.c_StartServer.Enabled = false;
            this.c_StartServer.Image = Properties.Resources.start;
            this.c_StartServer.Name = "c_StartServer";
            this.c_StartServer.Size = new Size(162, 22);
            this.c_StartServer.Text = "启动服务器(&T)";
            this.c_StartServer.Click += new EventHandler(this.c_StartServer_Click);
            // 
            // c_StopServer
            // 
            this.c_StopServer.Enabled = false;
            this.c_StopServer.Image = Properties.Resources.Stop;
            this.c_StopServer.Name = "c_StopServer";
            this.c_StopServer.Size = new Size(162, 22);
            this.c_StopServer.Text = "停止服务器(&O)";
            this.c_StopServer.Click += new EventHandler(this.c_StopServer_Click);
            // 
            // c_DelServer
            // 
            this.c_DelServer.Enabled = false;
            this.c_DelServer.Image = Properties.Resources.DelServer;
            this.c_DelServer.Name = "c_DelServer";
            this.c_DelServer.Size = new Size(162, 22);
            this.c_DelServer.Text = "删除服务器(&D)";
            this.c_DelServer.Click += new EventHandler(this.c_DelServer_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(159, 6);
            // 
            // c_Connect
            // 
            this.c_Connect.Enabled = false;
            this.c_Connect.Image = Properties.Resources.connect;
            this.c_Connect.Name = "c_Connect";
            this.c_Connect.Size = new Size(162, 22);
            this.c_Connect.Text = "连接(&N)";
            this.c_Connect.Click += new EventHandler(this.c_Connect_Click);
            // 
            // c_Disconnect
            // 
            this.c_Disconnect.Enabled = false;
            this.c_Disconnect.Image = Properties.Resources.DisConnect;
            this.c_Disconnect.Name = "c_Disconnect";
            this.c_Disconnect.Size = new Size(162, 22);
            this.c_Disconnect.Text = "断开(&B)";
            this.c_Disconnect.Click += new EventHandler(this.c_Disconnect_Click);
            // 
            // c_DisAllconnect
            // 
            this.c_DisAllconnect.Enabled = false;
            this.c_DisAllconnect.Image = Properties.Resources.DisConnectAll;
            this.c_DisAllconnect.Name = "c_DisAllconnect";
            this.c_DisAllconnect.Size = new Size(162, 22);
            this.c_DisAllconnect.Text = "全部断开(&A)";
            this.c_DisAllconnect.Click += new EventHandler(this.c_DisAllconnect_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(159, 6);
            // 
            // c_DelClient
            // 
            this.c_DelClient.Enabled = false;
            this.c_DelClient.Image = Properties.Resources.DelClient;
            this.c_DelClient.Name = "c_DelClient";
            this.c_DelClient.Size = new Size(162, 22);
            this.c_DelClient.Text = "删除连接(&E)";
            this.c_DelClient.Click += new EventHandler(this.c_DelClient_Click);
            // 
            // c_DelAllClient
            // 
            this.c_DelAllClient.Enabled = false;
            this.c_DelAllClient.Image = Properties.Resources.DelAllClient;
            this.c_DelAllClient.Name = "c_DelAllClient";
            this.c_DelAllClient.Size = new Size(162, 22);
            this.c_DelAllClient.Text = "删除所有连接(&L)";
            this.c_DelAllClient.Click += new EventHandler(this.c_DelAllClient_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(159, 6);
            // 
            // c_Exit
            // 
            this.c_Exit.Image = Properties.Resources.Exit;
            this.c_Exit.Name = "c_Exit";
            this.c_Exit.Size = new Size(162, 22);
            this.c_Exit.Text = "退出(&X)";
            this.c_Exit.Click += new EventHandler(this.c_Exit_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Server.png");
            this.imageList1.Images.SetKeyName(1, "Client.png");
            this.imageList1.Images.SetKeyName(2, "DisConn.png");
            this.imageList1.Images.SetKeyName(3, "Error.png");
            this.imageList1.Images.SetKeyName(4, "Connect.png");
            this.imageList1.Images.SetKeyName(5, "Server_Off.png");
            this.imageList1.Images.SetKeyName(6, "Server_on.png");
            // 
            // DummyWorkerWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(217, 246);
            this.Controls.Add(this.treeView1);
            this.HideOnClose = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DummyWorkerWindow";
            this.ShowHint = DockState.DockRight;
            this.TabText = "连接列表";
            this.Text = "连接列表";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The roots are created after InitializeComponent because treeView1 must exist first. The
        /// client root is added first, so it appears above the server root, with image indexes 1
        /// and 0.
        /// </summary>
        public DummyWorkerWindow()
        {
            InitializeComponent();
            clientTreeNode=new TreeNode("客户端模式",1,1);
            serverTreeNode=new TreeNode("服务端模式",0,0);
            treeView1.Nodes.Add(clientTreeNode);
            treeView1.Nodes.Add(serverTreeNode);
            // Overwrites the designer texts and the root names with the set for the current
            // culture.
            RefreshLanguage();
        }
        /// <summary>
        /// Rewrites every visible label for Program.cultureInfo. It can be called again after the
        /// culture changes. Only the two roots are renamed; child nodes carry connection names,
        /// which lookups depend on.
        /// </summary>
        internal void RefreshLanguage()
        {
            // Exact match on the culture name: only "zh-CHS" (simplified) and "zh-CHT"
            // (traditional) pick Chinese texts, and any other name, including other Chinese
            // culture names, falls to English.
            switch (Program.cultureInfo.Name)
            {
                case "zh-CHS"://简体 
                    clientTreeNode.Text = "客户端模式";
                    serverTreeNode.Text = "服务端模式";
                    c_NewClient.Text = "创建连接(&C)";
                    c_NewServer.Text = "创建服务器(&S)";
                    c_StartServer.Text = "启动服务器(&T)";
                    c_StopServer.Text = "停止服务器(&O)";
                    c_DelServer.Text = "删除服务器(&D)";
                    c_Connect.Text = "连接(&N)";
                    c_Disconnect.Text = "断开(&I)";
                    c_DisAllconnect.Text = "全部断开(&A)";
                    c_DelClient.Text = "删除连接(&E)";
                    c_DelAllClient.Text = "删除所有连接(&L)";
                    c_Exit.Text = "退出(&Q)";
                    this.TabText = "连接列表";
                    this.Text = "连接列表";
                    break;
                case "zh-CHT"://繁体
                    clientTreeNode.Text = "用戶端模式";
                    serverTreeNode.Text = "服務端模式";
                    c_NewClient.Text = "創建連接(&C)";
                    c_NewServer.Text = "創建伺服器(&S)";
                    c_StartServer.Text = "啟動伺服器(&T)";
                    c_StopServer.Text = "停止伺服器(&O)";
                    c_DelServer.Text = "刪除伺服器(&D)";
                    c_Connect.Text = "連接(&N)";
                    c_Disconnect.Text = "斷開(&I)";
                    c_DisAllconnect.Text = "全部斷開(&A)";
                    c_DelClient.Text = "刪除連接(&E)";
                    c_DelAllClient.Text = "刪除所有連接(&L)";
                    c_Exit.Text = "退出(&Q)";
                    this.TabText = "連接列表";
                    this.Text = "連接列表";
                    break;
                // English fallback. The & marks the mnemonic letter, so for example Alt+Q chooses
                // Quit while the menu is open.
                default://英文
                    clientTreeNode.Text = "Client";
                    serverTreeNode.Text = "Server";
                    c_NewClient.Text = "Create &Client";
                    c_NewServer.Text = "Create &Server";
                    c_StartServer.Text = "S&tart Server";
                    c_StopServer.Text = "St&op Server";
                    c_DelServer.Text = "&Delete Server";
                    c_Connect.Text = "Co&nnect";
                    c_Disconnect.Text = "D&isconnect";
                    c_DisAllconnect.Text = "Disconnect &All";
                    c_DelClient.Text = "D&elete Client";
                    c_DelAllClient.Text = "De&lete All";
                    c_Exit.Text = "&Quit";
                    this.TabText = "Connection";
                    this.Text = "Connection";
                    break;  
            }
        }
        /// <summary>
        /// Delegate through which getSelectNode re-invokes itself on the UI thread.
        /// </summary>
        private delegate TreeNode getSelect();
        /// <summary>
        /// Reads SelectedNode on the UI thread. From another thread it Invokes itself, which blocks
        /// until the UI thread returns the node.
        /// </summary>
        private TreeNode getSelectNode()
        {
            if (this.InvokeRequired)
            {
                return (TreeNode)this.Invoke(new getSelect(getSelectNode));
            }
            return treeView1.SelectedNode;

        }
        private delegate void setSelect(MyConnection m);
        /// <summary>
        /// Finds the tree node for a connection by name. It first checks that m is still in the
        /// Program list for its mode; if not, m.Close() is called and control falls through to the
        /// exception. Every path that finds no node ends in CanNotFindNodeException, so callers get
        /// a node or an exception, never null. With duplicate names, the first matching node wins.
        /// </summary>
        private TreeNode getNode(MyConnection m)
        {
            switch (m.Mode)
            {
                case ModeState.Server:
                    if (Program.Servers.Contains(m))
                    {
                        foreach (TreeNode t in serverTreeNode.Nodes)
                        {
                            if (t.Text == m.Name)
                            {
                                return t;
                            }
                        }
                    }
                    else
                    {
                        m.Close();
                    }
                    break;
                case ModeState.ServerClient:
                    if (Program.ServerClients.Contains(m))
                    {
                        foreach (TreeNode serverT in serverTreeNode.Nodes)
                        {
                            if (serverT.Text == m.ServerConn.Name)
                            {
                                foreach (TreeNode t in serverT.Nodes)
                                {
                                    if (t.Text == m.Name)
                                    {
                                        return t;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        m.Close();
                    }
                    break;
                case ModeState.Client:
                    if (Program.Clients.Contains(m))
                    {
                        foreach (TreeNode t in clientTreeNode.Nodes)
                        {
                            if (t.Text == m.Name)
                            {
                                return t;
                            }
                        }
                    }
                    else
                    {
                        m.Close();
                    }
                    break;
            }
            throw new CanNotFindNodeException();
        }
        /// <summary>
        /// Last connection passed to setSelectNode. It lets repeated selection of the same
        /// connection skip the window activation and the property and menu reload.
        /// </summary>
        private MyConnection oldSelected;
        /// <summary>
        /// Selects a connection in the UI, marshalling to the UI thread first. Invoke waits, so an
        /// exception thrown by getNode reaches the caller.
        /// </summary>
        private void setSelectNode(MyConnection m)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new setSelect(setSelectNode), m);
                return;
            }
            // Compares by reference, not by name, so a different connection object with the same
            // name still counts as a new selection. Null is a valid selection and clears the
            // property window and menu state.
            if (!System.Object.ReferenceEquals(m, oldSelected))
            {
                // The document window becomes the active main document only if it exists and is
                // not disposed; selection still proceeds without it.
                if (m != null && m.DocForm != null && m.DocForm.IsDisposed == false)
                {
                    Program.form1.ActiveMain = m.DocForm;
                }
                oldSelected = m;
                Program.form1.m_propertyWindow.LoadMyConn(m);
                Program.form1.ChangeMenu(m);
            }
            // The tree selection is set even when m equals oldSelected, so the node can be
            // reselected. A null m leaves the tree selection untouched.
            if (m != null)
            {
                treeView1.SelectedNode = getNode(m);
            }
        }
        /// <summary>
        /// The getter maps the selected node back to a connection. A child of clientTreeNode is
        /// looked up in Clients, a child of serverTreeNode in Servers, and a node one level deeper
        /// in ServerClients. Only the name is compared, so the first list entry with that name is
        /// returned. A root node or no selection gives null. The setter goes through setSelectNode.
        /// </summary>
        internal MyConnection SelectedMyConn
        {
            get
            {
                TreeNode t = getSelectNode();
                if (t != null && t.Parent != null)
                {
                    List<MyConnection> l;
                    if (System.Object.ReferenceEquals(t.Parent, clientTreeNode))
                    {
                        l = Program.Clients;
                    }
                    else  if (System.Object.ReferenceEquals(t.Parent, serverTreeNode))
                    {
                        l = Program.Servers;
                    }
                    else
                    {
                        l = Program.ServerClients;
                    }
                    
                    for (int i = 0; i < l.Count; i++)
                    {
                        if (t.Text == l[i].Name)
                        {
                            return l[i];
                        }
                    }
                }
                return null;
            }
            set
            {
                setSelectNode(value);
            }
        }

        #region ChangeText 修改Text

        /// <summary>
        /// 改变窗口Text
        /// </summary>
        private delegate void ChangeTextDele(MyConnection m,string newText);
        /// <summary>
        /// Renames a connection wherever it is shown. getNode must run before m.Name changes
        /// because it looks the node up by the old name. The new text then goes to the node, the
        /// connection and, if it is still open, the document window's caption and tab.
        /// </summary>
        internal void ChangeText(MyConnection m, string newText)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ChangeTextDele(ChangeText), m, newText);
                return;
            }
            TreeNode tN = getNode(m);
            tN.Text =newText ;
            m.Name = newText;
            if (m.DocForm != null && m.DocForm.IsDisposed == false)
            {
                m.DocForm.Text = newText;
                m.DocForm.TabText =newText ;
            }
        }

        #endregion

        #region RefreshWorker 刷新Worker窗口
        /// <summary>
        /// 刷新服务器树结构
        /// </summary>
        private void refreshWorker(MyConnection m, RefreshType refreshType)
        {
            // Each refresh type needs a connection. With null, only the reload at the end runs,
            // for whatever is selected.
            if (m != null)
            {
                switch (refreshType)
                {
                    // Create adds a node with its idle image: a server gets 5 (Server_Off), a
                    // server client gets 4 (Connect), and a client gets 2 (DisConn). A server
                    // client joins the first server node whose text equals its ServerConn.Name. If
                    // none matches, its node is never added.
                    case RefreshType.Create://创建
                        switch (m.Mode)
                        {
                            case ModeState.Server:
                                TreeNode serverNode = new TreeNode(m.Name, 5, 5);
                                serverTreeNode.Nodes.Add(serverNode);
                                break;
                            case ModeState.ServerClient:
                                TreeNode serverClientNode = new TreeNode(m.Name, 4, 4);
                                for (int i = 0; i < serverTreeNode.Nodes.Count; i++)
                                {
                                    TreeNode t = serverTreeNode.Nodes[i];
                                    if (t.Text == m.ServerConn.Name)
                                    {
                                        t.Nodes.Add(serverClientNode);
                                        break;
                                    }
                                }
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.Icon = Properties.Resources.StartI;
                                    Program.form1.dockPanel.Refresh();
                                }
                                break;
                            case ModeState.Client:
                                TreeNode clientNode = new TreeNode(m.Name, 2, 2);
                                clientTreeNode.Nodes.Add(clientNode);
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.Icon = Properties.Resources.StopI;
                                    Program.form1.dockPanel.Refresh();
                                }
                                break;
                        }
                        // Selecting through the property calls getNode, so m must already be in
                        // its Program list. Otherwise m is closed and getNode throws.
                        SelectedMyConn = m;
                       
                        break;
                    // Open switches a server to image 6 (Server_on) and a client to image 4
                    // (Connect). ServerClient has no case here, so its node keeps image 4 from
                    // Create.
                    case RefreshType.Open:
                        //打开
                        TreeNode openNode = getNode(m);
                        switch (m.Mode)
                        {
                            case ModeState.Server:
                                openNode.ImageIndex = 6;
                                openNode.SelectedImageIndex = 6;
                                break;
                            case ModeState.Client:
                                openNode.ImageIndex = 4;
                                openNode.SelectedImageIndex = 4;
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.Icon =Properties.Resources.StartI;
                                    Program.form1.dockPanel.Refresh();
                                }
                                break;

                        }
                        break;
                    // On error, servers and clients stay in the tree with image 3 (Error). A
                    // server client is taken out of the tree and out of ServerClients.
                    case RefreshType.Error:
                        //错误
                        TreeNode errorNode = getNode(m);
                        switch (m.Mode)
                        {
                            case ModeState.ServerClient:
                                // In this branch the failed server client is kept in
                                // ErrorServerClients and its window is hidden. Without
                                // USINGBEFORE, the window is closed instead.
                                if (Program.USINGBEFORE)
                                {
                                    for (int i = 0; i < Program.ErrorServerClients.Count; i++)
                                    {
                                        if (System.Object.ReferenceEquals(Program.ErrorServerClients[i].ServerConn, m.ServerConn) && Program.ErrorServerClients[i].Name.Substring(0, Program.ErrorServerClients[i].Name.IndexOf(":")) == m.RemotePoint.Address.ToString())
                                        {
                                            Program.ErrorServerClients.Remove(Program.ErrorServerClients[i]);
                                            break;
                                        }
                                    }
                                    Program.ErrorServerClients.Add(m);
                                    m.DocForm.Hide();
                                }
                                else 
                                {
                                    if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                    {
                                        m.DocForm.CloseForm(true);
                                    }
                                }
                                // In both branches the connection leaves ServerClients and its
                                // node is removed, so a later getNode for it closes it and throws.
                                Program.ServerClients.Remove(m);
                                errorNode.Remove();
                                break;
                            case ModeState.Server:
                                errorNode.ImageIndex = 3;
                                errorNode.SelectedImageIndex = 3;
                                break;
                            case ModeState.Client:
                                errorNode.ImageIndex = 3;
                                errorNode.SelectedImageIndex = 3;
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    // A client's document icon changes along with its node, and
                                    // the dock panel is redrawn so the new tab icon appears.
                                    m.DocForm.Icon = Properties.Resources.ErrorI;
                                    Program.form1.dockPanel.Refresh();
                                }
                                break;
                        }
                        break;
                    // Close returns clients to image 2 and servers to image 5. A server client is
                    // removed completely, as on error, with its window closed.
                    case RefreshType.Close:
                        //关闭
                        TreeNode closeNode = getNode(m);
                        switch (m.Mode)
                        {
                            case ModeState.Client:
                                closeNode.ImageIndex = 2;
                                closeNode.SelectedImageIndex = 2;
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.Icon = Properties.Resources.StopI;
                                    Program.form1.dockPanel.Refresh();
                                }
                                break;
                            case ModeState.Server:
                                closeNode.ImageIndex = 5;
                                closeNode.SelectedImageIndex = 5;
                                break;
                            case ModeState.ServerClient:
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.CloseForm(true);
                                }
                                Program.ServerClients.Remove(m);
                                closeNode.Remove();
                                break;
                        }
                        break;
                    // Delete removes the node and the list entry in every mode. A server is passed
                    // to Program.StopServer first. Removing a server node also removes its
                    // server-client child nodes, since TreeNode.Remove takes the whole subtree.
                    case RefreshType.Delete:
                        //删除
                        TreeNode delNode = getNode(m);
                        switch (m.Mode)
                        {
                            case ModeState.ServerClient:
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.CloseForm(true);
                                }
                                Program.ServerClients.Remove(m);
                                m = null;
                                delNode.Remove();
                                break;
                            case ModeState.Client:
                                if (m.DocForm != null && m.DocForm.IsDisposed == false)
                                {
                                    m.DocForm.CloseForm(true);
                                }
                                Program.Clients.Remove(m);
                                m = null;
                                delNode.Remove();
                                break;
                            case ModeState.Server:
                                Program.StopServer(m);
                                Program.Servers.Remove(m);
                                m = null;
                                delNode.Remove();
                                break;
                        }
                        break;
                }
            }
            // The selection is read again rather than reusing m, because a removed node may have
            // been the selected one.
            MyConnection selected = SelectedMyConn;
            
            Program.form1.m_propertyWindow.LoadMyConn(selected);
            Program.form1.ChangeMenu(selected);
        }
        private delegate void refreshWConn(MyConnection m, RefreshType refreshType);
        /// <summary>
        /// Marshals onto the UI thread and waits. An exception from refreshWorker, such as
        /// CanNotFindNodeException, is passed back to the caller.
        /// </summary>
        internal void RefreshWorker(MyConnection m, RefreshType refreshType)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new refreshWConn(RefreshWorker), m, refreshType);
                return;
            }

            refreshWorker(m, refreshType);
        }
        #endregion

        #region ChangeWorkType 改变连接的工作状态
        /// <summary>
        /// Applies a new WorkTypeState to the connection's document window and then to the tree.
        /// Only Open, Close and Error are handled; other values return without touching m.WorkType.
        /// Every exception is caught and dropped, including one raised inside RefreshWorker. In
        /// that case WorkType has already been updated.
        /// </summary>
        internal void ChangeState(MyConnection m, WorkTypeState workTypeState)
        {
            try
            {
                RefreshType refreshType;
                switch (workTypeState)
                {
                    case WorkTypeState.Open:
                        refreshType = RefreshType.Open;

                        if (m.DocForm != null && m.DocForm.IsDisposed == false)
                        {
                            // For any mode with a live window, sending is re-enabled and
                            // StartTimer(true) starts auto-send again.
                            m.IsSendStop = false;
                            m.DocForm.setSendForm(true);
                            //开启AutoSend,
                            m.DocForm.StartTimer(true);
                            if (m.Mode == ModeState.Client)
                            {
                                // A client that connects resets its retry counter to 0, so the
                                // Error branch's limit counts from this connect. The timeout
                                // passed is RETRYTIMEOUT times 1000; for example, 5 gives 5000.
                                m.DocForm.retrytimes = 0;
                                m.DocForm.RetryTimer(false, Program.RETRYTIMEOUT * 1000);
                            }
                        }
                        break;
                    case WorkTypeState.Close:
                        refreshType = RefreshType.Close;

                        if (m.DocForm != null && m.DocForm.IsDisposed == false)
                        {
                            
                            m.IsSendStop = false;
                            m.DocForm.setSendForm(false);
                            m.DocForm.StartTimer(false);
                        }
                        break;
                    case WorkTypeState.Error:
                        refreshType = RefreshType.Error;
                        if (m.DocForm != null && m.DocForm.IsDisposed == false)
                        {
                            // Saves the three button-click flags, runs the same disable steps as
                            // below, then writes the flags back. Whatever those calls do to the
                            // flags is undone for the stored error entry.
                            if (Program.USINGBEFORE && m.Mode == ModeState.ServerClient)
                            {
                                bool isA=m.DocForm.isAutoButtonClick;
                                bool isS=m.DocForm.isSendFileButtonClick;
                                bool isR=m.DocForm.isRepeatSendButtonClick;
                                    m.IsSendStop = false;
                                    m.DocForm.setSendForm(false);
                                    m.DocForm.StartTimer(false);
                                m.DocForm.isAutoButtonClick =isA;
                                m.DocForm.isSendFileButtonClick = isS;
                                m.DocForm.isRepeatSendButtonClick =isR;
                            }
                            else
                            {
                                m.IsSendStop = false;
                                m.DocForm.setSendForm(false);
                                m.DocForm.StartTimer(false);
                                // Client retries only happen when ISRETRY is set. The counter goes
                                // up once per error, before the limit is checked.
                                if (m.Mode == ModeState.Client&&Program.ISRETRY)
                                {
                                    m.DocForm.retrytimes++;
                                    // A RETRYTIMES of 0 means no limit. With RETRYTIMES 3, errors
                                    // one to three start the retry timer and the fourth does not.
                                    if (Program.RETRYTIMES == 0 || m.DocForm.retrytimes <=
                                        Program.RETRYTIMES)
                                        m.DocForm.RetryTimer(true, Program.RETRYTIMEOUT * 1000);
                                }
                            }
                        }
                        break;
                    default:
                        return;
                }
                // WorkType is stored before the refresh, so anything reloaded from the connection
                // at the end of refreshWorker sees the new state.
                m.WorkType = workTypeState;
                RefreshWorker(m, refreshType);
            }
            catch { }
        } 
        #endregion

        #region Menu

        /// <summary>
        /// Only left clicks change SelectedMyConn. A click on a root sets the selection to null.
        /// The child's list is chosen the same way as in the SelectedMyConn getter.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (e.Node.Parent != null)
                {
                    List<MyConnection> l;
                    if (e.Node.Parent == clientTreeNode)
                    {
                        l = Program.Clients;
                    }
                    else if (e.Node.Parent == serverTreeNode)
                    {
                        l = Program.Servers;
                    }
                    else
                    {
                        l = Program.ServerClients;
                    }

                    // The loop does not stop at the first match, so if several connections share
                    // the name, the last one is selected.
                    for (int i = 0; i < l.Count; i++)
                    {
                        if (e.Node.Text == l[i].Name)
                        {
                            SelectedMyConn = l[i];
                        }
                    }
                }
                else
                {
                    SelectedMyConn = null;
                }
            }

        }

        /// <summary>
        /// Each context-menu handler forwards to the main form's handler with the same sender and
        /// args, so both menus share one action. Shortcut keys call these handlers with null
        /// arguments.
        /// </summary>
        private void c_Exit_Click(object sender, EventArgs e)
        {
            Program.form1.m_Exit_Click(sender, e);
        }

        private void c_DelAllClient_Click(object sender, EventArgs e)
        {
            Program.form1.m_DelAllConnect_Click(sender, e);
        }

        private void c_NewClient_Click(object sender, EventArgs e)
        {
            Program.form1.m_NewClient_Click(sender, e);
        }

        private void c_NewServer_Click(object sender, EventArgs e)
        {
            Program.form1.m_NewServer_Click(sender, e);
        }

        private void c_StartServer_Click(object sender, EventArgs e)
        {
            Program.form1.m_StartServer_Click(sender, e);
        }

        private void c_StopServer_Click(object sender, EventArgs e)
        {
            Program.form1.m_StopServer_Click(sender, e);
        }

        private void c_DelServer_Click(object sender, EventArgs e)
        {
            Program.form1.m_DelServer_Click(sender, e);
        }

        private void c_Connect_Click(object sender, EventArgs e)
        {
            Program.form1.m_Connect_Click(sender, e);
        }

        private void c_Disconnect_Click(object sender, EventArgs e)
        {
            Program.form1.m_DisConnect_Click(sender, e);
        }

        private void c_DisAllconnect_Click(object sender, EventArgs e)
        {
            Program.form1.m_DisconnectAll_Click(sender, e);
        }

        private void c_DelClient_Click(object sender, EventArgs e)
        {
            Program.form1.m_DelConnect_Click(sender,e);
        }

        private delegate void ChangeMenuDele(MyConnection m);
        /// <summary>
        /// Public entry for updating the context menu. It re-runs on the UI thread when called from
        /// elsewhere.
        /// </summary>
        internal void ChangeMenu(MyConnection m)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ChangeMenuDele(ChangeMenu), m);
                return;
            }
            changeMenu(m);
        }

        /// <summary>
        /// Enables the context menu items for the selected connection; null disables all
        /// per-connection items. The two bulk items at the end depend only on list counts, whatever
        /// is selected.
        /// </summary>
        private void changeMenu(MyConnection m)
        {
            if (m == null)
            {
                c_StartServer.Enabled = false;
                c_StopServer.Enabled = false;
                c_DelServer.Enabled = false;
                c_Connect.Enabled = false;
                c_Disconnect.Enabled = false;
                c_DelClient.Enabled = false;
            }
            else
            {
                // Server items are on only for servers. An Open server can be stopped but not
                // started; in any other state it can be started but not stopped.
                if (m.Mode == ModeState.Server)
                {
                    c_DelServer.Enabled = true;
                    if (m.WorkType == WorkTypeState.Open)
                    {
                        c_StopServer.Enabled = true;
                        c_StartServer.Enabled = false;
                    }
                    else
                    {

                        c_StopServer.Enabled = false;
                        c_StartServer.Enabled = true;
                    }
                }
                else
                {
                    c_StartServer.Enabled = false;
                    c_StopServer.Enabled = false;
                    c_DelServer.Enabled = false;
                }


                // A client can always be deleted. While Open it offers Disconnect, and in any
                // other state it offers Connect.
                if (m.Mode == ModeState.Client)
                {
                    c_DelClient.Enabled = true;
                    if (m.WorkType == WorkTypeState.Open)
                    {
                        c_Disconnect.Enabled = true;
                        c_Connect.Enabled = false;
                    }
                    else
                    {
                        c_Disconnect.Enabled = false;
                        c_Connect.Enabled = true;
                    }
                }
                else if (m.Mode == ModeState.ServerClient)
                {
                    // A server client can be deleted, and can be disconnected while Open. Connect
                    // stays off because it cannot be reconnected from here.
                    c_DelClient.Enabled = true;
                    c_Connect.Enabled = false;
                    if (m.WorkType == WorkTypeState.Open)
                    {

                        c_Disconnect.Enabled = true;
                    }
                    else
                    {
                        c_Disconnect.Enabled = false;
                    }
                    
                }
                else
                {
                    c_Disconnect.Enabled = false;
                    c_Connect.Enabled = false;
                    c_DelClient.Enabled = false;
                }
            }
            // Disconnect-all and delete-all work on clients and server clients together, so either
            // list being non-empty enables both.
            if (Program.Clients.Count > 0 || Program.ServerClients.Count > 0)
            {
                c_DelAllClient.Enabled = true;
                c_DisAllconnect.Enabled = true;
            }
            else
            {
                c_DelAllClient.Enabled = false;
                c_DisAllconnect.Enabled = false;
            }
        }


        #endregion

        #region 快捷方式
        /// <summary>
        /// Checks one key event against the configured shortcut for a type. An unbound shortcut
        /// (null) never matches.
        /// </summary>
        private bool isKey(KeyEventArgs e, ShortcutKeyType type)
        {
            // The shortcut table is indexed by the ShortcutKeyType value cast to byte.
            MyShortcutKey key = Program.MyShortcutKeys[(byte)type];
            if (key == null)
            {
                return false;
            }
            // All three modifiers must match exactly. For example, a Ctrl+N binding does not fire
            // on Ctrl+Shift+N.
            if (key.IsAlt == e.Alt && key.IsCtrl == e.Control && key.IsShift == e.Shift
                && key.KeyCode == e.KeyCode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shortcuts are tested in a fixed order and only the first match acts. Each one runs the
        /// same handler as its menu item, even if that item is currently disabled.
        /// </summary>
        private void treeView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (isKey(e, ShortcutKeyType.CreateConnKey))
            {
                c_NewClient_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.CreateServerKey))
            {
                c_NewServer_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.StartServerKey))
            {
                c_StartServer_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.StopServerKey))
            {
                c_StopServer_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.DelKey))
            {
                // The delete key needs a selected node that maps to a connection. A server is
                // passed to the delete-server handler; any other mode goes to delete-connection.
                if (treeView1.SelectedNode != null)
                {
                    if (SelectedMyConn != null)
                    {
                        if (SelectedMyConn.Mode == ModeState.Server)
                        {
                            c_DelServer_Click(null, null);
                        }
                        else
                        {
                            c_DelClient_Click(null, null);
                        }
                    }
                }
            }
            else if (isKey(e, ShortcutKeyType.ConnectKey))
            {
                c_Connect_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.DisConnectKey))
            {
                c_Disconnect_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.DisConnectAllKey))
            {
                c_DisAllconnect_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.DelAllKey))
            {
                c_DelAllClient_Click(null, null);
            }
            else if (isKey(e, ShortcutKeyType.ExitKey))
            {
                c_Exit_Click(null, null);
            }
        } 
        #endregion
    }
}
