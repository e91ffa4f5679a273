/*
 * Downloads a file, byte array or string asynchronously through one shared WebClient and delivers
 * the result inside DelegateMgr's late-update loop, not from the WebClient event. Each Async
 * method first calls SetDownloadInfo, which refuses while a transfer is running. It then rewires
 * the completion and progress events to the shared handlers. onProgresss stores byte counts that
 * onProgressLateUpdate forwards on each late update. onCompletedDownload keeps the event args and
 * schedules onCompletedLateUpdate, which picks the callback from the args' type. UploadFile zips a
 * copy of a local file and posts it synchronously with the same client.
 */
using System;
using System.Net;
using System.ComponentModel;
using GameLoader;
using UnityEngine;
using UnityEngine.Events;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace GameLoader.Download
{
    /// <summary>
    /// One instance runs one transfer at a time; a request made while the client is busy is
    /// dropped, and its callback is never called.
    /// </summary>
    public class WebClientDownload
    {
        /// <summary>
        /// Parsed from url in SetDownloadInfo; a malformed url throws there, and the catch reports
        /// it as code 1.
        /// </summary>
        private Uri uri;
        private string url;
        /// <summary>
        /// Destination of a file download and the value a successful file callback receives;
        /// UploadFile overwrites it with the zip path.
        /// </summary>
        private string localAbsPath;
        private WebClient webClient;
        /// <summary>
        /// Receives (bytesReceived, totalBytesToReceive) as doubles from onProgressLateUpdate.
        /// </summary>
        private Action<double, double> onProgress;
        /// <summary>
        /// SetDownloadInfo nulls all three completion callbacks, so only the one set by the current
        /// request can fire.
        /// </summary>
        private Action<int, string> onFileCompleted;
        private Action<int, byte[]> onDataCompleted;
        private Action<int, string> onStringCompleted;

        /// <summary>
        /// Written by onProgresss when WebClient reports progress and read by onProgressLateUpdate;
        /// SetDownloadInfo and Clear leave both values as they were.
        /// </summary>
        private long bytesReceived;
        private long totalBytesToReceive;
        /// <summary>
        /// Kept until the late update so the callback can read Result or Error on the main loop.
        /// </summary>
        private AsyncCompletedEventArgs completedArgs;
        /// <summary>
        /// Reset for each request; only the first completion of a request schedules a callback.
        /// </summary>
        private bool isDownloadCompleted;

        public WebClientDownload()
        {
            webClient = new WebClient();
            // A null Proxy makes WebClient connect directly, with no proxy lookup.
            webClient.Proxy = null;
        }
        /// <summary>
        /// Result codes: 0 with localAbsPath on success, 2 with the error message when the transfer
        /// fails, 1 with the url when starting the request throws.
        /// </summary>
        public void AsyncDownloadFile(string url, string localAbsPath, Action<int, string> onCompleted = null, Action<double, double> onProgress = null)
        {
            try
            {
                // False only while another transfer is running; this request is then ignored and
                // onCompleted is never called.
                bool isFree = SetDownloadInfo(url, localAbsPath, onProgress);
                if (!isFree)
                {
                    return;
                }
                // Detaches the handlers of any earlier request. This also removes the progress
                // hook that SetDownloadInfo just registered, which is why it is registered again
                // below.
                RemoveEvents();
                onFileCompleted = onCompleted;
                webClient.DownloadFileCompleted += onCompletedDownload;
                webClient.DownloadProgressChanged += onProgresss;
                // With no onProgress this hook does nothing on each late update; completion or
                // failure removes it.
                DelegateMgr.instance.RegisterLateUpdate(onProgressLateUpdate);
                // Returns at once; onCompletedDownload runs when the transfer ends, whether it
                // succeeded, failed or was cancelled.
                webClient.DownloadFileAsync(uri, localAbsPath);
            }
            catch (Exception e)
            {
                GameLog.instance.Error(string.Format("文件:{0}下载失败,reason:{1}", url, e.StackTrace));
                RemoveEvents();
                if (onCompleted != null)
                {
                    onCompleted(1, url);
                }
            }
        }

        /// <summary>
        /// Result codes: 0 with the bytes when the body is non-empty; 1 with null on a start
        /// failure or a transfer error, and 1 with the empty array when the body is empty.
        /// </summary>
        public void AsyncDownloadData(string url, Action<int, byte[]> onCompleted = null, Action<double, double> onProgress = null)
        {
            try
            {
                bool isFree = SetDownloadInfo(url, null, onProgress);
                if (!isFree)
                {
                    return;
                }
                RemoveEvents();
                onDataCompleted = onCompleted;
                webClient.DownloadDataCompleted += onCompletedDownload;
                webClient.DownloadProgressChanged += onProgresss;
                DelegateMgr.instance.RegisterLateUpdate(onProgressLateUpdate);
                webClient.DownloadDataAsync(uri);
            }
            catch (Exception e)
            {
                GameLog.instance.Error(string.Format("文件:{0}下载失败,reason:{1}", url, e.StackTrace));
                RemoveEvents();
                if (onCompleted != null)
                {
                    onCompleted(1, null);
                }
            }
        }

        /// <summary>
        /// Same flow as AsyncDownloadData; an empty response string counts as code 1, just like an
        /// error.
        /// </summary>
        public void AsyncDownloadString(string url, Action<int, string> onCompleted = null, Action<double, double> onProgress = null)
        {
            try
            {
                bool isFree = SetDownloadInfo(url, null, onProgress);
                if (!isFree)
                {
                    return;
                }
                RemoveEvents();
                onStringCompleted = onCompleted;
                webClient.DownloadStringCompleted += onCompletedDownload;
                webClient.DownloadProgressChanged += onProgresss;
                DelegateMgr.instance.RegisterLateUpdate(onProgressLateUpdate);
                webClient.DownloadStringAsync(uri);
            }
            catch (Exception e)
            {
                GameLog.instance.Error(string.Format("文件:{0}下载失败,reason:{1}", url, e.StackTrace));
                RemoveEvents();
                if (onCompleted != null)
                {
                    // On a start failure, code 1 comes with the url rather than content, so
                    // callers must check the code first.
                    onCompleted(1, url);
                }
            }
        }

        /// <summary>
        /// Handlers are detached before CancelAsync, so the completion that the cancel raises
        /// reaches none of the callbacks that Clear drops.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
            Clear();
            webClient.CancelAsync();
            webClient.Dispose();
        }

        /// <summary>
        /// Prepares shared state for a new request: it clears the three callbacks and the
        /// completion flag, stores the url, path and progress callback, and builds the Uri. While
        /// the client is busy it logs the url already in flight and returns false.
        /// </summary>
        private bool SetDownloadInfo(string url, string localAbsPath, Action<double, double> onProgress = null)
        {
            if (webClient.IsBusy)
            {
                GameLog.instance.Debug(string.Format("正在进行Web下载:{0} 请稍后", this.url));
                return false;
            }
            this.url = url;

            onFileCompleted = null;
            onDataCompleted = null;
            onStringCompleted = null;
            isDownloadCompleted = false;


            this.localAbsPath = localAbsPath;
            this.onProgress = onProgress;
            this.uri = new Uri(url);
            if (onProgress != null)
            {
                DelegateMgr.instance.RegisterLateUpdate(onProgressLateUpdate);
            }
            // DefaultConnectionLimit is process-wide, so this raises the connection cap for every
            // HTTP client in the app.
            ServicePointManager.DefaultConnectionLimit = 100;
            return true;
        }

        /// <summary>
        /// Unsubscribes from all three completion events whichever one was used; removing a .NET
        /// event handler that was never added has no effect.
        /// </summary>
        private void RemoveEvents()
        {
            webClient.DownloadStringCompleted -= onCompletedDownload;
            webClient.DownloadFileCompleted -= onCompletedDownload;
            webClient.DownloadDataCompleted -= onCompletedDownload;
            webClient.DownloadProgressChanged -= onProgresss;
            DelegateMgr.instance.RemoveLateUpdate(onProgressLateUpdate);
            DelegateMgr.instance.RemoveLateUpdate(onCompletedLateUpdate);
        }

        private void Clear()
        {
            this.url = null;
            this.localAbsPath = null;
            this.onProgress = null;
            this.onFileCompleted = null;
            this.onDataCompleted = null;
            this.onStringCompleted = null;
            this.completedArgs = null;
        }
        /// <summary>
        /// Only records the counts; the user callback runs later from onProgressLateUpdate.
        /// </summary>
        private void onProgresss(object sender, DownloadProgressChangedEventArgs e)
        {
            this.bytesReceived = e.BytesReceived;
            this.totalBytesToReceive = e.TotalBytesToReceive;
        }

        /// <summary>
        /// Detaches the handlers first so progress stops being forwarded, then keeps the args for
        /// onCompletedLateUpdate.
        /// </summary>
        private void onCompletedDownload(object sender, AsyncCompletedEventArgs e)
        {
            RemoveEvents();
            this.completedArgs = e;
            if (!isDownloadCompleted)
            {
                GameLog.instance.Info("加载完成=" + url);
                isDownloadCompleted = true;
                // With no callback registered nothing is scheduled, although completedArgs is
                // still kept.
                if (onDataCompleted != null || onStringCompleted != null || onFileCompleted != null)
                {
                    DelegateMgr.instance.RegisterLateUpdate(onCompletedLateUpdate);
                }
            }

        }

        private void onProgressLateUpdate()
        {
            // WebClient reports TotalBytesToReceive as -1 when the response has no length, so
            // progress is forwarded only once a positive total is known.
            if (onProgress != null && totalBytesToReceive > 0)
            {
                onProgress(bytesReceived, this.totalBytesToReceive);
            }
        }
        /// <summary>
        /// Runs once because it unregisters itself before dispatching. File downloads raise a plain
        /// AsyncCompletedEventArgs, so they reach the last branch.
        /// </summary>
        private void onCompletedLateUpdate()
        {
            DelegateMgr.instance.RemoveLateUpdate(onCompletedLateUpdate);
            if (completedArgs is DownloadDataCompletedEventArgs)
            {
                // Reading Result on args that carry an Error throws, so Error is checked first.
                byte[] bytes = completedArgs.Error == null ? (completedArgs as DownloadDataCompletedEventArgs).Result : null;
                // A successful 0-byte response gives code 1 with an empty array, not null.
                int errorCode = (bytes != null && bytes.Length > 0) ? 0 : 1;
                if (onDataCompleted != null)
                {
                    onDataCompleted(errorCode, bytes);
                }
            }
            else if (completedArgs is DownloadStringCompletedEventArgs)
            {
                string text = completedArgs.Error == null ? (completedArgs as DownloadStringCompletedEventArgs).Result : null;
                int errorCode = !string.IsNullOrEmpty(text) ? 0 : 1;
                if (onStringCompleted != null)
                {
                    onStringCompleted(errorCode, text);
                }

            }
            else
            {
                // A cancelled file download with no Error reports code 0 and the path.
                int errorCode = completedArgs.Error == null ? 0 : 2;
                if (onFileCompleted != null)
                {
                    onFileCompleted(errorCode, errorCode == 0 ? localAbsPath : completedArgs.Error.Message);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread. It copies the file to a .temp sibling, zips
        /// the copy as zipfilename in the same folder, deletes the copy and uploads the zip. Codes:
        /// 0 with the zip path, 1 when the source or the zip is missing, 2 with message and stack
        /// trace for a WebException; other exceptions propagate.
        /// </summary>
        public void UploadFile(string remotePath, string localPath, string zipfilename, Action<int, string> callback)
        {
            try
            {
                if (File.Exists(localPath))
                {
                    string tempFilePath = localPath + ".temp";
                    // Overwrites any earlier .temp copy; CompressZipFile strips ".temp" so the
                    // entry keeps the source file name.
                    File.Copy(localPath, tempFilePath, true);

                    // Backslashes become slashes: a source C:\logs\game.log with zipfilename a.zip
                    // gives C:/logs/a.zip.
                    localAbsPath = Path.GetDirectoryName(localPath).Replace("\\", "/") + "/" + zipfilename;

                    CompressZipFile(tempFilePath, localAbsPath);
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                    if (File.Exists(localAbsPath))
                    {
                        // Blocks until the server responds; WebClient.UploadFile sends the file
                        // with POST.
                        webClient.UploadFile(remotePath, localAbsPath);
                        webClient.Dispose();
                        if (callback != null)
                        {
                            callback(0, localAbsPath);
                        }
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(1, localAbsPath);
                        }
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(1, localPath);
                    }
                }
            }
            catch (WebException webex)
            {
                GameLog.instance.Error(String.Format("[UploadFile] remotePath={0} Fail message={1},reason={2}", remotePath, webex.Message, webex.StackTrace));
                if (callback != null)
                {
                    callback(2, webex.Message + "," + webex.StackTrace);
                }

            }
        }




        /// <summary>
        /// Writes a single-entry zip of sourcePath to outputPath, replacing any existing file and
        /// copying in 2048-byte chunks. The entry name is the source file name with every ".temp"
        /// removed, so game.log.temp becomes game.log.
        /// </summary>
        public void CompressZipFile(string sourcePath, string outputPath)
        {
            FileStream fileStream = new FileStream(outputPath, FileMode.Create);
            using (ZipOutputStream objZipOutputStream = new ZipOutputStream(fileStream))
            {
                string filename = Path.GetFileName(sourcePath).Replace(".temp", "");
                objZipOutputStream.PutNextEntry(new ZipEntry(filename));

                byte[] buffer = new byte[2048];
                using (FileStream fs = File.OpenRead(sourcePath))
                {
                    int sourceBytes;
                    while ((sourceBytes = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        objZipOutputStream.Write(buffer, 0, sourceBytes);
                    }

                }


                // Finish writes the zip's central directory, which the archive needs in order to
                // be readable.
                objZipOutputStream.Finish();

            }
            fileStream.Close();
        }
    }
}
