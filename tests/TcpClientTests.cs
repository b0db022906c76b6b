using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Common;
using Xunit;

namespace Tests
{
    public class TcpClientTests
    {
        [Fact]
        public void ConnectToClosedPortRaisesFailedAndLogs()
        {
            // 先占用一个端口再关闭，得到一个没有服务的端口
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysError.log");
            File.Delete(logFile);
            AsynTcpClient client = new AsynTcpClient { ServerIP = "127.0.0.1", Port = port };
            bool connecting = false, connected = false, failed = false;
            client.ServerConnecting += (s, e) => connecting = true;
            client.ServerConnected += (s, e) => connected = true;
            client.ServerConnectFailed += (s, e) => failed = true;
            client.Connect();

            Assert.True(connecting);
            Assert.False(connected);
            Assert.True(failed);
            Assert.Contains("AsynTcpClient.Connect", File.ReadAllText(logFile));
        }
    }
}
