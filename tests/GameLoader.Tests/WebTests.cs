/*
 * Drives WebClientDownload against a loopback HttpListener that Env.Serve starts for each test
 * instance and Dispose closes. The Answer handler sends every response in two parts with a pause
 * between, so progress callbacks get a chance to fire; it also records any upload body and marks
 * /missing as 404. Download callbacks arrive only when DelegateMgr.instance.LateUpdate is pumped,
 * which Env.WaitFor does on the test thread. A bad url and UploadFile report back before the call
 * returns.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GameLoader.Download;
using Xunit;

namespace GameLoader.Tests
{
    /// <summary>HTTP against a loopback HttpListener.</summary>
    public class WebTests : IDisposable
    {
        private readonly HttpListener server;
        private readonly string url;
        private readonly string dir = Env.NewDir();
        /// <summary>
        /// Body of the last /upload request, compared with the zip in the upload test.
        /// </summary>
        private byte[] uploaded;

        public WebTests()
        {
            server = Env.Serve(out url, Answer);
        }

        public void Dispose()
        {
            server.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] body = Encoding.UTF8.GetBytes("content of " + path);
            if (path == "/upload")
            {
                MemoryStream stream = new MemoryStream();
                context.Request.InputStream.CopyTo(stream);
                uploaded = stream.ToArray();
            }
            if (path == "/missing")
            {
                // Set before any body bytes are written, since the headers go out with the first
                // write.
                context.Response.StatusCode = 404;
            }
            // Declaring the full length up front gives the client a total to report as progress.
            context.Response.ContentLength64 = body.Length;
            // Only the first 8 bytes go out before the pause; every answer here is longer than
            // that.
            context.Response.OutputStream.Write(body, 0, 8);
            context.Response.OutputStream.Flush();
            // Time for a progress report between the two halves.
            Thread.Sleep(200);
            context.Response.OutputStream.Write(body, 8, body.Length - 8);
        }

        [Fact]
        public void Downloads_CompleteOnLateUpdate()
        {
            WebClientDownload web = new WebClientDownload();
            int code = -1;
            string text = null;
            int threadId = 0;
            string progressed = "";
            // The callback records its thread to show that completion runs on the thread that
            // pumps LateUpdate.
            web.AsyncDownloadString(url + "slow", (c, s) => { code = c; text = s; threadId = Environment.CurrentManagedThreadId; }, (has, total) => progressed += "s");
            // Busy: a second request is refused without a callback.
            bool refusedCalled = false;
            // Issued while the first download is still running.
            web.AsyncDownloadData(url + "data", (c, d) => refusedCalled = true);
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            Assert.Equal(0, code);
            Assert.Equal("content of /slow", text);
            Assert.Equal(Environment.CurrentManagedThreadId, threadId);
            Assert.False(refusedCalled);
            // The refusal leaves a log entry naming the busy url.
            Assert.True(Env.Logged("正在进行Web下载:" + url + "slow"));

            byte[] data = null;
            code = -1;
            web.AsyncDownloadData(url + "data", (c, d) => { code = c; data = d; }, (has, total) => progressed += "d");
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            Assert.Equal(0, code);
            Assert.Equal("content of /data", Encoding.UTF8.GetString(data));
            // Text and data downloads report progress as file downloads do.
            Assert.Matches("^s+d+$", progressed);

            string local = Path.Combine(dir, "file.txt");
            double progressTotal = 0;
            code = -1;
            web.AsyncDownloadFile(url + "file", local, (c, s) => { code = c; text = s; }, (has, total) => progressTotal = total);
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            Assert.Equal(0, code);
            Assert.Equal(local, text);
            Assert.Equal("content of /file", File.ReadAllText(local));
            // The total passed to progress is the declared length: content of /file is 16 bytes.
            Assert.Equal(16, progressTotal);
            web.Dispose();
        }

        [Fact]
        public void Downloads_ReportFailureCodes()
        {
            WebClientDownload web = new WebClientDownload();
            int code = -1;
            string text = null;
            web.AsyncDownloadFile(url + "missing", Path.Combine(dir, "missing.txt"), (c, s) => { code = c; text = s; });
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            // A file download that gets a 404 reports 2 with the error text, while data and string
            // downloads below report 1 for the same page.
            Assert.Equal(2, code);
            Assert.Contains("404", text);

            code = -1;
            web.AsyncDownloadData(url + "missing", (c, d) => code = c);
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            Assert.Equal(1, code);

            code = -1;
            web.AsyncDownloadString(url + "missing", (c, s) => code = c);
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            Assert.Equal(1, code);

            // A bad url fails at the start, at once.
            code = -1;
            web.AsyncDownloadString("not a url", (c, s) => { code = c; text = s; });
            // Checked without pumping LateUpdate, since the callback has already run; the text
            // handed back is the url itself.
            Assert.Equal(1, code);
            Assert.Equal("not a url", text);
            web.Dispose();
        }

        [Fact]
        public void UploadFile_ZipsAndPostsTheFile()
        {
            string log = Path.Combine(dir, "game.log");
            File.WriteAllText(log, "log line");
            int code = -1;
            string zip = null;
            new WebClientDownload().UploadFile(url + "upload", log, "game.zip", (c, s) => { code = c; zip = s; });
            // Checked at once, because UploadFile calls back before it returns.
            Assert.Equal(0, code);
            // The zip is written next to the source file, with forward slashes in its path.
            Assert.Equal(dir.Replace("\\", "/") + "/game.zip", zip);
            Assert.False(File.Exists(log + ".temp"));
            byte[] zipBytes = File.ReadAllBytes(zip);
            // Latin1 maps each byte to one char, so this substring test checks that the zip bytes
            // appear inside the posted body.
            Assert.Contains(Encoding.Latin1.GetString(zipBytes), Encoding.Latin1.GetString(uploaded));
            // Unpacking the zip gives back the original log text.
            Assert.Equal("log line", Encoding.UTF8.GetString(GameLoader.FileSystem.Utils.PkgFileUtils.UnpackMemory(zipBytes)));

            // A missing file reports 1; a refused upload reports 2.
            new WebClientDownload().UploadFile(url + "upload", Path.Combine(dir, "none.log"), "none.zip", (c, s) => code = c);
            Assert.Equal(1, code);
            // Stopping the listener refuses the next post; Dispose still closes it afterwards.
            server.Stop();
            new WebClientDownload().UploadFile(url + "upload", log, "game.zip", (c, s) => code = c);
            Assert.Equal(2, code);
        }
    }
}
