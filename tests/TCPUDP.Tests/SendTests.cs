/*
 * Tests the sending features of a client window: sending a file with pause, resume and stop, the
 * timed auto send, and the repeat send. Each test runs against a peer accepted from TestApp's
 * listener.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace TCPUDP.Tests
{
    public class SendTests : TestApp
    {
        /// <summary>
        /// Writes length random bytes to a temp file. Seeding Random with length gives the same
        /// content on each run. The caller deletes the file.
        /// </summary>
        private static string TempFile(int length)
        {
            string path = Path.GetTempFileName();
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Setting Checked in WinForms does not raise Click, so the handler is called by name after
        /// the box is set.
        /// </summary>
        private static void Click(MyConnection c, string checkBox, bool isChecked)
        {
            Get<CheckBox>(c.DocForm, checkBox).Checked = isChecked;
            Call(c.DocForm, checkBox + "_Click", null, null);
        }

        [Fact]
        public void FileArrivesWholeAndTheButtonReturns()
        {
            MyConnection c = Open();
            NetworkStream s = peer.AcceptTcpClient().GetStream();
            // The extra 17 bytes make the last chunk shorter than BUFFER_SIZE.
            string path = TempFile(Program.BUFFER_SIZE * 5 + 17);
            c.DocForm.SendFile(path);
            Call(c.DocForm, "btnPause_Click", null, null);
            Assert.Equal("Stop", Get<Button>(c.DocForm, "btnSendFile").Text);
            Assert.Equal("Resume", Get<Button>(c.DocForm, "btnPause").Text);
            // While the send is paused, the buttons read Stop and Resume, and at most two buffers
            // arrive within 700 ms.
            Assert.InRange(ReadBytes(s, Program.BUFFER_SIZE * 5 + 17, 700).Length, 1, Program.BUFFER_SIZE * 2);
            Call(c.DocForm, "btnPause_Click", null, null);
            // The rest, read after Resume, equals the file from offset BUFFER_SIZE, so exactly one
            // buffer went out before the pause.
            Assert.Equal(File.ReadAllBytes(path).Skip(Program.BUFFER_SIZE).ToArray(), ReadBytes(s, Program.BUFFER_SIZE * 4 + 17));
            Assert.True(WaitFor(() => !c.DocForm.isSendFileButtonClick));
            Assert.Equal("Send File", Get<Button>(c.DocForm, "btnSendFile").Text);
            File.Delete(path);
            // Once the file is deleted, SendFile reports that it can't be opened.
            Assert.Equal(new[] { "The file can't be opened!" }, Messages(() => c.DocForm.SendFile(path)));
        }

        [Fact]
        public void StopEndsAFileSendEarly()
        {
            MyConnection c = Open();
            NetworkStream s = peer.AcceptTcpClient().GetStream();
            string path = TempFile(Program.BUFFER_SIZE * 50);
            c.DocForm.SendFile(path);
            // Clicking the send-file button during a send acts as Stop. Afterwards at most two of
            // the fifty buffers arrive.
            Call(c.DocForm, "btnSendFile_Click", null, null);
            Assert.True(WaitFor(() => !c.DocForm.isSendFileButtonClick));
            Pump(300);
            Assert.InRange(ReadBytes(s, 1, 500).Length, 1, Program.BUFFER_SIZE * 2);
            File.Delete(path);
        }

        [Fact]
        public void AutoSendRepeatsUntilTheConnectionCloses()
        {
            MyConnection c = Open();
            NetworkStream s = peer.AcceptTcpClient().GetStream();
            Get<TextBox>(c.DocForm, "txtInterval").Text = "x";
            // A non-numeric interval is refused with a message and the box is unchecked again.
            Assert.Equal(new[] { "The interval is not valid!" }, Messages(() => Click(c, "chkAuto", true)));
            Assert.False(Get<CheckBox>(c.DocForm, "chkAuto").Checked);
            Get<TextBox>(c.DocForm, "txtInterval").Text = "50";
            Get<BTextBox>(c.DocForm, "txtSend").Text = "a";
            Click(c, "chkAuto", true);
            Assert.Equal("aaa", Read(s, 3).Substring(0, 3));
            form.m_DisConnect_Click(null, null);
            // A disconnect stops the timer, but isAutoButtonClick stays true.
            Assert.False(Get<Timer>(c.DocForm, "autoTimer").Enabled);
            Assert.True(c.DocForm.isAutoButtonClick);
        }

        [Fact]
        public void RepeatSendGoesOnUntilSwitchedOff()
        {
            MyConnection c = Open();
            NetworkStream s = peer.AcceptTcpClient().GetStream();
            Get<BTextBox>(c.DocForm, "txtSend").Text = "r";
            Click(c, "chkRepeat", true);
            Assert.Equal("rrrrr", Read(s, 5).Substring(0, 5));
            Click(c, "chkRepeat", false);
            Pump(200);
            // Whatever is still in flight is drained for 200 ms. After that, nothing more may
            // arrive within 300 ms.
            Read(s, int.MaxValue, 200);
            Assert.Equal("", Read(s, 1, 300));
        }
    }
}
