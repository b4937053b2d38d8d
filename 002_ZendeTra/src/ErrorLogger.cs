/*
 * Appends time-stamped lines to one text file, whose path is given when the object is built. Each
 * call opens the file and closes it again, so no handle stays open between writes. Error entries
 * hold the exception message, each inner exception message in turn and the outer stack trace. Info
 * and separator entries are simpler. Every method except the message-only LogError swallows any
 * exception it meets, so a logging failure does not reach the caller.
 */
using System;
using System.IO;

namespace ZendeTra
{
  internal class ErrorLogger
  {
    private const string _sSource = "PcKassaHkService";
    private const string _sLog = "PcKassaHkServiceLog";
    private readonly string _filePath;
    /// <summary>
    /// Reassigned by every call and closed before that call returns; they only hold the stream of
    /// the current write.
    /// </summary>
    private FileStream _fileStream;
    private StreamWriter _streamWriter;

    public ErrorLogger(string filePath)
    {
      _filePath = filePath;
    }

    public void LogError(Exception ex)
    {
      try
      {
        DateTime dt = DateTime.Now;

        // Append creates the file if it is missing and writes at its end; FileShare.ReadWrite lets
        // other handles read and write the file while it is open here.
        _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        _streamWriter = new StreamWriter(_fileStream);

        string sMessage = "";
        sMessage += string.Format("{0}: ***Exception***: {1} ", dt, ex.Message);

        var inner = ex.InnerException;
        // Walks the whole inner chain from the outside in: exception A with inner B, whose inner
        // is C, gives A, then B, then C, followed by the stack trace of A only.
        while (inner != null)
        {
          sMessage += string.Format("***InnerExeption***: {0} ", inner.Message);
          inner = inner.InnerException;
        }
        sMessage += string.Format("***StackTrace***: {0} ", ex.StackTrace);

        _streamWriter.WriteLine(sMessage);

        _streamWriter.Close();
        _fileStream.Close();
      }
      catch (Exception)
      {
      }
    }

    public void LogError(string message, Exception ex)
    {
      try
      {
        DateTime dt = DateTime.Now;

        _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        _streamWriter = new StreamWriter(_fileStream);

        string sMessage = string.Format("{0}:***Message***: {1} ***Exception***: {2} ", dt, message, ex.Message);

        var inner = ex.InnerException;
        while (inner != null)
        {
          sMessage += string.Format("***InnerExeption***: {0} ", inner.Message);
          inner = inner.InnerException;
        }
        sMessage += string.Format("***StackTrace***: {0} ", ex.StackTrace);

        _streamWriter.WriteLine(sMessage);

        _streamWriter.Close();
        _fileStream.Close();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// There is no try block here, so a failure to open or write the file is thrown to the caller.
    /// </summary>
    public void LogError(string message)
    {
      DateTime dt = DateTime.Now;
      _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
      _streamWriter = new StreamWriter(_fileStream);

      string sMessage = string.Format("{0}: ***Errormessage***: {1} ", dt, message);

      _streamWriter.WriteLine(sMessage);

      _streamWriter.Close();
      _fileStream.Close();
    }

    public void LogInfo(string message)
    {
      try
      {
        DateTime dt = DateTime.Now;

        _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        _streamWriter = new StreamWriter(_fileStream);

        // Uses the WriteLine format overload, so the time and the message fill the two
        // placeholders directly.
        _streamWriter.WriteLine("{0}: Info: {1}", dt, message);

        _streamWriter.Close();
        _fileStream.Close();
      }
      catch (Exception)
      {
      }
    }

    public void LogSeperator()
    {
      try
      {
        _fileStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        _streamWriter = new StreamWriter(_fileStream);

        _streamWriter.WriteLine("--------------------------------------------------------------------------------------------------------------------------------------------");

        _streamWriter.Close();
        _fileStream.Close();
      }
      catch (Exception)
      {
      }
    }
  }

}
