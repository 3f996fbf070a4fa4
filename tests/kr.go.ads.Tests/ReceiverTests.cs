using kr.go.ads.client;
using kr.go.ads.stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace kr.go.ads.Tests
{
    // Each test runs the library against the update-server stand-in on a free loopback port, reached as a proxy;
    // answerRaw takes its place for a server that answers slowly or with an error status.
    public class ReceiverTests : IDisposable
    {
        private const String KEY = "test-key";
        /// <summary>
        /// The Guid-named folder under temp gives each test instance a root that no other run
        /// shares.
        /// </summary>
        private readonly String root = Path.Combine(Path.GetTempPath(), "ads-" + Guid.NewGuid().ToString("N"));
        private readonly String target;
        private readonly UpdateServer server;

        public ReceiverTests()
        {
            target = Path.Combine(root, "target");
            Directory.CreateDirectory(target);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new UpdateServer(port, Path.Combine(root, "data"), KEY);
            server.start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            server.stop();
            // The recursive delete clears both the served data and everything the receiver wrote
            // under target.
            Directory.Delete(root, true);
        }

        private String serve(String relativePath, byte[] content)
        {
            String path = Path.Combine(root, "data", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void receiveAddrSavesEachFileUnderTheTargetFolder()
        {
            // Seeded Random(7) gives 3000 repeatable bytes, and with the empty file this covers
            // both a zero-length and a multi-kilobyte download.
            byte[] big = new byte[3000];
            new Random(7).NextBytes(big);
            String[] served = { serve("100001/D/20261201/empty.txt", new byte[0]), serve("100001/D/20261202/big.dat", big) };

            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(target);
            ReceiveDatas result = receiver.receiveAddr(KEY, "D", "100001", "N", "20261201", "20261231");

            Assert.Equal(0, result.Result);
            Assert.Equal("P0000", result.ResCode);
            Assert.Equal(new[] { 2, 2, 0 }, new[] { result.ResTotalCnt, result.ResNormalCnt, result.ResRetryCnt });
            Assert.Equal(new[] { KEY, "D", "100001", "N", "20261201", "20261231" },
                new[] { result.ReqAppKey, result.ReqDateGb, result.ReqCntc, result.ReqRetryIn, result.ReqDt, result.ReqDtTo });
            List<ReceiveData> datas = result.getReceiveDatas();
            Assert.Equal(2, datas.Count);
            String[][] expected = { new[] { "empty.txt", "20261201" }, new[] { "big.dat", "20261202" } };
            byte[][] contents = { new byte[0], big };
            for (int i = 0; i < 2; i++)
            {
                // Without setCreateDateDirectory the receiver writes straight into target, so each
                // FilePath is target plus the file name.
                String path = Path.Combine(target, expected[i][0]);
                Assert.Equal(expected[i][0], datas[i].FileName);
                Assert.Equal(contents[i].Length, datas[i].FileSize);
                Assert.Equal(expected[i][1], datas[i].FileDate);
                Assert.Equal(File.GetLastWriteTime(served[i]).ToString("yyyyMMdd"), datas[i].CreateDate);
                Assert.Equal("100001", datas[i].CntcCode);
                Assert.Equal("N", datas[i].RetryYn);
                Assert.Equal(path, datas[i].FilePath);
                Assert.Equal(contents[i], File.ReadAllBytes(path));
            }
        }

        // Answers the next requests through the proxy with the given head at once and the body in pieces, 15 ms apart.
        private static void answerRaw(String head, byte[] body, int pieceSize, int requests)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                for (int r = 0; r < requests; r++)
                {
                    using (Socket socket = listener.AcceptSocket())
                    {
                        String request = "";
                        byte[] buffer = new byte[4096];
                        int n;
                        // Reads only until the blank line that ends the request head, or until the
                        // peer closes; the request itself is never examined.
                        while (!request.Contains("\r\n\r\n") && (n = socket.Receive(buffer)) > 0)
                        {
                            request += Encoding.ASCII.GetString(buffer, 0, n);
                        }
                        // Each line of head must end with CRLF, because the Connection and
                        // Content-Length lines are appended after it.
                        socket.Send(Encoding.ASCII.GetBytes(head + "Connection: close\r\nContent-Length: " + body.Length + "\r\n\r\n"));
                        // The pause comes before every piece, so a 700-byte body in 5-byte pieces
                        // takes at least 140 × 15 ms, about 2.1 s.
                        for (int i = 0; i < body.Length; i += pieceSize)
                        {
                            Thread.Sleep(15);
                            socket.Send(body, i, Math.Min(pieceSize, body.Length - i), SocketFlags.None);
                        }
                        socket.Shutdown(SocketShutdown.Send);
                    }
                }
                // Once the given number of requests is answered the listener stops, so any further
                // request through this proxy fails to connect.
                listener.Stop();
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void slowlyDeliveredFileIsSavedWhole()
        {
            // 120 pieces of 5 bytes: more than the hundred tries that read() makes to fill its buffer.
            byte[] content = new byte[600];
            new Random(3).NextBytes(content);
            byte[] header = Encoding.ASCII.GetBytes(("08" + "20261201" + "slow.dat".PadRight(50) + "0000000600" + "P0000100001N20261130").PadRight(100));
            answerRaw("HTTP/1.1 200 OK\r\ntotal_count: 1\r\nnormal_count: 1\r\nretry_count: 0\r\nerr_code: P0000\r\n", header.Concat(content).ToArray(), 5, 1);
            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(target);

            ReceiveDatas result = receiver.receiveAddr(KEY, "D", "100001", "N", "", "");

            Assert.Equal(0, result.Result);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(target, "slow.dat")));
        }

        [Fact]
        public void errorStatusOrNoServerIsGivenAsResult()
        {
            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(target);
            server.stop();
            Assert.Equal(-1, receiver.receiveAddr(KEY, "D", "100001", "N", "", "").Result);
            Assert.Equal(2000, receiver.receiveRetry(KEY, "D", "100001").Result);

            // Two requests are answered, one for each call below; with an empty body the piece
            // loop never runs.
            answerRaw("HTTP/1.1 500 Internal Server Error\r\n", new byte[0], 1, 2);
            Assert.Equal(500, receiver.receiveAddr(KEY, "D", "100001", "N", "", "").Result);
            Assert.Equal(500, receiver.receiveRetry(KEY, "D", "100001").Result);
        }

        [Fact]
        public void receiveRetryReplacesAnEarlierDownload()
        {
            serve("100001/D/20261201/a.txt", Encoding.ASCII.GetBytes("hello world"));
            // This file has the same name but sits in the retry folder of the same date:
            // receiveAddr with retry_in "N" skips it, while receiveRetry asks only for retry
            // files.
            serve("100001/D/20261201/retry/a.txt", Encoding.ASCII.GetBytes("hi"));
            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(target);
            receiver.receiveAddr(KEY, "D", "100001", "N", "", "");
            Assert.Equal("hello world", File.ReadAllText(Path.Combine(target, "a.txt")));

            ReceiveDatas result = receiver.receiveRetry(KEY, "D", "100001");

            Assert.Equal("P0000", result.ResCode);
            Assert.Equal(1, result.ResRetryCnt);
            Assert.Equal("Y", Assert.Single(result.getReceiveDatas()).RetryYn);
            // "hi" replacing "hello world" shows that the old content is dropped whole; writing
            // over it in place would leave "hillo world".
            Assert.Equal("hi", File.ReadAllText(Path.Combine(target, "a.txt")));
        }

        [Fact]
        public void dateDirectoryFollowsTheFileDateOrTheCreateDate()
        {
            String file = serve("100001/M/20261201/a.txt", Encoding.ASCII.GetBytes("abc"));
            // The last-write date 2026-11-05 becomes the create date, while the folder 20261201 is
            // the file date, so the YYYYMM folders differ: 202612 and 202611.
            File.SetLastWriteTime(file, new DateTime(2026, 11, 5));
            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(target);
            receiver.setCreateDateDirectory(ADSUtils.YYYYMM);

            ReceiveDatas byFileDate = receiver.receiveAddr(KEY, "M", "100001", "N", "", "");
            // The YYYYMM setting made earlier stays in effect on the same receiver; only the date
            // that names the folder changes.
            receiver.setUsingDate(ADSUtils.MAKE_DATE);
            ReceiveDatas byCreateDate = receiver.receiveAddr(KEY, "M", "100001", "N", "", "");

            Assert.Equal(Path.Combine(target, "202612", "a.txt"), byFileDate.getReceiveDatas()[0].FilePath);
            Assert.Equal(Path.Combine(target, "202611", "a.txt"), byCreateDate.getReceiveDatas()[0].FilePath);
            // The first download is still in place, so the second call adds a copy in another
            // folder rather than moving the file.
            Assert.Equal("abc", File.ReadAllText(Path.Combine(target, "202612", "a.txt")));
            Assert.Equal("abc", File.ReadAllText(Path.Combine(target, "202611", "a.txt")));
        }

        [Fact]
        public void refusedKeyGivesNoFiles()
        {
            serve("100001/D/20261201/a.txt", Encoding.ASCII.GetBytes("abc"));
            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(target);

            ReceiveDatas result = receiver.receiveAddr("wrong-key", "D", "100001", "N", "", "");

            Assert.Equal("E0001", result.ResCode);
            Assert.Equal("승인키를 확인하세요.(승인키 정보 오류)", result.getResMsg());
            Assert.Empty(result.getReceiveDatas());
            // When the key is refused, nothing is written to target, not even a folder.
            Assert.Empty(Directory.GetFileSystemEntries(target));
            // getResMsg reads ResCode at each call, so setting it by hand changes the message;
            // X9999 is expected to give another fixed text.
            result.ResCode = "X9999";
            Assert.Equal("관리자에게 문의하세요.(1588-0061)", result.getResMsg());
        }
    }
}
