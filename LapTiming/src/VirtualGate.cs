/*
 * Holds each gate's geometry and pass state, which BasePoint fills in and LapTiming.VirtualGate
 * reads: the scaled end points, the segment slope, the perpendicular gate line as slope and
 * intercept, and the time of the last pass. VirtualGates keeps one shared array of these, which is
 * replaced whole whenever the gates are rebuilt.
 */
using System;
using Melmevo.DataSource;

namespace LapTiming
{
	internal class VirtualGate : SplitPoint
	{
		public VirtualGate(SplitType Type, string Name, LongitudeMinutes longNow, LatitudeMinutes latNow, LongitudeMinutes longOld, LatitudeMinutes latOld) : base(Type, Name, longNow, latNow, longOld, latOld) { }

		private double m;
		public double M
		{
			get { return m; }
			set { m = value; }
		}
		private double m2;
		public double M2
		{
			get { return m2; }
			set { m2 = value; }
		}
		private double c2;
		public double C2
		{
			get { return c2; }
			set { c2 = value; }
		}
		private double lastGateTime;
		public double LastGateTime
		{
			get { return lastGateTime; }
			set { lastGateTime = value; }
		}
		private double x1;
		public double X1
		{
			get { return x1; }
			set { x1 = value; }
		}
		private double y1;
		public double Y1
		{
			get { return y1; }
			set { y1 = value; }
		}
		private double x2;
		public double X2
		{
			get { return x2; }
			set { x2 = value; }
		}
		private double y2;
		public double Y2
		{
			get { return y2; }
			set { y2 = value; }
		}
		private bool firstTimeRound;
		public bool FirstTimeRound
		{
			get { return firstTimeRound; }
			set { firstTimeRound = value; }
		}
	}

	internal static class VirtualGates
	{
		/// <summary>
		/// Starts empty, so any non-empty split list mismatches the count on first use and causes
		/// the gates to be built.
		/// </summary>
		static VirtualGate[] info = new VirtualGate[0];

		internal static VirtualGate[] Info
		{
			get { return info; }
			set { info = value; }
		}
	}
}
