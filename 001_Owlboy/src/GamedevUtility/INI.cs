/*
 * Parses a settings file into ordered entries and per-category lookups, and writes the same format
 * back. The INI constructor reads the whole stream at once and splits it on '\n'. It skips blank
 * lines and lines starting with "//" or ";", and files each "name=value" line under the latest
 * "[category]"; a category that appears again adds to its earlier entries. A keyed Get needs a
 * category picked first, by ReadFromCategory or by a Get overload that names one, because that
 * choice is kept in shared state that later calls read. INIWriter emits the "[category]" and
 * "name=value" lines the parser accepts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace GamedevUtility
{
	/// <summary>
	/// One "name=value" line of a settings file, in file order.
	/// </summary>
	public class Entry
	{
		public string name;
		public string value;

		public Entry(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	}

	/// <summary>
	/// A settings file of "[category]" lines, each followed by "name=value" lines. The whole stream
	/// is read in the constructor and left open. The Get methods read the category chosen by
	/// ReadFromCategory unless one is named; a repeated name keeps its last value. Numbers use the
	/// invariant culture; points are "x;y", rectangles "x;y;w;h", colours "r;g;b" or "r;g;b;a" and
	/// colour lists are colours joined by ','.
	/// </summary>
	public class INI
	{
		/// <summary>
		/// Every entry in file order, repeats included, while values keeps only each name's last
		/// value, so GetEntries and the Get methods can disagree on a repeated name.
		/// </summary>
		private readonly Dictionary<string, List<Entry>> categories = new Dictionary<string, List<Entry>>();
		private readonly Dictionary<string, Dictionary<string, string>> values = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Null until ReadFromCategory succeeds, and GetMaybeValue throws while it is null; FindAll
		/// and the Get overloads taking a category change it as a side effect.
		/// </summary>
		private string currentCategory;

		public INI(Stream stream, Encoding encoding = null)
		{
			string text;
			try
			{
				// The third argument lets a byte order mark override the encoding; the last one
				// leaves the caller's stream open.
				var reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true, 1024, true);
				text = reader.ReadToEnd();
			}
			catch (Exception e)
			{
				throw new INIException("The file couldn't be read: " + e.Message) { FailedToReadFile = true };
			}

			// Text with '\r' but no '\n' can't be split into lines below; text with neither passes
			// and is read as a single line.
			if (text.IndexOf('\n') < 0 && text.IndexOf('\r') >= 0)
			{
				throw new INIException("No newline was found.", text) { NoNewlineFound = true };
			}

			string[] lines = text.Split('\n');
			List<Entry> entries = null;
			Dictionary<string, string> lookup = null;
			for (int i = 0; i < lines.Length; i++)
			{
				// Stripping '\r' makes "\r\n" files parse like '\n' files; line keeps its leading
				// spaces, which the name's Trim removes later.
				string line = lines[i].TrimEnd('\r');
				string trimmed = line.Trim();
				if (trimmed.Length == 0 || trimmed.StartsWith("//") || trimmed.StartsWith(";"))
					continue;

				if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
				{
					// "[]" gives the empty name, and "[a]b]" gives "a]b".
					string name = trimmed.Substring(1, trimmed.Length - 2);
					// A repeated header resumes the earlier list and lookup, so its later lines
					// append entries and override values.
					if (!categories.TryGetValue(name, out entries))
					{
						entries = new List<Entry>();
						lookup = new Dictionary<string, string>();
						categories[name] = entries;
						values[name] = lookup;
					}
					else
					{
						lookup = values[name];
					}
					continue;
				}

				// The neighbouring raw lines only give the exception its context.
				string lastLine = i > 0 ? lines[i - 1].TrimEnd('\r') : null;
				string nextLine = i < lines.Length - 1 ? lines[i + 1].TrimEnd('\r') : null;
				// Only a data line before any header fails here; blank and comment lines before
				// the first header are skipped above.
				if (entries == null)
				{
					throw new INIException("A category was expected before: " + line, lastLine, line) { NoCategoryFound = true };
				}
				// The split is at the first '=', so a value may contain '='; e.g. "key = a=b"
				// gives name "key" and value " a=b", whose leading space is kept because the value
				// isn't trimmed.
				int equals = line.IndexOf('=');
				if (equals < 0)
				{
					throw new INIException("An equals sign was expected in: " + line, line, nextLine) { NoEqualsFound = true };
				}
				var entry = new Entry(line.Substring(0, equals).Trim(), line.Substring(equals + 1));
				entries.Add(entry);
				lookup[entry.name] = entry.value;
			}

			// A file holding only blank or comment lines ends up here.
			if (categories.Count == 0)
			{
				throw new INIException("No category was found.") { NoCategoryFound = true };
			}
		}

		public bool HasCategory(string category)
		{
			return categories.ContainsKey(category);
		}

		public void ReadFromCategory(string category)
		{
			if (!HasCategory(category))
			{
				throw new INIException("The category [" + category + "] was not found.") { NoCategoryFound = true };
			}
			currentCategory = category;
		}

		public List<Entry> GetEntries(string category)
		{
			if (!HasCategory(category))
			{
				throw new INIException("The category [" + category + "] was not found.") { NoCategoryFound = true };
			}
			// A copy of the list, so callers can change it without touching the parsed file; the
			// Entry objects themselves are shared.
			return categories[category].ToList();
		}

		/// <summary>
		/// One row a category, holding the value of each parameter in order, or null where the
		/// category lacks it.
		/// </summary>
		public List<List<string>> FindAll(string[] categoryList, string[] parameterList)
		{
			var rows = new List<List<string>>(categoryList.Length);
			foreach (string category in categoryList)
			{
				// Afterwards the last listed category stays current; an unknown category throws
				// partway through, leaving the rows unreturned.
				ReadFromCategory(category);
				rows.Add(parameterList.Select(p => GetMaybeValue(p).OrElse(null)).ToList());
			}
			return rows;
		}

		public Option<string> GetMaybeValue(string key)
		{
			if (currentCategory == null)
			{
				throw new INIException("No category was chosen before reading " + key + ".") { NoCategoryFound = true };
			}
			return values[currentCategory].GetMaybe(key);
		}

		public string GetValue(string key)
		{
			var value = GetMaybeValue(key);
			if (!value.HasValue)
			{
				throw new INIException("The value " + key + " was not found in [" + currentCategory + "].");
			}
			return value.Value;
		}

		public string GetValue(string category, string key)
		{
			ReadFromCategory(category);
			return GetValue(key);
		}

		public int GetIntValue(string key)
		{
			return ParseInt(GetValue(key));
		}

		public int GetIntValue(string category, string key)
		{
			ReadFromCategory(category);
			return GetIntValue(key);
		}

		public Option<int> GetMaybeIntValue(string key)
		{
			return GetMaybeValue(key).Map(ParseInt);
		}

		public float GetDecimalValue(string key)
		{
			return GetValue(key).AsFloat();
		}

		public Option<float> GetMaybeFloatValue(string key)
		{
			return GetMaybeValue(key).Map(Parse.AsFloat);
		}

		public Point GetPointValue(string key)
		{
			return ParsePoint(GetValue(key));
		}

		public Option<Point> GetMaybePointValue(string key)
		{
			return GetMaybeValue(key).Map(ParsePoint);
		}

		public Option<Vector2> GetMaybeVectorValue(string key)
		{
			return GetMaybeValue(key).Map(Parse.AsVector2);
		}

		public Rectangle GetRectangleValue(string key)
		{
			return GetValue(key).AsRectangle();
		}

		public Option<Rectangle> GetMaybeRectangleValue(string key)
		{
			return GetMaybeValue(key).Map(Parse.AsRectangle);
		}

		public Color GetColorValue(string key)
		{
			// ToColorArray takes an array, so the single value is wrapped and its one result
			// taken.
			return Parse.ToColorArray(new[] { GetValue(key) })[0];
		}

		public Option<Color> GetMaybeColorValue(string key)
		{
			return GetMaybeValue(key).Map(v => Parse.ToColorArray(new[] { v })[0]);
		}

		/// <summary>
		/// With fixAlpha every colour is made fully opaque, whatever alpha the file gives.
		/// </summary>
		public Color[] GetColorList(string key, bool fixAlpha = false)
		{
			// Empty pieces are dropped, so a trailing ',' or ",," adds no colour.
			string[] parts = GetValue(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			Color[] colors = Parse.ToColorArray(parts);
			if (fixAlpha)
			{
				// Color is a struct, so setting A on the array element changes the stored colour
				// itself.
				for (int i = 0; i < colors.Length; i++)
					colors[i].A = 255;
			}
			return colors;
		}

		private static int ParseInt(string value)
		{
			// The invariant culture keeps parsing independent of the machine's locale; a
			// non-integer throws a FormatException.
			return int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		private static Point ParsePoint(string value)
		{
			// "3;4" gives (3, 4), while "3" or "3;4;5" throws; ParseInt trims each part, so spaces
			// around a number are allowed.
			string[] parts = value.Split(';');
			if (parts.Length != 2)
			{
				throw new Exception("Expected a point value on the form x;y. The received value was " + value);
			}
			return new Point(ParseInt(parts[0]), ParseInt(parts[1]));
		}
	}

	/// <summary>
	/// Writes the format INI reads: "[category]" and "name=value" lines in UTF-8 without a byte
	/// order mark, so a file starts with its first category.
	/// </summary>
	public static class INIWriter
	{
		public static void WriteCategory(Stream stream, string category)
		{
			Write(stream, "[" + category + "]\n");
		}

		public static void WriteField(Stream stream, string name, string value)
		{
			Write(stream, name + "=" + value + "\n");
		}

		public static void WriteField(Stream stream, string name, int value)
		{
			// Written in the invariant culture so that ParseInt reads it back unchanged.
			WriteField(stream, name, value.ToString(CultureInfo.InvariantCulture));
		}

		private static void Write(Stream stream, string text)
		{
			// Each call encodes and writes only its own text straight to the stream, with no
			// preamble; nothing here flushes or closes the stream.
			byte[] bytes = new UTF8Encoding(false).GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
