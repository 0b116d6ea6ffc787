namespace AppCore.Extensions
{
	public static class DecimalExtensions
	{
		/// <summary>
		/// Convenience method to ensure that the
		/// price fields are formatted properly. 
		/// </summary>
		public static string ToMoney(this decimal value)
		{
			// Always two decimal places, using the current culture's decimal separator; 3.5
			// becomes "3.50".
			return value.ToString("F2");
		}

		public static decimal TwentyFivePercent(this decimal value)
		{
			return value * .25m;
		}

		public static decimal FifteenPercent(this decimal value)
		{
			return value * .15m;
		}

		public static decimal TwentyPercent(this decimal value)
		{
			return value * .20m;
		}

	}
}
