/*
 * Turns messages and exceptions into errorlog rows. Every overload ends in
 * SaveExceptionToServer(ErrorLog), which saves through a new context of its own. As a result,
 * pending changes in the caller's context are not saved along with the log row.
 */
using System;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Stores errors in the errorlog table; a failure to store is swallowed so that it never
    /// hides the error being reported.
    /// </summary>
    public static class ErrorHelper
    {
        public static void SaveExceptionToServer(Exception ex, int storeId = 0)
        {
            // With a null message, the exception's own Message is stored.
            SaveExceptionToServer(null, ex, storeId);
        }

        public static void SaveExceptionToServer(string message)
        {
            // Only the message is logged, with store 0 and no exception fields.
            SaveExceptionToServer(message, null);
        }

        public static void SaveExceptionToServer(string message, Exception ex, int storeId = 0)
        {
            // InnerException holds the whole inner chain flattened by GetExceptionData, not only
            // the first inner exception.
            SaveExceptionToServer(new ErrorLog
            {
                StoreID = storeId,
                Message = message ?? (ex != null ? ex.Message : null),
                Exception = ex != null ? ex.ToString() : null,
                InnerException = ex != null && ex.InnerException != null ? GetExceptionData(ex.InnerException) : null,
                StackTrace = ex != null ? ex.StackTrace : null,
                DateLogged = DateTime.Now
            });
        }

        public static void SaveExceptionToServer(ErrorLog errorLog)
        {
            try
            {
                using (var context = new FENNENOREntities())
                {
                    // An unset DateLogged (default DateTime) is replaced by the current time.
                    context.errorlog.Add(new errorlog
                    {
                        storeid = errorLog.StoreID,
                        message = errorLog.Message,
                        exception = errorLog.Exception,
                        innerexception = errorLog.InnerException,
                        stacktrace = errorLog.StackTrace,
                        datelogged = errorLog.DateLogged == default(DateTime) ? DateTime.Now : errorLog.DateLogged
                    });
                    context.SaveChanges();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For an exception "A" wrapping "B", the result is "***Exception***: A
        /// ***InnerException***: B ***StackTrace***: " followed by A's stack trace. A null
        /// exception gives an empty string.
        /// </summary>
        public static string GetExceptionData(Exception ex)
        {
            if (ex == null)
                return string.Empty;
            string data = "***Exception***: " + ex.Message;
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                data += " ***InnerException***: " + inner.Message;
            return data + " ***StackTrace***: " + ex.StackTrace;
        }

        public static string GetExceptionData(string message, Exception ex)
        {
            // A null message concatenates as empty, leaving a leading space.
            return message + " " + GetExceptionData(ex);
        }
    }
}
