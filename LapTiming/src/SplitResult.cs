/*
 * Pairs a crossed split with the values produced for that crossing; both fields are fixed once the
 * object is built.
 */
using Melmevo.DataSource;

namespace LapTiming
{
    public class SplitResult
    {
        public readonly SplitPoint Split;
        public readonly double[] InterpolatedValues;

        public SplitResult(SplitPoint split, params double[] interpolatedValues)
        {
            Split = split;
            InterpolatedValues = interpolatedValues;
        }
    }
}
