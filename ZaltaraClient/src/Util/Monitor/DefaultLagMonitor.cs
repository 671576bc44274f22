/*
 * Measures round-trip lag to the server. The timer calls Execute, which stamps the send time and
 * sends a PingPongRequest through sollavo. When the pong arrives, OnPingPong turns the time
 * elapsed since that stamp into milliseconds and hands it to AddValue, which updates a sliding
 * window and recomputes the average, minimum and maximum. Start, Stop, IsRunning, AddValue and the
 * Min/Max getters share one lock, while lastReqTime is read and written through Interlocked, so
 * Execute and OnPingPong never take the lock for it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Util.Monitor
{
    /// <summary>
    /// Sends a ping every interval seconds, from the first Start on, and keeps the round-trip times
    /// of the last queueSize pongs. A pong measures the time since the latest ping.
    /// </summary>
    class DefaultLagMonitor : ILagMonitor
    {
        private readonly ElneRen sollavo;
        private readonly int interval;
        private readonly int queueSize;
        private readonly Queue<double> values = new Queue<double>();
        private readonly object locker = new object();

        private Timer pollTimer;
        /// <summary>
        /// Holds a Stopwatch timestamp in Stopwatch ticks, not DateTime ticks, so it is only
        /// meaningful when passed back to Stopwatch.GetElapsedTime.
        /// </summary>
        private long lastReqTime;
        /// <summary>
        /// Both stay 0 until the first AddValue, and each later call recomputes them over the
        /// current window.
        /// </summary>
        private double minValue;
        private double maxValue;

        public DefaultLagMonitor(ElneRen sollavo, int interval, int queueSize)
        {
            this.sollavo = sollavo;
            this.interval = interval;
            this.queueSize = queueSize;
        }

        public void Start()
        {
            lock (locker)
            {
                // A second Start while running is ignored, so the period is not restarted and no
                // second timer runs.
                if (pollTimer != null)
                    return;

                // A due time of 0 sends the first ping at once, and the period is in milliseconds,
                // so interval 4 gives a ping every 4000 ms on a thread-pool thread.
                pollTimer = new Timer(state => Execute(), null, 0, interval * 1000);
            }
        }

        public void Stop()
        {
            lock (locker)
            {
                // Nulling the timer after disposing it lets a later Start create a new one, and
                // the ?. makes Stop before any Start do nothing.
                pollTimer?.Dispose();
                pollTimer = null;
            }
        }

        public void Destroy()
        {
            Stop();
        }

        public void Execute()
        {
            // The exchange writes the 64-bit stamp atomically, so a pong handled on another thread
            // never reads half of it. The stamp is taken before Send, so the measured time
            // includes sending.
            Interlocked.Exchange(ref lastReqTime, Stopwatch.GetTimestamp());
            sollavo.Send(new PingPongRequest());
        }

        public bool IsRunning
        {
            get
            {
                lock (locker)
                {
                    return pollTimer != null;
                }
            }
        }

        public double OnPingPong()
        {
            return AddValue(Stopwatch.GetElapsedTime(Interlocked.Read(ref lastReqTime)).TotalMilliseconds);
        }

        /// <summary>
        /// Records one round trip in milliseconds and returns the average of the kept values. The
        /// minimum and maximum are taken over the same values.
        /// </summary>
        internal double AddValue(double lagValue)
        {
            lock (locker)
            {
                // The oldest value is dropped before the new one is added. With queueSize 3
                // holding 10, 20 and 30, adding 40 leaves 20, 30 and 40, giving an average of 30,
                // a min of 20 and a max of 40.
                if (values.Count >= queueSize)
                    values.Dequeue();

                values.Enqueue(lagValue);

                double sum = 0;
                // Starting from the opposite extremes makes the first value in the loop replace
                // both.
                minValue = double.MaxValue;
                maxValue = double.MinValue;
                foreach (double value in values)
                {
                    sum += value;
                    minValue = Math.Min(minValue, value);
                    maxValue = Math.Max(maxValue, value);
                }
                // Count is at least 1 here, because a value was just enqueued, so the division is
                // never by zero.
                return sum / values.Count;
            }
        }

        public double MinValue
        {
            get
            {
                lock (locker)
                {
                    return minValue;
                }
            }
        }

        public double MaxValue
        {
            get
            {
                lock (locker)
                {
                    return maxValue;
                }
            }
        }
    }
}
