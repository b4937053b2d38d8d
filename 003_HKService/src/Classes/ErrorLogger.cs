/*
 * Writes log lines to a text file and, when built with a REST client, also posts error records to
 * the server's ErrorLog/Post endpoint. Every public method opens the file in append mode, writes
 * one entry and closes it again, so nothing stays open between calls and other processes may read
 * or write the file meanwhile. Error methods post to the server first and then write the file;
 * info and separator methods only write the file. Failures inside logging are caught and dropped,
 * so a call never throws to its caller, and a failed server post falls back to a file entry
 * describing both exceptions.
 */
using RestSharp;
using System;
using System.IO;
using BRILEVIO.Models;

namespace HKService.Classes
{
    public class ErrorLogger
    {
        private readonly string _filePath;
        /// <summary>
        /// Null when built with the path-only constructor, which turns off every server post.
        /// </summary>
        private readonly RestClient _restClient;
        /// <summary>
        /// Sent as StoreID with each posted error; the error methods skip posting only when it is
        /// negative, so 0 still posts.
        /// </summary>
        private readonly int _storeID;

        public ErrorLogger(string filePath)
        {
            _filePath = filePath;
        }

        public ErrorLogger(string filePath, RestClient restClient, int storeID, string licenseKey)
        {
            _filePath = filePath;
            _restClient = restClient;
            _storeID = storeID;
        }

        /// <summary>
        /// Hold only the stream of the write in progress; each logging method assigns fresh ones
        /// and closes them before it returns.
        /// </summary>
        private FileStream _fileStream;
        private StreamWriter _streamWriter;

        public void LogError(Exception ex, string message, bool logToFile)
        {
            // Any exception, such as a locked file, is swallowed so logging never interrupts the
            // caller.
            try
            {
                // Posting happens before the file write, so the error still reaches the server
                // when logToFile is false.
                if (_restClient != null && _storeID >= 0)
                {
                    SendErrorLogToServer(ex, message);
                }

                if(logToFile == true)
                {
                    DateTime dt = DateTime.UtcNow;
                    // FileMode.Append creates the file if it is missing, but a missing folder
                    // throws and the outer catch swallows it.
                    _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    _streamWriter = new StreamWriter(_fileStream);

                    // Entry layout: UTC time, the message, then for a non-null exception its
                    // message, every inner message from outermost to innermost, and the outer
                    // stack trace; 'A' wrapping 'B' gives '...***Exception***: A
                    // ***InnerExeption***: B  ***StackTrace***: ...'.
                    string errorLogMessage = string.Format("{0}: ***Message***: {1}", dt, message);
                    if (ex != null)
                    {
                        errorLogMessage += "***Exception***: " + ex.Message;
                        var ie = ex.InnerException;
                        if (ie != null)
                        {
                            errorLogMessage += String.Format(" ***InnerExeption***: {0} ", ie.Message);
                            while (ie.InnerException != null)
                            {
                                ie = ie.InnerException;
                                errorLogMessage += String.Format(" ***InnerExeption***: {0} ", ie.Message);
                            }
                        }
                        errorLogMessage += " ***StackTrace***: " + ex.StackTrace;
                    }

                    _streamWriter.WriteLine(errorLogMessage);

                    // The writer is closed before the stream so its buffered text is flushed into
                    // the file first.
                    _streamWriter.Close();
                    _fileStream.Close();
                }
            }
            catch { }
        }

        public void LogError(string message, bool logToFile)
        {
            try
            {
                if (_restClient != null && _storeID >= 0)
                {
                    SendErrorLogToServer(null, message);
                }

                if(logToFile == true)
                {
                    DateTime dt = DateTime.UtcNow;
                    _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    _streamWriter = new StreamWriter(_fileStream);

                    // The message is passed as a format argument and lands at {0}; the timestamp
                    // is concatenated in front of the format string.
                    _streamWriter.WriteLine(dt + ": ***Errormessage***: {0} ", message);

                    _streamWriter.Close();
                    _fileStream.Close();
                }
            }
            catch { }
        }

        public void LogInfo(string message, bool logToFile)
        {
            // Info entries are never sent to the server; with logToFile false the call does
            // nothing.
            if(logToFile == true)
            {
                try
                {
                    DateTime dt = DateTime.UtcNow;
                    _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    _streamWriter = new StreamWriter(_fileStream);
                    _streamWriter.WriteLine("{0}: Info: {1}", dt, message);
                    _streamWriter.Close();
                    _fileStream.Close();
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// Appends a fixed '-----' line; does nothing when logToFile is false.
        /// </summary>
        public void LogSeperator(bool logToFile)
        {
            if(logToFile == true)
            {
                try
                {
                    _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    _streamWriter = new StreamWriter(_fileStream);
                    _streamWriter.WriteLine("-----");
                    _streamWriter.Close();
                    _fileStream.Close();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Builds an ErrorLog record and posts it as JSON; the exception fields start as empty
        /// strings so a message-only error still sends every field.
        /// </summary>
        private void SendErrorLogToServer(Exception ex, string message)
        {
            try
            {
                if (_restClient != null)
                {
                    var log = new ErrorLog
                    {
                        StoreID = _storeID,
                        Message = message,
                        Exception = "",
                        InnerException = "",
                        StackTrace = "",
                        DateLogged = DateTime.UtcNow
                    };
                    if (ex != null)
                    {
                        log.Exception = string.Format(ex.Message);
                        var inner = ex.InnerException;
                        if (inner != null)
                        {
                            // Inner messages are joined with ' |&| ', outermost first: 'A'
                            // wrapping 'B' wrapping 'C' gives Exception 'A' and InnerException 'B
                            // |&| C'.
                            log.InnerException += inner.Message;
                            while (inner.InnerException != null)
                            {
                                inner = inner.InnerException;
                                log.InnerException += " |&| " + inner.Message;
                            }
                        }

                        log.StackTrace = ex.StackTrace;
                    }

                    var restRequest = new RestRequest { Method = Method.POST, Resource = string.Format("ErrorLog/Post"), RequestFormat = DataFormat.Json };
                    restRequest.AddBody(log);
                    // The response is not checked, so a rejected post such as HTTP 500 does not
                    // reach the fallback below; only exceptions thrown while building or sending
                    // do.
                    _restClient.Execute(restRequest);
                }
            }
            catch (Exception ex2)
            {

                // Fallback entry: records that the post failed, with the original message, the
                // original exception summarized as its message, only its innermost inner message
                // and its stack trace, then the same summary of the posting exception; with no
                // original exception that part reads 'N/A'.
                try
                {
                    DateTime dt = DateTime.UtcNow;
                    _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    _streamWriter = new StreamWriter(_fileStream);

                    var origEx = "N/A";
                    if (ex != null)
                    {
                        var inner = ex.InnerException;
                        origEx = origEx + "***Exception***: " + ex.Message;
                        if(inner != null)
                        {
                            while (inner.InnerException != null)
                            {
                                inner = inner.InnerException;
                            }
                            if(inner != null)
                                origEx += string.Format(" ***InnerExeption***: {0} ", inner.Message);
                        }
                        origEx = origEx + " ***StackTrace***: " + ex.StackTrace;
                    }

                    string errMsg = string.Format(dt + ": ***Message***: Could not send exception to server. ***OriginalMessage***: '{0}' ***OriginalException***: '{1}' ", message, origEx);

                    if (ex2 != null)
                    {
                        var inner = ex2.InnerException;
                        errMsg += "***Exception***: " + ex2.Message;
                        if (inner != null)
                        {
                            while (inner.InnerException != null)
                            {
                                inner = inner.InnerException;
                            }
                            if (inner != null)
                                errMsg += String.Format(" ***InnerExeption***: {0} ", inner.Message);
                        }
                    }
                    errMsg += " ***StackTrace***: " + ex2.StackTrace;

                    _streamWriter.WriteLine(errMsg);

                    _streamWriter.Close();
                    _fileStream.Close();
                }
                catch
                { }
            }
        }

    }
}
