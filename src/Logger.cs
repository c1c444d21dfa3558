using System;
using System.IO;
using System.Windows.Forms;




namespace CANEthernet_Flash_Tool
{
    /// <summary>
    /// A Logger class.
    /// </summary>
    public sealed class Logger
    {
        private static readonly Logger instance = new Logger();
        private static string logFilePath;
        /// <summary>
        /// Static, so every Logger instance shares these paths; constructing any Logger() re-points
        /// the tool and error logs for all callers, including the singleton.
        /// </summary>
        private static string ErrorLogFilePath;
        /// <summary>
        /// Static as well: a new Logger(sn) redirects WriteMesLog on every existing instance to the
        /// latest serial number's file.
        /// </summary>
        private static string MeslogPath;

        /// <summary>
        /// A Logger class. for write tool log.
        /// </summary>
        public Logger()
        {
            string optPath = Path.Combine(Application.StartupPath, "ToolLog");
            if (!Directory.Exists(optPath))
            {
                Directory.CreateDirectory(optPath);
            }
            // The date in these names is that of the constructor's day; WriteLog and
            // WriteErrorLog write to the file of the day they run, e.g. 20240101.log.
            logFilePath = Path.Combine(optPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            ErrorLogFilePath = Path.Combine(optPath, "Error" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        /// <summary>
        /// A Logger class. for log SN or key.
        /// </summary>
        public Logger(string sn)

        {
            string optPath = Path.Combine(Application.StartupPath, "ToolLog");
            if (!Directory.Exists(optPath))
            {
                Directory.CreateDirectory(optPath);
            }
            // The serial number is joined straight to the date with no separator, so "A1" gives
            // A120240101.txt; an sn with invalid path characters makes Path.Combine throw here.
            MeslogPath = Path.Combine(optPath, sn + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        }
        /// <summary>
        /// write mes log .
        /// </summary>
        public void WriteMesLog(string logMsg)
        {
            try
            {
                // Opens in append mode and closes per message, so each line is flushed immediately
                // and the file is not held open between writes.
                using (StreamWriter vw = new StreamWriter(MeslogPath, true))
                {
                    vw.WriteLine("{0}", DateTime.Now.ToString() + " " + logMsg);
                }
            }
            catch{ }
        }

        /// <summary>
        /// Gets an instance.
        /// </summary>
        public static Logger GetInstance()
        {
            return instance;
        }
        /// <summary>
        /// Writes the tool log.
        /// </summary>
        public void WriteLog(LogLevel level, string logMsg)
        {
            try
            {
                // If logFilePath was never set (only Logger(sn) ran), Path.Combine throws and the
                // catch drops the message.
                using (StreamWriter vw = new StreamWriter(Path.Combine(Path.GetDirectoryName(logFilePath), DateTime.Now.ToString("yyyyMMdd") + ".log"), true))
                {
                    vw.WriteLine(DateTime.Now.ToString() + " " + level + " " + logMsg);
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the error log.
        /// </summary>
        public void WriteErrorLog(LogLevel level, string logMsg)
        {
            try
            {
                using (StreamWriter vw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ErrorLogFilePath), "Error" + DateTime.Now.ToString("yyyyMMdd") + ".log"), true))
                {
                    vw.WriteLine(DateTime.Now.ToString() + " " + level + " " + logMsg);
                }
            }
            catch { }
        }


        /// <summary>
        /// Writes a log with loglevel as Verbose.
        /// </summary>
        public void VerboseLog(string logMsg)
        {
            // WriteLog writes the level after the time, so these helpers' lines differ only in it.
            WriteLog(LogLevel.Verbose, logMsg);
        }

        /// <summary>
        /// Writes a log with loglevel as Debug.
        /// </summary>
        public void DebugLog(string logMsg)
        {
            WriteLog(LogLevel.Debug, logMsg);
        }

        /// <summary>
        /// Writes a log with loglevel as Info.
        /// </summary>
        public void InfoLog(string logMsg)
        {
            WriteLog(LogLevel.Info, logMsg);

        }

        /// <summary>
        /// Writes a log with loglevel as Warn.
        /// </summary>
        public void WarnLog(string logMsg)
        {
            WriteLog(LogLevel.Warn, logMsg);
        }

        /// <summary>
        /// Writes a log with loglevel as Error.
        /// </summary>
        public void ErrorLog(string logMsg)
        {
            // Goes to the tool log, not the error log; use WriteErrorLog for the Error file.
            WriteLog(LogLevel.Error, logMsg);
        }

        /// <summary>
        /// Writes a log with loglevel as Assert.
        /// </summary>
        public void AssertLog(string logMsg)
        {
            WriteLog(LogLevel.Assert, logMsg);
        }
    }

}
