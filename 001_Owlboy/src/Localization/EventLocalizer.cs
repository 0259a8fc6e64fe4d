/*
 * Translates game event dialogue using a loaded language's rows of event name, line number,
 * original line and translation. The constructor builds two tables from the same rows. One is a
 * per-event map from line number to a block of translated lines, used by Translate. The other is a
 * flat map keyed by event name plus original text plus occurrence count, used by TranslateDirect.
 * TranslateDirect finds dialogue through trigger lines gathered by reflection from DialogueEvent
 * attributes on GameEventCreator. CompareTranslations runs both methods and stops in the debugger
 * where they disagree.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.GameEvents;
using System.Reflection;
using System;

namespace Owlboy.Localization
{
    // General localization utility class, uses SingleEventLocalization for handling
    // key-value pairs of event dialogue
    public class EventLocalizer
    {
        /// <summary>
        /// Maps an event name to its line-numbered blocks; names match case-insensitively.
        /// </summary>
        private readonly Dictionary<string, SingleEventLocalization> lookup = new Dictionary<string, SingleEventLocalization>(System.StringComparer.OrdinalIgnoreCase);

        // Key: The original event line
        // Value: The translated event line
        private readonly Dictionary<string, string> directLookup = new Dictionary<string, string>();

        /// <summary>
        /// Built once for the type; maps each trigger line declared in a DialogueEvent attribute to
        /// that attribute, with later duplicates overwriting earlier ones.
        /// </summary>
        private static Dictionary<string, DialogueEvent> dialogueToEvent = CreateEventMetadataLookup();

        public static List<string> LinesInOrder = new List<string>();

        /// <summary>
        /// The four lists are indexed together, so row i of each describes the same dialogue line,
        /// and rows are grouped by runs of the same event name.
        /// </summary>
        public EventLocalizer(FullLanguage lang)
        {
            var originalDialogue = lang.originalDialogue;
            var lineNumbers = lang.lineNumbers;
            var eventNames = lang.eventNames;
            var translatedDialogue = lang.translatedDialogue;

            // With no event names both tables stay empty, and every translation call leaves lines
            // as they are.
            if (eventNames.Count < 1)
                return;

            string currentEvent = eventNames[0];

            // For duplicate dialogue insertion
            Dictionary<string, int> dialogueCounter = new Dictionary<string, int>();

            // Create direct translations lookup
            directLookup.Clear();
            for (int i = 0; i < originalDialogue.Count; i++)
            {
                string eventName = eventNames[i];
                string original = originalDialogue[i];
                string trans = translatedDialogue[i];

                if (eventName != currentEvent)
                {
                    currentEvent = eventName;
                    dialogueCounter.Clear();
                }

                var eventNameLowercase = eventName.ToLowerInvariant();

                // In occurrence numbering, the first copy of a line gets no suffix, the second
                // gets 2 and the third gets 3. For event Intro with a line Hi appearing twice, the
                // keys are introHi and introHi2. The count restarts whenever the event name
                // changes between rows.
                int counter = 0;
                if (dialogueCounter.ContainsKey(original))
                {
                    counter = dialogueCounter[original] + 1;
                    dialogueCounter[original] = counter;
                }
                else
                {
                    dialogueCounter[original] = 1;
                }

                string categoryName = eventNameLowercase;
                string lineContents = categoryName + original;
                if (counter > 1)
                    lineContents += counter.ToString();

                // A blank translation of a non-blank line falls back to the original text, so the
                // key still resolves.
                if (string.IsNullOrWhiteSpace(trans) && !string.IsNullOrWhiteSpace(original))
                    trans = original;
                directLookup[lineContents] = trans;
            }

            List<string> eventStrings = new List<string>();
            SingleEventLocalization last = new SingleEventLocalization();
            // Consecutive rows with the same event and line number are gathered into one block,
            // which is stored when the line number or event changes. Rows (E,5,a), (E,5,b),
            // (E,9,c), (F,2,d) give E with 5 mapped to [a,b] and 9 to [c], and F with 2 mapped to
            // [d].
            for (int i = 0; i < originalDialogue.Count; i++)
            {
                string eventName = eventNames[i];
                string original = originalDialogue[i];
                int lineNumber = lineNumbers[i];
                string translated = translatedDialogue[i];

                if (string.IsNullOrWhiteSpace(translated) && !string.IsNullOrWhiteSpace(original))
                {
                    eventStrings.Add(original);
                }
                else
                    eventStrings.Add(translated);

                if (i + 1 < originalDialogue.Count)
                {
                    string possiblyNewEventName = eventNames[i + 1];
                    if (possiblyNewEventName != eventName) // This is new event
                    {
                        last.AddAtLineNumber(lineNumber, eventStrings.ToArray());
                        lookup[eventName] = last;
                        eventStrings.Clear();

                        // If the next event already has an entry, its blocks are extended rather
                        // than replaced.
                        if (!lookup.ContainsKey(possiblyNewEventName))
                        {
                            last = new SingleEventLocalization();
                        }
                        else last = lookup[possiblyNewEventName];
                    }
                    else if (lineNumbers[i + 1] != lineNumber)
                    {
                        last.AddAtLineNumber(lineNumber, eventStrings.ToArray());
                        eventStrings.Clear();
                    }
                }
            }

            // The loop never stores the final block, so it is stored here under the last row's
            // event and line number.
            string lastEventName = eventNames.Last();
            int lastLineNumber = lineNumbers.Last();

            last.AddAtLineNumber(lastLineNumber, eventStrings.ToArray());
            lookup[lastEventName] = last;
        }

        public void Clear()
        {
            lookup.Clear();
            directLookup.Clear();
        }

        private static Dictionary<string, DialogueEvent> CreateEventMetadataLookup()
        {
            Type creatorType = typeof(GameEventCreator);

            var methods = creatorType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var attrs = from m in methods
                        select m.GetCustomAttributes(typeof(DialogueEvent), false);

            // key: first line of dialogue in the event
            // value: the event containing this line
            var triggerLineToAttribute = new Dictionary<string, DialogueEvent>();
            foreach (var attr in attrs)
            {
                foreach (var item in attr)
                {
                    var dialogueAttribute = (DialogueEvent)item;
                    var lines = dialogueAttribute.TriggerLines;
                    foreach (string line in lines)
                    {
                        triggerLineToAttribute[line] = dialogueAttribute;
                    }
                }
            }

            return triggerLineToAttribute;
        }

        // This could almost be replaced with directLookup.TryGetValue, however eventLines has more
        // dialogue lines than originalDialogue used in directLookup, so this simply faster translates
        // the dialogue that would've not been translated in the other method.
        public void TranslateDirect(string eventName, string[] eventLines)
        {
            // directLookup keys are in lowercase
            var eventNameLowercase = eventName.ToLowerInvariant();

            // For duplicate dialogue insertion
            // directLookup uses lowercase
            Dictionary<string, int> dialogueCounter = new Dictionary<string, int>();

            for (int lineIndex = 0; lineIndex < eventLines.Length; lineIndex++) // Go through the call order of event lines.
            {
                string line = eventLines[lineIndex];
                // The line is trimmed and lowercased only to match trigger lines. The translation
                // keys below use the trimmed line with its case kept, plus the lowercased event
                // name.
                string key = line.Trim().ToLowerInvariant();

                DialogueEvent ev;
                if (key.StartsWith(">>") && dialogueToEvent.TryGetValue(key, out ev)) // If we start a dialogue event.
                {
                    // Example: a trigger at index 10 with LinesBeforeDialogue 1 and
                    // NumDialogueLines 3 gives start 12 and end 15. The fixed branch translates
                    // indices 12 through 15 inclusive, and the scan resumes at 16.
                    int dialogueStart = lineIndex + 1 + ev.LinesBeforeDialogue; // The start is offset by the value in the attribute.
                    int dialogueEnd = dialogueStart + ev.NumDialogueLines; // The end is offset by the number of dialogue lines in the attribute (or until the next subevent as -1 means special script)
                    int newLineIndex = dialogueStart;

                    if (ev.NumDialogueLines == -1)
                    {
                        // Open-ended dialogue runs until the next line GameEventCreator.IsNewEvent
                        // accepts. Setting the index to one before that line lets the outer loop
                        // process it as a possible trigger.
                        for (int i = dialogueStart; i < eventLines.Length; i++)
                        {
                            var eventLine = eventLines[i].Trim();

                            var isNewEvent = GameEventCreator.IsNewEvent(eventLine);
                            if (!isNewEvent) // We have not hit the next subevent
                            {
                                var lineContents = eventNameLowercase + eventLine;

                                int counter = 0;
                                // Uses the same numbering as the constructor, counted across the
                                // whole call, so a repeated line gets the same suffix as its row
                                // in directLookup.
                                if (dialogueCounter.ContainsKey(eventLine))
                                {
                                    counter = dialogueCounter[eventLine] + 1;
                                    dialogueCounter[eventLine] = counter;
                                }
                                else
                                {
                                    dialogueCounter[eventLine] = 1; // English line exists at least once
                                }

                                if (counter > 1)
                                    lineContents += counter.ToString();

                                string trans;
                                if (directLookup.TryGetValue(lineContents, out trans))
                                {
                                    // Lines without a matching key keep their text; the array is
                                    // changed in place.
                                    eventLines[i] = trans;
                                }
                            }
                            else
                            {
                                newLineIndex = i - 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = dialogueStart; i <= dialogueEnd; i++)
                        {
                            var eventLine = eventLines[i].Trim();
                            var lineContents = eventNameLowercase + eventLine;

                            int counter = 0;
                            if (dialogueCounter.ContainsKey(eventLine))
                            {
                                counter = dialogueCounter[eventLine] + 1;
                                dialogueCounter[eventLine] = counter;
                            }
                            else
                            {
                                dialogueCounter[eventLine] = 1; // English line exists at least once
                            }

                            if (counter > 1)
                                lineContents += counter.ToString();

                            string trans;
                            if (directLookup.TryGetValue(lineContents, out trans))
                            {
                                eventLines[i] = trans;
                            }
                        }
                        newLineIndex = dialogueEnd;
                    }

                    lineIndex = newLineIndex; // lineIndex will be increased by the for loop so assign (lastLineIndex - 1)
                }
            }
        }

        public void CompareTranslations(string eventName, string[] eventLines)
        {
            // directLines gets its own copy, so TranslateDirect and Translate each start from the
            // same untranslated lines; eventLines itself ends up holding the Translate result.
            string[] originalLines = new string[eventLines.Length], directLines = new string[eventLines.Length];
            System.Array.Copy(eventLines, directLines, eventLines.Length);
            System.Array.Copy(eventLines, originalLines, eventLines.Length);
            TranslateDirect(eventName, directLines);
            Translate(eventName, eventLines);
            for (int i = 0; i < eventLines.Length; i++)
            {
                string l = eventLines[i];
                string d = directLines[i];
                // Breaks into the debugger at every line where the two methods disagree.
                if (!l.Equals(d))
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }

        // Pass an empty array of strings for it to fill with the translation
        public void Translate(string eventName, string[] eventLines)
        {
            // An unknown event name, compared without regard to case, leaves the lines untouched.
            Option<SingleEventLocalization> maybeLoc = lookup.GetMaybe(eventName);
            var loc = maybeLoc.OrElse(null);
            loc?.Translate(eventName, eventLines);
        }

        public HashSet<char> GetCharSet()
        {
            var charSet = new HashSet<char>();
            // English returns an empty set; for other languages the set covers only the block
            // table, not directLookup.
            if (Localizer.Lang != null && Localizer.Lang.Language == "en")
                return charSet;

            foreach (SingleEventLocalization locale in lookup.Values)
            {
                foreach (string str in locale.Lines)
                {
                    for (int c = 0; c < str.Length; c++)
                    {
                        char cc = str[c];
                        charSet.Add(cc);
                    }
                }
            }

            return charSet;
        }

        // Private helper class
        // for each localizer, the lookup has key/value pairs of a single event
        // where the value has key/value pairs of
        // the index the line in the event and the localized event line
        private class SingleEventLocalization
        {
            /// <summary>
            /// Maps the line number of a block's first line to the translated lines that start
            /// there.
            /// </summary>
            readonly Dictionary<int, string[]> lookup;

            /***** - Public parts - *****/
            public SingleEventLocalization()
            {
                lookup = new Dictionary<int, string[]>();
            }

            public System.Collections.Generic.IEnumerable<string> Lines
            {
                get
                {
                    foreach (string[] v in lookup.Values)
                        foreach (string value in v)
                            yield return value;
                }
            }

            public void Translate(string eventName, string[] lines)
            {
                // Each block is written over consecutive slots starting at its line number, so key
                // 9 with [c,d] sets slots 9 and 10. Every target slot is read before it is
                // written, so it must already hold a non-null string. Slots starting with // keep
                // their text but still use up a translated entry.
                foreach (var pair in lookup)
                {
                    int index = pair.Key;
                    string[] translatedLine = pair.Value;

                    int start = index;
                    int counter = 0;
                    for (int i = start; i < start + translatedLine.Length; i++)
                    {
                        if (!lines[i].StartsWith("//"))
                        {
                            lines[i] = translatedLine[counter];
                        }
                        counter++;
                    }
                }
            }

            public void AddAtLineNumber(int lineNumber, string[] lines)
            {
                // A second block at the same line number replaces the first.
                lookup[lineNumber] = lines;
            }
        }
    }
}
