using System;
using System.Collections.Generic;
using LapTiming;
using Melmevo.DataSource;

// A start line across a road running north, and a car passing it at 72 km/h sampled at 10 Hz.
// Each pair of samples goes through the gate; the crossing's time, distance and speed are
// interpolated between the two samples either side of the line.
double lineLatitude = 3100.0, lineLongitude = 60.0;
List<SplitPoint> splits = new List<SplitPoint>
{
	new SplitPoint(SplitType.Start, "Start", lineLongitude, lineLatitude, lineLongitude, lineLatitude - 0.01),
};
BasePoint.Calculate(lineLatitude, lineLongitude, splits);

double metresPerMinute = 1853.3404;
double sampleRate = 10, speed = 72, distance = 0;
double previousLatitude = 0, previousTime = 0, previousDistance = 0, previousSpeed = 0;
for (int sample = 0; sample < 8; sample++)
{
	double time = sample / sampleRate;
	if (sample > 0)
	{
		// The car brakes gently: 0.5 km/h less each sample, distance from the mean speed.
		speed -= 0.5;
		distance += (speed + previousSpeed) / 2 / 3.6 / sampleRate;
	}
	// The car starts 7 m short of the line.
	double latitude = lineLatitude + (distance - 7) / metresPerMinute;
	if (sample > 0)
	{
		SplitResult[] crossed = LapTiming.LapTiming.VirtualGate(splits, 10, BasePoint.Ratio, time,
			new DataNowAndThen(latitude, previousLatitude), new DataNowAndThen(lineLongitude, lineLongitude),
			new DataNowAndThen(time, previousTime), new DataNowAndThen(distance, previousDistance), new DataNowAndThen(speed, previousSpeed));
		Console.WriteLine("{0:0.0} s  {1,6:0.00} m from the line: {2}", time, (latitude - lineLatitude) * metresPerMinute,
			crossed.Length == 0 ? "no crossing" : "crossed " + crossed[0].Split.Name);
		foreach (SplitResult result in crossed)
			Console.WriteLine("  at {0:0.000} s, {1:0.00} m, {2:0.00} km/h", result.InterpolatedValues[0], result.InterpolatedValues[1], result.InterpolatedValues[2]);
	}
	previousLatitude = latitude; previousTime = time; previousDistance = distance; previousSpeed = speed;
}
