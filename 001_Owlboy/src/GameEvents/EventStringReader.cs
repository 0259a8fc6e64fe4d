/*
 * Reads an event script line by line, with look-ahead and two line counters. PeekLine reads and
 * trims a line ahead and queues it, and ReadLine hands queued lines back in order before reading
 * new text. Each ReadLine also logs its line with a zero-based index in readStrings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Owlboy.GameEvents
{
	public class EventStringReader : StringReader
	{
		private List<(int lineNumber, string lineString)> readStrings = new List<(int, string)>();

		public string fileName;

		private readonly Queue<string> peekedLines;

		/// <summary>
		/// Rises on every peek as well as on every ReadLine, so a line that is peeked and then read
		/// counts twice here but only once in LineNumber.
		/// </summary>
		private int oldIncorrectLineNumber;

		public int LineNumber;

		public int OldIncorrectLineNumber
		{
			get
			{
				return oldIncorrectLineNumber;
			}
			set
			{
				oldIncorrectLineNumber = value;
			}
		}

		public EventStringReader(string fileName, string s)
			: base(s)
		{
			this.fileName = fileName;
			peekedLines = new Queue<string>();
		}

		public EventStringReader(string fileName, StringReader re)
			: this(fileName, re.ReadToEnd())
		{
		}

		public string PeekLine()
		{
			string text = InternalPeek();
			peekedLines.Enqueue(text);
			return text;
		}

		public string InternalPeek()
		{
			oldIncorrectLineNumber++;
			string text = base.ReadLine();
			if (text != null)
			{
				return text.Trim();
			}
			return null;
		}

		/// <summary>
		/// Bumps LineNumber but not OldIncorrectLineNumber, skips the peek queue and returns the
		/// line untrimmed.
		/// </summary>
		public string ReadLineWithoutIncrementingLineNumber()
		{
			LineNumber++;
			string text = base.ReadLine();
			readStrings.Add((LineNumber - 1, text));
			return text;
		}

		public new string ReadLine()
		{
			LineNumber++;
			oldIncorrectLineNumber++;
			if (peekedLines.Count > 0)
			{
				string peekedLine = peekedLines.Dequeue();
				readStrings.Add((LineNumber - 1, peekedLine));
				return peekedLine;
			}
			string rawLine = base.ReadLine();
			readStrings.Add((LineNumber - 1, rawLine));
			if (rawLine != null)
			{
				return rawLine.Trim();
			}
			return null;
		}
	}
}
