/*
 * Turns split points given in latitude and longitude minutes into virtual gate lines on a flat
 * grid, then reports which gates a moving position crosses between two samples. BasePoint fixes a
 * reference position once and derives a longitude scaling ratio from it. Deriving that ratio also
 * rebuilds the shared VirtualGates.Info array, with one gate per split. LapTiming.VirtualGate
 * rebuilds the gates whenever the split count stops matching that array. It then tests each gate
 * by the sign of the position's offset from the gate line before and after the sample. BasePoint
 * state and VirtualGates.Info are static, so all callers share one set of gates.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.Core;

namespace LapTiming
{
	public static class BasePoint
	{
		/// <summary>
		/// Set only after Ratio, Latitude and Longitude are all stored, so a reader that sees true
		/// can use Ratio; Clear resets it together with them.
		/// </summary>
		static bool calculated = false;
		public static bool Calculated
		{
			get { return calculated; }
			internal set { calculated = value; }
		}

		static LatitudeMinutes latitude;
		public static LatitudeMinutes Latitude
		{
			get { return latitude; }
			internal set { latitude = value; }
		}

		static LongitudeMinutes longitude;
		public static LongitudeMinutes Longitude
		{
			get { return longitude; }
			internal set { longitude = value; }
		}

		static double ratio;
		public static double Ratio
		{
			get { return ratio; }
			internal set { ratio = value; }
		}

		public static void Clear()
		{
			Calculated = false;
			Ratio = 0;
			Latitude = 0;
			Longitude = 0;
		}
		/// <summary>
		/// Computes the ratio at the given position, stores it and records the position as the base
		/// point; calling CalculateRatio also replaces every gate in VirtualGates.Info.
		/// </summary>
		public static void Calculate(double latitudeNow, double longitudeNow, List<SplitPoint> splits)
		{
			Ratio = CalculateRatio(latitudeNow, longitudeNow, splits);
			Latitude = latitudeNow;
			Longitude = longitudeNow;

			Calculated = true;
		}
		
		#region methods

		/// <summary>
		/// Measures the great-circle distance from the given point to a point one degree further in
		/// longitude at the same latitude, then divides it by 111.20042443169142. At latitude 0
		/// that distance is the radius times π/180, about 111.2004, so the ratio is about 1; at 60
		/// degrees it is about 0.5. It also rebuilds VirtualGates.Info with this ratio but does not
		/// store it in Ratio.
		/// </summary>
		public static double CalculateRatio(double latitudeNow, double longitudeNow, List<SplitPoint> splits)
		{
			double earthRadiusInKM = 6371.315;

			// Converts the latitude from minutes to radians: divide by 60, then by 180, then
			// multiply by π.
			latitudeNow /= 60; latitudeNow /= 180;

			double latitudeRadiansNow = Math.PI * latitudeNow;	

			double longitude = -longitudeNow;
			longitude /= 60; longitude /= 180;
			
			double longitudeRadiansNow = Math.PI * longitude;	

			// Same conversion for a longitude one degree beyond the current one; the 1 is added
			// after dividing by 60, so it counts in degrees.
			longitude = -longitudeNow;
			longitude /= 60;
			longitude += 01;
			longitude /= 180;

			double longitudeRadiansAdded1 = Math.PI * longitude;		
			
			// Turns the latitude into an angle from the pole and mirrors both longitudes, the form
			// the Cartesian formulas below expect; both points share that latitude, so their z
			// values are equal.
			latitudeRadiansNow = (Math.PI / 2) - latitudeRadiansNow;
			longitudeRadiansNow = (Math.PI * 2) - longitudeRadiansNow;
			longitudeRadiansAdded1 = (Math.PI * 2) - longitudeRadiansAdded1;
			
			double xPoint1 = earthRadiusInKM * Math.Cos(longitudeRadiansNow) * Math.Sin(latitudeRadiansNow);
			double yPoint1 = earthRadiusInKM * Math.Sin(longitudeRadiansNow) * Math.Sin(latitudeRadiansNow);
			double zPoint1 = earthRadiusInKM * Math.Cos(latitudeRadiansNow);

			double xPoint2 = earthRadiusInKM * Math.Cos(longitudeRadiansAdded1) * Math.Sin(latitudeRadiansNow);
			double yPoint2 = earthRadiusInKM * Math.Sin(longitudeRadiansAdded1) * Math.Sin(latitudeRadiansNow);
			double zPoint2 = zPoint1; 

			// Straight chord between the two points; the next step turns it into the central angle
			// by the law of cosines, then into an arc length on the sphere.
			double DistBetween2Points = Math.Sqrt((xPoint1 - xPoint2) * (xPoint1 - xPoint2) + (yPoint1 - yPoint2) * (yPoint1 - yPoint2) + (zPoint1 - zPoint2) * (zPoint1 - zPoint2));

			longitudeRadiansNow = Math.Acos(((earthRadiusInKM * earthRadiusInKM) + (earthRadiusInKM * earthRadiusInKM) - (DistBetween2Points * DistBetween2Points)) / (2 * earthRadiusInKM * earthRadiusInKM));
			DistBetween2Points = longitudeRadiansNow * earthRadiusInKM;

			VirtualGates.Info = new VirtualGate[splits.Count];
			for (int i = 0; i < splits.Count; i++)
			{
				VirtualGates.Info[i] = new VirtualGate(splits[i].Type, splits[i].Name, splits[i].LongitudeMinutes, splits[i].LatitudeMinutes, splits[i].LongitudeMinutesMinus10, splits[i].LatitudeMinutesMinus10);
				// Each gate is scaled with the ratio just computed, because Calculate stores Ratio
				// only after this method returns.
				CalculateVirtualGateInformation(splits[i], VirtualGates.Info[i], (DistBetween2Points) / 111.20042443169142);
			}
			return (DistBetween2Points) / 111.20042443169142;
		}

		/// <summary>
		/// Uses the stored Ratio, so it gives usable gates only after Calculate has run; after
		/// Clear, Ratio is 0 and every X comes out as 0.
		/// </summary>
		internal static void CalculateVirtualGateInformation(SplitPoint split, VirtualGate gate)
		{
			CalculateVirtualGateInformation(split, gate, Ratio);
		}

		internal static void CalculateVirtualGateInformation(SplitPoint split, VirtualGate gate, double Ratio)
		{
			// Longitudes are scaled by the ratio as well as 1853.3404, so they shrink with
			// latitude and share units with the latitude axis.
			gate.X1 = split.LongitudeMinutesMinus10; gate.X1 *= (1853.3404 * Ratio);
			gate.X2 = split.LongitudeMinutes; gate.X2 *= (1853.3404 * Ratio);
			// Nudges X1 when both points share a longitude, so the slope below never divides by
			// zero.
			if (gate.X1 == gate.X2) gate.X1 += 0.000001;
			gate.Y1 = split.LatitudeMinutesMinus10; gate.Y1 *= 1853.3404;
			gate.Y2 = split.LatitudeMinutes; gate.Y2 *= 1853.3404;
			// M is the slope of the segment from the earlier point to the split point; a zero
			// slope is nudged so that -1/M stays finite.
			gate.M = (gate.Y1 - gate.Y2) / (gate.X1 - gate.X2);
			if (gate.M == 0)
				gate.M = 0.000001;
			// The gate is the line through (X2, Y2) perpendicular to that segment, stored as y =
			// M2·x + C2.
			gate.M2 = (-1 / gate.M);
			gate.C2 = gate.Y2 - (gate.M2 * gate.X2);
			// Clearing the pass state lets the gate fire on its next crossing, whatever the
			// minimum time between passes.
			gate.LastGateTime = 0;
			gate.FirstTimeRound = true;
		}

		/// <summary>
		/// Resets only the gates now in VirtualGates.Info; gates built later already start in this
		/// state.
		/// </summary>
		public static void ResetOldGateTimes()
		{
			foreach (var virtualGate in VirtualGates.Info)
			{
				virtualGate.LastGateTime = 0;
				virtualGate.FirstTimeRound = true;
			}
		}

		#endregion
	}

	public class LapTiming
	{
		#region CalculateVirtualGateInformation

		/// <summary>
		/// Rebuilds the gates with the stored Ratio only when a base point exists; otherwise it
		/// leaves VirtualGates.Info unchanged and returns false.
		/// </summary>
		public static bool CalculateVirtualGateInformation(List<SplitPoint> splits)
		{
			bool calculated = BasePoint.Calculated;

			if (calculated)
			{
				VirtualGates.Info = new VirtualGate[splits.Count];
				for (int i = 0; i < splits.Count; i++)
				{
					VirtualGates.Info[i] = new VirtualGate(splits[i].Type, splits[i].Name, splits[i].LongitudeMinutes, splits[i].LatitudeMinutes, splits[i].LongitudeMinutesMinus10, splits[i].LatitudeMinutesMinus10);
					BasePoint.CalculateVirtualGateInformation(splits[i], VirtualGates.Info[i]);
				}
			}
			return calculated; 
		}

		#endregion

		/// <summary>
		/// Passes the old and new offsets, the target 0 and each old/new value pair to
		/// Maths.FindExactValue, returning one value per input in the same order.
		/// </summary>
		private static double[] InterpolateData(DataNowAndThen[] dataToInterpolate, double offsetOld, double offsetNow)
		{
			List<double> interpolatedData = new List<double>();

			foreach (DataNowAndThen data in dataToInterpolate)
			{
				interpolatedData.Add(Maths.FindExactValue(offsetOld, offsetNow, 0, data.Old, data.Now));
			}
			return interpolatedData.ToArray();
		}

		/// <summary>
		/// These overloads fill the unused limits with zero: with both speeds zero the speed test
		/// passes, and a zero minimum time lets a gate fire on every crossing as long as time does
		/// not run backwards.
		/// </summary>
		public static SplitResult[] VirtualGate(List<SplitPoint> splits, double gateWidthMetres,
			double ratio, TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] dataToInterpolate)
		{
			return VirtualGate(splits, gateWidthMetres, ratio, 0, 0, timeNow, 0, latitude, longitude, dataToInterpolate);
		}


		public static SplitResult[] VirtualGate(List<SplitPoint> splits, double gateWidthMetres,
			double ratio, TimeSeconds timeNow, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, SpeedKilometresPerHour minimumSpeed, params DataNowAndThen[] dataToInterpolate)
		{
			return VirtualGate(splits, gateWidthMetres, ratio, minimumSpeed, 0, timeNow, speedNow, latitude, longitude, dataToInterpolate);
		}

		public static SplitResult[] VirtualGate(List<SplitPoint> splits, double gateWidthMetres,
			double ratio, TimeSeconds minimumTimeSinceLastPassedSplit, TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] dataToInterpolate)
		{
			return VirtualGate(splits, gateWidthMetres, ratio, 0, minimumTimeSinceLastPassedSplit, timeNow, 0, latitude, longitude, dataToInterpolate);
		}

		public static SplitResult[] VirtualGate(List<SplitPoint> splits, double gateWidthMetres,
		   double ratio, SpeedKilometresPerHour minimumSpeed, TimeSeconds minimumTimeSinceLastPassedSplit, TimeSeconds timeNow,
		   SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] dataToInterpolate)
		{
			List<SplitResult> splitResults = new List<SplitResult>();

			if (speedNow >= minimumSpeed)
			{

				// A count mismatch triggers a rebuild that reuses the base ratio if one exists, or
				// else makes the current position the base point; a list with the same count but
				// different points is not rebuilt.
				if (splits.Count != VirtualGates.Info.Length)
				{
					if (BasePoint.Calculated)
						CalculateVirtualGateInformation(splits);
					else
						BasePoint.Calculate(latitude.Now, longitude.Now, splits);
				}

				// Positions are scaled with the caller's ratio, not BasePoint.Ratio, so the two
				// must agree for positions and gates to share one grid.
				double longitudeOld = longitude.Old; longitudeOld *= (1853.3404 * ratio);
				double latitudeOld = latitude.Old; latitudeOld *= 1853.3404;
				double longitudeNow = longitude.Now; longitudeNow *= (1853.3404 * ratio);
				double latitudeNow = latitude.Now; latitudeNow *= 1853.3404;

				// Any coordinate that is zero after scaling skips every gate; with a ratio of 0
				// both longitudes are zero, so nothing fires.
				if (longitudeOld != 0 && latitudeOld != 0 && longitudeNow != 0 && latitudeNow != 0)
				{
					for (int i = 0; i < splits.Count; i++)
					{
						// A gate is tested only once minimumTimeSinceLastPassedSplit has passed
						// since its last crossing, or before its first one.
						if (timeNow - VirtualGates.Info[i].LastGateTime >= minimumTimeSinceLastPassedSplit ||
							VirtualGates.Info[i].FirstTimeRound)
						{
							// The x of the gate line at the position's y, minus the position's x;
							// the sign tells which side of the line the position is on.
							double lineLongitudePosition = (latitudeOld - VirtualGates.Info[i].C2) / VirtualGates.Info[i].M2;

							double offsetOld = lineLongitudePosition - longitudeOld;

							lineLongitudePosition = (latitudeNow - VirtualGates.Info[i].C2) / VirtualGates.Info[i].M2;

							double offsetNow = lineLongitudePosition - longitudeNow;

							// Distance from the new position to the split point (X2, Y2); a
							// crossing counts only within gateWidthMetres of it, so far parts of
							// the endless gate line are ignored.
							double distanceFromGateCentre = Math.Sqrt((VirtualGates.Info[i].X2 - longitudeNow) * (VirtualGates.Info[i].X2 - longitudeNow) + (VirtualGates.Info[i].Y2 - latitudeNow) * (VirtualGates.Info[i].Y2 - latitudeNow));

							// A change of sign counts as a crossing: offsets 3 then -1 pass, and
							// ending exactly on the line (0) passes, but starting on it does not,
							// so one touch is not counted twice.
							if (((offsetOld > 0 && offsetNow <= 0) || (offsetOld < 0 && offsetNow >= 0)) && distanceFromGateCentre <= gateWidthMetres)
							{
								// Recording the time starts the minimum-time lockout for this gate
								// only.
								VirtualGates.Info[i].LastGateTime = timeNow;
								VirtualGates.Info[i].FirstTimeRound = false;
								double[] interpolatedData = null;

								// With params, a call with no extra values gives an empty array
								// rather than null, so the result gets an empty array from
								// InterpolateData; null comes only from an explicit null argument.
								if (dataToInterpolate != null)
									if (interpolatedData == null)
										interpolatedData = InterpolateData(dataToInterpolate, offsetOld, offsetNow);

								if (interpolatedData == null)
									splitResults.Add(new SplitResult(splits[i], new double[0]));
								else
									splitResults.Add(new SplitResult(splits[i], interpolatedData));
							}
						}
					}
				}
			}
			// One sample may report several gates, in split order; an empty array means no gate
			// was crossed or the speed was below the minimum.
			return splitResults.ToArray();
		}
	}
}
