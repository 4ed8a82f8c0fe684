/*
 * Exercises LapTiming.VirtualGate, which detects when a GPS track crosses a split line between the
 * previous and current sample. It returns a result whose time, distance and speed are interpolated
 * at the crossing. The constructor computes BasePoint for the one start line before any call reads
 * BasePoint.Ratio. Pass builds a northward move across that line. The assembly-wide setting runs
 * test classes one at a time because they change static state: BasePoint, FormatOptions.Instance
 * and the shared performance-test sample rate.
 */
using System.Collections.Generic;
using LapTiming;
using Melmevo.DataSource;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrakeTest.Tests
{
	public class LapTimingTests
	{
		/// <summary>
		/// Converts metres into coordinate minutes of latitude.
		/// </summary>
		const double MetresPerMinute = 1853.3404;
		/// <summary>
		/// Coordinates are in minutes of arc: TheRatioAtSixtyDegreesIsHalf passes 60 × 60 for 60°.
		/// </summary>
		const double LineLatitude = 3100.0, LineLongitude = 60.0;
		readonly List<SplitPoint> splits = new List<SplitPoint>
		{
			new SplitPoint(SplitType.Start, "Start", LineLongitude, LineLatitude, LineLongitude, LineLatitude - 0.01),
		};

		public LapTimingTests()
		{
			// Each test gets a new instance, so the ratio is recomputed before every test.
			BasePoint.Calculate(LineLatitude, LineLongitude, splits);
		}

		/// <summary>
		/// Moves north from metresBefore short of the line to metresAfter past it, eastMetres off
		/// the gate's point, carrying time, distance and speed to interpolate.
		/// </summary>
		SplitResult[] Pass(double metresBefore, double metresAfter, double timeNow, double minimumTime = 0, double eastMetres = 0)
		{
			// A minute of longitude is shorter than a minute of latitude by the ratio, so metres
			// east are divided by both.
			double longitude = LineLongitude + eastMetres / (MetresPerMinute * BasePoint.Ratio);
			// 10 is the gate width in metres. The now/then pairs are latitude, longitude, time,
			// distance (100 ± the offsets) and speed (70 now, 80 then).
			return LapTiming.LapTiming.VirtualGate(splits, 10, BasePoint.Ratio, minimumTime, timeNow,
				new DataNowAndThen(LineLatitude + metresAfter / MetresPerMinute, LineLatitude - metresBefore / MetresPerMinute),
				new DataNowAndThen(longitude, longitude),
				new DataNowAndThen(timeNow, timeNow - 0.1), new DataNowAndThen(100 + metresAfter, 100 - metresBefore), new DataNowAndThen(70, 80));
		}

		[Fact]
		public void ALineCrossedBetweenTwoSamplesGivesOneResultInterpolatedAtTheCrossing()
		{
			// 1.5 m short, then 0.5 m past, so the line lies 3/4 of the way along. Time is 10.0 +
			// 0.75 × 0.1 = 10.075, distance 98.5 + 0.75 × 2 = 100, and speed 80 − 0.75 × 10 =
			// 72.5.
			SplitResult[] results = Pass(1.5, 0.5, 10.1);

			SplitResult result = Assert.Single(results);
			Assert.Same(splits[0], result.Split);
			Assert.Equal(10.075, result.InterpolatedValues[0], 3);
			Assert.Equal(100, result.InterpolatedValues[1], 2);
			Assert.Equal(72.5, result.InterpolatedValues[2], 2);
		}

		[Fact]
		public void NoCrossingWithoutASignChangeOrFartherThanTheGateWidth()
		{
			// Both samples are south of the line (3 m and 1 m short), so there is no sign change.
			Assert.Empty(Pass(3, -1, 10.1));
			// 12 m east is outside the 10 m gate; 8 m is inside it.
			Assert.Empty(Pass(1.5, 0.5, 10.1, eastMetres: 12));
			Assert.Single(Pass(1.5, 0.5, 10.1, eastMetres: 8));
		}

		[Fact]
		public void AGateThatFiredIsHeldOffForTheMinimumTime()
		{
			// The hold-off lives with the splits between calls. 14.9 is under 5 s after the first
			// pass, and 15.2 is over.
			Assert.Single(Pass(1.5, 0.5, 10.1, 5));
			Assert.Empty(Pass(1.5, 0.5, 14.9, 5));
			Assert.Single(Pass(1.5, 0.5, 15.2, 5));
		}

		[Fact]
		public void AZeroCoordinateCountsAsNoFix()
		{
			// Zero as the previous latitude counts as no fix, even though the track crosses the
			// line.
			SplitResult[] results = LapTiming.LapTiming.VirtualGate(splits, 10, BasePoint.Ratio, 10.1,
				new DataNowAndThen(LineLatitude + 0.5 / MetresPerMinute, 0), new DataNowAndThen(LineLongitude, LineLongitude));

			Assert.Empty(results);
		}

		[Fact]
		public void BelowTheMinimumSpeedNothingIsTested()
		{
			DataNowAndThen latitude = new DataNowAndThen(LineLatitude + 0.5 / MetresPerMinute, LineLatitude - 1.5 / MetresPerMinute);
			DataNowAndThen longitude = new DataNowAndThen(LineLongitude, LineLongitude);

			// A speed of 9.9 below the minimum of 10 gives nothing. Exactly 10 is accepted, so the
			// minimum is inclusive.
			Assert.Empty(LapTiming.LapTiming.VirtualGate(splits, 10, BasePoint.Ratio, 10.1, 9.9, latitude, longitude, 10));
			Assert.Single(LapTiming.LapTiming.VirtualGate(splits, 10, BasePoint.Ratio, 10.1, 10, latitude, longitude, 10));
		}

		[Fact]
		public void TheRatioAtSixtyDegreesIsHalf()
		{
			// cos 60° = 0.5.
			Assert.Equal(0.5, BasePoint.CalculateRatio(60 * 60, LineLongitude, splits), 3);
		}
	}
}
