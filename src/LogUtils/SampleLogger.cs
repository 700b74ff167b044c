using System;
using System.Text.RegularExpressions;

namespace LogUtils
{
    /// <summary>
    /// Writes one line per call on standard error: time, level, logger name and message. Each "{}"
    /// in the format takes the next argument; a "{}" with no argument left stays as it is.
    /// </summary>
    public class SampleLogger
    {
        private readonly string name;

        public SampleLogger(string name)
        {
            this.name = name;
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public void Debug(string format, params object[] args)
        {
            Write("DEBUG", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        private void Write(string level, string format, object[] args)
        {
            int next = 0;
            string message = Regex.Replace(format, @"\{\}", m => next < args.Length ? Convert.ToString(args[next++]) : m.Value);
            try
            {
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}", DateTime.Now, level, name, message);
            }
            catch (Exception)
            {
                // A log line that can't be written (standard error closed at exit, say) is dropped:
                // one of the callers is a finalizer, where an exception would end the process.
            }
        }
    }
}
