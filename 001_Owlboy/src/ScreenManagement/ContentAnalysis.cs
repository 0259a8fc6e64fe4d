using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GamedevUtility;
using Owlboy.GameEvents;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// Reads the game's content for the localization tool: the dialogue of the event files, the
    /// dialogue overview the tool writes, and the menu texts of a locale. The counters report the
    /// progress of a job to the tool's window.
    /// </summary>
    public static class ContentAnalysis
    {
        public static int progressCounter;
        public static int numSteps;
        public static float progressRatio;

        public static void IncrementCounter()
        {
            progressCounter++;
            progressRatio = numSteps > 0 ? progressCounter / (float)numSteps : 1f;
        }

        /// <summary>
        /// One entry for each dialogue event in the files, grouped by file in file order. A
        /// dialogue event starts at a line that is a trigger line of a [DialogueEvent] on
        /// GameEventCreator; its lines are found as EventLocalizer.TranslateDirect finds them.
        /// </summary>
        public static List<FileDialogueInfo> GetDialogueInfos(List<FileInfo> files)
        {
            var triggers = GetDialogueTriggers();
            var result = new List<FileDialogueInfo>();
            foreach (var file in files)
            {
                string[] lines = ReadEventText(file.FullName).Replace("\r", "").Split('\n');
                string fileName = Path.GetFileNameWithoutExtension(file.Name);
                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    string key = lines[lineIndex].Trim().ToLowerInvariant();
                    DialogueEvent ev;
                    if (!key.StartsWith(">>") || !triggers.TryGetValue(key, out ev)) continue;

                    int dialogueStart = lineIndex + 1 + ev.LinesBeforeDialogue;
                    var dialogue = new List<string>();
                    if (ev.NumDialogueLines == -1)
                    {
                        for (int i = dialogueStart; i < lines.Length && !GameEventCreator.IsNewEvent(lines[i].Trim()); i++)
                            dialogue.Add(lines[i].Trim());
                    }
                    else
                    {
                        for (int i = dialogueStart; i <= dialogueStart + ev.NumDialogueLines && i < lines.Length; i++)
                            dialogue.Add(lines[i].Trim());
                    }

                    int nameLine = lineIndex + 1 + ev.NameIndex;
                    string speaker = ev.NameIndex >= 0 && nameLine < lines.Length ? lines[nameLine].Trim() : "";
                    result.Add(new FileDialogueInfo(ev, fileName, dialogue, dialogueStart, speaker));
                }
                IncrementCounter();
            }
            return result;
        }

        /// <summary>
        /// The dialogue lines of an overview written by the tool: each block is a header
        /// ("file :: line" or ":: line"), the speaker, the lines and a blank line; the last line
        /// counts the lines.
        /// </summary>
        public static IEnumerable<string> ParseDialogueFile(string[] lines)
        {
            var result = new List<string>();
            int i = 0;
            while (i < lines.Length)
            {
                string header = lines[i];
                if (header.StartsWith("Number of lines:")) break;
                if (!header.Contains(":: "))
                {
                    i++;
                    continue;
                }
                // The header and the speaker are skipped; the lines run to the blank line.
                i += 2;
                for (; i < lines.Length && lines[i].Length > 0; i++)
                    result.Add(lines[i]);
                i++;
            }
            return result;
        }

        /// <summary>
        /// The texts of a locale's menu INI: the values of its [locale] section.
        /// </summary>
        public static IEnumerable<string> ParseMenuFile(string[] lines)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines))))
            {
                var ini = new INI(stream);
                return ini.GetEntries("locale").Select(e => e.value).ToList();
            }
        }

        /// <summary>
        /// Trigger line (lowercase) to the dialogue attribute of the GameEventCreator method that
        /// reads it.
        /// </summary>
        private static Dictionary<string, DialogueEvent> GetDialogueTriggers()
        {
            var triggers = new Dictionary<string, DialogueEvent>();
            var methods = typeof(GameEventCreator).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var method in methods)
                foreach (DialogueEvent attribute in method.GetCustomAttributes(typeof(DialogueEvent), false))
                    foreach (string line in attribute.TriggerLines)
                        triggers[line] = attribute;
            return triggers;
        }

        /// <summary>
        /// The text of an event file: a plain text file, or an uncompressed XNB holding one
        /// string (its type readers are skipped).
        /// </summary>
        private static string ReadEventText(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length < 10 || bytes[0] != 'X' || bytes[1] != 'N' || bytes[2] != 'B')
                return Encoding.UTF8.GetString(bytes);

            if ((bytes[5] & 0x80) != 0)
                throw new InvalidDataException("Compressed XNB files are not read: " + path);

            using (var reader = new BinaryReader(new MemoryStream(bytes, 10, bytes.Length - 10), Encoding.UTF8))
            {
                int readerCount = Read7BitInt(reader);
                for (int i = 0; i < readerCount; i++)
                {
                    reader.ReadString();
                    reader.ReadInt32();
                }
                Read7BitInt(reader); // shared resources
                Read7BitInt(reader); // type reader of the asset
                return reader.ReadString();
            }
        }

        private static int Read7BitInt(BinaryReader reader)
        {
            int result = 0;
            int shift = 0;
            byte b;
            do
            {
                b = reader.ReadByte();
                result |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return result;
        }
    }
}
