using System;

namespace GamedevUtility
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// Hands the value on, or throws when it is null.
		/// </summary>
		public static T AssertNonNull<T>(this T value)
		{
			if (value == null)
				throw new NullReferenceException("A " + typeof(T).Name + " was expected, but it was null.");
			return value;
		}

		public static void DoIfNonNull<T>(this T value, Action<T> action)
		{
			if (value != null)
				action(value);
		}
	}
}
