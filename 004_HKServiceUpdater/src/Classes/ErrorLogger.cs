/*
 * Records errors and informational messages. Errors can be sent to a remote ErrorLog endpoint, and
 * the code then tries to append them to a local text file. Info messages are only appended to a
 * separate local file. For the server copy, LogError loads settings, signs in through
 * HKLogin.CreateClient and posts the error; it then formats the exception chain with
 * GetExceptionData and writes one timestamped line. Failures in the error path are swallowed so
 * logging cannot throw, but LogInfo has no such guard.
 */
using System;
using System.IO;
using RestSharp;
using HKServiceUpdater.Models;

namespace HKServiceUpdater.Classes
{
    class ErrorLogger
    {
        /// <summary>
        /// The server call runs before the file write, so a slow or failing sign-in delays the
        /// local entry. An exception from either step is dropped by the empty catch.
        /// </summary>
        public static void LogError(string message, Exception ex, bool sendToServer = true)
        {
            try
            {
                if (sendToServer)
                    SendErrorLogToServer(ex, message);

                var now = DateTime.Now;

                // The ZalroRix folder under the common application data path must already exist:
                // FileMode.Append creates the file but not the folder, and that failure is caught
                // silently.
                FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ZalroRix\\ErrorLog.txt", FileMode.Append, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                // Each call writes one line: the local timestamp, a colon, then the message
                // followed directly by the exception text.
                m_streamWriter.WriteLine("{0}: {1}", now, GetExceptionData(message, ex));
                m_streamWriter.Close();
            }
            catch
            {
                //no worries...
            }
        }

        /// <summary>
        /// Unlike LogError, any I/O failure here, such as a missing folder or a locked file,
        /// reaches the caller.
        /// </summary>
        public static void LogInfo(string message)
        {
            var now = DateTime.Now;
            FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ZalroRix\\UpdateLog.txt", FileMode.Append, FileAccess.Write);
            StreamWriter m_streamWriter = new StreamWriter(fs);
            m_streamWriter.WriteLine("{0}: {1}", now, message);
            m_streamWriter.Close();
        }

        public static void SendErrorLogToServer(Exception ex, string message)
        {
            try
            {
                // Settings are loaded and a sign-in is made again for every error sent.
                // CreateClient can block for minutes while it retries, and if it returns null
                // nothing is posted.
                var clientSettings = SettingsHandler.LoadSettings();

                RestClient client = HKLogin.CreateClient(clientSettings.WebDir, clientSettings.HkLoginSettings.UserName, clientSettings.HkLoginSettings.Password, clientSettings.LicenseKey);
                if (client != null)
                {
                    var errorLog = new BRILEVIO.Models.ErrorLog()
                    {
                        StoreID = 0,
                        Message = string.Format("ZalroRix | Licensekey: '{0}' | {1}", clientSettings.LicenseKey, message),
                        Exception = "",
                        InnerException = "",
                        StackTrace = "",
                        DateLogged = DateTime.Now,
                    };

                    // With a null exception the log is still posted, carrying only the message and
                    // empty exception fields.
                    if (ex != null)
                    {
                        errorLog.Exception = ex.Message;

                        Exception innerException = ex.InnerException;
                        if (innerException != null)
                        {
                            // Only the innermost exception's message is kept. For example, if A
                            // wraps B and B wraps C, C's message is recorded and B's is skipped.
                            while (innerException.InnerException != null)
                            {
                                innerException = innerException.InnerException;
                            }

                            if (innerException != null)
                                errorLog.InnerException = innerException.Message;
                        }

                        errorLog.StackTrace = ex.StackTrace;
                    }

                    var req = new RestRequest(Method.POST)
                    {
                        Resource = string.Format("ErrorLog/Post"),
                        RequestFormat = DataFormat.Json
                    };
                    req.AddBody(errorLog);
                    // The response is not inspected, so a rejected post looks the same as a
                    // successful one.
                    client.Execute(req);
                }
            }
            catch
            {
                //no worries...
            }
        }

        /// <summary>
        /// Builds "***Exception***: msg", then one " ***InnerExeption***: ... " segment per level
        /// of the inner chain, outermost first, then the stack trace of the top exception only. A
        /// null exception yields an empty string.
        /// </summary>
        private static string GetExceptionData(Exception ex)
        {
            string exception = "";
            if (ex != null)
            {
                exception = exception + "***Exception***: " + ex.Message;

                var innerException = ex.InnerException;
                if (innerException != null)
                {
                    exception += string.Format(" ***InnerExeption***: {0} ", innerException.Message);

                    while (innerException.InnerException != null)
                    {
                        innerException = innerException.InnerException;
                        exception += string.Format(" ***InnerExeption***: {0} ", innerException.Message);
                    }
                }

                exception = exception + " ***StackTrace***: " + ex.StackTrace;
            }
            return exception;
        }

        /// <summary>
        /// Same layout as the one-argument overload, prefixed with the message. A null exception
        /// returns the message unchanged.
        /// </summary>
        private static string GetExceptionData(string message, Exception ex)
        {
            string exception = message;
            if (ex != null)
            {
                exception = exception + "***Exception***: " + ex.Message;

                var innerException = ex.InnerException;
                if (innerException != null)
                {
                    exception += string.Format(" ***InnerExeption***: {0} ", innerException.Message);

                    while (innerException.InnerException != null)
                    {
                        innerException = innerException.InnerException;
                        exception += string.Format(" ***InnerExeption***: {0} ", innerException.Message);
                    }
                }

                exception = exception + " ***StackTrace***: " + ex.StackTrace;
            }
            return exception;
        }
    }
}
