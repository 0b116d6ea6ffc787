using System.Collections.Generic;
using System.Linq;
using AppCore.Data.Entities;
using MibeRex.Entities;

namespace AppCore.Extensions
{
	public static class BrandExtensions
	{
		/// <summary>
		/// Convenience method to get the delivery modes
		/// into a list since they are
		/// formatted as an <see cref="IEnumerable{T}" />
		/// of <see cref="DeliveryModeInfo"/>s.
		/// </summary>
		public static IList<DeliveryMode> GetDeliveryModes(this Brand brand)
		{
			// Single delivery modes are kept as they are, while the multi-delivery ones are
			// collapsed into one entry appended at the end.
			var modeList = brand.DeliveryModes
				.Select(info => info.Type)
				.Where(mode => !mode.InMultiDelivery()).ToList();
				
			var multiModes = brand.DeliveryModes
				.Select(info => info.Type)
				.Where(mode => mode.InMultiDelivery());

			// If only one multi-delivery mode is present (first equals last), it is added itself;
			// two or more distinct ones become MultiDelivery. This compares only the first and
			// last, so duplicates of one mode still count as one.
			if (!multiModes.IsNullOrEmpty())
				modeList.Add(multiModes.First() == multiModes.Last() 
					? multiModes.First() 
					: DeliveryMode.MultiDelivery);

			return modeList;
		}

		/// <summary>
		/// Convenience method to get the time modes
		/// into a list since they are
		/// formatted as an <see cref="IEnumerable{T}" />
		/// of <see cref="TimeModeInfo"/>s.
		/// </summary>
		public static IList<TimeMode> GetTimeModes(this Brand brand)
		{
			return brand.TimeModes.Select(info => info.Type).ToList();
		}
	}
}
