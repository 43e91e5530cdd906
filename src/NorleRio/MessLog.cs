/*
 * Appends time-stamped lines to the log file given at construction. The format overload builds the
 * text first, and a failed write is dropped without any error.
 */
using System;
using System.IO;

namespace NorleRio
{
    public class MessLog
    {
        private string logFile;

        public MessLog(string fileName)
        {
            logFile = fileName;
        }

        public void Flush(string message)
        {
            try
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            catch { }
        }

        public void Flush(string format, params object[] args)
        {
            Flush(String.Format(format, args));
        }
    }
}
