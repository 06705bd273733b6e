using System.IO;

namespace ComScript
{
    /// <summary>
    /// Appends text, as given, to the profile's log file. Scripts, multitasks and e-mail threads
    /// log at once, so every write takes the same lock. A log file that can't be opened (a profile
    /// folder that doesn't exist) leaves nothing written, and Profile.parse reports the profile.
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
                try
                {
                    writer = File.AppendText(path);
                    writer.AutoFlush = true;
                }
                catch(IOException) {}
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
