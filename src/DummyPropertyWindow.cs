/*
 * A docked panel that shows one connection's name, protocol, mode, local and remote endpoints and
 * state, and lets the user rename it. It keeps the connection last passed to LoadMyConn. A rename
 * is checked against the list for that connection's mode, applied through the connection tree
 * window, and then the fields are reloaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TCPUDP
{
    /// <summary>
    /// 属性面板：显示所选连接的名称、协议、模式、本地与远端地址和状态，名称可修改。
    /// </summary>
    internal class DummyPropertyWindow : DockContent
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblName;
        private Label lblType;
        private Label lblMode;
        private Label lblLocal;
        private Label lblRemote;
        private Label lblState;
        private TextBox txtName;
        private TextBox txtType;
        private TextBox txtMode;
        private TextBox txtLocal;
        private TextBox txtRemote;
        private TextBox txtState;
        private Button btnRename;
        private MyConnection conn;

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
            this.lblName = new Label();
            this.lblType = new Label();
            this.lblMode = new Label();
            this.lblLocal = new Label();
            this.lblRemote = new Label();
            this.lblState = new Label();
            this.txtName = new TextBox();
            this.txtType = new TextBox();
            this.txtMode = new TextBox();
            this.txtLocal = new TextBox();
            this.txtRemote = new TextBox();
            this.txtState = new TextBox();
            this.btnRename = new Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new Point(4, 9);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(60, 14);
            // 
            // txtName
            // 
            this.txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtName.Location = new Point(66, 6);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(100, 21);
            this.txtName.TabIndex = 0;
            // 
            // btnRename
            // 
            this.btnRename.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRename.Location = new Point(170, 5);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new Size(44, 23);
            this.btnRename.TabIndex = 1;
            this.btnRename.Click += new EventHandler(this.btnRename_Click);
            // 
            // lblType
            // 
            this.lblType.Location = new Point(4, 36);
            this.lblType.Name = "lblType";
            this.lblType.Size = new Size(60, 14);
            // 
            // txtType
            // 
            this.txtType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtType.Location = new Point(66, 33);
            this.txtType.Name = "txtType";
            this.txtType.ReadOnly = true;
            this.txtType.Size = new Size(148, 21);
            // 
            // lblMode
            // 
            this.lblMode.Location = new Point(4, 63);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new Size(60, 14);
            // 
            // txtMode
            // 
            this.txtMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtMode.Location = new Point(66, 60);
            this.txtMode.Name = "txtMode";
            this.txtMode.ReadOnly = true;
            this.txtMode.Size = new Size(148, 21);
            // 
            // lblLocal
            // 
            this.lblLocal.Location = new Point(4, 90);
            this.lblLocal.Name = "lblLocal";
            this.lblLocal.Size = new Size(60, 14);
            // 
            // txtLocal
            // 
            this.txtLocal.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtLocal.Location = new Point(66, 87);
            this.txtLocal.Name = "txtLocal";
            this.txtLocal.ReadOnly = true;
            this.txtLocal.Size = new Size(148, 21);
            // 
            // lblRemote
            // 
            this.lblRemote.Location = new Point(4, 117);
            this.lblRemote.Name = "lblRemote";
            this.lblRemote.Size = new Size(60, 14);
            // 
            // txtRemote
            // 
            this.txtRemote.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtRemote.Location = new Point(66, 114);
            this.txtRemote.Name = "txtRemote";
            this.txtRemote.ReadOnly = true;
            this.txtRemote.Size = new Size(148, 21);
            // 
            // lblState
            // 
            this.lblState.Location = new Point(4, 144);
            this.lblState.Name = "lblState";
            this.lblState.Size = new Size(60, 14);
            // 
            // txtState
            // 
            this.txtState.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtState.Location = new Point(66, 141);
            this.txtState.Name = "txtState";
            this.txtState.ReadOnly = true;
            this.txtState.Size = new Size(148, 21);
            // 
            // DummyPropertyWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(217, 170);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.txtType);
            this.Controls.Add(this.lblMode);
            this.Controls.Add(this.txtMode);
            this.Controls.Add(this.lblLocal);
            this.Controls.Add(this.txtLocal);
            this.Controls.Add(this.lblRemote);
            this.Controls.Add(this.txtRemote);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.txtState);
            this.HideOnClose = true;
            this.Name = "DummyPropertyWindow";
            this.ShowHint = DockState.DockRight;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Starts empty, with renaming disabled until a connection is loaded.
        /// </summary>
        public DummyPropertyWindow()
        {
            InitializeComponent();
            RefreshLanguage();
            LoadMyConn(null);
        }

        internal void RefreshLanguage()
        {
            // Same culture names as the language menu's tags; any other name gets English.
            switch (Program.cultureInfo.Name)
            {
                case "zh-CHS"://简体
                    lblName.Text = "名称";
                    lblType.Text = "协议";
                    lblMode.Text = "模式";
                    lblLocal.Text = "本地";
                    lblRemote.Text = "远端";
                    lblState.Text = "状态";
                    btnRename.Text = "改名";
                    this.TabText = "属性";
                    this.Text = "属性";
                    break;
                case "zh-CHT"://繁体
                    lblName.Text = "名稱";
                    lblType.Text = "協定";
                    lblMode.Text = "模式";
                    lblLocal.Text = "本機";
                    lblRemote.Text = "遠端";
                    lblState.Text = "狀態";
                    btnRename.Text = "改名";
                    this.TabText = "屬性";
                    this.Text = "屬性";
                    break;
                default://英文
                    lblName.Text = "Name";
                    lblType.Text = "Protocol";
                    lblMode.Text = "Mode";
                    lblLocal.Text = "Local";
                    lblRemote.Text = "Remote";
                    lblState.Text = "State";
                    btnRename.Text = "Set";
                    this.TabText = "Properties";
                    this.Text = "Properties";
                    break;
            }
        }

        /// <summary>
        /// 显示连接的属性；null清空面板
        /// </summary>
        internal void LoadMyConn(MyConnection m)
        {
            // Values are copied once and do not follow later changes until LoadMyConn is called
            // again.
            conn = m;
            txtName.Text = m == null ? "" : m.Name;
            txtType.Text = m == null ? "" : m.PType.ToString();
            txtMode.Text = m == null ? "" : m.Mode.ToString();
            txtLocal.Text = m == null ? "" : Program.GetLocalName(m);
            txtRemote.Text = m == null ? "" : Program.GetRemoteName(m);
            txtState.Text = m == null ? "" : m.WorkType.ToString();
            // Renaming is possible only while a connection is loaded.
            txtName.Enabled = btnRename.Enabled = m != null;
        }

        /// <summary>
        /// 修改名称：空名称或同一列表中已有的名称被拒绝
        /// </summary>
        private void btnRename_Click(object sender, EventArgs e)
        {
            // Trimmed, so "  a  " is checked and stored as "a". An unchanged name returns without
            // a message.
            string name = txtName.Text.Trim();
            if (conn == null || name == conn.Name)
            {
                return;
            }
            // Only the list for the connection's own mode is searched for an existing name.
            if (name.Length == 0 || NewConnForm.ListOf(conn.Mode).Exists(delegate (MyConnection c) { return c.Name == name; }))
            {
                MessageBox.Show(NewConnForm.Message("name"));
                return;
            }
            // The tree window applies the new name; reloading then shows what was stored.
            Program.form1.m_workerWindow.ChangeText(conn, name);
            LoadMyConn(conn);
        }
    }
}
