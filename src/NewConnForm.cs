/*
 * Shows a dialog that gathers a protocol, an address, ports and a multicast group for a new client
 * or server, and turns them into a MyConnection. The constructor fixes the mode, and the protocol
 * combo then decides which of the address and group boxes are active. OK passes the raw texts to
 * the static CreateConn. CreateConn checks them and, on bad input, shows a localized message and
 * returns null. Otherwise it adds the connection to the list ListOf picks and refreshes the worker
 * window. The dialog closes with OK only when CreateConn succeeds, and Message maps a key to the
 * text for the current culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace TCPUDP
{
    /// <summary>
    /// 创建客户端或服务端的对话框。A client asks the remote address and port, and may bind a
    /// local port (0: any); a server asks its local address and port. A multicast connection binds
    /// 0.0.0.0 and joins its group, and a multicast client sends to group:port.
    /// </summary>
    internal class NewConnForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblType;
        private Label lblIP;
        private Label lblPort;
        private Label lblLocalPort;
        private Label lblGroup;
        private ComboBox cmbType;
        private TextBox txtIP;
        private TextBox txtPort;
        private TextBox txtLocalPort;
        private TextBox txtGroup;
        private Button btnOK;
        private Button btnCancel;
        /// <summary>
        /// Client or server, fixed at construction; it decides the local-port box, the labels and
        /// what CreateConn builds.
        /// </summary>
        private ModeState mode;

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
            this.lblType = new Label();
            this.lblIP = new Label();
            this.lblPort = new Label();
            this.lblLocalPort = new Label();
            this.lblGroup = new Label();
            this.cmbType = new ComboBox();
            this.txtIP = new TextBox();
            this.txtPort = new TextBox();
            this.txtLocalPort = new TextBox();
            this.txtGroup = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblType
            // 
            this.lblType.Location = new Point(12, 15);
            this.lblType.Name = "lblType";
            this.lblType.Size = new Size(80, 14);
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbType.Items.AddRange(new object[] {
            MyconnType.TCP,
            MyconnType.UDP,
            MyconnType.UDP组播});
            this.cmbType.Location = new Point(98, 12);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new Size(150, 20);
            this.cmbType.TabIndex = 0;
            this.cmbType.SelectedIndexChanged += new EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // lblIP
            // 
            this.lblIP.Location = new Point(12, 42);
            this.lblIP.Name = "lblIP";
            this.lblIP.Size = new Size(80, 14);
            // 
            // txtIP
            // 
            this.txtIP.Location = new Point(98, 39);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new Size(150, 21);
            this.txtIP.TabIndex = 1;
            this.txtIP.Text = "127.0.0.1";
            // 
            // lblPort
            // 
            this.lblPort.Location = new Point(12, 69);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new Size(80, 14);
            // 
            // txtPort
            // 
            this.txtPort.Location = new Point(98, 66);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new Size(150, 21);
            this.txtPort.TabIndex = 2;
            // 
            // lblLocalPort
            // 
            this.lblLocalPort.Location = new Point(12, 96);
            this.lblLocalPort.Name = "lblLocalPort";
            this.lblLocalPort.Size = new Size(80, 14);
            // 
            // txtLocalPort
            // 
            this.txtLocalPort.Location = new Point(98, 93);
            this.txtLocalPort.Name = "txtLocalPort";
            this.txtLocalPort.Size = new Size(150, 21);
            this.txtLocalPort.TabIndex = 3;
            this.txtLocalPort.Text = "0";
            // 
            // lblGroup
            // 
            this.lblGroup.Location = new Point(12, 123);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Size = new Size(80, 14);
            // 
            // txtGroup
            // 
            this.txtGroup.Location = new Point(98, 120);
            this.txtGroup.Name = "txtGroup";
            this.txtGroup.Size = new Size(150, 21);
            this.txtGroup.TabIndex = 4;
            this.txtGroup.Text = "239.0.0.1";
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(92, 152);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(173, 152);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            // 
            // NewConnForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(262, 187);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblLocalPort);
            this.Controls.Add(this.txtLocalPort);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.txtGroup);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewConnForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal NewConnForm(ModeState mode)
        {
            this.mode = mode;
            InitializeComponent();
            // Only a client binds a chosen local port, because a server's own port is the Port
            // box, so the local-port box is greyed out in server mode.
            txtLocalPort.Enabled = lblLocalPort.Enabled = mode == ModeState.Client;
            // Selecting index 0 (TCP) raises SelectedIndexChanged, so the address box starts
            // enabled and the group box disabled.
            cmbType.SelectedIndex = 0;
            // Runs after mode is set because the title and the address label differ for client and
            // server.
            RefreshLanguage();
        }

        internal void RefreshLanguage()
        {
            bool isClient = mode == ModeState.Client;
            // zh-CHS and zh-CHT get their own texts; any other culture name falls through to
            // English.
            switch (Program.cultureInfo.Name)
            {
                case "zh-CHS"://简体
                    this.Text = isClient ? "创建连接" : "创建服务器";
                    lblType.Text = "协议";
                    lblIP.Text = isClient ? "远端地址" : "本地地址";
                    lblPort.Text = "端口";
                    lblLocalPort.Text = "本地端口";
                    lblGroup.Text = "组播地址";
                    btnOK.Text = "确定";
                    btnCancel.Text = "取消";
                    break;
                case "zh-CHT"://繁体
                    this.Text = isClient ? "創建連接" : "創建伺服器";
                    lblType.Text = "協定";
                    lblIP.Text = isClient ? "遠端位址" : "本機位址";
                    lblPort.Text = "埠";
                    lblLocalPort.Text = "本機埠";
                    lblGroup.Text = "群播位址";
                    btnOK.Text = "確定";
                    btnCancel.Text = "取消";
                    break;
                default://英文
                    this.Text = isClient ? "Create Client" : "Create Server";
                    lblType.Text = "Protocol";
                    lblIP.Text = isClient ? "Remote address" : "Local address";
                    lblPort.Text = "Port";
                    lblLocalPort.Text = "Local port";
                    lblGroup.Text = "Group";
                    btnOK.Text = "OK";
                    btnCancel.Text = "Cancel";
                    break;
            }
        }

        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A multicast connection takes its address from the group box, so the address box is
            // disabled; for TCP and UDP the reverse holds.
            bool isGroup = (MyconnType)cmbType.SelectedItem == MyconnType.UDP组播;
            txtGroup.Enabled = lblGroup.Enabled = isGroup;
            txtIP.Enabled = lblIP.Enabled = !isGroup;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only success sets DialogResult, which closes the modal dialog; btnOK has no
            // DialogResult of its own, so after a failure the message has been shown and the
            // dialog stays open for correction.
            if (CreateConn(mode, (MyconnType)cmbType.SelectedItem, txtIP.Text, txtPort.Text, txtLocalPort.Text, txtGroup.Text) != null)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// 创建连接并加入列表，客户端同时得到文档窗口。Bad input is refused with a message and
        /// gives null. The name is the protocol and the end point, and must be new in its list.
        /// </summary>
        internal static MyConnection CreateConn(ModeState mode, MyconnType type, string ip, string port, string localPort, string group)
        {
            // Any stays the address for multicast, since the address box isn't parsed then; a
            // multicast server therefore binds 0.0.0.0.
            IPAddress address = IPAddress.Any;
            IPAddress groupIP = null;
            int p, lp = 0;
            if (type == MyconnType.UDP组播)
            {
                if (!IPAddress.TryParse(group.Trim(), out groupIP) || groupIP.GetAddressBytes()[0] < 224 || groupIP.GetAddressBytes()[0] > 239)
                {
                    MessageBox.Show(Message("group"));
                    return null;
                }
            }
            else if (!IPAddress.TryParse(ip.Trim(), out address) || ip.Trim().Split('.').Length != 4)
            {
                MessageBox.Show(Message("address"));
                return null;
            }
            // The main port must be 1 to 65535, so 0 is refused; a client's local port may be 0 to
            // 65535, where 0 lets the system choose. Server mode never parses localPort, so lp
            // stays 0.
            if (!int.TryParse(port, out p) || p <= IPEndPoint.MinPort || p > IPEndPoint.MaxPort
                || (mode == ModeState.Client && (!int.TryParse(localPort, out lp) || lp < IPEndPoint.MinPort || lp > IPEndPoint.MaxPort)))
            {
                MessageBox.Show(Message("port"));
                return null;
            }
            MyConnection conn = new MyConnection();
            conn.Mode = mode;
            conn.PType = type;
            conn.GroupIP = groupIP;
            if (mode == ModeState.Client)
            {
                // A multicast client sends to group:port, and any other client to the typed
                // address; the local end point always uses Any with the local port.
                conn.RemotePoint = new IPEndPoint(groupIP ?? address, p);
                conn.LocalPoint = new IPEndPoint(IPAddress.Any, lp);
            }
            else
            {
                // A multicast server binds Any with the port, since address was never replaced.
                conn.LocalPoint = new IPEndPoint(address, p);
            }
            conn.Name = type + " " + (conn.RemotePoint ?? conn.LocalPoint);
            List<MyConnection> list = ListOf(mode);
            // Names need only be unique within one mode's list, so a client and a server with the
            // same text can both exist.
            if (list.Exists(delegate (MyConnection c) { return c.Name == conn.Name; }))
            {
                MessageBox.Show(Message("name"));
                return null;
            }
            list.Add(conn);
            if (mode == ModeState.Client)
            {
                // The DummyMain is constructed for its effect and not kept here; a server gets no
                // document window at this point.
                new DummyMain(conn);
            }
            // Every mode's new connection is announced to the worker window as created.
            Program.form1.m_workerWindow.RefreshWorker(conn, RefreshType.Create);
            return conn;
        }

        /// <summary>
        /// 该模式的连接所在的列表
        /// </summary>
        internal static List<MyConnection> ListOf(ModeState mode)
        {
            switch (mode)
            {
                case ModeState.Client:
                    return Program.Clients;
                case ModeState.Server:
                    return Program.Servers;
                // ServerClient and any other mode value land in ServerClients.
                default:
                    return Program.ServerClients;
            }
        }

        /// <summary>
        /// 提示信息，按当前语言
        /// </summary>
        internal static string Message(string key)
        {
            string[] texts;
            switch (key)
            {
                case "name":
                    texts = new string[] { "名称为空或已在列表中！", "名稱為空或已在列表中！", "The name is empty or already in the list!" };
                    break;
                case "address":
                    texts = new string[] { "地址不正确！", "位址不正確！", "The address is not valid!" };
                    break;
                case "port":
                    texts = new string[] { "端口不正确！", "埠不正確！", "The port is not valid!" };
                    break;
                case "group":
                    texts = new string[] { "组播地址不正确！", "群播位址不正確！", "The group is not a multicast address!" };
                    break;
                case "empty":
                    texts = new string[] { "没有要发送的数据！", "沒有要傳送的資料！", "There is nothing to send!" };
                    break;
                case "hex":
                    texts = new string[] { "文本不是16进制格式！", "文字不是16進位格式！", "The text is not hex!" };
                    break;
                case "interval":
                    texts = new string[] { "间隔不正确！", "間隔不正確！", "The interval is not valid!" };
                    break;
                // Any unknown key yields the file-open message.
                default:
                    texts = new string[] { "无法打开文件！", "無法開啟檔案！", "The file can't be opened!" };
                    break;
            }
            // Entries 0, 1 and 2 of texts are simplified, traditional and English, matching the
            // culture names RefreshLanguage checks.
            switch (Program.cultureInfo.Name)
            {
                case "zh-CHS":
                    return texts[0];
                case "zh-CHT":
                    return texts[1];
                default:
                    return texts[2];
            }
        }
    }
}
