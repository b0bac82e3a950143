/*
 * Holds one time and current pair; both fields stay publicly writable.
 */
namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers
{
	public class ReferenceCurvePoint
	{
		public double Time;
		public double Current;

		public ReferenceCurvePoint (double time, double current)
		{
			Time = time;
			Current = current;
		}
	}

}
