using System;
using System.IO;

namespace Torrozo.Core.RT.Log
{
    /// <summary>
    /// Writes the log to Log/yyyyMMdd.log under the program's folder. Writing works before
    /// Initialize and after Terminate: the file is opened on the first line.
    /// </summary>
    public class LogManager
    {
        private readonly object _lock = new object();
        private StreamWriter _writer;
        private string _day;

        public void Initialize()
        {
            Write("INFO", "Log started");
        }

        public void Terminate()
        {
            lock (_lock)
            {
                try
                {
                    if (_writer != null)
                        _writer.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // At process exit the file may have been closed by its finalizer already.
                }
                _writer = null;
            }
        }

        public void Write(string level, string message)
        {
            DateTime now = DateTime.Now;
            lock (_lock)
            {
                try
                {
                    string day = now.ToString("yyyyMMdd");
                    if (_writer == null || _day != day)
                    {
                        Terminate();
                        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                        Directory.CreateDirectory(dir);
                        _writer = new StreamWriter(Path.Combine(dir, day + ".log"), true) { AutoFlush = true };
                        _day = day;
                    }
                    _writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", now, level, message);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }
    }
}
