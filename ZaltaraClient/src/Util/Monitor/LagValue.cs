namespace Zaltara.Client.Util.Monitor
{
    /// <summary>
    /// Represents a lag monitoring metric with associated statistical values.
    /// </summary>
    /// <remarks>
    /// The LagValue type encapsulates statistical data for network lag measurements, providing access to average, minimum, and maximum lag values.
    /// This type is used to monitor and analyze network performance metrics in a structured format.
    /// </remarks>
    public class LagValue
	{
		/// <summary>
		/// Set once in the constructor and never changed afterwards.
		/// </summary>
		readonly double avg;
		readonly double min;
		readonly double max;

		internal LagValue(double avg, double min, double max)
		{
			this.avg = avg;
			this.min = min;
			this.max = max;
		}

		public double Average
		{
			get
			{
				return avg;
			}
		}

		public double Minimum
		{
			get
			{
				return min;
			}
		}

		public double Maximum
		{
			get
			{
				return max;
			}
		}

		public override string ToString()
		{
			// F2 prints two decimals in the current culture, so 12.5 shows as "12.50" and the
			// separator may be a comma.
			return "[LagValue: " + $"avg {Average:F2} ms; min {Minimum:F2} ms; max {Maximum:F2} ms" + "]";
		}
	}
}
