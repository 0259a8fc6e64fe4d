/*
 * Wraps a reference so that construction, whether explicit or through the implicit conversion from
 * T, rejects null with ArgumentNullException, while the reverse implicit conversion hands the
 * reference back. Equality and hashing go through the default comparer of T, so a wrapper equals
 * its own bare value as well as another wrapper around an equal value.
 */
using System;
using Tramp = System.Object;


namespace GamedevUtility
{
	[Serializable]
	public struct NonNull<T> : IEquatable<T>, IEquatable<NonNull<T>> where T : class
	{
		private readonly T value;

		public T Value
		{
			get { return value; }
		}

		public NonNull(T value)
		{
			if (value == null)
				throw new ArgumentNullException("value", "Null argument was passed to NonNull parameter.");

			this.value = value;
		}

		public static implicit operator T(NonNull<T> value)
		{
			return value.Value;
		}
		public static implicit operator NonNull<T>(T value)
		{
			return new NonNull<T>(value);
		}

		#region Object Methods
		public bool Equals(T other)
		{
			return System.Collections.Generic.EqualityComparer<T>.Default.Equals(Value, other);
		}

		public override bool Equals(Tramp obj)
		{
			// A bare T is compared directly, while a boxed NonNull<T> is matched through the
			// nullable `as` test and then unboxed, so both forms can equal the same wrapper.
			return (obj as T != null) && Equals((T)obj) ||
			       (obj as NonNull<T>? != null) && Equals((NonNull<T>)obj);
		}

		public bool Equals(NonNull<T> other)
		{
			return Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(Value) ^ typeof(NonNull<T>).GetHashCode();
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public static bool operator ==(NonNull<T> left, NonNull<T> right)
		{
			return left.Equals(right);
		}
		public static bool operator !=(NonNull<T> left, NonNull<T> right)
		{
			return !left.Equals(right);
		}
		#endregion
	}
}
