/*
 * Tests the main form through its menus and handlers: the first tree, windows and menus, switching
 * the interface language, writing settings on exit and reading them back, falling back to defaults
 * on a bad settings file, and the Delete shortcut on the tree. Each test works on the form and
 * tree that TestApp provides.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TCPUDP.Tests
{
    public class MainFormTests : TestApp
    {
        private ToolStripMenuItem Menu(string name)
        {
            return Get<ToolStripMenuItem>(form, name);
        }

        [Fact]
        public void MainFormShowsTheTreeThePanelAndTheMenus()
        {
            Assert.True(form.m_workerWindow.Visible);
            Assert.True(form.m_propertyWindow.Visible);
            Assert.Equal(new[] { "Client", "Server" }, Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("Create &Client", Menu("m_NewClient").Text);
            Assert.Equal(15, Menu("m_Conn").DropDownItems.Count);
            Assert.False(Menu("m_StartServer").Enabled);
        }

        [Fact]
        public void LanguageMenuChangesEveryWindowsTexts()
        {
            // The connection is created before the switch, so the test shows that windows already
            // open are retranslated, not only ones made later.
            MyConnection c = NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "7", "0", "");
            Menu("m_Chs").PerformClick();
            Assert.Equal("zh-CHS", Program.cultureInfo.Name);
            Assert.Equal("客户端模式", Tree.Nodes[0].Text);
            Assert.Equal("创建连接(&C)", Menu("m_NewClient").Text);
            Assert.Equal("属性", form.m_propertyWindow.Text);
            Assert.Equal("发送", Get<Button>(c.DocForm, "btnSend").Text);
            Menu("m_Cht").PerformClick();
            Assert.Equal("用戶端模式", Tree.Nodes[0].Text);
            Assert.Equal("傳送", Get<Button>(c.DocForm, "btnSend").Text);
            Menu("m_English").PerformClick();
            Assert.Equal("Client", Tree.Nodes[0].Text);
            Assert.Equal("Send", Get<Button>(c.DocForm, "btnSend").Text);
        }

        [Fact]
        public void SettingsWrittenOnQuitAreReadAtTheNextStart()
        {
            // BUFFER_SIZE, RETRYTIMEOUT and ISEVERYONE differ from the defaults the next test
            // expects (1024, 5, true), so reading them back shows they came from the file that
            // m_Exit_Click wrote.
            Program.BUFFER_SIZE = 4096;
            Program.ISRETRY = true;
            Program.RETRYTIMEOUT = 9;
            Program.ISEVERYONE = false;
            Program.cultureInfo = new CultureInfo("zh-CHT");
            int port = FreePort();
            StartServer(MyconnType.TCP, port);
            form.m_Exit_Click(null, null);
            Assert.True(form.IsDisposed);
            // Exit also stops the running server: a new connection to its port is refused.
            Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", port));
            // Two values are cleared so that LoadSettings has to restore them.
            Program.BUFFER_SIZE = 0;
            Program.ISRETRY = false;
            Program.LoadSettings();
            Assert.Equal(4096, Program.BUFFER_SIZE);
            Assert.True(Program.ISRETRY);
            Assert.Equal(9, Program.RETRYTIMEOUT);
            Assert.False(Program.ISEVERYONE);
            Assert.Equal("zh-CHT", Program.cultureInfo.Name);
        }

        [Fact]
        public void MissingOrMalformedSettingsGiveTheDefaults()
        {
            string file = Path.Combine(Program.PATH, "Settings.xml");
            File.WriteAllText(file, "<MySettings><Settings><types>BUFFER_SIZE</types><values>x</values></Settings>"
                + "<Settings><types>ISLOG</types><values>True</values></Settings></MySettings>");
            // The bad BUFFER_SIZE value falls back to 1024, while the valid ISLOG entry in the
            // same file is still read, so each entry is parsed on its own.
            Program.LoadSettings();
            Assert.Equal(1024, Program.BUFFER_SIZE);
            Assert.True(Program.ISLOG);
            // A file that is not XML at all resets every setting checked here, including the ISLOG
            // that the previous load set to true.
            File.WriteAllText(file, "not xml");
            Program.LoadSettings();
            Assert.False(Program.ISLOG);
            Assert.Equal(5, Program.RETRYTIMEOUT);
            Assert.True(Program.ISEVERYONE);
        }

        [Fact]
        public void ShortcutKeyCallsItsHandlerOnlyWithItsOwnModifiers()
        {
            MyConnection c = NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "7", "0", "");
            Select(c);
            // Ctrl+Delete must not delete the selected client. Only Delete without modifiers does,
            // and it removes the client from both Program.Clients and the tree.
            Call(form.m_workerWindow, "treeView1_KeyDown", Tree, new KeyEventArgs(Keys.Delete | Keys.Control));
            Assert.Single(Program.Clients);
            Call(form.m_workerWindow, "treeView1_KeyDown", Tree, new KeyEventArgs(Keys.Delete));
            Assert.Empty(Program.Clients);
            Assert.Empty(Tree.Nodes[0].Nodes);
        }
    }
}
