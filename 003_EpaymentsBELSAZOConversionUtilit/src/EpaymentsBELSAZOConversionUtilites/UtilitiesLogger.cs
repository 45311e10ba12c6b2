/*
 * Appends timestamped lines to one log file whose path is a static setting shared by the whole
 * process. Any write failure becomes a LoggingPermissionsException, which callers show to the user
 * before returning failure. Each API method sets LogFilePath before logging, so the most recent
 * caller's path is used for all later writes.
 */
using EpaymentsBELSAZOConversionUtilites.Models;
using System;
using System.IO;

namespace EpaymentsBELSAZOConversionUtilites
{
    class UtilitiesLogger
    {
        #region private members

        private static string logFilePath;
        /// <summary>
        /// Holds the file check, create and append steps together across threads, so two LogMessage
        /// calls in this process neither interleave lines nor race to create the file.
        /// </summary>
        private static readonly object _writeLock = new object();

        #endregion

        #region Properties

        public static string LogFilePath
        {
            get { return logFilePath; }
            set { logFilePath = value; }
        }

        #endregion

        #region class methods

        #region public methods

        /// <summary>
        /// Writes one line in local time: month/day/year and 24-hour time, then the dll name, then
        /// the message. The file is created first if it does not exist.
        /// </summary>
        public static void LogMessage(string logMessage)
        {
            try
            {
                lock (_writeLock)
                {
                    if (!File.Exists(LogFilePath))
                    {
                        File.CreateText(LogFilePath).Dispose();
                    }
                    using (var stream = File.AppendText(LogFilePath))
                    {
                        String dateLog = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                        dateLog += " EpaymentsBELSAZOConversionUtilites.dll - ";
                        dateLog += logMessage;
                        stream.WriteLine(dateLog);
                    }
                }
            }
            catch (IOException)
            { 
                throw new LoggingPermissionsException($"The conversion utility is unable to write to the log file.\n" +
                                                      $"The conversion will stop.  Please contact Support for assistance.\n" +
                                                      $"File Location: {LogFilePath}");
            }
            catch (UnauthorizedAccessException)
            {
                throw new LoggingPermissionsException($"The conversion utility is unable to write to the log file.\n" +
                                                      $"The conversion will stop.  Please contact Support for assistance.\n" +
                                                      $"File Location: {LogFilePath}");
            }
            catch (SystemException)
            { 
                // IOException and UnauthorizedAccessException also derive from SystemException, so
                // this last catch covers the remaining cases. One of these is a null or empty
                // path, which File.CreateText rejects with an argument exception.
                throw new LoggingPermissionsException($"The conversion utility is unable to write to the log file.\n" +
                                                      $"The conversion will stop.  Please contact Support for assistance.\n" +
                                                      $"File Location: {LogFilePath}");
            }
        }

        #endregion
        #endregion
    }
}
