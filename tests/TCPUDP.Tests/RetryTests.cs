/*
 * Tests the automatic reconnect of a TCP client, the reuse of a server client's window with
 * USINGBEFORE, and the disconnect log line with ISLOG. The reconnect tests check that it starts
 * once the server listens, stops after a user disconnect, and is capped by RETRYTIMES.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TCPUDP.Tests
{
    public class RetryTests : TestApp
    {
        [Fact]
        public void ClientReconnectsOnceTheServerListensButNotAfterADisconnect()
        {
            Program.ISRETRY = true;
            Program.RETRYTIMEOUT = 1;
            int port = FreePort();
            MyConnection c = Connect(port);
            // Nothing listens on the free port yet, so the first connect fails and the connection
            // goes to Error.
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Error));
            peer = new TcpListener(IPAddress.Loopback, port);
            peer.Start();
            Assert.True(WaitFor(() => c.WorkType == WorkTypeState.Open, 4000));
            Assert.Equal(0, c.DocForm.retrytimes);
            form.m_DisConnect_Click(null, null);
            // The state is still Close after 1500 ms, so a disconnect by the user starts no
            // retries.
            Pump(1500);
            Assert.Equal(WorkTypeState.Close, c.WorkType);
            peer.Stop();
        }

        [Fact]
        public void RetryTimesLimitsTheRetries()
        {
            Program.ISRETRY = true;
            Program.RETRYTIMEOUT = 1;
            Program.RETRYTIMES = 1;
            MyConnection c = Connect(FreePort());
            // With RETRYTIMES at 1 the counter ends at 2 and the timer is off. After another 1300
            // ms it has not grown.
            Assert.True(WaitFor(() => c.DocForm.retrytimes == 2, 4000));
            Assert.False(Get<Timer>(c.DocForm, "retryTimer").Enabled);
            Pump(1300);
            Assert.Equal(2, c.DocForm.retrytimes);
        }

        [Fact]
        public void AddressThatComesBackGetsItsOldWindowWithUsingBefore()
        {
            Program.USINGBEFORE = true;
            int port = FreePort();
            StartServer(MyconnType.TCP, port);
            TcpClient first = new TcpClient("127.0.0.1", port);
            first.GetStream().Write(new byte[] { 0x61 }, 0, 1);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1 && Received(Program.ServerClients[0]) == "a"));
            DummyMain window = Program.ServerClients[0].DocForm;
            first.Close();
            // Closing the client moves its entry from ServerClients to ErrorServerClients and
            // hides its window rather than closing it.
            Assert.True(WaitFor(() => Program.ErrorServerClients.Count == 1 && Program.ServerClients.Count == 0));
            Assert.True(window.IsHidden);

            TcpClient second = new TcpClient("127.0.0.1", port);
            second.GetStream().Write(new byte[] { 0x62 }, 0, 1);
            Assert.True(WaitFor(() => Program.ServerClients.Count == 1 && Received(Program.ServerClients[0]) == "ab"));
            // The second connection comes from the same address on a new port, yet it gets the
            // same window. That window keeps the earlier "a" and is renamed to the new endpoint.
            Assert.Same(window, Program.ServerClients[0].DocForm);
            Assert.False(window.IsHidden);
            Assert.Equal("127.0.0.1:" + ((IPEndPoint)second.Client.LocalEndPoint).Port, window.TabText);
            Assert.Empty(Program.ErrorServerClients);
        }

        [Fact]
        public void DisconnectIsLoggedWithIsLog()
        {
            Program.ISLOG = true;
            MyConnection c = Open();
            form.m_DisConnect_Click(null, null);
            // The log file sits under PATH/Log and is named by today's date.
            string log = Path.Combine(Program.PATH, "Log", DateTime.Now.ToString("yyyyMMdd") + "Log.txt");
            Assert.Contains("-------DisConnectServer :0.0.0.0:0", File.ReadAllText(log));
            peer.Stop();
        }
    }
}
