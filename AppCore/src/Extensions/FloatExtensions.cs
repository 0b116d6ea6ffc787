using System;

namespace AppCore.Extensions
{
	public static class FloatExtensions
	{
		private const float Epsilon = 0.00001f;

		/// <summary>
		/// Convenience method to account for the 
		/// float variability in math... this 
		/// allows an "ok" equality check on
		/// floating point values.
		/// </summary>
		public static bool EpsilonEquals(this float lhs, float rhs)
		{
			// Values count as equal when they differ by less than 0.00001, so 0.1f + 0.2f matches
			// 0.3f.
			return Math.Abs(lhs - rhs) < Epsilon;
		}
	}
}
