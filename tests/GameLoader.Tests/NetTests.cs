/*
 * Exercises the NetPack wire format, and a NetSocket run against real loopback TCP servers. The
 * tests read the statuses the socket reports: 0 on connect, 1 on failure, 2 while relinking and 3
 * once closed. Each test gets a new socket whose listener records every status, and the static
 * NetSocket.mono is pointed at a new component. Dispose closes the socket and clears PlayerLoop so
 * queued frame work does not carry over. Connect results are driven by stepping PlayerLoop,
 * received packets by handlerRecivePack, and idle timeouts by DelegateMgr.Update, each passed to
 * Env.WaitFor as the frame step.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using GameLoader;
using UnityEngine;
using Xunit;

namespace GameLoader.Tests
{
    /// <summary>Packets, server connection against a loopback TCP server.</summary>
    public class NetTests : IDisposable
    {
        private readonly List<int> statuses = new List<int>();
        private readonly NetSocket net = new NetSocket();

        public NetTests()
        {
            Env.NewDir();
            // Static, so each test sets a new one before its socket is used.
            NetSocket.mono = new GameObject("net").AddComponent<MonoBehaviour>();
            net.statusListener(status => statuses.Add(status));
        }

        public void Dispose()
        {
            net.close();
            PlayerLoop.Clear();
        }

        [Fact]
        public void NetPack_WritesBigEndian_AndReadsBack()
        {
            NetPack pack = new NetPack();
            pack.WriteByte(0xAB);
            pack.WriteBoolean(true);
            pack.WriteShort(258);
            pack.WriteInt(-2);
            pack.WriteLong(1099511627776.9);
            pack.WriteString("hé");
            pack.WriteString(null);
            pack.WriteString("");
            pack.WriteShort(2);
            pack.WriteBytes(new byte[] { 5, 6 });
            pack.WriteLongString("1234567890123");
            pack.WriteLongString("");
            byte[] bytes = pack.GetSendBytes();
            // Big-endian throughout: AB; 01 for true; 0102 for 258; FFFFFFFE for -2;
            // 0000010000000000 for the long with its .9 dropped; 0003 and 68C3A9 for the three
            // UTF-8 bytes of hé; a single 0000 for the null and empty strings together; 0002 0506
            // for the short and the two bytes; and 0000011F71FB04CB for 1234567890123. The empty
            // long string adds nothing, 35 bytes in all.
            Assert.Equal("AB010102FFFFFFFE0000010000000000000368C3A90000000205060000011F71FB04CB", pack.HexString());

            NetPack read = new NetPack();
            read.LoadBytes(bytes);
            Assert.Equal(0xAB, read.ReadByte());
            Assert.True(read.ReadBoolean());
            Assert.Equal(258, read.ReadShort());
            Assert.Equal(-2, read.ReadInt());
            // ReadLong returns a double, and the fraction was dropped when written.
            Assert.Equal(1099511627776.0, read.ReadLong());
            Assert.Equal("hé", read.ReadString());
            // Only one 0000 was written for the two strings, so this read gives empty and the next
            // one takes 0002 as the length of the bytes.
            Assert.Equal("", read.ReadString());
            Assert.Equal(new byte[] { 5, 6 }, read.ReadBytes());
            Assert.Equal(1234567890123.0, read.ReadLong());
            Assert.Equal(bytes.Length, read.GetPosition());
            // Position 4 skips AB, 01 and 0102 and lands on the int.
            read.SetPosition(4);
            Assert.Equal(-2, read.ReadInt());
            // Beyond a double's 53 bits, the long is written exactly.
            pack.Get();
            pack.WriteLongString("1234567890123456789");
            Assert.Equal("112210F47DE98115", pack.HexString());
        }

        private static TcpListener Listen()
        {
            // Port 0 lets the system pick a free loopback port, read back through Port.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            return server;
        }

        private static int Port(TcpListener server)
        {
            return ((IPEndPoint)server.LocalEndpoint).Port;
        }

        [Fact]
        public void NetSocket_ConnectsSendsReceivesAndDropsOut()
        {
            TcpListener server = Listen();
            try
            {
                List<short> received = new List<short>();
                net.RecivePackListener(p => received.Add(p.ReadShort()));
                // A short idle limit, so the drop-out check below can fire well inside WaitFor's
                // five seconds.
                net.closeTimeout = 300;
                net.isTraceLog = true;
                // With tracing on, sending protocol 7 is logged, and the check after the send
                // looks for that line.
                net.AddTraceLog(7);
                net.connect("127.0.0.1", Port(server));
                Assert.True(Env.WaitFor(() => statuses.Count > 0, PlayerLoop.Step));
                Assert.Equal(new[] { 0 }, statuses);
                Assert.True(net.connected);

                using (TcpClient client = server.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 3000;
                    NetPack pack = net.GetNetPack();
                    pack.WriteShort(7);
                    pack.WriteString("hi");
                    net.sendNetPack(pack);
                    byte[] got = new byte[8];
                    int n = 0;
                    while (n < got.Length)
                    {
                        n += stream.Read(got, n, got.Length - n);
                    }
                    // A frame is a big-endian body length, then the body: 0,6 for six bytes, 0,7
                    // for the short 7, then 0,2 and the two letters of hi.
                    Assert.Equal(new byte[] { 0, 6, 0, 7, 0, 2, (byte)'h', (byte)'i' }, got);
                    Assert.True(Env.WaitFor(() => Env.Logged("发送协议包=7")));

                    // Two framed packets, split across writes, reach the listener on handlerRecivePack.
                    stream.Write(new byte[] { 0, 2, 0 }, 0, 3);
                    // Together the two writes hold length 2 with body 0,9, then length 3 with body
                    // 1,2,3, whose first two bytes read as the short 258.
                    stream.Write(new byte[] { 9, 0, 3, 1, 2, 3 }, 0, 6);
                    Assert.True(Env.WaitFor(() => received.Count == 2, net.handlerRecivePack));
                    Assert.Equal(new short[] { 9, 258 }, received);

                    // Nothing more arrives: after closeTimeout the next Update reports Closed.
                    Assert.True(Env.WaitFor(() => statuses.Count == 2, DelegateMgr.instance.Update));
                    Assert.Equal(3, statuses[1]);
                    Assert.False(net.connected);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void NetSocket_RetriesARefusedConnect_ThenReportsFailed()
        {
            TcpListener server = Listen();
            int port = Port(server);
            // Stopping the server leaves a port that refuses connects.
            server.Stop();
            // Without auto-reconnect one refused try reports Failed, and its reason is logged.
            net.connect("127.0.0.1", port);
            Assert.True(Env.WaitFor(() => statuses.Count > 0, PlayerLoop.Step));
            Assert.Equal(new[] { 1 }, statuses);
            // The callback logs the reason after it lets OnConnected go on, so the log may come later.
            Assert.True(Env.WaitFor(() => Env.Logged("连接服务器[127.0.0.1:" + port + "][Fail]")));
            statuses.Clear();
            // With two tries allowed, the failure still reports a single status 1, and the log
            // line names both counts.
            net.maxTryNum = 2;
            net.enableTryLink = true;
            net.connect("127.0.0.1", port);
            Assert.True(Env.WaitFor(() => statuses.Count > 0, PlayerLoop.Step));
            Assert.Equal(new[] { 1 }, statuses);
            Assert.True(Env.Logged("无法连接服务器[127.0.0.1:" + port + "]请检查网络！maxTryNum:2,tryNum:2"));

            // Sending while down starts a reconnect and reports Linking first.
            statuses.Clear();
            net.send(new byte[] { 1 });
            // The Linking status is already recorded when send returns; the Failed one comes only
            // after stepping frames.
            Assert.Equal(2, statuses[0]);
            Assert.True(Env.WaitFor(() => statuses.Count > 1, PlayerLoop.Step));
            Assert.Equal(1, statuses[1]);
        }

        [Fact]
        public void NetSocket_PeerClosesMidPacket_ThenAReconnectFailsOnce_AndReceivesAgain()
        {
            TcpListener server = Listen();
            int port = Port(server);
            List<short> received = new List<short>();
            net.RecivePackListener(p => received.Add(p.ReadShort()));
            net.enableTryLink = true;
            net.connect("127.0.0.1", port);
            Assert.True(Env.WaitFor(() => statuses.Count > 0, PlayerLoop.Step));
            using (TcpClient client = server.AcceptTcpClient())
            {
                // One byte of a 4-byte body, then the peer closes.
                client.GetStream().Write(new byte[] { 0, 4, 1 }, 0, 3);
            }
            // The peer's close with body bytes still owed drops the connection; as the status list
            // below shows, the drop adds no status.
            Assert.True(Env.WaitFor(() => !net.connected));

            // A send reconnects: the first try is refused, the retry gets through. A refusal can
            // come back inside BeginConnect and be retried at once, so the server starts again
            // as soon as the refusal is logged.
            server.Stop();
            TcpListener restarted = null;
            // The callback runs on a logging thread and sets restarted, and the null check lets
            // only the first [Fail] line start a listener on the old port.
            Application.RegisterLogCallbackThreaded((message, stackTrace, type) =>
            {
                if (restarted == null && message.Contains("[Fail]"))
                {
                    TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    restarted = listener;
                }
            });
            net.send(new byte[] { 1 });
            Assert.True(Env.WaitFor(() => restarted != null));
            server = restarted;
            try
            {
                Assert.True(Env.WaitFor(() => statuses.Count == 3, PlayerLoop.Step));
                // Connected from the first connect, Linking when the send found the socket down,
                // then Connected again; the refused first try adds no Failed status before the
                // retry gets through.
                Assert.Equal(new[] { 0, 2, 0 }, statuses);
                using (TcpClient client = server.AcceptTcpClient())
                {
                    // One frame, length 2 with the short 9, shows that the new connection
                    // receives.
                    client.GetStream().Write(new byte[] { 0, 2, 0, 9 }, 0, 4);
                    Assert.True(Env.WaitFor(() => received.Count == 1, net.handlerRecivePack));
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
