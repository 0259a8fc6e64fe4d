/*
 * Turns the text of an event script into an EventQueue of game events. ParseEvent reads the script
 * line by line, lowercases each line and looks it up in the table from GetLookup. A matching
 * handler, such as CreateNpcSpeechBubble, then reads its own argument lines from the same
 * EventStringReader and enqueues events on the cache's current queue. Each event is chained so
 * that finishing it calls the queue's AddNextEvent. Lines starting with "->" become script calls
 * and lines with ':' open flag regions. ParseSpeech strips inline pause, color and event markers
 * from speech text and records the character index where each one stood.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.GameEvents.EventClasses;

namespace Owlboy.GameEvents
{
	public partial class GameEventCreator
	{
		public MainGameFrame ThisFrame;
		public SpriteHandler SpriteHandler;
		public SpriteList BubbleLayer;
		public Sprite Hero;
		public SortedList<string, Sprite> NpcList;
		public SortedList<string, Sprite> EnemList;
		public SortedList<string, Sprite> DoorList;
		public CameraMovement Camera;
		/// <summary>
		/// Filled once in the constructor by ToArray, so it is a snapshot: layers added to the
		/// level's list afterwards are not seen here.
		/// </summary>
		public SpriteList[] Layers;
		/// <summary>
		/// Shared with the level, so events registered through AddEvent are visible to the level
		/// too.
		/// </summary>
		public Dictionary<string, EventQueue> AvailableEvents;
		public ContentManager Content;
		public List<Sprite> GuiSprites;
		public Level Level;

		/// <summary>
		/// A short pause such as &lt;30&gt;; leading zeros are allowed, but the value must be
		/// nonzero, so &lt;0&gt; and &lt;000&gt; do not match.
		/// </summary>
		public const string RegExPause = "<0*[1-9][0-9]*>";
		public const string RegExColorSwitch = "<b>";
		/// <summary>
		/// A long pause such as [15], with the same nonzero-number rule as short pauses, in square
		/// brackets.
		/// </summary>
		public const string RegExLongPause = @"\[0*[1-9][0-9]*\]";
		/// <summary>
		/// Extracts the number inside a pause or event marker; for "&lt;030&gt;" it matches "030",
		/// which int.Parse reads as 30.
		/// </summary>
		public const string RegExNums = "0*[1-9][0-9]*";
		/// <summary>
		/// An inline event marker in square brackets with any digits, including [] and [0]. A
		/// nonzero number like [15] also fits the long pause pattern.
		/// </summary>
		public const string RegExEvents = @"\[[0-9]*\]";

		/// <summary>
		/// Maps a lowercased command line to the handler that reads that command's argument lines;
		/// built once per creator.
		/// </summary>
		Dictionary<string, Action<EventCreationCache, EventStringReader>> functionLookup;

		/// <summary>
		/// Every collection is taken from the level by reference except Layers, so the level must
		/// be fully set up before this runs.
		/// </summary>
		public GameEventCreator(Level level, Sprite hero, CameraMovement camera,
			ContentManager content) {
			Hero = hero;
			Camera = camera;
			Content = content;

			Level = level;
			SpriteHandler = level.sprites;
			BubbleLayer = level.speechBubbleLayer;

			NpcList = level.npcList;
			Layers = level.listOfLayers.ToArray();
			AvailableEvents = level.availableEvents;
			EnemList = level.enemyList;
			DoorList = level.allDoors;

			GuiSprites = new List<Sprite>();
			functionLookup = GetLookup();
		}

		public void AddGuiSprite(Sprite s) {
			GuiSprites.Add(s);
		}

		/// <summary>
		/// Registers a queue under a name unless the name is empty or already taken; the first
		/// registration wins and later ones are ignored silently.
		/// </summary>
		void AddEvent(string eventName, EventQueue eventQueue) {
			if (!eventName.Equals("") && !AvailableEvents.ContainsKey(eventName)) {
				AvailableEvents[eventName] = eventQueue;
			}
		}

		/// <summary>
		/// Same rule as the overload above, but the queue is loaded through the level's event
		/// loader only when the name is new, so no load happens for a duplicate.
		/// </summary>
		void AddEvent(string eventName) {
			if (!eventName.Equals("") && !AvailableEvents.ContainsKey(eventName)) {
				AvailableEvents[eventName] = Level.gameEventLoader.loadEvent(eventName, "");
			}
		}

		/// <summary>
		/// When existingQueue is given, new events are appended to it instead of a fresh queue, and
		/// that same queue is returned. The reader is consumed to the end and closed.
		/// </summary>
		public EventQueue ParseEvent(GameEventHandler eventHandler, EventStringReader re, string currentEvent, EventQueue existingQueue = null) {
			var cache = new EventCreationCache(Level, currentEvent);
			EventQueue eventQueue = existingQueue ?? new EventQueue(Level, eventHandler, currentEvent);
			cache.CurrentEventQueue = eventQueue;
			string line;
			while ((line = re.ReadLine()) != null) {
				// The whole line is lowercased before lookup, so ">> Speech" finds the same
				// handler as ">> speech", but any extra characters on the line make the lookup
				// miss.
				var maybeLine = Option.GetMaybe(functionLookup, line.ToLowerInvariant());
				if (maybeLine) {
					// The handler advances the shared reader past its own argument lines, so the
					// next ReadLine in this loop sees the following command.
					maybeLine.Value(cache, re);
				}
				else {
					bool isComment = line.StartsWith("//");
					// Checked before the ':' test, so a script call whose text contains ':' is
					// still treated as a call.
					if (line.StartsWith("->")) {
						string functionInfo = line.Substring(2).Trim();
						CreateCallLua(cache, functionInfo, re);
					} else if (!isComment && line.Contains(':')) {
						CreateFlagRegion(cache, re, line);
					} else if (!isComment && line != "") {
						// Any other non-empty, non-comment line is an unknown command and stops
						// parsing with an error.
						ThrowErrorMessage(re, line, currentEvent);
					}
				}
			}
			// A region still on the stack means a '{' block had no closing '}'; only the innermost
			// open region is named in the message.
			if (cache.RegionStack.Count > 0) {
				var region = cache.RegionStack.Pop();
				throw new Exception($"Expected a }} to close off the flag region {region.FlagName}:{region.FlagRange}");
			}
			re.Close();	
			return eventQueue;
		}

		/// <summary>
		/// Splits "name(a,b,...)" into a name and typed arguments. Example: move("hero",10,true)
		/// gives name "move"; splitting '"hero",10,true)' on ',' and ')' leaves four pieces, the
		/// last one empty. The array therefore holds three values: hero, the position 10 and true.
		/// Without '(' the whole text is the name and the list is null.
		/// </summary>
		static void GetParameters(string functionInfo, out string functionName,
			out object[] parameterList) {
			int leftParIndex = functionInfo.IndexOf('(');

			if (leftParIndex == -1) {
				parameterList = null;
				functionName = functionInfo;
				return;
			}

			functionName = functionInfo.Substring(0, leftParIndex);

			string[] parameterStringArray = null;
			// Count the commas to determine how many parameters there are.
			// Assumes there are no commas inside strings.
			if (functionInfo.Contains("()")) {
				parameterList = null;
			} else {
				string parameterString = functionInfo.Substring(leftParIndex + 1);

				parameterStringArray = parameterString.Split(new char[] { ',', ')' });
				// One less than the piece count because the text after the final ')' is always an
				// extra piece, usually empty.
				parameterList = new object[parameterStringArray.Length - 1];
			}

			if (parameterList != null) {
				for (int i = 0; i < parameterList.Length; i++) {
					string currentParameter = parameterStringArray[i];

					// A quoted argument loses its first and last characters; either quote
					// character may open it.
					if (currentParameter.Length > 0 && currentParameter[0].Is('"', '\'')) {
						string stringValue = parameterStringArray[i].Remove(parameterStringArray[i].Length - 1);
						stringValue = stringValue.Remove(0, 1);
						parameterList[i] = stringValue;
					} else if (currentParameter.EndsWith("f")) {
						var newCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
						newCulture.NumberFormat.CurrencyDecimalSeparator = ".";
						string floatValue = parameterStringArray[i].Remove(parameterStringArray[i].Length - 1);
						parameterList[i] = float.Parse(floatValue, NumberStyles.Any, newCulture);
					} else if (currentParameter == "true" || currentParameter == "false") {
						if (parameterStringArray[i] == "true") {
							parameterList[i] = true;
						} else {
							parameterList[i] = false;
						}
					} else if (currentParameter == "null") {
						parameterList[i] = null;
					} else {
						// Anything unmatched falls through to position parsing, so a bare integer
						// like 10 becomes a PositionExpression and not an int. Text that is
						// neither a number nor a sprite.dimension expression throws there.
						parameterList[i] = ParsePosition(parameterStringArray[i]);
					}
				}
			}
		}

		/// <summary>
		/// True when either bracket is present; they do not need to be balanced.
		/// </summary>
		static bool ContainsParentheses(string line) {
			bool contains = false;
			contains |= line.Contains("(");
			contains |= line.Contains(")");
			return contains;
		}

		/// <summary>
		/// Runs before ParseSpeech in each speech handler, so "&lt;nl&gt;" counts as one character
		/// in the recorded marker indices.
		/// </summary>
		string ReplaceText(string text) {
			text = text.Replace("<nl>", "\n");
			return text;
		}

		/// <summary>
		/// Has the onFinish handler signature and does nothing.
		/// </summary>
		void doNothing(object source, EventFinishedArgs e) {

		}

		/// <summary>
		/// Three-map variant: it handles pauses and color switches only, so [n] markers are
		/// recorded as long pauses and a bare [] or [0] stays in the text. Each search runs on a
		/// copy of the text with the other two marker kinds removed. Matches are taken one at a
		/// time and removed, so every index refers to the text as it will be shown. Example:
		/// "Hi&lt;30&gt;there" records pause 30 at index 2 and leaves "Hithere".
		/// </summary>
		static void ParseSpeech(ref string text, Dictionary<int, int> pauseValues,
			List<int> colorSwitchValues) {
			try {
				var textNoColor = longPauseRegEx.Replace(colorSwitchRegEx.Replace(text, ""), "");
				var textNoEvents = pauseRegEx.Replace(colorSwitchRegEx.Replace(text, ""), "");
				var textNoPause = longPauseRegEx.Replace(pauseRegEx.Replace(text, ""), "");
				// A short pause and a long pause at the same index both go into pauseValues, so
				// Add throws on the repeated key and the catch turns it into the FormatException.
				while (pauseRegEx.IsMatch(textNoColor)) {
					Match m = pauseRegEx.Match(textNoColor);
					int number = int.Parse(numRegEx.Match(m.Value).Value);
					pauseValues.Add(m.Index, number);
					textNoColor = pauseRegEx.Replace(textNoColor, "", 1);
				}
				while (longPauseRegEx.IsMatch(textNoEvents)) {
					Match m = longPauseRegEx.Match(textNoEvents);
					int number = int.Parse(numRegEx.Match(m.Value).Value);
					pauseValues.Add(m.Index, number);
					textNoEvents = longPauseRegEx.Replace(textNoEvents, "", 1);
				}
				while (colorSwitchRegEx.IsMatch(textNoPause)) {
					Match m = colorSwitchRegEx.Match(textNoPause);
					colorSwitchValues.Add(m.Index);
					textNoPause = colorSwitchRegEx.Replace(textNoPause, "", 1);
				}

				// Markers are removed from the real text only after all indices are recorded from
				// the working copies.
				text = pauseRegEx.Replace(text, "");
				text = longPauseRegEx.Replace(text, "");
				text = colorSwitchRegEx.Replace(text, "");
			} catch (Exception e) {
				GameInfo.AddLog(e.ToString());
				// Rethrow a formatted exception
				throw new FormatException("Something was wrong with the event file or translation.\n\n\n" +
															"Did you have two pauses after one another?\n" +
															"<30><15>, for example, is not supported. " +
															"Combine them to <45>.\n \n");
			}
		}

		/// <summary>
		/// Returns the line unchanged; the list overload below writes each result back into the
		/// same list in place.
		/// </summary>
		public static string ProcessVariablesAndFunctions(string line) {
			return line;
		}

		public static void ProcessVariablesAndFunctions(List<string> lines) {
			for (int i = 0; i < lines.Count; i++) {
				string line = lines[i];
				string processedLine = ProcessVariablesAndFunctions(line);
				lines[i] = processedLine;
			}
		}
		
		/// <summary>
		/// Four-map variant that also records [n] event markers. Adjacent pauses fail here too: in
		/// "Hi&lt;30&gt;&lt;15&gt;" the first pause is recorded at 2 and removed, the second is
		/// then also at 2, and Dictionary.Add throws. The catch logs the original exception and
		/// rethrows a FormatException. That message includes the text, which may already be partly
		/// stripped if the failure came late.
		/// </summary>
		static void ParseSpeech(ref string text, Dictionary<int, int> pauseValues,
			List<int> colorSwitchValues,
			Dictionary<int, int> eventValues) {
			try {
				var pauseRegEx = new Regex(RegExPause);
				var colorSwitchRegEx = new Regex(RegExColorSwitch);
				var longPauseRegEx = new Regex(RegExLongPause);
				var numRegEx = new Regex(RegExNums);
				var symbolRegEx = new Regex(RegExEvents);
				var textNoColor = longPauseRegEx.Replace(colorSwitchRegEx.Replace(text, ""), "");
				var textNoPause = longPauseRegEx.Replace(colorSwitchRegEx.Replace(text, ""), "");
				var textNoEvents = longPauseRegEx.Replace(pauseRegEx.Replace(text, ""), "");
				// Event markers are searched with short pauses and colors removed but long pauses
				// kept, so an [n] with a nonzero number is matched both as a long pause and as an
				// event.
				var textNoColorPause = pauseRegEx.Replace(colorSwitchRegEx.Replace(text, ""), "");
				while (pauseRegEx.IsMatch(textNoPause)) {
					Match m = pauseRegEx.Match(textNoPause);
					int number = int.Parse(numRegEx.Match(m.Value).Value);
					pauseValues.Add(m.Index, number);
					textNoPause = pauseRegEx.Replace(textNoPause, "", 1);
				}
				while (longPauseRegEx.IsMatch(textNoColor)) {
					Match m = longPauseRegEx.Match(textNoColor);
					int number = int.Parse(numRegEx.Match(m.Value).Value);
					pauseValues.Add(m.Index, number);
					textNoColor = longPauseRegEx.Replace(textNoColor, "", 1);
				}
				while (colorSwitchRegEx.IsMatch(textNoEvents)) {
					Match m = colorSwitchRegEx.Match(textNoEvents);
					colorSwitchValues.Add(m.Index);
					textNoEvents = colorSwitchRegEx.Replace(textNoEvents, "", 1);
				}
				while (symbolRegEx.IsMatch(textNoColorPause)) {
					Match m = symbolRegEx.Match(textNoColorPause);
					int number = int.Parse(numRegEx.Match(m.Value).Value);
					// Unlike pauses, a second event marker at an index that is already used is
					// skipped instead of failing.
					if (!eventValues.ContainsKey(m.Index))
						eventValues.Add(m.Index, number);
					textNoColorPause = symbolRegEx.Replace(textNoColorPause, "", 1);
				}

				text = pauseRegEx.Replace(text, "");
				text = longPauseRegEx.Replace(text, "");
				text = colorSwitchRegEx.Replace(text, "");
				text = symbolRegEx.Replace(text, "");
			} catch (Exception e) {
				GameInfo.AddLog(e.ToString());
				// Rethrow a formatted exception
				throw new FormatException("Something was wrong with the event file or translation.\n\n\n" +
														"Did you have two pauses after one another?\n" +
														"<30><15>, for example, is not supported. " +
														"Combine them to <45>.\n " +
														"\n" +
														"The line that failed to parse was:\n" +
														text + "\n \n");
			}
		}
		
		/// <summary>
		/// Decides where a block of free text lines ends: at the end of input or an empty line, a
		/// comment, the next "&gt;&gt;" command, a "-&gt;" call, or a closing "}".
		/// </summary>
		public static bool IsNewEvent(string nextLine) {
			return String.IsNullOrEmpty(nextLine) || nextLine.StartsWith("//")
			|| nextLine.StartsWith(">>") || nextLine.StartsWith("->") ||
			nextLine.StartsWith("}");
		}

		/// <summary>
		/// Reads the next line, trims it, and parses it as a position.
		/// </summary>
		static PositionExpression ParsePosition(EventStringReader re) {
			var line = re.ReadLineWithoutIncrementingLineNumber().Trim();
			return ParsePosition(line);
		}

		/// <summary>
		/// Example: "hero.x+10" splits into "hero" and "x+10", then into "x" and "10", giving X,
		/// offset 10 and sprite hero. "door.y-5" gives Y with offset -5, and "42" gives a fixed
		/// position of 42.
		/// </summary>
		static PositionExpression ParsePosition(string line) {
			// Expression parsing
			//
			// Format = spriteID.dimension+-offset
			// For example
			// hero.x+10
			// 
			// Offset is optional.
			
			if (line.Contains(".")) {
				// Only the first two pieces are used, so text after a second '.' is ignored.
				string[] spriteIDAndPosition = line.Split('.');
				string spriteID = spriteIDAndPosition[0];
				string expression = spriteIDAndPosition[1].Trim();

				bool negativeOffset = false;
				string offset;
				string[] offsetValues;
				// The sign test looks at the whole line, including the sprite name, while the
				// split uses only the part after the dot.
				if(line.Contains('+')) {
					// positive offset given
					offsetValues = expression.Split('+');
				} else if(line.Contains('-')) {
					// negative offset given
					negativeOffset = true;
					offsetValues = expression.Split('-');
				} else {
					// No offset given
					offsetValues = new [] { expression };
				}

				int offsetValue;
				// Two pieces mean an offset was given; more pieces cannot reach int.Parse, and a
				// single piece means offset 0.
				if (offsetValues.Length == 2) {
					offset = offsetValues[0];
					int intOffsetValue = int.Parse(offsetValues[1]);
					offsetValue = negativeOffset ? -intOffsetValue : intOffsetValue;
				} else {
					offset = offsetValues[0];
					offsetValue = 0;
				}
				offset = offset.Trim();

				Dimension dim;
				if(offset == "x") {
					dim = Dimension.X;
				} else if(offset == "y") {
					dim = Dimension.Y;
				} else {
					// Only lowercase "x" and "y" are accepted as the dimension.
					throw new Exception(line + " is not a valid position expression.");
				}
				return new PositionExpression(dim, offsetValue, spriteID);
			}
				

			// int.TryParse uses the current culture; anything that is neither a whole number nor a
			// dotted expression is rejected.
			bool parse = int.TryParse(line, out int result);
			if (!parse) {
				var errorMessage = $"{line} is not a position expression. Position expressions should be on " +
													 "the form spriteID.x+number, or just a number.";
				throw new ArgumentException(errorMessage);
			}
			return new PositionExpression(result);
		}

		[DialogueEvent(0, 1, -1, ">> speech", ">> npc speech bubble")]
		void CreateNpcSpeechBubble(EventCreationCache create, EventStringReader re) {
			// Argument layout: the sprite name, then one or more text lines, where each line up to
			// IsNewEvent becomes its own bubble, shown one after another.
			string spriteName = re.ReadLine();

			for (string nextLine = re.PeekLine();
				!IsNewEvent(nextLine);
				nextLine = re.PeekLine()) {
				string text = re.ReadLine();
				text = ReplaceText(text);
				var pauseValues = new Dictionary<int, int>();
				var colorSwitchValues = new List<int>();
				var eventValues = new Dictionary<int, int>();
				var keysValues = new Dictionary<int, int>();
				// The event markers go into keysValues, which is set as EventValues below; the
				// eventValues passed to the constructor stays empty.
				ParseSpeech(ref text, pauseValues, colorSwitchValues, keysValues);
				var config = create.GetConfig();
				GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
					text, pauseValues, eventValues, colorSwitchValues.ToArray()) {
					EventValues = keysValues,
					config = config
				};
				// Subscribing AddNextEvent makes the queue move on only when this bubble finishes;
				// every handler below chains its events the same way.
				speech.onFinish += create.CurrentEventQueue.AddNextEvent;
				create.CurrentEventQueue.Enqueue(speech);
			}
		}

		// speech with anim(s)
		[DialogueEvent(0, 2, -1, ">> speech with anim", ">> talk with anim", ">> talk with anims")]
		void CreateSpeechBubbleWithAnim(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			// The second line holds one or two comma-separated animations: the first is set before
			// the speech lines and the optional second after them. A numeric entry is used as an
			// animation index; any other text is used as a name and passed with -1.
			string[] animList = re.ReadLine().Split(',');

			string firstAnim = animList[0];
			if (int.TryParse(firstAnim, out int animNum)) {
				var spriteSetAnim = new ChangeSpriteAnimation(
					create.CurrentEventQueue, spriteName, animNum, true);
				spriteSetAnim.onFinish += create.CurrentEventQueue.AddNextEvent;
				create.CurrentEventQueue.Enqueue(spriteSetAnim);
			} else {
				var spriteSetAnim = new ChangeSpriteAnimation(
					create.CurrentEventQueue, spriteName, firstAnim, true, -1);
				spriteSetAnim.onFinish += create.CurrentEventQueue.AddNextEvent;
				create.CurrentEventQueue.Enqueue(spriteSetAnim);
			}

			for (string nextLine = re.PeekLine();
				!IsNewEvent(nextLine);
				nextLine = re.PeekLine()) {
				string text = re.ReadLine();
				text = ReplaceText(text);
				var pauseValues = new Dictionary<int, int>();
				var colorSwitchValues = new List<int>();
				var eventValues = new Dictionary<int, int>();
				var keysValues = new Dictionary<int, int>();
				ParseSpeech(ref text, pauseValues, colorSwitchValues, keysValues);
				var config = create.GetConfig();
				GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
					text, pauseValues, eventValues, colorSwitchValues.ToArray()) {
					EventValues = keysValues,
					config = config
				};
				speech.onFinish += create.CurrentEventQueue.AddNextEvent;
				create.CurrentEventQueue.Enqueue(speech);
			}

			// Now add second anim
			var secondAnim = Option.GetMaybe(animList, 1);
			if (secondAnim.HasValue) {
				string animationName = secondAnim.Value;
				if (int.TryParse(animationName, out animNum)) {
					var spriteSetAnim = new ChangeSpriteAnimation(
						create.CurrentEventQueue, spriteName, animNum, true);
					spriteSetAnim.onFinish += create.CurrentEventQueue.AddNextEvent;
					create.CurrentEventQueue.Enqueue(spriteSetAnim);
				} else {
					var spriteSetAnim = new ChangeSpriteAnimation(
						create.CurrentEventQueue, spriteName, animationName, true, -1);
					spriteSetAnim.onFinish += create.CurrentEventQueue.AddNextEvent;
					create.CurrentEventQueue.Enqueue(spriteSetAnim);
				}
			}
		}

		[DialogueEvent(-1, 1, -1, ">> book")]
		void CreateBook(EventCreationCache create, EventStringReader re) {
			// The book event gets the reader itself and reads its own argument lines.
			var book = new BookEvent(create.CurrentEventQueue, re);
			book.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(book);
		}

		[DialogueEvent(0, 1, -1, ">> create bonfire menu", ">> bonfire menu")]
		void CreateBonfireMenu(EventCreationCache create, EventStringReader re) {
			// After the ID, each line up to IsNewEvent must be "text|label" with exactly one '|',
			// or creation stops with an ArgumentException.
			string uniqueID = re.ReadLine();

			List<string> alternativeTexts = new List<string>();
			List<string> alternativeLabels = new List<string>();

			while (!IsNewEvent(re.PeekLine())) {
				string line = re.ReadLine();
				string[] splits = line.Split('|');
				if (splits.Length != 2) {
					throw new ArgumentException(
						"Please give a text and a label separated by a comma for each line of the bonfire menu alternatives.");
				}

				string text = splits[0];
				string label = splits[1];
				alternativeTexts.Add(text);
				alternativeLabels.Add(label);
			}

			GameEvent bonfire = new BonfireMenuEvent(create.CurrentEventQueue, uniqueID,
				alternativeTexts.ToArray(), alternativeLabels.ToArray());
			bonfire.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(bonfire);
		}

		/// <summary>
		/// Throws whenever it is called, so a script that reaches this handler fails to load.
		/// </summary>
		void CreateShowEntireMap(EventCreationCache create, EventStringReader re) {
			throw new Exception("Throw map event is obsolete.");
		}

		[DialogueEvent(-1, 4, 4, ">> gunner speech")]
		void CreateGunnerSpeech(EventCreationCache create, EventStringReader re) {
			// Reads exactly four lines of "text|time". A missing time leaves that entry at 0, and
			// int.Parse throws on a time that is not a number.
			var texts = new string[4];
			var times = new int[4];

			for (int i = 0; i < 4; i++) {
				string line = re.ReadLine();
				var values = line.Split("|".ToCharArray());
				texts[i] = ReplaceText(values[0]);
				if (values.Length > 1) {
					times[i] = int.Parse(values[1]);
				}
			}
			GameEvent gunnerSpeech = new ShowSpeechBubble(create.CurrentEventQueue, texts,
				times);
			gunnerSpeech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(gunnerSpeech);
		}

		[DialogueEvent(0, 1, 1, ">> timed speech no arrow")]
		void CreateTimedSpeechNoArrow(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			// Starting from the cache's config, this variant hides both the pointer arrow and the
			// continue arrow.
			config.hideArrow = true;
			config.hideContinueArrow = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};

			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, 1, ">> timed speech", ">> speech timed")]
		void CreateTimedSpeech(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			// Only the continue arrow is hidden; the pointer arrow stays.
			config.hideContinueArrow = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};

			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, 1, ">> timed speech instant no arrow", ">> speech timed instant no arrow")]
		void CreateTimedSpeechInstantNoArrow(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			config.hideArrow = true;
			// instant is set together with both arrows hidden; the next handler sets it with the
			// pointer arrow kept.
			config.instant = true;
			config.hideContinueArrow = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};

			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, 1, ">> timed speech instant", ">> speech timed instant")]
		void CreateTimedSpeechInstant(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			config.instant = true;
			config.hideContinueArrow = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};

			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, -1, ">> speech no pause")]
		void CreateTimedSpeechNoPause(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			config.hideContinueArrow = true;
			config.noStop = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};

			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, -1, ">> speech timed hide arrow")]
		void CreateSpeechTimedHideArrow(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			config.hideContinueArrow = true;
			config.hideArrow = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};

			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, 1, ">> narration textbox")]
		void CreateNarrationTextbox(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			text = ReplaceText(text);
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			config.hideContinueArrow = true;
			config.hideArrow = true;
			// StaticPlacement is set along with both arrows hidden.
			config.StaticPlacement = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};
			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}

		[DialogueEvent(0, 1, 1, ">> empty narration bubble")]
		void CreateEmptyNarrationBubble(EventCreationCache create, EventStringReader re) {
			string spriteName = re.ReadLine();
			string text = re.ReadLine();
			int timeInMilliseconds = int.Parse(re.ReadLine());
			// A fourth line names the text color, matched case-insensitively; any name other than
			// the five listed leaves it white.
			string color = re.ReadLine();
			text = ReplaceText(text);
			Color actualColor = Color.White;
			switch(color.ToUpperInvariant()) {
				case "WHITE":
					actualColor = Color.White;
					break;
				case "BLACK":
					actualColor = Color.Black;
					break;
				case "RED":
					actualColor = Color.Red;
					break;
				case "BLUE":
					actualColor = Color.Blue;
					break;
				case "GREEN":
					actualColor = Color.Green;
					break;
			}
			var pauseValues = new Dictionary<int, int>();
			var colorSwitchValues = new List<int>();
			var eventValues = new Dictionary<int, int>();
			ParseSpeech(ref text, pauseValues, colorSwitchValues);
			var config = create.GetConfig();
			config.hideArrow = true;
			config.StaticPlacement = true;
			// The color is applied through the config together with removing the bubble
			// background.
			config.SetNoBackgroundAndTextColor(actualColor);
			config.hideContinueArrow = true;
			GameEvent speech = new ShowSpeechBubble(create.CurrentEventQueue, spriteName,
				text, pauseValues, eventValues, colorSwitchValues.ToArray(), timeInMilliseconds) {
				config = config
			};
			speech.onFinish += create.CurrentEventQueue.AddNextEvent;
			create.CurrentEventQueue.Enqueue(speech);
		}
	}

}
