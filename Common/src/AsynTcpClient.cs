/*
 * Keeps one TCP session to a server and turns its incoming bytes into frames delimited by '<' and
 * '>' for subclasses to analyze. Connect opens the session. Start then launches three background
 * threads: one issues the first asynchronous receive, whose callback re-arms itself; one hands
 * queued frames to AnalyzeDatagram at a set interval; one calls CheckConnectionState on a long
 * interval. The receive path and the analysis thread share the frame queue under a lock, and a
 * frame that spans reads is carried over in a separate buffer. Stop sets a shared flag and waits
 * on reset events that the workers signal.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace Common
{
    public class AsynTcpClient
    {
        #region 声明事件
        /// <summary>
        /// 开始连接服务器事件
        /// </summary>
        public event System.EventHandler ServerConnecting;

        /// <summary>
        /// 连接服务器成功事件
        /// </summary>
        public event System.EventHandler ServerConnected;

        /// <summary>
        /// 连接服务器失败事件
        /// </summary>
        public event System.EventHandler ServerConnectFailed;

        /// <summary>
        /// 开始同服务器断开连接事件
        /// </summary>
        public event System.EventHandler ServerDisConnecting;

        /// <summary>
        /// 同服务器断开连接成功事件
        /// </summary>
        public event System.EventHandler ServerDisConnected;

        /// <summary>
        /// 同服务器断开连接失败事件
        /// </summary>
        public event System.EventHandler ServerDisConnectFailed;

        /// <summary>
        /// 数据发送异常事件
        /// </summary>
        public event System.EventHandler DataSentError;

        /// <summary>
        /// 数据接收异常事件
        /// </summary>
        public event System.EventHandler DataReceivedError;
        #endregion

        #region 成员变量
        private System.Net.Sockets.TcpClient m_sessionClient;
        /// <summary>
        /// Complete frames, each including its '&lt;' and '&gt;' bytes, wait here for the analysis
        /// thread; every access locks on this queue.
        /// </summary>
        private System.Collections.Generic.Queue<byte[]> m_datagramQueue = new Queue<byte[]>();
        /// <summary>
        /// Each asynchronous receive fills at most these 16384 bytes, so a longer frame arrives
        /// over several reads.
        /// </summary>
        private byte[] m_receiveBuffer = new byte[16384];
        /// <summary>
        /// Holds the start of a frame whose '&gt;' has not arrived yet; null when no frame is
        /// pending.
        /// </summary>
        private byte[] m_datagramBuffer;
        /// <summary>
        /// Upper bound (1 MiB) on a pending partial frame; past it the partial data is dropped and
        /// DataReceivedError is raised.
        /// </summary>
        private int m_maxDatagramSize = 1048576;
        /// <summary>
        /// Read by all three worker loops; once true, they stop issuing receives or polling.
        /// </summary>
        private bool m_clientClosed;
        /// <summary>
        /// The three events start signalled, so Stop does not block for a worker that never reset
        /// its event.
        /// </summary>
        private System.Threading.ManualResetEvent recvResetEvent = new System.Threading.ManualResetEvent(true);
        private System.Threading.ManualResetEvent chkDataResetEvent = new System.Threading.ManualResetEvent(true);
        private System.Threading.ManualResetEvent chkConnResetEvent = new System.Threading.ManualResetEvent(true);
        private System.Threading.Thread m_tRecvData;
        private System.Threading.Thread m_tCheckDataQueue;
        private System.Threading.Thread m_tCheckConnection;
        private string m_sServerIP = "";
        private int m_iPort = 3130;
        /// <summary>
        /// Milliseconds without received data after which CheckTimeOut reports true.
        /// </summary>
        private int m_tsSessionTimeOut = 30000;
        /// <summary>
        /// Analysis interval in milliseconds, approximated by counting 10 ms sleeps.
        /// </summary>
        private int m_tsAnalyzeData = 10;
        /// <summary>
        /// Connection-check interval in milliseconds, approximated by counting 1 s sleeps; 180000
        /// gives one check every 180 loops.
        /// </summary>
        private int m_tsCheckConnection = 180000;
        #region "添加保持客户端连接"
        /// <summary>
        /// Refreshed on every non-empty read and compared with TsSessionTimeOut by CheckTimeOut.
        /// </summary>
        private System.DateTime m_LastSessionTime = System.DateTime.Now;
        #endregion
        #endregion

        #region 属性
        public System.Net.Sockets.TcpClient Client
        {
            get { return this.m_sessionClient; }
        }

        public bool Connected
        {
            get { return this.m_sessionClient.Connected; }
        }

        public string ServerIP
        {
            get { return m_sServerIP; }
            set { m_sServerIP = value; }
        }

        public int Port
        {
            get { return m_iPort; }
            set { m_iPort = value; }
        }

        /// <summary>
        /// Socket会话超时时间
        /// </summary>
        public int TsSessionTimeOut
        {
            get { return m_tsSessionTimeOut; }
            set { m_tsSessionTimeOut = value; }
        }

        /// <summary>
        /// 分析数据间隔时间
        /// </summary>
        public int TsAnalyzeData
        {
            get { return m_tsAnalyzeData; }
            set { m_tsAnalyzeData = value; }
        }

        /// <summary>
        /// 检测连接状态间隔时间
        /// </summary>
        public int TsCheckConnection
        {
            get { return m_tsCheckConnection; }
            set { m_tsCheckConnection = value; }
        }

        protected System.Collections.Generic.Queue<byte[]> DatagramQueue
        {
            get { return m_datagramQueue; }
            set { m_datagramQueue = value; }
        }

        protected byte[] ReceiveBuffer
        {
            get { return m_receiveBuffer; }
            set { m_receiveBuffer = value; }
        }

        protected byte[] DatagramBuffer
        {
            get { return m_datagramBuffer; }
            set { m_datagramBuffer = value; }
        }

        protected int MaxDatagramSize
        {
            get { return m_maxDatagramSize; }
            set { m_maxDatagramSize = value; }
        }
        #region "添加保持客户端连接"
        protected System.DateTime LastSessionTime
        {
            get { return this.m_LastSessionTime; }
            set { this.m_LastSessionTime = value; }
        }
        #endregion
        #endregion

        #region 类似构造函数方法
        public AsynTcpClient()
        {

        }
        #endregion

        #region 开启/关闭工作线程方法
        /// <summary>
        /// Each thread is created once per call. ReceiveDatagram returns at once when there is no
        /// session or it is not connected, so Connect must come before Start for receiving to
        /// begin.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                this.m_clientClosed = false;

                //启动接收数据线程
                this.m_tRecvData = new System.Threading.Thread(new System.Threading.ThreadStart(ReceiveDatagram));
                this.m_tRecvData.IsBackground = true;
                this.m_tRecvData.Start();

                //启动分析数据线程
                this.m_tCheckDataQueue = new System.Threading.Thread(new System.Threading.ThreadStart(CheckDatagramQueue));
                this.m_tCheckDataQueue.IsBackground = true;
                this.m_tCheckDataQueue.Start();

                //启动检测连接状态线程
                this.m_tCheckConnection = new System.Threading.Thread(new System.Threading.ThreadStart(CheckConnection));
                this.m_tCheckConnection.IsBackground = true;
                this.m_tCheckConnection.Start();
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Start: " + ex.Message);
            }
        }

        /// <summary>
        /// Only sets the flag and waits. The receive wait ends when a pending receive completes;
        /// the polling loops notice the flag after their next sleep (up to about 1 s for the
        /// connection loop).
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                this.m_clientClosed = true;

                this.recvResetEvent.WaitOne();
                this.chkDataResetEvent.WaitOne();
                this.chkConnResetEvent.WaitOne();
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Stop: " + ex.Message);
            }
        }

        /// <summary>
        /// Drops queued frames and any partial frame, so the next read starts parsing from scratch.
        /// </summary>
        public virtual void Clear()
        {
            try
            {
                lock (m_datagramQueue)  //同步处理
                {
                    m_datagramQueue.Clear();
                }
                if (m_datagramBuffer != null)
                {
                    m_datagramBuffer = null;
                }
                GC.Collect();
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Clear: " + ex.Message);
            }
        }
        #endregion

        #region 连接/断开服务器方法
        /// <summary>
        /// 连接服务器方法
        /// </summary>
        public void Connect()
        {
            try
            {
                // A new TcpClient replaces the previous one on every call, so a reconnect first
                // needs Disconnect on the old session.
                this.m_sessionClient = new TcpClient();
                this.m_sessionClient.ReceiveTimeout = 60000; //设置接收方法执行超时时间为1分钟

                this.OnServerConnecting();
                this.m_sessionClient.Connect(m_sServerIP, m_iPort);

                // TcpClient.Connect throws on failure, so most failures reach the catch below;
                // both paths raise ServerConnectFailed.
                if (this.m_sessionClient.Connected)
                {
                    this.OnServerConnected();
                }
                else
                {
                    this.OnServerConnectFailed();
                }
            }
            catch (System.Exception ex)
            {
                if (this.m_sessionClient != null)
                {
                    this.m_sessionClient.Client.Close(); // 释放连接失败的套接字
                }
                this.OnServerConnectFailed();
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Connect: " + ex.Message);
            }
        }

        /// <summary>
        /// 断开服务器连接方法
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (this.m_sessionClient == null)
                {
                    return;
                }

                OnServerDisConnecting();

                if (this.m_sessionClient.Connected)
                {
                    this.m_sessionClient.GetStream().Close();
                    this.m_sessionClient.Close();
                    OnServerDisConnected();
                }
                else
                {
                    this.m_sessionClient.Close(); // 连接已断开，仍须释放套接字
                    this.OnServerDisConnected();
                }
            }
            catch (System.Exception ex)
            {
                OnServerDisConnectFailed();
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Disconnect: " + ex.Message);
            }
            finally
            {
                // The session is nulled whether closing succeeded or failed, so Send and
                // ReceiveDatagram treat the client as having no session afterwards.
                this.m_sessionClient = null;
                GC.Collect();
            }
        }
        #endregion

        #region 发送数据方法
        public void Send(string datagram)
        {
            try
            {
                if ((this.m_sessionClient != null) && this.m_sessionClient.Connected)
                {
                    // Encoding.ASCII turns any non-ASCII character into '?'; a failure is logged
                    // and raises DataSentError.
                    this.m_sessionClient.Client.Send(System.Text.Encoding.ASCII.GetBytes(datagram));
                }
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Send(string)：" + ex.Message);
                this.OnDataSentError();
            }
        }

        public void Send(byte[] datagram)
        {
            try
            {
                if ((this.m_sessionClient != null) && this.m_sessionClient.Connected)
                {
                    this.m_sessionClient.Client.Send(datagram);
                }
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.Send(byte[]): " + ex.Message);
                this.OnDataSentError();
            }
        }
        #endregion

        #region "处理接收数据相关方法"
        /// <summary>
        /// Issues a single BeginReceive and blocks its thread on recvResetEvent until the callback
        /// signals. Later receives are issued from EndReceiveDatagram, so the chain continues on
        /// callback threads rather than on the thread Start created.
        /// </summary>
        protected virtual void ReceiveDatagram()
        {
            try
            {
                if (this.m_sessionClient == null)
                {
                    return;
                }

                if ((!this.m_clientClosed) && this.m_sessionClient.Connected)
                {
                    this.recvResetEvent.Reset();
                    this.m_sessionClient.Client.BeginReceive(this.m_receiveBuffer, 0, this.m_receiveBuffer.Length, SocketFlags.None, new AsyncCallback(EndReceiveDatagram), this);
                    this.recvResetEvent.WaitOne();
                }
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.ReceiveDatagram: " + ex.Message);
            }
        }

        protected virtual void EndReceiveDatagram(System.IAsyncResult iar)
        {
            try
            {
                // Signalled first, so the thread that issued the receive is released even if
                // EndReceive then throws.
                this.recvResetEvent.Set();
                int readBytesLength = this.m_sessionClient.Client.EndReceive(iar);
                iar.AsyncWaitHandle.Close();

                // A zero-byte result means the server closed the session: the socket is closed,
                // so ReceiveDatagram, which issues another receive only while the client is open
                // and connected, returns at once. Any exception in this method ends the receive
                // chain, because nothing re-arms it from the catch.
                if (readBytesLength == 0)
                {
                    this.m_sessionClient.Client.Close();
                    this.ReceiveDatagram();
                }
                else
                {
                    #region 添加保持客户端连接
                    this.m_LastSessionTime = System.DateTime.Now;
                    #endregion
                    this.ResolveSessionBuffer(readBytesLength);
                    this.ReceiveDatagram();
                }
            }
            catch (System.Exception ex)
            {
                Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.EndReceiveDatagram: " + ex.Message);
            }
        }

        /// <summary>
        /// Splits the newly read bytes into frames. A '&lt;' starts a frame and discards any
        /// pending partial one; a '&gt;' after a start completes the frame and queues it; bytes
        /// after the last '&lt;' are kept for the next read. Example: pending "&lt;ab" and a read
        /// of "c&gt;": 'c' gives length 1, '&gt;' gives length 2, and GetDatagramFromBuffer(0, 2)
        /// queues "&lt;abc&gt;".
        /// </summary>
        protected virtual void ResolveSessionBuffer(int readBytesLength)
        {
            // True when a frame began in an earlier read, so bytes at the start of this read
            // continue that frame.
            bool bDatagramHead = (m_datagramBuffer != null);
            int iDatagramHeadLength = 1;
            int iDatagramFootLength = 1;
            int iPosStart = 0; //筛选起始位置
            int iStart = iPosStart;	//数据缓冲区开始位置
            int length = 0;	//数据缓冲区长度

            //遍历接收缓冲区
            for (int i = iPosStart; i < (readBytesLength + iPosStart); i++)
            {
                if (m_receiveBuffer[i] == '<') //数据头
                {
                    // Bytes that came before this header without completing a frame are reported
                    // as a receive error and then dropped.
                    if (bDatagramHead || length > 0)
                    {
                        this.OnDataReceivedError();
                    }

                    this.m_datagramBuffer = null;
                    iStart = i;
                    length = iDatagramHeadLength;
                    bDatagramHead = true;
                }
                else if (m_receiveBuffer[i] == '>') //数据尾
                {
                    if (bDatagramHead)
                    {
                        length += iDatagramFootLength;
                        this.GetDatagramFromBuffer(iStart, length);
                        iStart = i + iDatagramFootLength;
                        length = 0;
                        bDatagramHead = false; // 一帧已完整，其后的字节不再属于这一帧
                    }
                    else
                    {
                        // A '>' with no header counts as stray data; it only matters if it is
                        // still pending at the end.
                        length++;
                    }
                }
                else
                {
                    length++;
                }
            }

            // Leftover bytes are kept only if a header was seen and the total stays within
            // MaxDatagramSize. Example: a read of "xyz" with nothing pending leaves length 3 and
            // no header, so it raises DataReceivedError and is discarded.
            if (length > 0)
            {
                int iSize = length;
                if (m_datagramBuffer != null)
                {
                    iSize += m_datagramBuffer.Length;
                }

                if (bDatagramHead && (iSize <= m_maxDatagramSize))
                {
                    this.CopyToDatagramBuffer(iStart, length);
                }
                else
                {
                    this.OnDataReceivedError();
                    this.m_datagramBuffer = null;
                }
            }
        }

        /// <summary>
        /// Appends the leftover bytes to the pending partial frame, growing it by exactly their
        /// length.
        /// </summary>
        protected virtual void CopyToDatagramBuffer(int start, int length)
        {
            int iStart = 0;
            if (this.m_datagramBuffer != null)
            {
                iStart = this.m_datagramBuffer.Length;
            }

            System.Array.Resize<byte>(ref this.m_datagramBuffer, iStart + length);
            System.Array.Copy(this.m_receiveBuffer, start, this.m_datagramBuffer, iStart, length);
        }

        /// <summary>
        /// Joins the pending partial frame (if any) with the closing slice of the receive buffer.
        /// It then clears the pending buffer and enqueues the whole frame under the queue lock,
        /// because the analysis thread dequeues concurrently.
        /// </summary>
        protected virtual void GetDatagramFromBuffer(int startPos, int len)
        {
            byte[] newData;
            if (this.m_datagramBuffer != null)
            {
                newData = new byte[len + this.m_datagramBuffer.Length];
                System.Array.Copy(this.m_datagramBuffer, 0, newData, 0, this.m_datagramBuffer.Length);
                System.Array.Copy(this.m_receiveBuffer, startPos, newData, this.m_datagramBuffer.Length, len);
            }
            else
            {
                newData = new byte[len];
                System.Array.Copy(this.m_receiveBuffer, startPos, newData, 0, len);
            }

            if (this.m_datagramBuffer != null)
            {
                this.m_datagramBuffer = null;
            }

            lock (m_datagramQueue)  //同步处理
            {
                m_datagramQueue.Enqueue(newData);
            }
        }

        protected virtual void CheckDatagramQueue()
        {
            chkDataResetEvent.Reset();
            // Starting at the interval value makes the first pass analyze at once. With the
            // default of 10, icnt*10 reaches 10 on every pass, so one frame is handled about every
            // 10 ms. With 100, a frame is handled every 10 passes.
            int icnt = m_tsAnalyzeData;
            while (!this.m_clientClosed)
            {
                try
                {
                    icnt++;
                    if (icnt * 10 >= m_tsAnalyzeData)
                    {
                        icnt = 0;
                        byte[] datagramBytes;
                        lock (m_datagramQueue)  //同步处理
                        {
                            if (m_datagramQueue.Count > 0)
                            {
                                datagramBytes = m_datagramQueue.Dequeue();
                                // The analysis runs while the queue lock is held, so receive
                                // callbacks that want to enqueue wait until AnalyzeDatagram
                                // returns. At most one frame is taken per interval.
                                this.AnalyzeDatagram(datagramBytes);
                            }
                        }

                        datagramBytes = null;
                    }
                }
                catch (System.Exception ex)
                {
                    Common.SysError.WriteErrorMsg(DateTime.Now, "MonitorClient.CheckDatagramQueue: " + ex.Message);
                }

                System.Threading.Thread.Sleep(10);
            }
            chkDataResetEvent.Set();
        }

        protected virtual void AnalyzeDatagram(byte[] datagramBytes)
        {

        }
        #endregion

        #region "检测服务器连接状态方法"
        protected virtual void CheckConnection()
        {
            chkConnResetEvent.Reset();
            // Starting at the interval value makes the first check happen on the first pass; after
            // that, icnt*1000 must reach TsCheckConnection, counting one-second sleeps.
            int icnt = m_tsCheckConnection;
            while (!this.m_clientClosed)
            {
                try
                {
                    icnt++;
                    if (icnt * 1000 >= m_tsCheckConnection)
                    {
                        icnt = 0;
                        this.CheckConnectionState();
                    }
                }
                catch (System.Exception ex)
                {
                    Common.SysError.WriteErrorMsg(DateTime.Now, "AsynTcpClient.CheckConnection: " + ex.Message);
                }

                System.Threading.Thread.Sleep(1000);
            }
            chkConnResetEvent.Set();
        }

        protected virtual void CheckConnectionState()
        {
            
        }

        #region "添加保持客户端连接"
        /// <summary>
        /// Reports whether more than TsSessionTimeOut milliseconds have passed since the last
        /// non-empty read. Example: 31 s of silence gives 31000 &gt; 30000, so true. Math.Abs keeps
        /// a backward clock change from producing a negative span.
        /// </summary>
        protected virtual bool CheckTimeOut()
        {
            System.TimeSpan ts = System.DateTime.Now.Subtract(this.m_LastSessionTime);
            int s = Math.Abs((int)ts.TotalMilliseconds);
            if (s > this.m_tsSessionTimeOut)
            {
                return true;
            }
            return false;
        }
        #endregion
        #endregion

        #region "引发事件方法"
        /// <summary>
        /// 引发开始连接服务器事件方法
        /// </summary>
        protected virtual void OnServerConnecting()
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null test and the call cannot cause a null invocation.
            System.EventHandler serverConnecting = this.ServerConnecting;
            if (serverConnecting != null)
            {
                serverConnecting(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 引发连接服务器成功事件方法
        /// </summary>
        protected virtual void OnServerConnected()
        {
            System.EventHandler serverConnected = this.ServerConnected;
            if (serverConnected != null)
            {
                serverConnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 引发连接服务器失败事件方法
        /// </summary>
        protected virtual void OnServerConnectFailed()
        {
            System.EventHandler serverConnectFailed = this.ServerConnectFailed;
            if (serverConnectFailed != null)
            {
                serverConnectFailed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 引发开始同服务器断开连接事件方法
        /// </summary>
        protected virtual void OnServerDisConnecting()
        {
            System.EventHandler serverDisConnecting = this.ServerDisConnecting;
            if (serverDisConnecting != null)
            {
                serverDisConnecting(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 引发同服务器断开连接成功事件方法
        /// </summary>
        protected virtual void OnServerDisConnected()
        {
            System.EventHandler serverDisConnected = this.ServerDisConnected;
            if (serverDisConnected != null)
            {
                serverDisConnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 引发开始同服务器断开连接失败事件方法
        /// </summary>
        protected virtual void OnServerDisConnectFailed()
        {
            System.EventHandler serverDisConnectFailed = this.ServerDisConnectFailed;
            if (serverDisConnectFailed != null)
            {
                serverDisConnectFailed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDataSentError()
        {
            System.EventHandler dataSentError = this.DataSentError;
            if (dataSentError != null)
            {
                dataSentError(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDataReceivedError()
        {
            System.EventHandler dataReceivedError = this.DataReceivedError;
            if (dataReceivedError != null)
            {
                dataReceivedError(this, EventArgs.Empty);
            }
        }
        #endregion
  
    }
}
