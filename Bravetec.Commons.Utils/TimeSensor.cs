using System;
namespace Bravetec.Commons.Utils
{
	/// <summary>
	/// Measure of timing of an algorithm.
	/// </summary>
	public class TimeSensor
	{
		DateTime[] measure;
		int[] tag;
		int counter =-1;
		int max;
		
		public TimeSensor (int maxMeasures)
		{
			measure = new DateTime [ maxMeasures ];
			tag = new int [ maxMeasures ];
			max = maxMeasures;
		}
		
		/// <summary>
		/// Creates a measure point in the algorithm.
		/// </summary>
		/// <param name="tagValue">
		/// A <see cref="System.Int32"/> with a tag value associated with this measure. The number increments automatically.
		/// </param>
		public void Measure (int tagValue)
		{
			// Once max measures are stored, further calls are silently ignored, so the last slot
			// holds the final stored point.
			if (counter >= max-1) return;
			counter ++;
			measure [ counter ] = DateTime.Now;
			tag [ counter ]	= tagValue;
		}
		
		/// <summary>
		/// Returns a report of the time of execution for the algorithm.
		/// </summary>
		public string Report (double minTime)
		{
			// Needs at least one Measure call; with none, counter is -1 and indexing throws
			// IndexOutOfRangeException.
			string total = "Total: "+(measure [counter ] - measure [0]).TotalMilliseconds+"\r\n";
			string details ="";
			for (int i=0; i<counter ; i++) {
				TimeSpan ts = measure [ i+1 ]-measure [ i ];
				// Intervals shorter than minTime print as a single dot, e.g. tags 1,2,3 with gaps
				// 5 and 0.1 ms at minTime 1 give "1>2=5.".
				if (ts.TotalMilliseconds >= minTime)
					details = details + (details.Length ==0 ? "" : " + ") + tag [ i ]+">"+tag [ i+1 ] +"=" 
						+ (measure [ i+1 ] - measure [ i ]).TotalMilliseconds ;
				else details += ".";
			}
			return total + details;
		}
		
		public double TotalTimeMilliseconds ()
		{
			return (measure [counter ] - measure [0]).TotalMilliseconds;
		}
		
	}
}
