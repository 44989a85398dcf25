/*
 * Shows bytes received on one connection and sends the send box's data, a chosen file, or the same
 * data again on a timer or after each finished send. The constructor gives the connection this
 * window plus its connected and send-finished callbacks. Once the connection reports it is
 * connected, receiveData becomes the receive callback and receiving starts. Sent and received
 * totals live in this window and are shown through countFormat, which only RefreshLanguage sets.
 * The three button flags carry the send modes between the handlers, the timers and the socket's
 * callbacks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TCPUDP
{
    /// <summary>
    /// 一个客户端或服务端客户端的文档窗口：接收区、发送区(BTextBox)、发送文件、自动发送与重复发送。
    /// Closing it by hand only hides it; selecting its node shows it again. The socket calls
    /// receiveData, setSendForm, StartTimer, RetryTimer and the send progress from its own
    /// threads, so those go through Invoke.
    /// </summary>
    internal class DummyMain : DockContent
    {
        private System.ComponentModel.IContainer components = null;
        private TextBox txtReceive;
        private Panel panelSend;
        private CheckBox chkReceiveHex;
        private Label lblCount;
        private BTextBox txtSend;
        private CheckBox chkSendHex;
        private Button btnSend;
        private Button btnSendFile;
        private Button btnPause;
        private CheckBox chkAuto;
        private TextBox txtInterval;
        private Label lblMs;
        private CheckBox chkRepeat;
        private Timer autoTimer;
        private Timer retryTimer;

        /// <summary>
        /// 已重连的次数
        /// </summary>
        internal int retrytimes;
        /// <summary>
        /// True only while the auto box is checked and its interval parsed as a positive number;
        /// StartTimer also needs an open connection to run autoTimer.
        /// </summary>
        internal bool isAutoButtonClick;
        /// <summary>
        /// Set by a successful SendFile and cleared by endSendFile. While it is set, btnSendFile
        /// stops the send instead of opening a dialog, and its label reads Stop.
        /// </summary>
        internal bool isSendFileButtonClick;
        /// <summary>
        /// Mirrors chkRepeat; sendStop and sendRepeat read it to decide whether to send lastData
        /// again.
        /// </summary>
        internal bool isRepeatSendButtonClick;
        private MyConnection conn;
        /// <summary>
        /// Totals shown by showCounts: sentBytes grows by each sendSize reported to sendStop,
        /// receivedBytes by each received length.
        /// </summary>
        private long sentBytes;
        private long receivedBytes;
        private string countFormat;
        /// <summary>
        /// Non-null only during a file send, which tells sendStop to end the file send rather than
        /// repeat.
        /// </summary>
        private FileStream sendFile;
        /// <summary>
        /// Bytes of the last Send click that had data, resent by sendRepeat; null until then.
        /// </summary>
        private byte[] lastData;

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
            this.components = new System.ComponentModel.Container();
            this.txtReceive = new TextBox();
            this.panelSend = new Panel();
            this.chkReceiveHex = new CheckBox();
            this.lblCount = new Label();
            this.txtSend = new BTextBox();
            this.chkSendHex = new CheckBox();
            this.btnSend = new Button();
            this.btnSendFile = new Button();
            this.btnPause = new Button();
            this.chkAuto = new CheckBox();
            this.txtInterval = new TextBox();
            this.lblMs = new Label();
            this.chkRepeat = new CheckBox();
            this.autoTimer = new Timer(this.components);
            this.retryTimer = new Timer(this.components);
            this.panelSend.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtReceive
            // 
            this.txtReceive.Dock = DockStyle.Fill;
            this.txtReceive.Location = new Point(0, 0);
            this.txtReceive.Multiline = true;
            this.txtReceive.Name = "txtReceive";
            this.txtReceive.ReadOnly = true;
            this.txtReceive.ScrollBars = ScrollBars.Vertical;
            this.txtReceive.Size = new Size(560, 226);
            this.txtReceive.TabIndex = 0;
            // 
            // chkReceiveHex
            // 
            this.chkReceiveHex.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.chkReceiveHex.Location = new Point(3, 2);
            this.chkReceiveHex.Name = "chkReceiveHex";
            this.chkReceiveHex.Size = new Size(120, 18);
            this.chkReceiveHex.TabIndex = 1;
            // 
            // lblCount
            // 
            this.lblCount.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.lblCount.Location = new Point(130, 4);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new Size(420, 14);
            // 
            // txtSend
            // 
            this.txtSend.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSend.Location = new Point(3, 24);
            this.txtSend.Multiline = true;
            this.txtSend.Name = "txtSend";
            this.txtSend.ScrollBars = ScrollBars.Vertical;
            this.txtSend.Size = new Size(554, 80);
            this.txtSend.TabIndex = 2;
            // 
            // chkSendHex
            // 
            this.chkSendHex.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.chkSendHex.Location = new Point(3, 114);
            this.chkSendHex.Name = "chkSendHex";
            this.chkSendHex.Size = new Size(70, 18);
            this.chkSendHex.TabIndex = 3;
            this.chkSendHex.Click += new EventHandler(this.chkSendHex_Click);
            // 
            // btnSend
            // 
            this.btnSend.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.btnSend.Location = new Point(76, 111);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(70, 23);
            this.btnSend.TabIndex = 4;
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // btnSendFile
            // 
            this.btnSendFile.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.btnSendFile.Location = new Point(150, 111);
            this.btnSendFile.Name = "btnSendFile";
            this.btnSendFile.Size = new Size(80, 23);
            this.btnSendFile.TabIndex = 5;
            this.btnSendFile.Click += new EventHandler(this.btnSendFile_Click);
            // 
            // btnPause
            // 
            this.btnPause.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.btnPause.Location = new Point(234, 111);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new Size(60, 23);
            this.btnPause.TabIndex = 6;
            this.btnPause.Click += new EventHandler(this.btnPause_Click);
            // 
            // chkAuto
            // 
            this.chkAuto.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.chkAuto.Location = new Point(302, 114);
            this.chkAuto.Name = "chkAuto";
            this.chkAuto.Size = new Size(90, 18);
            this.chkAuto.TabIndex = 7;
            this.chkAuto.Click += new EventHandler(this.chkAuto_Click);
            // 
            // txtInterval
            // 
            this.txtInterval.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.txtInterval.Location = new Point(394, 112);
            this.txtInterval.Name = "txtInterval";
            this.txtInterval.Size = new Size(50, 21);
            this.txtInterval.TabIndex = 8;
            this.txtInterval.Text = "1000";
            // 
            // lblMs
            // 
            this.lblMs.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.lblMs.Location = new Point(446, 116);
            this.lblMs.Name = "lblMs";
            this.lblMs.Size = new Size(30, 14);
            // 
            // chkRepeat
            // 
            this.chkRepeat.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.chkRepeat.Location = new Point(478, 114);
            this.chkRepeat.Name = "chkRepeat";
            this.chkRepeat.Size = new Size(90, 18);
            this.chkRepeat.TabIndex = 9;
            this.chkRepeat.Click += new EventHandler(this.chkRepeat_Click);
            // 
            // panelSend
            // 
            this.panelSend.Controls.Add(this.chkReceiveHex);
            this.panelSend.Controls.Add(this.lblCount);
            this.panelSend.Controls.Add(this.txtSend);
            this.panelSend.Controls.Add(this.chkSendHex);
            this.panelSend.Controls.Add(this.btnSend);
            this.panelSend.Controls.Add(this.btnSendFile);
            this.panelSend.Controls.Add(this.btnPause);
            this.panelSend.Controls.Add(this.chkAuto);
            this.panelSend.Controls.Add(this.txtInterval);
            this.panelSend.Controls.Add(this.lblMs);
            this.panelSend.Controls.Add(this.chkRepeat);
            this.panelSend.Dock = DockStyle.Bottom;
            this.panelSend.Location = new Point(0, 226);
            this.panelSend.Name = "panelSend";
            this.panelSend.Size = new Size(560, 140);
            this.panelSend.TabIndex = 1;
            // 
            // autoTimer
            // 
            this.autoTimer.Tick += new EventHandler(this.autoTimer_Tick);
            // 
            // retryTimer
            // 
            this.retryTimer.Tick += new EventHandler(this.retryTimer_Tick);
            // 
            // DummyMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(560, 366);
            this.Controls.Add(this.txtReceive);
            this.Controls.Add(this.panelSend);
            this.HideOnClose = true;
            this.Name = "DummyMain";
            this.ShowHint = DockState.Document;
            this.panelSend.ResumeLayout(false);
            this.panelSend.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 为连接建立窗口并接上连接的回调
        /// </summary>
        internal DummyMain(MyConnection conn)
        {
            // Must come first, since setSendForm and RefreshLanguage below use the controls it
            // creates.
            InitializeComponent();
            this.conn = conn;
            conn.DocForm = this;
            conn.ConnectedMethod = new MySocket.ConnectedDel(connected);
            conn.MethodAfterSendStop = new MySocket.StopSendDel(sendStop);
            this.Text = conn.Name;
            this.TabText = conn.Name;
            // Send buttons stay disabled until the connection opens. This call also runs
            // RefreshLanguage, which sets countFormat before any count is shown.
            setSendForm(false);
            RefreshLanguage();
        }

        internal void RefreshLanguage()
        {
            // Cases match the Tag values of the language menu; any other name, such as en, gets
            // English. The send-file and pause labels depend on current state, so this also runs
            // after those states change.
            switch (Program.cultureInfo.Name)
            {
                case "zh-CHS"://简体
                    chkReceiveHex.Text = "16进制显示";
                    chkSendHex.Text = "16进制";
                    btnSend.Text = "发送";
                    btnSendFile.Text = isSendFileButtonClick ? "停止" : "发送文件";
                    btnPause.Text = conn.IsSendPause ? "继续" : "暂停";
                    chkAuto.Text = "自动发送";
                    lblMs.Text = "毫秒";
                    chkRepeat.Text = "重复发送";
                    countFormat = "发送: {0} 字节  接收: {1} 字节";
                    break;
                case "zh-CHT"://繁体
                    chkReceiveHex.Text = "16進位顯示";
                    chkSendHex.Text = "16進位";
                    btnSend.Text = "傳送";
                    btnSendFile.Text = isSendFileButtonClick ? "停止" : "傳送檔案";
                    btnPause.Text = conn.IsSendPause ? "繼續" : "暫停";
                    chkAuto.Text = "自動傳送";
                    lblMs.Text = "毫秒";
                    chkRepeat.Text = "重複傳送";
                    countFormat = "傳送: {0} 位元組  接收: {1} 位元組";
                    break;
                default://英文
                    chkReceiveHex.Text = "Hex";
                    chkSendHex.Text = "Hex";
                    btnSend.Text = "Send";
                    btnSendFile.Text = isSendFileButtonClick ? "Stop" : "Send File";
                    btnPause.Text = conn.IsSendPause ? "Resume" : "Pause";
                    chkAuto.Text = "Auto send";
                    lblMs.Text = "ms";
                    chkRepeat.Text = "Repeat send";
                    countFormat = "Sent: {0} bytes  Received: {1} bytes";
                    break;
            }
            showCounts();
        }

        /// <summary>
        /// 显示已发送和已接收的字节数
        /// </summary>
        private void showCounts()
        {
            // Example: in English, 12 sent and 340 received show "Sent: 12 bytes  Received: 340
            // bytes".
            lblCount.Text = string.Format(countFormat, sentBytes, receivedBytes);
        }

        /// <summary>
        /// 接上接收回调并开始接收
        /// </summary>
        internal void ReceiveData()
        {
            // The callback is attached before receiving is started.
            conn.receiveMethod = new MySocket.ReceiveDataDele(receiveData);
            conn.ReceiveData();
        }

        private void connected(bool isConnected)
        {
            // A failed connect does nothing here.
            if (isConnected)
            {
                ReceiveData();
            }
        }

        internal void receiveData(byte[] data, int length)
        {
            // With from null, the text is appended with no prefix and no line break.
            receiveData(data, length, null);
        }

        private delegate void ReceiveDataDel(byte[] data, int length, string from);
        /// <summary>
        /// 显示收到的数据，按接收区的16进制选项；from是发送方的"ip:port"，或为null
        /// </summary>
        internal void receiveData(byte[] data, int length, string from)
        {
            // Socket threads call this; Invoke waits for the UI thread, where the repeated call
            // takes the direct path.
            if (this.InvokeRequired)
            {
                this.Invoke(new ReceiveDataDel(receiveData), data, length, from);
                return;
            }
            // Hex mode gives two digits per byte separated by spaces, for example bytes 0x41 0x0A
            // give "41 0A ". The trailing space keeps chunks apart. Otherwise the bytes are
            // decoded with Encoding.Default.
            string text = chkReceiveHex.Checked ? BitConverter.ToString(data, 0, length).Replace('-', ' ') + " "
                : Encoding.Default.GetString(data, 0, length);
            // Only data with a sender gets a "host:port: " prefix and a line break.
            txtReceive.AppendText(from == null ? text : from + ": " + text + Environment.NewLine);
            receivedBytes += length;
            showCounts();
        }

        private delegate void BoolDel(bool value);
        /// <summary>
        /// 连接打开时才能发送；关闭时结束发送文件与重复发送
        /// </summary>
        internal void setSendForm(bool isOpen)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new BoolDel(setSendForm), isOpen);
                return;
            }
            btnSend.Enabled = isOpen;
            btnSendFile.Enabled = isOpen;
            btnPause.Enabled = isOpen;
            // On close, any file send ends and its stream is closed. Repeat mode and pause are
            // cleared, and the labels go back to Send File and Pause.
            if (!isOpen)
            {
                endSendFile();
                isRepeatSendButtonClick = false;
                chkRepeat.Checked = false;
                conn.IsSendPause = false;
                RefreshLanguage();
            }
        }

        /// <summary>
        /// 自动发送：start且已选中自动发送时按间隔发送，否则停止
        /// </summary>
        internal void StartTimer(bool start)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new BoolDel(StartTimer), start);
                return;
            }
            // Runs only with both an open connection and auto send armed, so unchecking the box or
            // closing the connection stops it.
            autoTimer.Enabled = start && isAutoButtonClick;
        }

        private delegate void RetryTimerDel(bool start, int interval);
        /// <summary>
        /// 重连定时器，interval为毫秒
        /// </summary>
        internal void RetryTimer(bool start, int interval)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RetryTimerDel(RetryTimer), start, interval);
                return;
            }
            // Stopping first restarts the countdown with the new interval. A WinForms Timer
            // rejects an interval below 1.
            retryTimer.Stop();
            if (start)
            {
                retryTimer.Interval = interval;
                retryTimer.Start();
            }
        }

        /// <summary>
        /// 重连一次；用户断开的连接(Close)不会被ConnectServer重连
        /// </summary>
        private void retryTimer_Tick(object sender, EventArgs e)
        {
            // One attempt per start; RetryTimer must be called again for another.
            retryTimer.Stop();
            conn.ConnectServer();
        }

        /// <summary>
        /// 连接：已断开的连接先回到未打开的状态，ConnectServer才会连接
        /// </summary>
        internal void Connect()
        {
            // Resetting Close to None lets a manual connect through.
            if (conn.WorkType == WorkTypeState.Close)
            {
                conn.WorkType = WorkTypeState.None;
            }
            conn.ConnectServer();
        }

        /// <summary>
        /// 关闭窗口：true时真正关闭，false时只隐藏
        /// </summary>
        internal void CloseForm(bool isClose)
        {
            // With HideOnClose false, Close disposes the window; with true, it only hides the
            // window.
            this.HideOnClose = !isClose;
            this.Close();
        }

        private void chkSendHex_Click(object sender, EventArgs e)
        {
            try
            {
                // If setting IsHex throws, the box is unchecked again and a message is shown.
                txtSend.IsHex = chkSendHex.Checked;
            }
            catch
            {
                chkSendHex.Checked = false;
                MessageBox.Show(NewConnForm.Message("hex"));
            }
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Also reached from chkRepeat_Click, so with no data the repeat mode is switched off
            // as well.
            byte[] data = txtSend.GetData();
            if (data == null)
            {
                chkRepeat.Checked = isRepeatSendButtonClick = false;
                MessageBox.Show(NewConnForm.Message("empty"));
                return;
            }
            // sendRepeat resends exactly these bytes, even if the send box is edited later.
            lastData = data;
            conn.SendData(data);
        }

        private void btnSendFile_Click(object sender, EventArgs e)
        {
            // While a file is sending, the button only requests a stop; the stream is closed later
            // by endSendFile.
            if (isSendFileButtonClick)
            {
                conn.IsSendStop = true;
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                SendFile(dialog.FileName);
            }
        }

        /// <summary>
        /// 发送文件；发送中按钮用于停止
        /// </summary>
        internal void SendFile(string fileName)
        {
            try
            {
                // Read-only with FileShare.Read. If opening fails, a message is shown and no state
                // changes.
                sendFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                MessageBox.Show(NewConnForm.Message("file"));
                return;
            }
            isSendFileButtonClick = true;
            RefreshLanguage();
            conn.SendData(sendFile);
        }

        private void endSendFile()
        {
            if (sendFile != null)
            {
                sendFile.Close();
                sendFile = null;
            }
            isSendFileButtonClick = false;
        }

        private delegate void SendStopDel(int sendSize, bool isOver);
        /// <summary>
        /// 发送进度；isOver时结束发送文件，或在重复发送时再次发送
        /// </summary>
        private void sendStop(int sendSize, bool isOver)
        {
            if (this.IsDisposed)
            {
                // The window was closed while a send was still under way.
                return;
            }
            if (this.InvokeRequired)
            {
                this.Invoke(new SendStopDel(sendStop), sendSize, isOver);
                return;
            }
            // Example: callbacks reporting 1024 and then 512 add 1536 to the sent total.
            sentBytes += sendSize;
            showCounts();
            if (isOver)
            {
                // A finished file send takes precedence; repeat applies only when no file was
                // being sent.
                if (sendFile != null)
                {
                    endSendFile();
                    RefreshLanguage();
                }
                else if (isRepeatSendButtonClick)
                {
                    // Posted, so the socket's callback finishes its own send before the next.
                    this.BeginInvoke(new MethodInvoker(sendRepeat));
                }
            }
        }

        private void sendRepeat()
        {
            // Checked again when the posted call runs, since the box may have been cleared or the
            // connection closed meanwhile.
            if (isRepeatSendButtonClick && conn.WorkType == WorkTypeState.Open)
            {
                conn.SendData(lastData);
            }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            conn.IsSendPause = !conn.IsSendPause;
            RefreshLanguage();
        }

        private void chkAuto_Click(object sender, EventArgs e)
        {
            int interval;
            // Cleared first, so any path that does not validate an interval leaves auto send off.
            isAutoButtonClick = false;
            if (chkAuto.Checked)
            {
                // Example: "500" arms a 500 ms timer; "0", "-5" or "abc" uncheck the box.
                if (int.TryParse(txtInterval.Text, out interval) && interval > 0)
                {
                    autoTimer.Interval = interval;
                    isAutoButtonClick = true;
                }
                else
                {
                    chkAuto.Checked = false;
                    MessageBox.Show(NewConnForm.Message("interval"));
                }
            }
            // Applies the choice at once, starting or stopping autoTimer.
            StartTimer(conn.WorkType == WorkTypeState.Open);
        }

        private void autoTimer_Tick(object sender, EventArgs e)
        {
            // The send box is read on every tick, so edits apply to the next send; empty input is
            // skipped without a message.
            byte[] data = txtSend.GetData();
            if (data != null && conn.WorkType == WorkTypeState.Open)
            {
                conn.SendData(data);
            }
        }

        private void chkRepeat_Click(object sender, EventArgs e)
        {
            // Checking the box on an open connection sends once right away; each completed send
            // then triggers the next through sendStop.
            isRepeatSendButtonClick = chkRepeat.Checked;
            if (isRepeatSendButtonClick && conn.WorkType == WorkTypeState.Open)
            {
                btnSend_Click(sender, e);
            }
        }
    }
}
