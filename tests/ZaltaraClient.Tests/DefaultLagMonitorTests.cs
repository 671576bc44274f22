/*
 * Checks that DefaultLagMonitor's average, minimum and maximum cover only a sliding window of the
 * latest values.
 */
using Xunit;
using Zaltara.Client.Util.Monitor;

namespace ZaltaraClient.Tests
{
    public class DefaultLagMonitorTests
    {
        [Fact]
        public void AverageMinAndMaxCoverOnlyTheLastQueueSizeValues()
        {
            var monitor = new DefaultLagMonitor(null, 4, 3);

            monitor.AddValue(10);
            monitor.AddValue(20);
            // AddValue returns the average: (10 + 20 + 30) / 3 = 20.
            Assert.Equal(20, monitor.AddValue(30));
            Assert.Equal(10, monitor.MinValue);
            Assert.Equal(30, monitor.MaxValue);

            // The fourth value pushes out the first one.
            Assert.Equal(30, monitor.AddValue(40));
            // The window is now 20, 30, 40, so the average is 30 and the minimum rises from 10 to
            // 20.
            Assert.Equal(20, monitor.MinValue);
            Assert.Equal(40, monitor.MaxValue);
        }
    }
}
