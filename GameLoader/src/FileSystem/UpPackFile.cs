/*
 * Unpacks one downloaded archive on a worker thread and reports the result on the main loop.
 * AsyncUpPackFile clears earlier state, stores the path, override flag and callback, and then
 * starts a thread. That thread calls FileAccessMgr.DecompressFile2, deletes the archive, and
 * reports code 0 with "OK", or code 2 with the exception message. The callback is not called on
 * the worker: HandlerCallback queues a one-shot LateUpdate handler with DelegateMgr, and that
 * handler fires on the next DelegateMgr.LateUpdate. Dispose sets the cancel flag and drops the
 * thread reference without joining the thread.
 */
using System;
using System.IO;
using System.Threading;

namespace GameLoader.FileSystem
{
    public class UpPackFile
    {
        private bool isCancel;
        private bool isOverrideFile;
        private string localSavePath;
        /// <summary>
        /// In the code below, the codes are 0 for success and 2 when the worker caught an
        /// exception.
        /// </summary>
        private Action<int, string> callback; // int为retcode，string 为报错示意
        private UnityEngine.Events.UnityAction onCompletedLateUpdate;
        private Thread thread;
        /// <summary>
        /// 异步解压文件
        /// </summary>
        /// <param name="localSavePath">保存文件的路径+名称</param>
        public void AsyncUpPackFile(string localSavePath, bool isOverride, Action<int, string> callback)
        {
            // Calling Dispose first clears any callback and pending handler from an earlier run
            // before this instance is reused.
            Dispose();
            isCancel = false;
            this.callback = callback;
            isOverrideFile = isOverride;
            this.localSavePath = localSavePath;
            thread = new Thread(OnAsyncUpPackFile);
            thread.Start();
        }
        // 异步解压
        private void OnAsyncUpPackFile()
        {
            try
            {
                // The body runs at most once, because isCancel is set to true before the callback.
                // A Dispose that lands before the worker reaches this check skips the work.
                while (!isCancel)
                {
                    FileAccessMgr.DecompressFile2(localSavePath, null, isOverrideFile);
                    // 删除缓存文件 
                    if (File.Exists(localSavePath))
                    {
                            File.Delete(localSavePath);
                    }
                    isCancel = true;
                    // 回调
                    HandlerCallback(0, "OK");

                }
            }
            catch (Exception e)
            {
                isCancel = true;
                GameLog.instance.Error(string.Format("[AsyncUpPackFile] localSavePath={0},message={1} AsyncUpPack [Error]", localSavePath, e.Message));
                HandlerCallback(2, e.Message);
            }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            StopThread();
            callback = null;
            localSavePath = null;
            onCompletedLateUpdate = null;
        }

        /// <summary>
        /// 结束线程
        /// </summary>
        private void StopThread()
        {
            isCancel = true;
            thread = null;
        }

        /// <summary>
        /// 通知主线程解压结果
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        private void HandlerCallback(int code, string msg)
        {
            // If Dispose has cleared the callback, no notification is queued at all.
            if (callback == null)
            {
                return;
            }
            if (onCompletedLateUpdate == null)
            {
                // The lambda captures code and msg from this call and reads the callback field
                // when it runs. It unregisters itself first, so it fires exactly once.
                onCompletedLateUpdate = () =>
                {
                    DelegateMgr.instance.RemoveLateUpdate(onCompletedLateUpdate);
                    if (callback != null)
                    {
                        callback(code, msg);
                    }
                };
            }
            DelegateMgr.instance.RegisterLateUpdate(onCompletedLateUpdate);
        }
    }
}
