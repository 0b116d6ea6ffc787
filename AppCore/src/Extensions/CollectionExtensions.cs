using System.Collections.Generic;
using System.Linq;

namespace AppCore.Extensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// Extension method for dictionaries to
		/// determine if the left hand dictionary
		/// is equal to the RHS dictionary.  This is
		/// being used to determine if the custom
		/// fields on the basket payment/validate
		/// are equal since hashmaps do not implement
		/// equal by default.
		/// </summary>
		public static bool IsEqualTo<TKey, TValue>(
			this IDictionary<TKey, TValue> left,
			IDictionary<TKey, TValue> right)
		{
			// True when exactly one side is null, so a null and a non-null dictionary are unequal.
			if (left == null != (right == null))
				return false;

			// Two null dictionaries are also reported as unequal, not equal.
			if (left == null || right == null)
				return false;

			if (left.Count != right.Count)
				return false;

			// With equal counts, having no key of left missing from right means the key sets
			// match, so right[key] below cannot throw.
			if (left.Keys.Except(right.Keys).Any())
				return false;

			// Values are compared with object.Equals, so reference types without their own Equals
			// compare by reference.
			if (left.Keys.Any(key => !Equals(left[key], right[key])))
				return false;

			return true;
		}

		/// <summary>
		/// Helper method to make conditional value checking easier.
		/// ex:
		/// Instead of doing this:
		/// <code>
		/// if (expression1 == condition1 ||
		///     expression1 == condition2 ||
		///     expression1 == condition3 )
		/// </code>
		/// You can do this:
		/// <code>
		/// if (expression1.In(condition1, condition2, condition3))
		/// </code>
		/// </summary>
		public static bool In<T>(this T current, params T[] items)
		{
			// A null params array gives false instead of throwing.
			return items != null && items.Contains(current);
		}

		/// <summary>
		/// Helper method to make conditional value checking easier.
		/// ex:
		/// Instead of doing this:
		/// <code>
		/// if (expression1 != condition1 &amp;&amp;
		///     expression1 != condition2 &amp;&amp;
		///     expression1 != condition3 )
		/// </code> 
		/// You can do this:
		/// <code>
		/// if (expression1.NotIn(condition1, condition2, condition3))
		/// </code>
		/// </summary>
		public static bool NotIn<T>(this T current, params T[] items)
		{
			return !In(current, items);
		}

		/// <summary>
		/// Helper method to make null and empty checking easier.  You
		/// don't need to perform both checks with the count check
		/// on the IList.  This takes care of both. (*note* the
		/// <code>Any</code> may need to travel the complete
		/// list to determine if it contains any values).
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
		{
			return items == null || !items.Any();
		}

		/// <summary>
		/// Used to determine if a current item exists in a list... will
		/// not break with a null reference if the list is missing.
		/// </summary>
		public static int SafeIndexOf<T>(this IList<T> items, T item)
		{
			// An empty or null list returns -1 without calling IndexOf.
			return items.IsNullOrEmpty() ? Constants.InvalidIndex : items.IndexOf(item);
		}
	}
}
