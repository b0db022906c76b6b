/*
 * 示例：AsynTcpClient的子类，打印服务器发来的每个'<...>'帧及其CRC
 * mono FrameClient.exe HOST PORT
 */
using System;
using System.Text;
using Common;

namespace FrameClient
{
    class FrameClient : AsynTcpClient
    {
        /// <summary>
        /// Called with the bytes of one frame. It prints them as ASCII with a four-digit hex CRC
        /// from CRC_CCITT variant 2, which the tests check gives 29B1 for "123456789".
        /// </summary>
        protected override void AnalyzeDatagram(byte[] datagramBytes)
        {
            Console.WriteLine("frame " + Encoding.ASCII.GetString(datagramBytes) + " CRC " + ((ushort)CRC16.CRC_CCITT(2, datagramBytes)).ToString("X4"));
        }

        protected override void CheckConnectionState()
        {
            // CheckTimeOut and TsSessionTimeOut belong to the base class. This override only
            // reports the silence and leaves the connection open.
            if (CheckTimeOut())
            {
                Console.WriteLine("no data for more than " + TsSessionTimeOut + " ms");
            }
        }

        static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[1], out port))
            {
                Console.WriteLine("usage: mono FrameClient.exe HOST PORT");
                return 1;
            }

            FrameClient client = new FrameClient { ServerIP = args[0], Port = port };
            client.ServerConnected += (s, e) => Console.WriteLine("ServerConnected");
            client.ServerConnectFailed += (s, e) => Console.WriteLine("ServerConnectFailed");
            client.DataReceivedError += (s, e) => Console.WriteLine("DataReceivedError");
            client.Connect();
            client.Start();

            // 控制台输入的每一行发给服务器，输入结束时断开
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                client.Send(line);
            }
            // Console input has ended, so the client disconnects and stops before Main returns.
            client.Disconnect();
            client.Stop();
            return 0;
        }
    }
}
