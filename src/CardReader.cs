/*
 * Gathers input characters into a shared buffer and, once nothing more arrives for TIMEOUT
 * milliseconds, hands the whole batch to Loaded as one string. Read appends only while Enabled and
 * restarts a one-shot timer on each character, and the timer callback drains the buffer under the
 * same lock. Subclasses can feed the buffer from other sources through data and Restart.
 * MessageEventArgs carries a pair of values for events.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Pelrinex
{
    public class MessageEventArgs<TFirst, TSecond> : EventArgs
    {
        private TFirst _first;
        private TSecond _second;

        public TFirst First
        {
            get { return (_first); }
            set { _first = value; }
        }

        public TSecond Second
        {
            get { return (_second); }
            set { _second = value; }
        }

        public MessageEventArgs()
        {
        }

        public MessageEventArgs(TFirst first)
        {
            _first = first;
        }

        public MessageEventArgs(TFirst first, TSecond second)
        {
            _first = first;
            _second = second;
        }
    }

    public class CardReader : IDisposable
    {
        public delegate void LoadedEventHandler(string data);

        public event LoadedEventHandler Loaded;

        protected void FireLoaded(string data)
        {
            Loaded(data);
        }

        protected const int TIMEOUT = 500;

        protected Timer timer;

        protected bool enabled;

        protected StringBuilder data = new StringBuilder();

        public CardReader()
        {
            // Created idle: with both due time and period infinite, the callback runs only after
            // Restart.
            timer = new Timer(TimerExpired, this, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The buffer is copied and cleared under its lock before
        /// Loaded fires, so input that arrives during the handler starts the next batch.
        /// </summary>
        protected static void TimerExpired(object instance)
        {
            var ref_this = (CardReader) instance;
            if (ref_this.data.Length > 0)
            {
                string val;
                lock (ref_this.data)
                {
                    val = ref_this.data.ToString();
                    ref_this.data.Remove(0, ref_this.data.Length);
                }
                ref_this.FireLoaded(val);
            }
        }

        protected void Restart()
        {
            // Sets a one-shot deadline 500 ms out. Each call moves it, so characters arriving 100
            // ms apart keep postponing delivery until a 500 ms gap.
            timer.Change(TIMEOUT, Timeout.Infinite);
        }

        public virtual void Read(char key_code)
        {
            if (Enabled)
            {
                // Locks the same buffer object that the timer callback drains.
                lock (data)
                    data.Append(key_code);
                Restart();
            }
        }


        public bool Enabled
        {
            get { return (enabled); }
            set { enabled = value; }
        }

        public virtual void Dispose()
        {
            timer.Dispose();
        }
    }
}
