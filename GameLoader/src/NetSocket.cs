/*
 * Keeps one TCP connection to a server. Each outgoing packet is framed with a 2-byte big-endian
 * length, and a background thread splits incoming bytes back into packets. connect starts a
 * non-blocking connect, and the OnConnected coroutine polls its outcome each frame. On success it
 * starts the receive thread, registers CheckConnect as a per-frame timeout watchdog, reports
 * Success and flushes a cached packet; on failure tryConnect may retry. The receive thread queues
 * packet bodies under a shared lock, and handlerRecivePack drains them in batches, wrapping each
 * body in a pooled NetPack for the listener.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using UnityEngine;
using UnityEngine.Events;

namespace GameLoader
{
    /// <summary>
    /// The static mono must be set before connect, because the connection wait runs as a coroutine
    /// on it; status values reach the listener as NetStatus cast to int.
    /// </summary>
    public class NetSocket
    {
        /// <summary>
        /// Body bytes of the current packet read so far; msgLen is that packet's length, and 0
        /// means the next read is a header.
        /// </summary>
        private int readNum;
        /// <summary>
        /// The length prefix and the message number both take 2 bytes, so this size serves
        /// headBuffer and msgNoBuffer.
        /// </summary>
        private short headerLen = 2;
        private short msgLen;
        /// <summary>
        /// Consecutive reconnect attempts; reset on success, on close and when giving up.
        /// </summary>
        private int tryNum;
        /// <summary>
        /// These three times are Environment.TickCount milliseconds; PingTime and CheckConnect
        /// subtract them.
        /// </summary>
        private int sendPackTime;
        private int beginLinkTime;
        private int receivePackTime;
        private Socket socket;
        private Thread thread;
        /// <summary>
        /// Loop flag of the receive thread; it is read only at the top of each iteration.
        /// </summary>
        private bool isReceive;
        /// <summary>
        /// Set for the whole of a connect attempt so that further connect calls and send-triggered
        /// reconnects are ignored.
        /// </summary>
        private bool isLinking;
        /// <summary>
        /// Makes the disconnected warning in send log once; a connect callback clears it.
        /// </summary>
        private bool isCloseLog;
        /// <summary>
        /// Used only by the receive thread, for the header and for the traced message number; send
        /// completions use msgNoBuffer instead.
        /// </summary>
        private byte[] headBuffer;
        private byte[] msgNoBuffer;
        /// <summary>
        /// Allocated for each packet because the finished array is handed to receiveQueue.
        /// </summary>
        private byte[] bodyBuffer;
        private Queue<byte[]> receiveQueue;
        /// <summary>
        /// Holds at most one packet, because send clears it before enqueueing.
        /// </summary>
        private Queue<byte[]> waitSendQueue;
        private Queue<NetPack> poolNetPack;
        private Action<int> netStatusListener;
        private Action<NetPack> recivePackListener;
        private List<short> logMsgNoList;
        /// <summary>
        /// Created once, so each BeginSend reuses the same delegate instead of allocating a new
        /// one.
        /// </summary>
        private AsyncCallback asyncCallback;
        /// <summary>
        /// The locks are static, so every NetSocket instance shares them. locker guards
        /// receiveQueue between the receive thread and handlerRecivePack, and poolLocker guards the
        /// pack pool.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly object poolLocker = new object();
        public string ip;
        public int port;
        /// <summary>
        /// OnConnected checks this once per frame, so the actual wait ends on the first frame past
        /// the limit.
        /// </summary>
        public int linkTimeout = 10000;//连接超时，单位ms
        /// <summary>
        /// CheckConnect reports Closed when no bytes have arrived for longer than this.
        /// </summary>
        public int closeTimeout = 20000;//关闭超时，单位ms
        public int maxTryNum;//失败重连次数
        /// <summary>
        /// Caps how many packets one handlerRecivePack call delivers; the rest wait for the next
        /// call.
        /// </summary>
        public int maxBatchNum = 30;
        public bool isTraceLog = false;//是否输出日志
        public bool isHandlerLog;
        public bool enableTryLink = false;//断线重连服务器
        /// <summary>
        /// When set, the newest packet sent while disconnected is kept and sent after a successful
        /// reconnect.
        /// </summary>
        public bool isCacheWaitPack = false;
        /// <summary>
        /// Resolves ip as a host name and uses the first address's family, so an IPv6 host gets an
        /// IPv6 socket; otherwise an IPv4 socket is used.
        /// </summary>
        public bool isUseDNS;
        /// <summary>
        /// Runs the OnConnected coroutine, so it must be set before connect is called.
        /// </summary>
        public static MonoBehaviour mono;

        public NetSocket()
        {
            this.maxTryNum = 3;
            logMsgNoList = new List<short>(0);
            receiveQueue = new Queue<byte[]>();
            waitSendQueue = new Queue<byte[]>();
            poolNetPack = new Queue<NetPack>();
            headBuffer = new byte[headerLen];
            msgNoBuffer = new byte[headerLen];
            asyncCallback = new AsyncCallback(onBeginSend);

        }


        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <param name="ip">服务器IP</param>
        /// <param name="port">服务器端口</param>
        public void connect(string ip, int port)
        {
            try
            {
                // Ignored while connected or while an attempt is in progress, so repeated calls
                // open no extra sockets.
                if (connected)
                {
                    return;
                }
                if (isLinking)
                {
                    return;
                }
                isLinking = true;
                this.ip = ip;
                this.port = port;
                Socket lastSocket = socket;
                //连接服务器
                if (isUseDNS)
                {
                    // Dns.GetHostAddresses blocks the calling thread; a failure lands in the catch
                    // below and goes to tryConnect.
                    IPAddress[] ips = Dns.GetHostAddresses(ip);
                    socket = new Socket(ips[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                }
                else
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                // The socket of an earlier, failed or timed-out attempt is closed once it is replaced.
                if (lastSocket != null)
                {
                    lastSocket.Close();
                }
                socket.NoDelay = true;//禁用Nagle算法
                socket.SendBufferSize = 64000;//64k
                socket.ReceiveBufferSize = 64000;//64k
                // Starts the linkTimeout window that OnConnected polls.
                this.beginLinkTime = Environment.TickCount;
                UnityEngine.Security.PrefetchSocketPolicy(ip, port);
                // The callback runs on a thread-pool thread. It only ends the wait and completes
                // the connect; OnConnected reads connected on the main thread and decides between
                // success and retry.
                socket.BeginConnect(ip, port, (result) =>
                {
                    // A late callback of a replaced socket leaves the current attempt alone.
                    if (result.AsyncState != socket)
                    {
                        return;
                    }
                    // Clearing isLinking ends OnConnected's wait early, whether the connect
                    // succeeded or failed.
                    isLinking = false;
                    isCloseLog = false;
                    try
                    {
                        ((Socket)result.AsyncState).EndConnect(result);
                    }
                    catch (Exception e)
                    {
                        GameLog.instance.Error(String.Format("连接服务器[{0}:{1}][Fail],reason={2}", ip, port, e.Message));
                    }
                }, socket);
                mono.StartCoroutine(OnConnected());
                GameLog.instance.Info(String.Format("{0}服务器[{1}:{2}][Start]", tryNum > 0 ? "第次" + tryNum + "重连" : "连接", ip, port));
            }
            catch (Exception e)
            {
                GameLog.instance.Error(String.Format("连接服务器[{0}:{1}][Fail],reason={2}", ip, port, e.Message));
                // A synchronous failure, such as in DNS or socket creation, takes the same retry
                // path as a connect that timed out.
                tryConnect();
            }
        }
        /// <summary>
        /// 主动调用设置接收心跳
        /// </summary>
        public void SetReceivePackTimeWithCurTime()
        {
            // Moves the CheckConnect deadline to closeTimeout ms from now without any bytes
            // arriving.
            receivePackTime = Environment.TickCount;
        }
        /// <summary>
        /// 回收NetPack
        /// </summary>
        public void PushNetPack(NetPack netPack)
        {
            lock (poolLocker)
            {
                // Null is ignored; the pack is passed to Push and then waits in the pool for
                // GetNetPack.
                if (netPack != null)
                {
                    netPack.Push();
                    poolNetPack.Enqueue(netPack);
                }
            }
        }

        /// <summary>
        /// 获取NetPack
        /// </summary>
        public NetPack GetNetPack()
        {
            lock (poolLocker)
            {
                // Reuses a pooled pack, calling its Get first; a new pack is created outside the
                // lock only when the pool is empty.
                if (poolNetPack.Count > 0)
                {
                    NetPack netPack = poolNetPack.Dequeue();
                    netPack.Get();
                    return netPack;
                }
            }
            return new NetPack();
        }

        public int PingTime
        {
            // Example: a send completing at 5000 and bytes arriving at 5040 give 40 ms; the value
            // is negative when the last send is newer than the last receive.
            get { return this.receivePackTime - this.sendPackTime; }
        }

        /// <summary>
        /// Waits one frame at a time until the connect callback clears isLinking or linkTimeout ms
        /// pass, then checks connected. With the default 10000, a connect that never answers goes
        /// to tryConnect after about 10 seconds.
        /// </summary>
        IEnumerator OnConnected()
        {

            while (isLinking && Environment.TickCount - beginLinkTime < linkTimeout)
            {
                yield return null;
            }
            if (this.connected)
            {
                resetWhileConnected();
                // Starts the timeout window at the moment of connection, so CheckConnect does not
                // measure from an old time.
                receivePackTime = Environment.TickCount;
                // Removing before registering keeps a single CheckConnect hook across reconnects.
                DelegateMgr.instance.RemoveUpdate(CheckConnect);
                DelegateMgr.instance.RegisterUpdate(CheckConnect);
                // Starts a new thread only when no thread is recorded; stopReceive clears that
                // record.
                startReceive();
                callbackNetStatus(NetStatus.Success);
                GameLog.instance.Info(String.Format("连接服务器[{0}:{1}][OK]", ip, port));
                // Runs after Success is reported, so a packet cached during the outage goes out
                // after anything the listener sends from its status callback.
                sendWaitPack();
            }
            else
            {
                tryConnect();
            }
            yield return null;
        }

        /// <summary>
        /// Drops any half-read packet state so reading on the new connection starts at a header.
        /// </summary>
        private void resetWhileConnected()
        {
            tryNum = 0;
            msgLen = 0;
            readNum = 0;
            isLinking = false;
        }

        /// <summary>
        /// Without enableTryLink a failed connect reports Failed at once. Otherwise it retries up to
        /// maxTryNum times and then reports Failed. With 3, the fourth consecutive failure reports
        /// Failed.
        /// </summary>
        private void tryConnect()
        {
            if (!enableTryLink)
            {
                this.isLinking = false;
                callbackNetStatus(NetStatus.Failed);
                return;
            }
            this.isLinking = false;
            // Stops the old receive loop so a fresh thread starts after the next successful
            // connect.
            this.stopReceive();
            if (tryNum + 1 <= maxTryNum)
            {
                tryNum++;
                // Recursive: a synchronous failure inside connect re-enters tryConnect, and
                // maxTryNum bounds the depth.
                this.connect(this.ip, this.port);
            }
            else
            {
                GameLog.instance.Info(String.Format("无法连接服务器[{0}:{1}]请检查网络！maxTryNum:{2},tryNum:{3}", ip, port, maxTryNum, tryNum));
                // Clears tryNum so a later connect counts attempts from zero again.
                resetWhileConnected();
                callbackNetStatus(NetStatus.Failed);
            }
        }
        /// <summary>  
        /// 启动接收  
        /// </summary>  
        private void startReceive()
        {
            if (thread == null)
            {
                isReceive = true;
                thread = new Thread(receive);
                thread.Start();
            }

        }
        /// <summary>  
        /// 结束接收  
        /// </summary>  
        private void stopReceive()
        {
            // The old thread checks isReceive only at the top of its loop, so it may finish its
            // current iteration after this; nothing waits for it to exit.
            this.isReceive = false;
            thread = null;
        }

        private void sendWaitPack()
        {
            // With caching off, any packet still queued is discarded.
            if (isCacheWaitPack)
            {
                while (waitSendQueue.Count > 0)
                {
                    if (connected)
                    {
                        this.send(waitSendQueue.Dequeue());
                    }
                }
            }
            else
            {
                waitSendQueue.Clear();
            }

        }

        /// <summary>
        /// 发送NetPack  
        /// </summary>
        /// <param name="netPack">数据包</param>
        public void sendNetPack(NetPack netPack)
        {
            if (netPack != null)
            {
                // GetSendBytes supplies the body that send frames with the length prefix.
                this.send(netPack.GetSendBytes());
            }
        }

        /// <summary>
        /// 发送二进制数据 
        /// </summary>
        /// <param name="data">数据包</param>
        public void send(byte[] data)
        {

            if (data == null || data.Length < 1)
            {
                GameLog.instance.Info("数据为空，无法发送给服务器！");
                return;
            }
            // The 2-byte length prefix holds at most short.MaxValue.
            if (data.Length > short.MaxValue)
            {
                GameLog.instance.Error(String.Format("数据长度={0}超过{1}，无法发送给服务器！", data.Length, short.MaxValue));
                return;
            }
            // While disconnected: without enableTryLink, or during an attempt already running, the
            // packet is dropped; otherwise it may be cached and a reconnect starts.
            if (!connected)
            {
                if (!isCloseLog)
                {
                    isCloseLog = true;
                    GameLog.instance.Warin(String.Format("[send] 服务器[{0}:{1}]已断开连接", ip, port));
                }
                if (!enableTryLink)
                {
                    return;
                }
                if (isLinking)
                {
                    return;
                }
                if (isCacheWaitPack)
                {
                    // Clearing first keeps only the newest packet.
                    waitSendQueue.Clear();
                    waitSendQueue.Enqueue(data);
                }
                // Linking is reported before connect, so the listener sees it ahead of Success or
                // Failed.
                callbackNetStatus(NetStatus.Linking);
                GameLog.instance.Warin(String.Format("[send] 服务器[{0}:{1}]重连[Start]", ip, port));
                this.connect(ip, port);
                return;
            }
            // The frame is a 2-byte big-endian length followed by the body. Reversing
            // BitConverter's little-endian bytes gives that order: a 300-byte body gets the prefix
            // 0x01 0x2C, 302 bytes in all.
            byte[] dataLenByte = BitConverter.GetBytes((short)data.Length);
            byte[] newData = new byte[dataLenByte.Length + data.Length];
            Array.Reverse(dataLenByte);
            Array.Copy(dataLenByte, 0, newData, 0, dataLenByte.Length);
            Array.Copy(data, 0, newData, dataLenByte.Length, data.Length);
            // newData is passed as state so onBeginSend can read the message number for tracing.
            socket.BeginSend(newData, 0, newData.Length, SocketFlags.None, this.asyncCallback, newData);
        }

        private void onBeginSend(IAsyncResult result)
        {
            // Recorded before EndSend, so PingTime uses this send even if EndSend throws.
            this.sendPackTime = Environment.TickCount;
            try
            {
                socket.EndSend(result);
            }
            catch (Exception e)
            {
                GameLog.instance.Error(String.Format("[send] 服务器[{0}:{1}][Fail],reason={2}", ip, port, e.Message));
            }
            if (isTraceLog)
            {
                byte[] data = (byte[])result.AsyncState;
                // Sends complete on several threads at once, and they share msgNoBuffer.
                lock (msgNoBuffer)
                {
                    // Bytes 2 and 3 of the framed packet, just after the length prefix, are the
                    // big-endian message number.
                    Array.Copy(data, 2, msgNoBuffer, 0, msgNoBuffer.Length);
                    Array.Reverse(msgNoBuffer);
                    short msgNo = BitConverter.ToInt16(msgNoBuffer, 0);
                    if (logMsgNoList.Contains(msgNo))
                    {
                        GameLog.instance.Info(String.Format("发送协议包={0},sendPackTime={1},receivePackTime={2},timeout={3},closeTimeout={4}", msgNo, this.sendPackTime, this.receivePackTime, this.sendPackTime - this.receivePackTime, this.closeTimeout));
                    }
                }
            }


        }

        /// <summary>
        /// 发送字符串
        /// </summary>
        /// <param name="data"></param>
        public void sendString(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            if (!connected)
            {
                return;
            }
            // Sent as raw UTF-8 with no length prefix and no completion callback, unlike send.
            byte[] pack = Encoding.UTF8.GetBytes(data);
            socket.BeginSend(pack, 0, pack.Length, SocketFlags.None, null, null);
        }


        /// <summary>  
        /// 接收消息  
        /// </summary>  
        private void receive()
        {
            // A two-state loop. With msgLen 0 it waits for both header bytes and reads the length;
            // otherwise it reads body bytes until readNum reaches msgLen and then queues the body.
            // It sleeps 10 ms while disconnected or while a header is incomplete.
            while (isReceive)
            {
                try
                {
                    if (!connected)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    if (msgLen == 0)
                    {
                        // Checking Available first lets the Receive below take both header bytes
                        // without waiting.
                        if (socket.Available >= this.headerLen)
                        {
                            // Any header that arrives counts as activity for CheckConnect.
                            receivePackTime = Environment.TickCount;
                            socket.Receive(headBuffer);
                            Array.Reverse(headBuffer);
                            msgLen = BitConverter.ToInt16(headBuffer, 0);
                            // A prefix with the top bit set is negative (0x80 0x00 reads as
                            // -32768). The socket is then closed, and the loop idles because
                            // connected turns false.
                            if (msgLen < 0)
                            {
                                GameLog.instance.Error(String.Format("服务器[{0}:{1}]包长度无效={2}", ip, port, msgLen));
                                msgLen = 0;
                                readNum = 0;
                                socket.Close();
                                continue;
                            }
                            // The previous array now sits in receiveQueue. A length of 0 leaves
                            // msgLen at 0, so the next read is another header and no empty packet
                            // is queued.
                            bodyBuffer = new byte[msgLen];//读完之后需要新创建
                            readNum = 0;
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }

                    }
                    else
                    {
                        int waitReadNum = msgLen - readNum;
                        if (waitReadNum > 0)
                        {
                            // Asks for no more than the remaining bytes, so the next packet's
                            // header is not consumed; the call may block until data arrives.
                            int receiveNum = socket.Receive(bodyBuffer, readNum, waitReadNum, SocketFlags.None);
                            // 0 means the peer closed the connection mid-packet.
                            if (receiveNum == 0)
                            {
                                msgLen = 0;
                                readNum = 0;
                                socket.Close();
                                continue;
                            }
                            readNum += receiveNum;
                            receivePackTime = Environment.TickCount;
                        }
                        else
                        {
                            // Reached on the iteration after the last body byte arrives.
                            this.msgLen = 0;
                            readNum = 0;
                            lock (locker)
                            {
                                // Only the enqueue is locked; handlerRecivePack dequeues under the
                                // same locker.
                                receiveQueue.Enqueue(bodyBuffer);
                            }
                            if (isTraceLog)
                            {
                                // The first two body bytes are the message number; headBuffer can
                                // be reused because this packet's header was already decoded.
                                Array.Copy(bodyBuffer, 0, headBuffer, 0, headBuffer.Length);
                                Array.Reverse(headBuffer);
                                short msgNo = BitConverter.ToInt16(headBuffer, 0);
                                if (logMsgNoList.Contains(msgNo))
                                {
                                    GameLog.instance.Info(String.Format("收到协议包={0},time={1}", msgNo, Environment.TickCount));
                                }
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    GameLog.instance.Error(String.Format("message={0} RecivePack [Error]", e.Message));
                }
            }
        }
        /// <summary>
        /// 解析数据包
        /// </summary>
        public void handlerRecivePack()
        {
            // The count is read without the lock, but the receive thread only ever adds, so that
            // many items are present to dequeue. With the default 30, a queue of 45 delivers 30
            // now and 15 on the next call.
            int count = receiveQueue.Count;
            count = count > maxBatchNum ? maxBatchNum : count;
            while (count-- > 0)
            {
                try
                {
                    byte[] data = null;
                    lock (locker)
                    {
                        data = receiveQueue.Dequeue();
                    }
                    // With no listener, bodies are still dequeued and discarded.
                    if (recivePackListener != null)
                    {
                        NetPack netPack = GetNetPack();
                        netPack.LoadBytes(data);
                        recivePackListener(netPack);
                        // The pack goes back to the pool as soon as the listener returns, so the
                        // listener must not keep it; if the listener throws, the pack is not
                        // returned.
                        PushNetPack(netPack);
                    }

                }
                catch (Exception e)
                {
                    GameLog.instance.Error(String.Format("message={0} Callback Pack [Error]", e.Message));
                }
            }
        }

        public int receivePackNum
        {
            get { return this.receiveQueue.Count; }
        }

        public bool connected
        {
            get
            {
                if (socket == null)
                {
                    return false;
                }
                else
                {
                    // Socket.Connected reflects the last I/O operation, so a silently dropped link
                    // stays true until a send or receive fails; CheckConnect's timeout is what
                    // notices that case.
                    return socket.Connected;
                }
            }
        }


        /// <summary>  
        /// 关闭客户端  
        /// </summary>  
        public void close()
        {
            // The public close always logs; the private overload can skip the log.
            close(true);
        }

        private void close(bool isPrintLog = true)
        {
            this.stopReceive();
            waitSendQueue.Clear();
            DelegateMgr.instance.RemoveUpdate(CheckConnect);
            // Puts receivePackTime about 2,000,000 ms (around 33 minutes) ahead, so the
            // CheckConnect difference stays negative for that long.
            this.receivePackTime = Environment.TickCount + 2000000;
            this.tryNum = 0;
            if (socket != null)
            {
                socket.Close();
            }
            if (isPrintLog)
            {
                GameLog.instance.Info(String.Format("主动关闭服务器[{0}:{1}]", ip, port));
            }
        }


        private void CheckConnect()
        {
            // Runs every frame while connected. With the default 20000 it fires once after 20 s
            // without received bytes and unhooks itself first.
            if (Environment.TickCount - receivePackTime > closeTimeout)
            {
                DelegateMgr.instance.RemoveUpdate(CheckConnect);
                GameLog.instance.Info(String.Format("您已掉线，服务器[{0}:{1}] {2}-{3}={4}ms,closeTimeout={5}ms,waitQueue={6},isRecive={7},connected={8}", ip, port, Environment.TickCount, receivePackTime, Environment.TickCount - receivePackTime, closeTimeout, waitSendQueue.Count, isReceive, connected));
                // During a reconnect attempt the socket is left open, but Closed is still
                // reported.
                if (!isLinking)
                {
                    close();
                }
                callbackNetStatus(NetStatus.Closed);
            }
        }
        private void callbackNetStatus(NetStatus netStatus)
        {
            // Exceptions from the listener are logged here, so they do not propagate into connect,
            // the coroutine or CheckConnect.
            try
            {
                if (netStatusListener != null)
                {
                    netStatusListener((int)netStatus);
                }
            }
            catch (Exception e)
            {
                GameLog.instance.Error(String.Format("{0},message={1}, reason:{2}", netStatus, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// 网络状态监听
        /// </summary>
        /// <param name="listener"></param>
        public void statusListener(Action<int> listener)
        {
            // Only one listener is kept; each call replaces the previous one.
            netStatusListener = listener;
        }

        public void RecivePackListener(Action<NetPack> listener)
        {
            // Only one packet listener is kept; handlerRecivePack calls it for each dequeued
            // packet.
            recivePackListener = listener;
        }


        public void AddTraceLog(short msgNo)
        {
            // Listed message numbers are logged on send and receive only while isTraceLog is true;
            // a number already listed is not added twice.
            if (!logMsgNoList.Contains(msgNo))
            {
                logMsgNoList.Add(msgNo);
            }
        }
        public void RemoveTraceLog(short msgNo)
        {
            if (logMsgNoList.Contains(msgNo))
            {
                logMsgNoList.Remove(msgNo);
            }
        }

        public void RemoveAllTraceLog()
        {
            logMsgNoList.Clear();
        }
    }
}
