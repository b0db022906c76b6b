/*
 * Runs AsynTcpClient against TcpListener on the loopback address, using port 0 so the system picks
 * a free port. A subclass puts each delivered frame and each connection check into blocking
 * collections, so the test thread can wait, with a timeout, for work the client does in the
 * background. The tests cover a failed connect with its log entry, '<'…'>' frames split across
 * reads, sending, the session timeout, disconnecting, and a server that closes or resets the
 * connection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common;
using Xunit;

namespace Tests
{
    public class TcpClientTests
    {
        /// <summary>
        /// 记录收到的数据帧和连接检查的子类
        /// </summary>
        class RecordingClient : AsynTcpClient
        {
            /// <summary>
            /// Filled by the client's background work and taken by the test thread, so thread-safe
            /// blocking collections are used.
            /// </summary>
            public BlockingCollection<string> Frames = new BlockingCollection<string>();
            public BlockingCollection<bool> Checks = new BlockingCollection<bool>();

            protected override void AnalyzeDatagram(byte[] datagramBytes)
            {
                Frames.Add(Encoding.ASCII.GetString(datagramBytes));
            }

            protected override void CheckConnectionState()
            {
                Checks.Add(CheckTimeOut());
            }

            /// <summary>
            /// Exposes the protected CheckTimeOut so the test can query it directly.
            /// </summary>
            public bool TimedOut()
            {
                return CheckTimeOut();
            }
        }

        /// <summary>
        /// Waits at most 10 seconds, so a missing frame fails the test with a message instead of
        /// hanging it.
        /// </summary>
        static string Take(BlockingCollection<string> items)
        {
            string item;
            Assert.True(items.TryTake(out item, 10000), "nothing arrived");
            return item;
        }

        [Fact]
        public void ConnectToClosedPortRaisesFailedAndLogs()
        {
            // 先占用一个端口再关闭，得到一个没有服务的端口
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Starting and stopping the listener yields a port number on which nothing is
            // listening afterwards.
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysError.log");
            // The old log is removed so the later check only sees errors from this run.
            File.Delete(logFile);
            AsynTcpClient client = new AsynTcpClient { ServerIP = "127.0.0.1", Port = port };
            bool connecting = false, connected = false, failed = false;
            client.ServerConnecting += (s, e) => connecting = true;
            client.ServerConnected += (s, e) => connected = true;
            client.ServerConnectFailed += (s, e) => failed = true;
            client.Connect();

            // These checks run right after Connect, so the events are expected to fire before
            // Connect returns.
            Assert.True(connecting);
            Assert.False(connected);
            Assert.True(failed);
            Assert.Contains("AsynTcpClient.Connect", File.ReadAllText(logFile));
        }

        [Fact]
        public void FramesSplitAcrossReadsAndSend()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The large session timeout keeps the first check from reporting a timeout; the test
            // later sets it to 0 to force one.
            RecordingClient client = new RecordingClient { ServerIP = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, TsAnalyzeData = 10, TsCheckConnection = 1000, TsSessionTimeOut = 60000 };
            bool connected = false, disconnected = false;
            AutoResetEvent receiveError = new AutoResetEvent(false);
            client.ServerConnected += (s, e) => connected = true;
            client.ServerDisConnected += (s, e) => disconnected = true;
            client.DataReceivedError += (s, e) => receiveError.Set();

            client.Connect();
            Assert.True(connected && client.Connected);
            // The listener's backlog holds the client's connection, so it can be accepted after
            // Connect has returned.
            using (TcpClient server = listener.AcceptTcpClient())
            {
                NetworkStream stream = server.GetStream();
                client.Start();
                // Take blocks without a timeout until the first connection check has been
                // recorded.
                Assert.False(client.Checks.Take());

                // 帧前的杂散字节报接收错误；一帧分两次到达
                stream.Write(Encoding.ASCII.GetBytes("xy<ab"), 0, 5);
                // The stray "xy" before '<' raises DataReceivedError. The partial "<ab" is kept
                // until "c>" completes "<abc>", and "<d>" in the same read becomes a second frame.
                Assert.True(receiveError.WaitOne(10000));
                stream.Write(Encoding.ASCII.GetBytes("c><d>"), 0, 5);
                Assert.Equal("<abc>", Take(client.Frames));
                Assert.Equal("<d>", Take(client.Frames));
                // The second write must not raise another error.
                Assert.False(receiveError.WaitOne(0));

                client.Send("<hi>");
                // The byte overload sends raw bytes, including the non-printing byte 1.
                client.Send(new byte[] { (byte)'<', 1, (byte)'>' });
                byte[] buffer = new byte[7];
                stream.ReadTimeout = 10000;
                // Read may return fewer bytes than asked for, so it is repeated until all 7 bytes
                // from both sends have arrived.
                for (int read = 0; read < 7;) read += stream.Read(buffer, read, 7 - read);
                Assert.Equal("<hi><\u0001>", Encoding.ASCII.GetString(buffer));

                // With a timeout of 0, a pause of a few milliseconds is enough for CheckTimeOut to
                // report true.
                client.TsSessionTimeOut = 0;
                Thread.Sleep(5);
                Assert.True(client.TimedOut());

                client.Disconnect();
                Assert.True(disconnected);
                // A read of 0 bytes shows that the server side saw the connection close after
                // Disconnect.
                Assert.Equal(0, stream.Read(buffer, 0, 7));
                client.Stop();
            }
            listener.Stop();
        }

        [Fact]
        public void ServerDropsConnection()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            // 服务器正常关闭：读到0字节后不再接收，连接显示为断开，Stop不被挂住
            RecordingClient client = new RecordingClient { ServerIP = "127.0.0.1", Port = port };
            client.Connect();
            // The server accepts the connection and closes it at once, before the client starts
            // receiving.
            listener.AcceptTcpClient().Close();
            client.Start();
            // Polls for up to 10 seconds until the client reports that it is no longer connected.
            Assert.True(SpinWait.SpinUntil(() => !client.Connected, 10000));
            client.Disconnect();
            client.Stop();

            // 服务器复位连接：发送失败引发DataSentError
            client = new RecordingClient { ServerIP = "127.0.0.1", Port = port };
            bool sendError = false;
            client.DataSentError += (s, e) => sendError = true;
            client.Connect();
            TcpClient server = listener.AcceptTcpClient();
            // A linger time of 0 makes Close reset the connection instead of closing it normally,
            // so the next send fails; the test expects DataSentError to have fired by the time
            // Send returns.
            server.LingerState = new LingerOption(true, 0);
            server.Close();
            client.Send("<x>");
            Assert.True(sendError);
            client.Disconnect();
            listener.Stop();
        }
    }
}
