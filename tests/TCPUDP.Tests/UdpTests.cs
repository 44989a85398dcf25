using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TCPUDP.Tests
{
    public class UdpTests : TestApp
    {
        private static UdpClient Peer(string text, int port)
        {
            UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // text.Length is used as the byte count. That matches the encoded length only because
            // every text here is single-byte.
            u.Send(Encoding.Default.GetBytes(text), text.Length, new IPEndPoint(IPAddress.Loopback, port));
            return u;
        }

        private static string Receive(UdpClient u)
        {
            IPEndPoint from = null;
            u.Client.ReceiveTimeout = 5000;
            // The blocking Receive runs on a worker thread so the test thread can keep pumping.
            // ReceiveTimeout makes it throw after 5 s, before WaitFor gives up at 6 s. On a
            // timeout, t.Result rethrows the failure.
            System.Threading.Tasks.Task<byte[]> t = System.Threading.Tasks.Task.Run(() => u.Receive(ref from));
            WaitFor(() => t.IsCompleted, 6000);
            return Encoding.Default.GetString(t.Result);
        }

        private static string Name(UdpClient u)
        {
            // Builds the name the server gives the accepted client for this peer.
            return "127.0.0.1:" + ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void EverySenderGetsItsOwnAcceptedClientAndReply()
        {
            int port = FreePort();
            StartServer(MyconnType.UDP, port);
            UdpClient a = Peer("from a", port);
            UdpClient b = Peer("from b", port);
            // Waits until both accepted clients exist and each has shown its text. Creating a
            // client and receiving its text need not happen on the same pump.
            Assert.True(WaitFor(() => Program.ServerClients.Count == 2 && Program.ServerClients.All(c => Received(c).Length > 0)));
            MyConnection ca = Program.ServerClients.Single(c => c.Name == Name(a));
            Assert.Equal("from a", Received(ca));
            Assert.Equal("from b", Received(Program.ServerClients.Single(c => c.Name == Name(b))));
            // Each sender also has its own child node under the server node.
            Assert.Equal(2, Tree.Nodes[1].Nodes[0].Nodes.Count);
            Send(ca, "to a");
            Assert.Equal("to a", Receive(a));
        }

        [Fact]
        public void OneWindowShowsEverySenderWhenNotEveryone()
        {
            // With this off, every sender's datagrams go to the first accepted client's window,
            // prefixed by the sender's name and ": ".
            Program.ISEVERYONE = false;
            int port = FreePort();
            StartServer(MyconnType.UDP, port);
            UdpClient a = Peer("1", port);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1 && Received(Program.ServerClients[0]).Length > 0));
            UdpClient b = Peer("2", port);
            string both = Name(a) + ": 1\r\n" + Name(b) + ": 2\r\n";
            // Removing "\r" and then turning each "\n" into "\r\n" makes the check pass whether
            // the window breaks lines with "\n" or "\r\n".
            Assert.True(WaitFor(() => Received(Program.ServerClients[0]).Replace("\r", "").Replace("\n", "\r\n") == both));
            Assert.Single(Program.ServerClients);
        }

        [Fact]
        public void ClientRoundTrip()
        {
            UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
            MyConnection c = Connect(port, MyconnType.UDP);
            // Icon 4 marks an open client in the first tree root.
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Open && Tree.Nodes[0].Nodes[0].ImageIndex == 4));
            Send(c, "ping");
            IPEndPoint from = null;
            peer.Client.ReceiveTimeout = 5000;
            Assert.Equal("ping", Encoding.Default.GetString(peer.Receive(ref from)));
            // The reply goes to the endpoint the datagram came from, which is the client's local
            // socket.
            peer.Send(new byte[] { 0x6F, 0x6B }, 2, from);
            Assert.True(WaitFor(() => Received(c) == "ok"));
        }

        [Fact]
        public void MulticastClientAndServerExchangeADatagram()
        {
            int port = FreePort();
            MyConnection server = StartServer(MyconnType.UDP组播, port, "239.1.2.3");
            // A multicast server binds to every local address rather than to 127.0.0.1.
            Assert.Equal(IPAddress.Any, server.LocalPoint.Address);
            int clientPort = FreePort();
            // The client's local port is fixed so the accepted client's name can be predicted in
            // the check below.
            MyConnection c = Connect(port, MyconnType.UDP组播, clientPort.ToString(), "239.1.2.3");
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Open));
            Send(c, "hello group");
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1 && Received(Program.ServerClients[0]) == "hello group"));
            Assert.Equal("127.0.0.1:" + clientPort, Program.ServerClients[0].Name);
            Send(Program.ServerClients[0], "hello member");
            Assert.True(WaitFor(() => Received(c) == "hello member"));
        }

        [Fact]
        public void DisconnectingAnAcceptedClientKeepsTheServerReceivingUntilItStops()
        {
            int port = FreePort();
            MyConnection server = StartServer(MyconnType.UDP, port);
            UdpClient a = Peer("x", port);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1));
            Select(Program.ServerClients[0]);
            form.m_DisConnect_Click(null, null);
            // Disconnecting removes the accepted client at once, with no pumping needed.
            Assert.Empty(Program.ServerClients);
            // A second datagram from the same peer creates a new accepted client, which shows the
            // server is still receiving.
            a.Send(new byte[] { 0x79 }, 1, new IPEndPoint(IPAddress.Loopback, port));
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1 && Received(Program.ServerClients[0]) == "y"));

            Select(server);
            form.m_StopServer_Click(null, null);
            Assert.Empty(Program.ServerClients);
            Assert.Empty(Tree.Nodes[1].Nodes[0].Nodes);
            // Icon 5 is the stopped server, where 6 was the open one.
            Assert.Equal(5, Tree.Nodes[1].Nodes[0].ImageIndex);
            // A datagram sent after the stop, followed by 300 ms of pumping, must create no
            // accepted client.
            Peer("z", port);
            Pump(300);
            Assert.Empty(Program.ServerClients);
        }
    }
}
