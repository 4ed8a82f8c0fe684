/*
 * Smooths successive raw readings through a running total that keeps part of each result, so
 * outputs approach a steady input gradually; a smoothBy of zero passes readings through unchanged.
 */
using System;

namespace BrakeTest
{
	public class SmoothedData
	{
		public UInt32 smoothBy { get; set; }
		private double smoothedValue;
		public double SmoothedValue
		{
			get { return smoothedValue; }
			set
			{
				// Reset the total if the value is changed
				if (smoothedValue != value)
				{
					smoothedValue = value;
					total = 0;
				}
			}
		}

		private double total { get; set; }

		public double GetSmoothedValue(double rawValue)
		{
			// Apply smoothing
			if (smoothBy != 0)
			{
				total += rawValue;
				// With smoothBy 4 and constant input 8, the first output is 2 and the total left
				// is 6; the outputs then climb towards 8, where the total holds at 24.
				rawValue = total / smoothBy;
				total -= rawValue;
			}

			return rawValue;
		}

		internal void Reset()
		{
			total = 0;
		}
	}
}
