using System;
using System.IO;
using UCT.Utils;

namespace UCT
{
    public enum LogLevel
    {
        BASIC,
        DETAILED
    }

    public enum LogInteraction
    {
        Information,
        FWOperation,
        Error
    }

    /// <summary>
    /// Writes each operation's line to the log file and hands it to the window.
    /// </summary>
    public static class LogManager
    {
        public const string LOG_FILE_NAME = "UCT.log";
        private static readonly object _lock = new object();

        /// <summary>
        /// Receives every written line; the main window shows it.
        /// </summary>
        public static WriteLog_D LineWritten;

        public static string LogFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LOG_FILE_NAME); }
        }

        public static void WriteOperation(LogLevel level, string message, LogInteraction interaction)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, level, interaction, message);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            LineWritten?.Invoke(line, interaction);
        }
    }
}
