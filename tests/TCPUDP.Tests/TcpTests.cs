/*
 * Tests TCP clients and servers end to end through the main form's handlers. It covers a server's
 * accepted clients with their tree nodes and windows, stopping and deleting servers, and hex send
 * and receive. It also covers refused input and refused connections, disconnecting, reconnecting
 * and deleting connections, renaming, and selection. Tree.Nodes[0] holds the clients and
 * Tree.Nodes[1].Nodes[0] the first server, whose children are its accepted clients.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace TCPUDP.Tests
{
    public class TcpTests : TestApp
    {
        [Fact]
        public void ServerGivesEachAcceptedClientItsNodeAndWindow()
        {
            int port = FreePort();
            MyConnection server = StartServer(MyconnType.TCP, port);
            TcpClient a = new TcpClient("127.0.0.1", port);
            TcpClient b = new TcpClient("127.0.0.1", port);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 2));
            a.GetStream().Write(new byte[] { 0x61 }, 0, 1);
            b.GetStream().Write(new byte[] { 0x62 }, 0, 1);
            MyConnection ca = Program.ServerClients.First(c => c.Name == "127.0.0.1:" + ((IPEndPoint)a.Client.LocalEndPoint).Port);
            MyConnection cb = Program.ServerClients.First(c => c != ca);
            Assert.True(WaitFor(() => Received(ca) == "a" && Received(cb) == "b"));
            Assert.Equal(2, Tree.Nodes[1].Nodes[0].Nodes.Count);
            Assert.NotSame(ca.DocForm, cb.DocForm);
            Assert.True(Get<Button>(ca.DocForm, "btnSend").Enabled);
            Send(cb, "to b");
            Assert.Equal("to b", Read(b.GetStream(), 4));
            // SendCount drops back to 0 once the data is out, and the label then counts the four
            // bytes of "to b".
            Assert.True(WaitFor(() => cb.SendCount == 0 && Get<Label>(cb.DocForm, "lblCount").Text.StartsWith("Sent: 4 ")));

            Select(server);
            // Stopping the selected server drops its accepted clients from the list and the tree,
            // disposes their windows and sets the server node's image to 5. It also closes the
            // sockets, so a reads 0 bytes (end of stream).
            form.m_StopServer_Click(null, null);
            Assert.Empty(Program.ServerClients);
            Assert.Empty(Tree.Nodes[1].Nodes[0].Nodes);
            Assert.True(ca.DocForm.IsDisposed);
            Assert.Equal(5, Tree.Nodes[1].Nodes[0].ImageIndex);
            Assert.Equal(0, a.GetStream().Read(new byte[1], 0, 1));
        }

        [Fact]
        public void DeleteServerStopsItAndRemovesItsNode()
        {
            int port = FreePort();
            MyConnection server = StartServer(MyconnType.TCP, port);
            TcpClient a = new TcpClient("127.0.0.1", port);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1));
            Select(server);
            // Deleting the server also stops it. The list entry, its clients and its node are
            // gone, the port refuses connections, and the accepted socket is closed.
            form.m_DelServer_Click(null, null);
            Assert.Empty(Program.Servers);
            Assert.Empty(Program.ServerClients);
            Assert.Empty(Tree.Nodes[1].Nodes);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
            Assert.Equal(0, a.GetStream().Read(new byte[1], 0, 1));
        }

        [Fact]
        public void ClientSendsHexAndShowsTheReply()
        {
            MyConnection c = Open();
            // Image index 4 marks an open client node. In the tests below, 3 marks Error and 2
            // marks Close.
            Assert.True(WaitFor(() => Tree.Nodes[0].Nodes[0].ImageIndex == 4));
            TcpClient p = peer.AcceptTcpClient();
            Get<CheckBox>(c.DocForm, "chkSendHex").Checked = true;
            Call(c.DocForm, "chkSendHex_Click", null, null);
            // "4142" typed in hex mode is regrouped as "0x41,0x42" and sent as the bytes 0x41
            // 0x42, which the peer reads as "AB".
            Send(c, "4142");
            Assert.Equal("0x41,0x42", Get<BTextBox>(c.DocForm, "txtSend").Text);
            Assert.Equal("AB", Read(p.GetStream(), 2));
            Get<CheckBox>(c.DocForm, "chkReceiveHex").Checked = true;
            p.GetStream().Write(new byte[] { 0x43, 0x0D }, 0, 2);
            // With receive hex on, each byte is shown as two hex digits and a space, so 0x43 0x0D
            // gives "43 0D ".
            Assert.True(WaitFor(() => Received(c) == "43 0D "));
            Assert.Equal("Sent: 2 bytes  Received: 2 bytes", Get<Label>(c.DocForm, "lblCount").Text);
            peer.Stop();
        }

        [Fact]
        public void SendRefusesAnEmptyBoxAndTextThatIsNotHex()
        {
            MyConnection c = Open();
            Assert.Equal(new[] { "There is nothing to send!" }, Messages(() => Send(c, "")));
            Get<BTextBox>(c.DocForm, "txtSend").Text = "xyz";
            Get<CheckBox>(c.DocForm, "chkSendHex").Checked = true;
            // The switch to hex is refused for "xyz" and the check box is cleared, so nothing is
            // sent and both counts stay 0.
            Assert.Equal(new[] { "The text is not hex!" }, Messages(() => Call(c.DocForm, "chkSendHex_Click", null, null)));
            Assert.False(Get<CheckBox>(c.DocForm, "chkSendHex").Checked);
            Pump(200);
            Assert.Equal(0, c.SendCount);
            Assert.Equal("Sent: 0 bytes  Received: 0 bytes", Get<Label>(c.DocForm, "lblCount").Text);
            peer.Stop();
        }

        [Fact]
        public void RefusedConnectionShowsTheErrorIcon()
        {
            int port = FreePort();
            MyConnection c = Connect(port);
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Error && Tree.Nodes[0].Nodes[0].ImageIndex == 3));
            Assert.False(Get<Button>(c.DocForm, "btnSend").Enabled);
            string errors = System.IO.File.ReadAllText(System.IO.Path.Combine(Program.PATH, "Log", System.DateTime.Now.ToString("yyyyMMdd") + "Error.txt"));
            // The date-named error log holds the refused connect with the socket's message and
            // both endpoints.
            Assert.Contains("ConnectServer Error :Connection refused Local:0.0.0.0:0 Remote:127.0.0.1:" + port, errors);
        }

        [Fact]
        public void CreateRefusesBadInputAndNamesAlreadyInTheList()
        {
            Assert.NotNull(NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "80", "0", ""));
            Assert.Equal(new[] { "The name is empty or already in the list!", "The address is not valid!", "The port is not valid!", "The port is not valid!", "The group is not a multicast address!" }, Messages(() =>
            {
                Assert.Null(NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "80", "0", ""));
                Assert.Null(NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.1", "80", "0", ""));
                Assert.Null(NewConnForm.CreateConn(ModeState.Server, MyconnType.UDP, "127.0.0.1", "65536", "", ""));
                Assert.Null(NewConnForm.CreateConn(ModeState.Client, MyconnType.UDP, "127.0.0.1", "80", "x", ""));
                Assert.Null(NewConnForm.CreateConn(ModeState.Client, MyconnType.UDP组播, "", "80", "0", "10.0.0.1"));
            }));
            // Only the first call added a connection.
            Assert.Single(Program.Clients);
            Assert.Empty(Program.Servers);
        }

        [Fact]
        public void DisconnectAllReconnectDeleteClientAndDeleteAll()
        {
            int port = FreePort();
            MyConnection server = StartServer(MyconnType.TCP, port);
            MyConnection c = Connect(port);
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Open && Program.ServerClients.Count == 1));
            // Disconnect all closes the client (image 2), and the server drops its accepted entry.
            form.m_DisconnectAll_Click(null, null);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 0));
            Assert.Equal(WorkTypeState.Close, c.WorkType);
            Assert.Equal(2, Tree.Nodes[0].Nodes[0].ImageIndex);

            Select(c);
            form.m_Connect_Click(null, null);
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Open && Program.ServerClients.Count == 1));
            Select(Program.ServerClients[0]);
            // Deleting the server-side entry closes that socket, so the client at the other end
            // goes to Error.
            form.m_DelConnect_Click(null, null);
            Assert.Empty(Program.ServerClients);
            Assert.Empty(Tree.Nodes[1].Nodes[0].Nodes);
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Error));

            // Delete all removes every client and disposes their windows but leaves the servers.
            form.m_DelAllConnect_Click(null, null);
            Assert.Empty(Program.Clients);
            Assert.Empty(Tree.Nodes[0].Nodes);
            Assert.True(c.DocForm.IsDisposed);
            Assert.Single(Program.Servers);
        }

        [Fact]
        public void RenameChangesNodeListEntryAndWindow()
        {
            MyConnection a = NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "80", "0", "");
            MyConnection b = NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "81", "0", "");
            Select(a);
            Assert.Equal(a.Name, Get<TextBox>(form.m_propertyWindow, "txtName").Text);
            Get<TextBox>(form.m_propertyWindow, "txtName").Text = b.Name;
            // Renaming to another connection's name is refused. A free name updates the list
            // entry, its tree node and its window's tab, and the selection stays on the same
            // object.
            Assert.Equal(new[] { "The name is empty or already in the list!" }, Messages(() => Call(form.m_propertyWindow, "btnRename_Click", null, null)));
            Get<TextBox>(form.m_propertyWindow, "txtName").Text = "web";
            Call(form.m_propertyWindow, "btnRename_Click", null, null);
            Assert.Equal("web", a.Name);
            Assert.Equal("web", Tree.Nodes[0].Nodes[0].Text);
            Assert.Equal("web", a.DocForm.TabText);
            Assert.Same(a, form.m_workerWindow.SelectedMyConn);
        }

        [Fact]
        public void SelectingANodeShowsItsWindowAndUpdatesBothMenus()
        {
            MyConnection s = NewConnForm.CreateConn(ModeState.Server, MyconnType.TCP, "127.0.0.1", "80", "", "");
            MyConnection c = NewConnForm.CreateConn(ModeState.Client, MyconnType.TCP, "127.0.0.1", "80", "0", "");
            // Closing the active document hides the window, and selecting its node later brings it
            // back.
            c.DocForm.Pane.CloseActiveContent();
            Assert.True(c.DocForm.IsHidden);
            Select(s);
            // A server node enables Start Server and disables Connect. A client node does the
            // reverse.
            Assert.True(Get<ToolStripMenuItem>(form, "m_StartServer").Enabled);
            Assert.False(Get<ToolStripMenuItem>(form, "m_Connect").Enabled);
            Assert.Equal("TCP 127.0.0.1:80", Get<TextBox>(form.m_propertyWindow, "txtLocal").Text.Insert(0, "TCP "));
            Select(c);
            // Selecting the client shows its hidden window again and makes it the form's active
            // one.
            Assert.False(c.DocForm.IsHidden);
            Assert.Same(c.DocForm, form.ActiveMain);
            Assert.False(Get<ToolStripMenuItem>(form, "m_StartServer").Enabled);
            Assert.True(Get<ToolStripMenuItem>(form, "m_Connect").Enabled);
            Assert.Equal("Client", Get<TextBox>(form.m_propertyWindow, "txtMode").Text);
        }
    }
}
