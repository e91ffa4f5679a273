/*
 * Writes level-filtered log lines to the Unity console, a per-day log file, or both. GameLog keeps
 * the set of enabled levels, tags each line with the calling method taken from the stack, and
 * passes accepted lines to LogWrite, which formats them and picks console or file output from its
 * outputWay. GameLog also registers with the engine's log callback so that engine errors and
 * exceptions come back as SYS_ lines, and a thread-static flag keeps the logger's own console
 * output from looping back. File writes share one static lock, and the file is reopened when the
 * date changes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using System;
using UnityDebug = UnityEngine.Debug;

namespace GameLoader
{

    #region GameLog
    /// <summary>
    /// Nothing is logged until AddLevel enables at least one level, because Write drops any level
    /// that is not in levelList.
    /// </summary>
    public class GameLog
    {
        private List<LogLevel> levelList;
        private LogWrite logWrite;
        /// <summary>
        /// When true, engine log messages are no longer forwarded into this log.
        /// </summary>
        public bool isCloseReport = false;
        /// <summary>
        /// Set while this thread writes a line, so the logger's own console errors do not come back
        /// through the engine's callback as SYS_ lines.
        /// </summary>
        [ThreadStatic]
        private static bool isWriting;

        /// <summary>
        /// This is the static access point other code uses, for example the zip helpers; the
        /// constructor does not assign it.
        /// </summary>
        public static GameLog instance;

        private const string STR_INFO = "INFO";
        private const string STR_DEBUG = "DEBUG";
        internal const string STR_WARIN = "WARNING";
        internal const string STR_ERROR = "ERROR";
        internal const string STR_EXCEPT = "EXCEPT";

        /// <summary>
        /// 日志系统初始化
        /// </summary>
        /// <param name="outputWay"></param>
        /// <param name="persistentDataPath"></param>
        public GameLog(LogOutputWay outputWay, string persistentDataPath)
        {
            levelList = new List<LogLevel>();
            logWrite = new LogWrite(outputWay, persistentDataPath);
            // The threaded callback can run on any thread that logs through the engine, which is
            // why isWriting is thread-static.
            Application.RegisterLogCallbackThreaded(ProcessExceptionReport);
        }

        /// <summary>
        /// 添加日志打印登记，其等级越高，打印越多。
        /// 如：如果你打印WARN级日志，那么自动将ALL，DEBUG,INFO进行了过滤的把控。
        /// 如果你只想打印DEBUG日志，那么 仅调用 AddLevel(LogLevel.DEBUG)
        /// </summary>
        /// <param name="level"></param>
        public void AddLevel(LogLevel level)
        {
            if (level == LogLevel.ALL)
            {
                // ALL itself is never stored; each integer value from DEBUG to EXCEPT inclusive is
                // added as its own level.
                for (int i = (int)LogLevel.DEBUG; i <= (int)LogLevel.EXCEPT; i++)
                {
                    Add((LogLevel)i);
                }
            }
            else
            {
                Add(level);
            }
        }

        /// <summary>
        /// 添加日志到打印等级列表
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private void Add(LogLevel level)
        {
            // Zero and negative values are ignored, and a level already in the list is not added
            // twice.
            if (level <= 0)
            {
                return;
            }
            if (levelList.IndexOf(level) == (-1))
            {
                levelList.Add(level);
            }
        }

        /// <summary>
        /// 添加日志打印等级，如："ALL","DEBUG","INFO","WARIN","ERROR"
        /// </summary>
        /// <param name="strLevel"></param>
        public void AddLevel(string strLevel)
        {
            if (string.IsNullOrEmpty(strLevel))
            {
                return;
            }
            // The strings match exactly and are case-sensitive; unknown strings are ignored.
            switch (strLevel)
            {
                case "ALL":
                    AddLevel(LogLevel.ALL);
                    break;
                case STR_INFO:
                    AddLevel(LogLevel.INFO);
                    break;
                case STR_DEBUG:
                    AddLevel(LogLevel.DEBUG);
                    break;
                case STR_WARIN:
                    AddLevel(LogLevel.WARIN);
                    break;
                case STR_ERROR:
                    AddLevel(LogLevel.ERROR);
                    break;
                case STR_EXCEPT:
                    AddLevel(LogLevel.EXCEPT);
                    break;
            }
        }

        /// <summary>
        /// 清理所有登记信息
        /// </summary>
        public void Clear()
        {
            levelList.Clear();
        }

        /// <summary>
        /// 日志输出途径：分别如下
        /// LogOutputWay.CONSLE：仅仅打印到UNITY运行环境控制端
        /// LogOutputWay.FILE：仅仅打印到本地file
        /// LogOutputWay.ALL：打印到本地file 和 打印到UNITY运行环境控制端
        /// </summary>
        public LogOutputWay outputWay
        {
            get
            {
                // Without a LogWrite, the getter reports CONSLE and the setter does nothing.
                if (logWrite == null)
                {
                    return LogOutputWay.CONSLE;
                }
                return logWrite.outputWay;
            }
            set
            {
                if (logWrite != null)
                {
                    logWrite.outputWay = value;
                }
            }
        }

        /// <summary>
        /// 打印DEBUG日志
        /// </summary>
        /// <param name="log"></param>
        public void Debug(string log)
        {
            // Frame 0 is GetStackInfo and frame 1 is Debug itself, so frame 2 names the method
            // that called Debug; Info, Warin, Error and Except work the same way.
            string stackInfo = GetStackInfo(2);
            Write(LogLevel.DEBUG, STR_DEBUG, log, stackInfo);
        }
        /// <summary>
        /// 打印INFO日志
        /// </summary>
        /// <param name="log"></param>
        public void Info(string log)
        {
            string stackInfo = GetStackInfo(2);
            Write(LogLevel.INFO, STR_INFO, log, stackInfo);
        }
        /// <summary>
        /// 打印WARN日志
        /// </summary>
        /// <param name="log"></param>
        public void Warin(string log)
        {
            string stackInfo = GetStackInfo(2);
            Write(LogLevel.WARIN, STR_WARIN, log, stackInfo);
        }
        /// <summary>
        /// 打印ERROR日志
        /// </summary>
        /// <param name="log"></param>
        public void Error(string log)
        {
            string stackInfo = GetStackInfo(2);
            Write(LogLevel.ERROR, STR_ERROR, log, stackInfo);
        }

        /// <summary>
        /// 打印Except等级日志
        /// </summary>
        /// <param name="ex">异常对象</param>
        public void Except(Exception ex)
        {
            string stackInfo = GetStackInfo(2);
            // The text is built from the exception's message and stack trace, while the prefix
            // still names the caller of Except.
            string log = "message:" + ex.Message + "\nreason:" + ex.StackTrace;
            Write(LogLevel.EXCEPT, STR_EXCEPT, log, stackInfo);
        }

        public void Write(int logLevel, string log, Exception ex)
        {
            // logLevel is cast without a range check; a value matching no case leaves strLevel
            // empty, and the level filter still decides whether the line is written.
            LogLevel level = (LogLevel)logLevel;
            string strLevel = string.Empty;
            switch (level)
            {
                case LogLevel.DEBUG:
                    strLevel = STR_DEBUG;
                    break;
                case LogLevel.INFO:
                    strLevel = STR_INFO;
                    break;
                case LogLevel.WARIN:
                    strLevel = STR_WARIN;
                    break;
                case LogLevel.ERROR:
                    strLevel = STR_ERROR;
                    break;
                case LogLevel.EXCEPT:
                    strLevel = STR_EXCEPT;
                    break;
            }
            if (ex != null)
            {
                log += "\nmessage:" + ex.Message + "\nreason:" + ex.StackTrace;
            }

            // Index 4 skips two frames beyond the direct caller of this overload, so the prefix
            // names a method further up the call chain.
            Write(level, strLevel, log, GetStackInfo(4, true));
        }

        /// <summary>
        /// 内部log
        /// </summary>
        private void Write(LogLevel leve, string strLevel, string log, string trackInfo)
        {
            if (!levelList.Contains(leve))
            {
                return;
            }
            // The finally block clears the flag even if writing throws, so later engine messages
            // are forwarded again.
            isWriting = true;
            try
            {
                logWrite.write(trackInfo, strLevel, log);
            }
            finally
            {
                isWriting = false;
            }
        }

        private void SysLogWrite(LogLevel leve, string strLevel, string log)
        {
            // The frames here are GetStackInfo, SysLogWrite and then ProcessExceptionReport, so
            // SYS_ lines name ProcessExceptionReport as their source.
            string stackInfo = GetStackInfo(2);
            Write(leve, strLevel, log, stackInfo);
        }

        /// <summary>
        /// 获取堆栈信息
        /// </summary>
        /// <param name="index">Trace Index</param>
        /// <param name="isPrint">是否打印堆栈信息</param>
        /// <returns></returns>
        private string GetStackInfo(int index = 2, bool isPrint = false)
        {
            StackTrace trace = new StackTrace();
            // GetFrame returns null past the top of the stack, which gives an empty prefix.
            StackFrame frame = trace.GetFrame(index);
            if (frame == null)
            {
                return string.Empty;
            }
            var info = frame.GetMethod();

            // The prefix is the declaring type's full name, a dash, the method name and '(): ',
            // for example 'Game.Loader-Run(): '.
            return string.Format("{0}-{1}(): ", info.ReflectedType.FullName, info.Name);
        }

        /// <summary>
        /// 错误过滤
        /// </summary>
        /// <param name="message"></param>
        /// <param name="stackTrace"></param>
        /// <param name="type"></param>
        void ProcessExceptionReport(string message, string stackTrace, UnityEngine.LogType type)
        {
            // Skipped while reporting is closed or while this thread is inside Write, so errors
            // that LogWrite prints to the console are not logged a second time.
            if (!isCloseReport && !isWriting)
            {
                if (message.IndexOf("Failed to get pixels of splat texture") != -1)
                {
                    return;
                }

                // Only Error and Exception messages are forwarded; warnings, asserts and plain
                // logs stay at DEBUG and are dropped below.
                LogLevel level = LogLevel.DEBUG;
                switch (type)
                {
                    case LogType.Error:
                        level = LogLevel.ERROR;
                        break;
                    case LogType.Exception:
                        level = LogLevel.EXCEPT;
                        break;
                }
                if (level == LogLevel.ERROR || level == LogLevel.EXCEPT)
                {
                    // strLevel becomes 'SYS_ERROR' or 'SYS_EXCEPT'; LogWrite does not match these
                    // as error strings, so these lines reach the console through Debug.Log.
                    string strLevel = "SYS_" + level;
                    string log = "message:" + message + "\nreason:" + stackTrace;
                    SysLogWrite(level, strLevel, log);
                }
            }
        }

        /// <summary>
        /// Closes the file writer, after which write skips file output because no writer is open.
        /// </summary>
        public void close()
        {
            if (logWrite != null)
            {
                logWrite.close();
            }
        }

    }
    #endregion GameLog


    #region LogWrite

    class LogWrite
    {

        public LogOutputWay outputWay = LogOutputWay.CONSLE;
        //把日志写入本地文件
        private string curDay;
        private System.IO.FileStream fileStream;
        private System.IO.StreamWriter streamWriter;
        private const int fileMaxSize = 5 * 1024 * 1024;//5M
        private int fileNo = 1;
        private string persistentDataPath;

        private string saveLogDir;
        /// <summary>
        /// Static, so file writes and close share one lock across all LogWrite instances.
        /// </summary>
        private static readonly object locker = new object();

        public LogWrite(LogOutputWay outputWay, string persistentDataPath)
        {
            this.outputWay = outputWay;
            this.persistentDataPath = persistentDataPath;

            this.curDay = DateTime.Now.ToString("yyyyMMdd");

            // The log folder depends on the runtime: a Windows player uses the folder above
            // StreamingAssets, the editor nests logs under persistentDataPath by two folder names
            // taken from the project path, and other platforms use persistentDataPath directly.
            if (Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer)
            {
                saveLogDir = Application.streamingAssetsPath.Replace("StreamingAssets", "") + @"/RunResource/Log/";
            }
            else if (Application.isEditor)
            {
                // Example: streamingAssetsPath 'D:/Work/Win/Game/Assets/StreamingAssets' becomes
                // 'D:/Work/Win/Game', which gives projectPath '/Game' and then platform '/Win';
                // both keep their leading slash.
                var editorPath = Application.streamingAssetsPath.Replace("\\", "/");
                editorPath = editorPath.Replace("/Assets/StreamingAssets", "");
                var index = editorPath.LastIndexOf("/");
                var projectPath = editorPath.Substring(index);
                editorPath = editorPath.Substring(0, index);
                index = editorPath.LastIndexOf("/");
                string platform = "Default";
                if (index != -1)
                {
                    platform = editorPath.Substring(index);
                }
                saveLogDir = $"{persistentDataPath}{platform}/{projectPath}/RunResource/Log/";
            }
            else
            {
                saveLogDir = $"{persistentDataPath}/RunResource/Log/";
            }

            // The file is opened at construction only for FILE or ALL.
            if (outputWay == LogOutputWay.FILE || outputWay == LogOutputWay.ALL)
            {
                //创建文件
                create(this.curDay, fileNo);
            }
        }

        public void write(string name, string level, string log)
        {
            // Null or empty text writes nothing, not even the prefix.
            if (string.IsNullOrEmpty(log)) return;
            StringBuilder stringBuilder = new StringBuilder();

            //每输出一次日志清除Stringbuild之前的记录，临时解决因unity中Debug.log函数线程不安全导致崩溃问题
            stringBuilder.Remove(0, stringBuilder.Length);
            // Each line has the form [LEVEL][yyyy-MM-dd HH:mm:ss:fff][name] text.
            stringBuilder.Append("[" + level + "]");
            stringBuilder.Append("[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "]");
            stringBuilder.Append("[" + name + "]");
            stringBuilder.Append(" " + log);

            if (outputWay == LogOutputWay.CONSLE || outputWay == LogOutputWay.ALL)
            {
                // The console method is chosen by exact level text, so only 'ERROR', 'EXCEPT' and
                // 'WARNING' map to error or warning output.
                if (level.Equals("ERROR") || level.Equals("EXCEPT"))
                {
                    UnityDebug.LogError(stringBuilder);
                }
                else if (level.Equals("WARNING"))
                {
                    UnityDebug.LogWarning(stringBuilder);
                }
                else
                {
                    UnityDebug.Log(stringBuilder);
                }
            }
            if (outputWay == LogOutputWay.FILE || outputWay == LogOutputWay.ALL)
            {
                lock (locker)
                {
                    // A new day starts a new file.
                    if (this.streamWriter != null && !DateTime.Now.ToString("yyyyMMdd").Equals(this.curDay))
                    {
                        // On a date change the old file is closed, and create switches to today's
                        // date because curDay no longer matches, opening a new log_<date>.log.
                        close();
                        create(this.curDay, fileNo);
                    }
                    // If no file is open, the line goes only to the console.
                    if (this.streamWriter == null)
                    {
                        return;
                    }
                    this.streamWriter.WriteLine(stringBuilder.ToString());
                    // Flushing after each line keeps the file up to date if the process stops.
                    this.streamWriter.Flush();
                }
            }
        }

        public void close()
        {
            lock (locker)
            {
                if (this.streamWriter != null)
                {
                    this.streamWriter.Close();
                    this.streamWriter.Dispose();
                }
                if (this.fileStream != null)
                {
                    this.fileStream.Close();
                    this.fileStream.Dispose();
                }
                // Both fields are cleared so that write finds no open file.
                this.fileStream = null;
                this.streamWriter = null;
            }
        }

        private void create(string curDate, int no)
        {
            string logFilePath = null;
            try
            {
                // Backslashes become '/', so the paths built below use one separator style.
                saveLogDir = saveLogDir.Replace(@"\", "/");
                UnityDebug.Log("[LogWrite-create()] Application.persistentDataPath=" + Application.persistentDataPath);
                UnityDebug.Log("[LogWrite-create()] localPersistentDataPath=" + persistentDataPath);
                UnityDebug.Log("[LogWrite-create()] saveLogDir=" + saveLogDir);

                // saveLogDir ends with '/', so GetDirectoryName returns the folder itself; for
                // example, 'p/RunResource/Log/' gives 'p/RunResource/Log'.
                var logDir = Path.GetDirectoryName(saveLogDir);
                UnityDebug.Log("[LogWrite-create()] logDir=" + logDir);

                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }

                //check the curren date
                string sysCurDay = DateTime.Now.ToString("yyyyMMdd");
                // When the date passed in is out of date, curDay moves to today and the file
                // number resets to 1.
                if (!sysCurDay.Equals(curDate))
                {
                    this.curDay = sysCurDay;
                    this.fileNo = 1;
                }

                // The file name holds only the date, so each day's lines go to one file.
                logFilePath = saveLogDir + "log_" + this.curDay + ".log";

                UnityDebug.Log("[LogWrite-create()] logFilePath=" + logFilePath);
                // Append mode keeps earlier lines from the same day, and FileShare.ReadWrite lets
                // other readers open the file while it is held.
                this.fileStream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                this.streamWriter = new System.IO.StreamWriter(this.fileStream);
            }
            catch (Exception ex)
            {
                // A failure leaves the writer null, so file output is skipped and only the console
                // receives lines.
                UnityDebug.LogError(string.Format("[LogWrite-create()] logFilePath={0},message:{1},reason:{2}", logFilePath, ex.Message, ex.StackTrace));
            }
        }

        private int getMaxFileNo(string date)
        {
            if (!Directory.Exists(saveLogDir))
            {
                return 1;
            }

            int index = -1;
            string fileName = null;
            string[] subStr = null;

            string[] fileArr = Directory.GetFiles(saveLogDir);
            for (int i = 0; i < fileArr.Length; i++)
            {
                fileName = Path.GetFileName(fileArr[i]);
                index = fileName.LastIndexOf(".");
                if (index != 1)
                {
                    fileName = fileName.Substring(0, index);
                    subStr = fileName.Split('_');

                    if (subStr != null && subStr.Length == 3)
                    {
                        if (subStr[1].Equals(date) && int.Parse(subStr[2]) > this.fileNo)
                        {
                            this.fileNo = int.Parse(subStr[2]);
                        }
                    }
                }
            }
            return this.fileNo;
        }

    }
    #endregion LogWrite
}
