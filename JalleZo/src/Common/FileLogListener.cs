using System;
using System.IO;

namespace JalleZo.Common
{
    /// <summary>
    /// Log listener, that writes every message as a line into a file
    /// </summary>
    public class FileLogListener
    {
        private string path;	///< Log file path

        /// <summary>
        /// Starts a new log file, headed with the log name
        /// </summary>
        /// <param name="path">Log file path</param>
        /// <param name="name">Log name</param>
        public FileLogListener(string path, string name)
        {
            this.path = path;
            File.WriteAllText(path, name + " started " + DateTime.Now + Environment.NewLine);
        }

        /// <summary>
        /// Writes message. The file is closed after every line, so the line stays even if the program dies next
        /// </summary>
        public void Write(string message)
        {
            File.AppendAllText(path, message + Environment.NewLine);
        }
    }
}
