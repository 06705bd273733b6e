using System.IO;

namespace ComScript
{
    /// <summary>
    /// Appends text, as given, to the profile's log file. Scripts, multitasks and e-mail threads
    /// log at once, so every write takes the same lock.
    /// </summary>
    public class Logger
    {
        private string path;
        private StreamWriter writer;
        private object locker = new object();

        public Logger(string path)
        {
            this.path = path;
        }

        public void start()
        {
            lock(locker)
            {
                writer = File.AppendText(path);
                writer.AutoFlush = true;
            }
        }

        public void log(string text)
        {
            lock(locker)
            {
                if(writer != null)
                    writer.Write(text);
            }
        }

        public void stop()
        {
            lock(locker)
            {
                if(writer != null)
                    writer.Close();
                writer = null;
            }
        }
    }
}
