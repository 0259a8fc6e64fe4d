using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.Movements;

namespace Owlboy {
  /// <summary>
  /// Holds movement arguments in their original order and also caches every "key:value" entry,
  /// typed, in a case-insensitive map, so Get&lt;T&gt;("Name") and Get&lt;T&gt;("name") find the
  /// same value.
  /// </summary>
  public class Arguments : IEnumerable<string> {
    private List<string> args;
    private Dictionary<string, object> map;

    public Arguments() : this("") {
    }

    public Arguments(string args) : this(SplitInput(args)) {
    }

    /// <summary>
    /// A later duplicate key overwrites the earlier one in the map, but both entries stay in the
    /// positional list.
    /// </summary>
    public Arguments(string[] args) {
      this.args = args.ToList();
      map = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
      foreach (var arg in args) {
        Parse.TryGetKeyValuePair(arg).Try(CacheByType);
      }
    }

    public static implicit operator Arguments(string[] args) {
      if (args == null)
        return new Arguments();
      return new Arguments(args);
    }

    public static implicit operator Arguments(string args) {
      return SplitInput(args);
    }

    public string this[int i] => Get(i);
    public int Count => args.Count;

    /// <summary>
    /// Positional arguments are the entries without a colon; keyed entries are left out even though
    /// indexers still count them.
    /// </summary>
    public string[] UnnamedArgs =>
      args.Where(str => !str.Contains(":")).ToArray();

    public string Get(int i) => args[i];

    public T Get<T>(string key) {
      try {
        object a = map[key];
        return ConvertValue<T>(a);
      }
      catch (Exception) {
        // Both a missing key and a failed conversion end up here, so the message cannot tell the
        // two apart.
        throw new ArgumentException($"Expected a value {key} with type {typeof(T)}");
      }
    }

    public Option<string> GetMaybe(int index) => Option.GetMaybe(args, index);

    /// <summary>
    /// Returns a range type parsed from the name, min and max variables.
    /// </summary>
    public Range GetRange(string name) => this.Get<Range>(name);

    /// <summary>
    /// Returns a range type parsed from the name, min and max variables,
    /// or returns None if those variables are missing.
    /// </summary>
    public Option<Range> GetMaybeRange(string name) => this.GetMaybe<Range>(name);


    /// <summary>
    /// Returns a list of names between a min and max.
    /// E.g. "Bird 0 0 4" returns names Bird-0, Bird-1, Bird-2, Bird-3, Bird-4.
    /// </summary>
    public List<string> GetNameRange() {
      Option<List<string>> namesMaybe = this.GetMaybeNameRange();
      if (!namesMaybe.HasValue)
        throw new Exception("This movement requires a Range. You need to specify a name, a min, and a max.");
      return namesMaybe.Value;
    }
    
    
    /// <summary>
    /// Returns a list of names as strings from the name, min and max variables.
    /// </summary>
    public Option<List<string>> GetMaybeNameRange() {
      Option<string> baseName = this.GetMaybe<string>("name");
      if (!baseName.HasValue)
        return default(Option<List<string>>);

      Option<int> minMaybe = this.GetMaybe<int>("min");
      Option<int> maxMaybe = this.GetMaybe<int>("max");
      if (!minMaybe.HasValue || !maxMaybe.HasValue)
        return default(Option<List<string>>);

      string b = baseName.Value;
      int min = minMaybe.Value;
      int max = maxMaybe.Value;

      List<string> names = new List<string>();
      // Both ends are inclusive: name Bird, min 0 and max 4 give five names, Bird-0 to Bird-4. If
      // min is greater than max the list is empty.
      for (int i = min; i < max + 1; i++) {
        names.Add(b + "-" + i);
      }

      return names;
    }


    /// <summary>
    /// Tries to convert the arg at the provided index to be of type T.
    /// </summary>
    public Option<T> GetMaybe<T>(int index) {
      Option<string> maybe = Option.GetMaybe(args, index);
      if (maybe) {
        Tuple<Type, object> typeAndValue = GetVar(maybe.Value);
        // The value of the inferred type is then converted to T, so asking for a float where the
        // text parses as an int still succeeds.
        return ConvertValue<T>(typeAndValue.Item2);
      }

      return Option<T>.None;
    }


    /// <summary>
    /// Tries to convert the arg with the provided key to be of type T.
    /// </summary>
    public Option<T> GetMaybe<T>(string key) {
      Option<object> maybe = Option.GetMaybe(map, key);
      if (maybe) {
        object a = maybe.Value;
        return ConvertValue<T>(a);
      }

      return Option<T>.None;
    }


    /// <summary>
    /// Attempts to convert the given value into T.
    /// </summary>
    /// <param name="val">The thing to convert</param>
    /// <typeparam name="T">The thing to convert into.</typeparam>
    public T ConvertValue<T>(object val) {
      Type typeToConvertTo = typeof(T);

      // A single value requested as a list is wrapped in a one-item list of T's element type, and a
      // list of another element type has each item converted to T's element type.
      if (val.GetType() != typeToConvertTo &&
          typeToConvertTo.IsGenericType &&
          typeToConvertTo.GetGenericTypeDefinition() == typeof(List<>)) {
        Type elementType = typeToConvertTo.GetGenericArguments()[0];
        T list = (T) Activator.CreateInstance(typeToConvertTo);
        if (val is System.Collections.IList)
          foreach (object item in (System.Collections.IList) val)
            ((System.Collections.IList) list).Add(Convert.ChangeType(item, elementType));
        else
          ((System.Collections.IList) list).Add(Convert.ChangeType(val, elementType));
        return list;
      }
      else if (typeToConvertTo == typeof(Range) && val is string) {
        // A range is written as "min-max", for example "2-7". A value with no dash after its first
        // character fails.
        string str = (string) val;
        int dash = str.IndexOf('-', 1);
        string[] nums = { str.Substring(0, dash), str.Substring(dash + 1) };
        int min = Parse.AsInt(nums[0]);
        int max = Parse.AsInt(nums[1]);
        return (T) (object) new Range(min, max);
      }
      else if (val is IConvertible)
        return (T) Convert.ChangeType(val, typeof(T));
      else
        return (T) val;
    }

    public IEnumerable<string> GetScriptKeys() => args.Where(IsScriptKeyword);

    public ScriptedMovement GetScript(Level level, TextureSprite self) {
      string[] scriptKeys = GetScriptKeys().ToArray();
      return new ScriptedMovement(level, self, scriptKeys);
    }

    public Arguments Combine(Arguments other) {
      string[] combined = new string[args.Count + other.args.Count];
      args.CopyTo(combined, 0);
      other.args.CopyTo(combined, args.Count);
      return new Arguments(combined);
    }

    public IEnumerator<string> GetEnumerator() => args.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();


    /// <summary>
    /// Stores the value already converted to its inferred type, so ConvertValue later starts from a
    /// bool, int, float, string or list rather than raw text.
    /// </summary>
    private void CacheByType(KeyValuePair<string, string> keyValuePair) {
      Tuple<Type, object> typeAndValue = GetVar(keyValuePair.Value);
      map[keyValuePair.Key] = Convert.ChangeType(typeAndValue.Item2, typeAndValue.Item1);
    }


    /// <summary>
    /// Tags a value as being of a given type.
    /// </summary>
    /// <param name="value">String of the value to type</param>
    /// <param name="acceptLists">If this string is semicolon-separated,
    /// will it be typed as a list?</param>
    private Tuple<Type, object> GetVar(string value, bool acceptLists = true) {
      // Checks run in the order bool, int, float, string, so "3" becomes an int and "3.5" becomes
      // a float.
      value = value.Trim();
      if (acceptLists) {
        var isList = value.Contains(";");
        if (isList)
          return GetListValueAndType(value);
      }

      Option<float> floatMaybe = Parse.MaybeFloat(value);
      Option<bool> boolMaybe = Parse.MaybeBool(value);
      Option<int> intMaybe = Parse.MaybeInt(value);

      if (boolMaybe) {
        Type boolType = typeof(bool);
        return new Tuple<Type, object>(boolType, boolMaybe.Value);
      }
      else if (intMaybe) {
        Type intType = typeof(int);
        return new Tuple<Type, object>(intType, intMaybe.Value);
      }
      else if (floatMaybe) {
        Type floatType = typeof(float);
        return new Tuple<Type, object>(floatType, floatMaybe.Value);
      }
      else
        return new Tuple<Type, object>(typeof(string), value);
    }

    private Tuple<Type, object> GetListValueAndType(string str) {
      // Assume that every element in the list is the same type... what fools!
      string[] list = str.Split(';');
      string firstArg = list[0];

      // The first element decides the element type of the whole list. For example, "1;2.5" fails
      // because 2.5 is a float.
      Type firstType = GetVar(firstArg).Item1;
      Type listType = typeof(List<>).MakeGenericType(firstType);
      object listOb = Activator.CreateInstance(listType);
      System.Collections.IList typedList = (System.Collections.IList) Convert.ChangeType(listOb, listType);

      foreach (string l in list) {
        var typeAndValue = GetVar(l);
        var itemType = typeAndValue.Item1;
        object value = typeAndValue.Item2;
        object convertedValue = Convert.ChangeType(value, firstType);
        if (firstType != itemType)
          throw new ArgumentException("Don't populate a list with more than one type of variable.");
        typedList.Add(convertedValue);
      }

      return new Tuple<Type, object>(listType, typedList);
    }


    private bool IsScriptKeyword(string arg) {
      // Only the part before the first colon is compared with the keywords. An argument made only
      // of colons leaves nothing to index and throws.
      string keyword = arg.Split(new []{':'}, StringSplitOptions.RemoveEmptyEntries)[0];
      return ScriptedMovement.Keywords.Contains(keyword);
    }


    /// <summary>
    /// Empty pieces are dropped, so "a,,b" gives two arguments and "" gives none. Whitespace is
    /// kept here and trimmed only when a value is typed.
    /// </summary>
    private static string[] SplitInput(string input) =>
      input.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
  }
}
