/*
 * Wraps log4net. Both static Log overloads and the instance LogMessage run XML configuration once,
 * lazily, and then pass text to WriteLog. WriteLog sends the text to log4net at the chosen level
 * and also appends it to a temporary file created per process. The static overloads first check
 * whether the level is enabled on the given logger, while LogMessage does not, so its text always
 * reaches the temporary file. Loggers travel as object and are cast to ILog on use. WriteSyncLog
 * is separate: it keeps one log file per table name in a temp subfolder and rolls it over at 5 MB.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using log4net;
using System.IO;

namespace DallaTor.Logging
{
    /// <summary>
    /// Class to get logging
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Level for the log
        /// </summary>
        public enum ELogLevel
        {
            Fatal,
            Error,
            Debug,
            Info,
            Warn
        }

        /// <summary>
        /// Default logger for the Log(string, ELogLevel) overload, named after the Logger type
        /// itself.
        /// </summary>
        static private readonly Object _log = GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static public Object GetLogger(Type inType)
        {
            return LogManager.GetLogger(inType);
        }

        /// <summary>
        /// Check if we should write the log, based on the level
        /// </summary>
        static bool IsLogLevelEnabled(ELogLevel level, Object logger)
        {
            // Any value outside the five cases counts as disabled. A logger object that is not an
            // ILog throws InvalidCastException here.
            switch (level)
            {
                case ELogLevel.Debug:
                    return ((ILog)logger).IsDebugEnabled;
                case ELogLevel.Error:
                    return ((ILog)logger).IsErrorEnabled;
                case ELogLevel.Fatal:
                    return ((ILog)logger).IsFatalEnabled;
                case ELogLevel.Info:
                    return ((ILog)logger).IsInfoEnabled;
                case ELogLevel.Warn:
                    return ((ILog)logger).IsWarnEnabled;
            }
            return false;   // default
        }

        /// <summary>
        /// Write to the logger and append the text to the raw log file
        /// </summary>
        static void WriteLog(Object logger, string logText, ELogLevel eLogLevel)
        {
            try
            {
                // An unknown level returns before the file append, so nothing is written anywhere.
                switch (eLogLevel)
                {
                    case ELogLevel.Debug:
                        ((ILog)logger).Debug(logText);
                        break;
                    case ELogLevel.Error:
                        ((ILog)logger).Error(logText);
                        break;
                    case ELogLevel.Fatal:
                        ((ILog)logger).Fatal(logText);
                        break;
                    case ELogLevel.Info:
                        ((ILog)logger).Info(logText);
                        break;
                    case ELogLevel.Warn:
                        ((ILog)logger).Warn(logText);
                        break;
                    default:
                        return;
                }
                // Written after the log4net call; a failure in either is caught and only printed
                // to the console.
                File.AppendAllText(logFilePath, logText + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// GetTempFileName creates a new empty temp file when the class is first initialised, so
        /// each process writes to its own file.
        /// </summary>
        static string logFilePath = Path.GetTempFileName();

        public static void WriteSyncLog(string tableName, string logText)
        {
            try
            {
                var folderPath = Path.Combine(Path.GetTempPath(), "BelmeTix");
                var filePath = Path.Combine(folderPath, $"{tableName}.SubmitLog");
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                FileInfo info = new FileInfo(filePath);
                if (info.Exists)
                {
                    // if file is too large roll it over
                    if (info.Length > 1024 * 1024 * 5)  // 5 megabytes
                    {
                        // Rollover keeps a single backup: any old ".1" file is deleted and the
                        // current file renamed to it. If that fails the error is ignored and
                        // appending continues on the large file.
                        try
                        {
                            string backup1 = filePath + ".1";
                            if (File.Exists(backup1))
                                File.Delete(backup1);

                            info.MoveTo(backup1);
                        }
                        catch { }
                    }
                }

                // Each entry is prefixed with a round-trip ("o") local timestamp and followed by a
                // blank line.
                File.AppendAllText(filePath, $"{DateTime.Now.ToString("o")} - {logText}{Environment.NewLine}{Environment.NewLine}");
            }
            catch (Exception ex)
            {                
                // Failures are routed to the main log rather than thrown to the caller.
                Log($"There was an error creating the sync log {ex.Message}", ELogLevel.Error);
            }
        }

        /// <summary>
        /// Write text to log
        /// </summary>
        static public void Log(object log, string logText, ELogLevel level = ELogLevel.Error)
        {
            // Unlike the other Log overload this one has no try/catch, so a cast failure on log
            // propagates to the caller.
            ConfigureLogging();
            if (IsLogLevelEnabled(level, log))
            {
                WriteLog(log, logText, level);
            }
        }

        private static bool loggingConfigured = false;
        private static void ConfigureLogging()
        {
            // The flag is set only after Configure returns, so configuration runs once per process
            // unless Configure throws.
            if (!loggingConfigured)
            {
                log4net.Config.XmlConfigurator.Configure();
                loggingConfigured = true;
            }
        }

        /// <summary>
        /// Write text to log
        /// </summary>
        static public void Log(string logText, ELogLevel eLevel)
        {
            try
            {
                ConfigureLogging();

                if (IsLogLevelEnabled(eLevel, _log))
                {
                    WriteLog(_log, logText, eLevel);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unable to log : {ex.Message}");
            }
        }

        private readonly ILog localLogger;

        public Logger(Type loggerForType)
        {
            // Keeps its own ILog for the given type, used by LogMessage instead of the shared
            // default logger.
            localLogger = (ILog)GetLogger(loggerForType);
            if (localLogger == null)
            {
                throw new Exception($"Unable to generate logger for class {loggerForType.FullName}");
            }
        }

        public void LogMessage(string text, ELogLevel logLevel)
        {
            ConfigureLogging();

            // Skips the enabled check, so the text goes to the temp file at any configured level;
            // log4net still filters its own output by level.
            WriteLog(localLogger, text, logLevel);
        }
    }
}
