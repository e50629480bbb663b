using System;
using System.IO;
using System.Text;

namespace BRIVOBEXCoreCLR
{
    /// <summary>
    /// How much detail a log line carries. Lines written at All are kept only when the log runs at
    /// that verbosity.
    /// </summary>
    public enum LogVerbosity
    {
        Normal,
        All
    }

    /// <summary>
    /// The process-wide debug log. Nothing is written until OpenFile names the file. The file never
    /// grows past the size given to OpenFile: a write that would pass it starts the file afresh.
    /// </summary>
    public static class Log
    {
        private static object m_Lock = new object();
        private static string m_Filename;
        private static long m_MaxSize;
        private static LogVerbosity m_Verbosity = LogVerbosity.Normal;

        public static void OpenFile(string filename, long max_size)
        {
            lock (m_Lock)
            {
                m_Filename = filename;
                m_MaxSize = max_size;

                // An old log already at the cap is started again rather than kept.
                if (File.Exists(filename) && new FileInfo(filename).Length >= max_size)
                {
                    File.Delete(filename);
                }
            }
        }

        public static void Write(string text)
        {
            lock (m_Lock)
            {
                if (m_Filename == null || text == null)
                {
                    return;
                }

                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    long length = File.Exists(m_Filename) ? new FileInfo(m_Filename).Length : 0;
                    FileMode mode = length + bytes.Length > m_MaxSize ? FileMode.Create : FileMode.Append;
                    using (FileStream stream = new FileStream(m_Filename, mode, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // A single line larger than the cap keeps only its tail.
                        int offset = (int)Math.Max(0, bytes.Length - m_MaxSize);
                        stream.Write(bytes, offset, bytes.Length - offset);
                    }
                }
                catch (IOException)
                {
                    // The log must never stop the program.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static void WriteLine(string text)
        {
            Write(text + Environment.NewLine);
        }

        public static void WriteLine(string text, LogVerbosity verbosity)
        {
            if (verbosity <= m_Verbosity)
            {
                WriteLine(text);
            }
        }
    }
}
