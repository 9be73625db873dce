using System;
using log4net;

namespace WELLATRO.Logger
{
    /// <summary>This static class provides Log functions for whole process.
    /// <para>First of all, you must call the "Init()" function in Main,
    /// if you want to ger a log object correctly.</para>
    /// <para>Secondly, when you want to log something, you can use this line.</para>
    /// <para>LogUtil.Log.Error("Hello World!");</para>
    /// <para>Needn't to Close the file at the end, when the process is existing,
    /// this static class will do it automaticly.</para></summary>
    public class LogUtil
    {
        /// <summary>The "_locker" is the only one object to satisfy the single mode of design pattern.</summary>
        /// <remarks>_locker is a thread lock object.</remarks>
        private static Object _locker = new Object();

        /// <summary>The "_log" is the log4net logger used by the whole process.</summary>
        /// <remarks>_log is a thread log object.</remarks>
        private static ILog _log = null;

        /// <summary>
        /// Created lazily by the Log property; it only carries the instance methods, while all
        /// state lives in the static _log.
        /// </summary>
        private static LogUtil _instance = null;

        /// <summary>
        /// Runs once before any static member or instance is used, so log4net is configured from
        /// the application config before Init asks for a logger.
        /// </summary>
        static LogUtil()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        private LogUtil()
        {
        }

        /// <summary>
        /// The finalizer writes the closing banner when the single instance is collected, which for
        /// a static reference is at process shutdown.
        /// </summary>
        ~LogUtil()
        {
            Close();
        }

        /// <summary>
        /// Must be called before any logging method; until then _log is null and every call through
        /// Log throws a NullReferenceException. Calling it again switches the logger and writes
        /// another start banner.
        /// </summary>
        public static void Init(string logName)
        {
            _log = LogManager.GetLogger(logName);
            WriteHead();
        }

        private static void WriteHead()
        {
            _log.Info("*============================================================");
            _log.Info("Subject:   mileFen WELLATRO Log File");
            // The time has millisecond precision, e.g. 2024/01/05,09:30:12,045; the end banner
            // uses the same format so the two can be compared.
            _log.Info("BeginTime: " + DateTime.Now.ToString("yyyy/MM/dd,HH:mm:ss,fff"));
            _log.Info("=============================================================");
        }

        /// <summary>This function will write a error message into log file.</summary>
        public void Error(string message)
        {
            _log.Error(message);
        }

        /// <summary>This function will write error message and a exception into log file.</summary>
        public void Error(string message, System.Exception ex)
        {
            _log.Error(message, ex);
        }

        /// <summary>This function will write a Error message into log file.</summary>
        public void ErrorFormat(string format, params object[] args)
        {
            _log.ErrorFormat(format, args);
        }

        /// <summary>This function will write a information message into log file.</summary>
        public void Info(string message)
        {
            _log.Info(message);
        }

        /// <summary>This function will write a information message into log file.</summary>
        public void InfoFormat(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        /// <summary>This function will write a debug message into log file.</summary>
        public void Debug(string message)
        {
            _log.Debug(message);
        }

        /// <summary>This function will write a debug message into log file.</summary>
        public void DebugFormat(string format, params object[] args)
        {
            _log.DebugFormat(format, args);
        }

        /// <summary>This function will write a warning message into log file.</summary>
        public void Warn(string message)
        {
            _log.Warn(message);
        }

        /// <summary>This function will write a warning message into log file.</summary>
        public void WarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        /// <summary>Property of singleton instance object. </summary>
        public static LogUtil Log
        {
            get
            {
                // The lock keeps two threads from each creating an instance, so only one finalizer
                // will write the end banner.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new LogUtil();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>This function will write end log head and close file.</summary>
        public void Close()
        {
            // An explicit call stops the finalizer from writing the end banner a second time.
            GC.SuppressFinalize(this);
            _log.Info("=============================================================");
            _log.Info("EndTime:   " + DateTime.Now.ToString("yyyy/MM/dd,HH:mm:ss,fff"));
            _log.Info("============================================================*");
        }
    }
}
