/*
 * Models a value that may be absent: Option<T> is a struct whose presence flag is set whenever the
 * stored value is not null, and whose methods, conversions and operators let callers test,
 * transform, combine and unwrap it without null checks. The static Option class adds extension
 * methods that build options from casts, lists, dictionaries, queues and nullables, and that
 * flatten nested options. Implicit conversion from T runs through the same constructor, so
 * converting null yields None.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Tramp = System.Object;

namespace GamedevUtility
{
	[Serializable]
	public struct Option<T> :
		IEquatable<T>, IEquatable<Option<T>>, IEquatable<Option<T>?>
	{
		private readonly T value;
		private readonly bool hasValue;

		public T Value
		{
			get
			{
				if (!HasValue)
					throw new InvalidOperationException("No value is available.");
				return value;
			}
		}

		public bool HasValue
		{
			get { return hasValue; }
		}

		public static Option<T> None
		{
			get { return new Option<T>(); }
		}

		public Option(T value)
		{
			this.value = value;
			// Presence depends only on nullness: null gives None, and a non-nullable value type
			// always counts as present, so new Option<int>(0) holds a value.
			this.hasValue = value != null;
		}

		#region Comparisons
		public bool Equals(T other)
		{
			// None equals a null T; otherwise the held value is compared with the default equality
			// comparer.
			return other == null && !HasValue
				|| HasValue && EqualityComparer<T>.Default.Equals(this.value, other);
		}

		public bool Equals(Option<T> other)
		{
			// Two empty options are equal, two full ones compare their values with object.Equals,
			// and one empty with one full never match.
			return HasValue && other.HasValue && object.Equals(value, other.value)
				|| !HasValue && !other.HasValue;
		}

		public bool Equals(Option<T>? other)
		{
			return !other.HasValue && !HasValue
				|| other.HasValue && HasValue && Equals(other.Value);
		}

		public override bool Equals(Object obj)
		{
			// A null obj matches only None, a bare T goes through Equals(T), a boxed Option<T>
			// goes through Equals(Option<T>), and anything else is unequal.
			if (obj == null && !HasValue)
				return true;
			else if (obj is T && Equals((T)obj))
				return true;
			else
				return obj is Option<T> && Equals((Option<T>)obj);
		}

		public override int GetHashCode()
		{
			return EqualityComparer<T>.Default.GetHashCode(value)
				^ typeof(Option<T>).GetHashCode();
		}
		#endregion

		#region Monadic Methods
		public IEnumerable<T> ToEnumerable()
		{
			if (HasValue)
				yield return Value;
		}

		public Option<TResult> Map<TResult>(Func<T, TResult> func)
		{
			// The result of func converts implicitly to Option<TResult>, so a null result also
			// yields None.
			if (HasValue)
				return func(Value);
			else
				return Option<TResult>.None;
		}

		public void Try(Action<T> func)
		{
			if (HasValue)
				func(Value);
		}

		public Option<T0> Cast<T0>() where T0 : T
		{
			if (HasValue)
				return new Option<T0>((T0)(Tramp)value);
			else
				return Option<T0>.None;
		}
		public Option<T0> TryCast<T0>()
		{
			// This tests the value it holds against T0.
			if (HasValue && (Tramp)value is T0)
				return (Option<T0>)(T0)(Tramp)value;
			else
				return new Option<T0>();
		}

		/// <returns>either the value if it satisfied the condition or None if it didn't.</returns>
		public Option<T> SuchThat(Func<T, Boolean> condition)
		{
			// This check runs before HasValue is looked at, so a null condition throws even on
			// None.
			if (condition == null)
				throw new ArgumentException("Condition must not be null");

			if (HasValue && condition(value))
				return (Option<T>)value;
			else
				return Option<T>.None;
		}

		///<returns>the value if it meets the condition.</returns>
		/// <exception cref="Exception">if the value does not meet the condition.</exception>
		public T First(Func<T, Boolean> condition)
		{
			// A null condition also ends in the exception rather than an ArgumentException.
			if (condition != null && condition(value))
				return value;
			else
				throw new Exception("Value did not meet the assertion.");
		}

		public T OrElse(T @default)
		{
			if (HasValue)
				return Value;
			return @default;
		}

		public T OrCreate(Func<T> creator)
		{
			if (HasValue)
				return Value;
			// creator runs only when the option is empty, so its cost is paid lazily.
			return creator();
		}

		public Boolean TryGetValue(out T val)
		{
			val = this.value;
			return HasValue;
		}

		#endregion

		#region Operators
		public static implicit operator Option<T>(T value)
		{
			return new Option<T>(value);
		}

		public override String ToString()
		{
			if (!HasValue)
				return "null";

			return value.ToString();
		}

		public static Boolean operator ==(Option<T> left, Option<T> right)
		{
			return left.Equals(right);
		}
		public static Boolean operator !=(Option<T> left, Option<T> right)
		{
			return !(left.Equals(right));
		}
		/// <summary>
		/// These mixed overloads let an Option&lt;T&gt; be compared with a nullable
		/// Option&lt;T&gt;, where a null nullable equals None; the reversed forms below swap the
		/// operands to reuse these.
		/// </summary>
		public static Boolean operator ==(Option<T> left, Option<T>? right)
		{
			return left.Equals(right);
		}
		public static Boolean operator !=(Option<T> left, Option<T>? right)
		{
			return !(left.Equals(right));
		}
		public static Boolean operator ==(Option<T>? left, Option<T> right)
		{
			return right == left;
		}
		public static Boolean operator !=(Option<T>? left, Option<T> right)
		{
			return right != left;
		}

		public static Option<T> operator |(Option<T> left, Option<T> right)
		{
			// The conditional calls operator true on left, so the first option holding a value
			// wins: None | 5 gives 5, and 3 | 5 gives 3.
			return left ? left : right;
		}

		/// <summary>
		/// Together with operator |, these make if (opt), the ternary and the short-circuit a || b
		/// usable on options, where || skips evaluating b when a holds a value.
		/// </summary>
		public static bool operator true(Option<T> value)
		{
			return value.HasValue;
		}
		public static bool operator false(Option<T> value)
		{
			return !value.HasValue;
		}
		#endregion
	}

	public static class Option
	{
		public static Option<T> Flatten<T>(this Option<Option<T>> nonflat)
		{
			// Only when both layers hold values is the inner value returned; an empty outer or
			// inner layer yields None.
			if (nonflat.HasValue)
			{
				Option<T> option = nonflat.Value;
				if (option.HasValue)
					return option.Value;
			}

			return Option<T>.None;
		}

		public static Option<T0> TryCast<T0>(this Object obj)
		{
			// A null obj fails the is test, so it yields None like any type mismatch.
			if (obj is T0)
				return (Option<T0>)(T0)obj;
			else return new Option<T0>();
		}

		public static Option<T> FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> condition)
		{
			// Enumerable's default is converted implicitly, so for reference types a miss gives
			// None, but for value types it gives a present default, such as a held 0 for int.
			return Enumerable.FirstOrDefault(source, condition);
		}

		public static bool HasSome(params Option<Object>[] values)
		{
			return Utility.Any(values, opt => opt.HasValue);
		}

		/// <returns>The item at its corresponding index, or None if it doesn't exist.</returns>
		public static Option<T> GetMaybe<T>(this IList<T> list, int index)
		{
			// A null list or an index outside 0..Count-1 gives None, as does a null element.
			if (list != null && index >= 0 && list.Count > index)
				return new Option<T>(list[index]);
			else
				return Option<T>.None;
		}

		/// <summary>
		/// Sequentially checks for any of the keys before giving a null.
		/// </summary>
		public static Option<TValue> GetMaybe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, params TKey[] keys)
		{
			// Keys are tried in the given order and the first one present wins, even if its stored
			// value is null, which then yields None.
			foreach (TKey key in keys)
			{
				TValue value;
				if (dictionary.TryGetValue(key, out value))
					return new Option<TValue>(value);
			}

			return Option<TValue>.None;
		}

		public static Option<TValue> GetMaybe<TValue>(this Queue<TValue> queue)
		{
			// This removes the head item from the queue, so each call consumes one entry.
			if (queue.Count > 0)
				return queue.Dequeue();
			else
				return Option<TValue>.None;
		}

		public static Option<TValue> GetMaybe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			TValue value;
			if (dictionary.TryGetValue(key, out value))
				return new Option<TValue>(value);
			return new Option<TValue>();
		}

		public static Option<TValue> GetMaybe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Option<TKey> key)
		{
			return key.HasValue ? dictionary.GetMaybe(key.Value) : new Option<TValue>();
		}

		public static Option<T> ToOption<T>(this T value)
		{
			return new Option<T>(value);
		}

		public static Option<T> ToOption<T>(this Nullable<T> value)
			where T : struct
		{
			if (!value.HasValue)
				return Option<T>.None;
			return new Option<T>(value.Value);
		}

		public static Nullable<T> ToNullable<T>(this Option<T> option)
			where T : struct
		{
			T value;
			if (option.TryGetValue(out value))
				return value;
			else
				return null;
		}

		public static OptArray<T> ToOptArray<T>(this IList<T> source)
		{
			int count = source.Count;
			OptArray<T> result = new OptArray<T>(count);

			for (int i = 0; i < count; ++i)
				result[i] = source[i];

			return result;
		}
	}
}
