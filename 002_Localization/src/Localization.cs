/*
 * Builds localization support files from a dialog-driven tool. Main only opens the
 * LocalizerChoices form; the static Analysis members do the work, reporting progress through
 * counters shared with ContentAnalysis and failures through errorMessage. Dialogue is exported
 * from compiled event assets to a text overview, and language codes are read from a translations
 * CSV. Sprite font descriptions come either from CSV translations or from per-locale default.ini
 * and dialogueOverview.txt files. Each font path gathers a character set, adds a fixed basic set,
 * strips angle and square brackets, and passes the set to WriteSpriteFont, which turns the sorted
 * characters into contiguous character regions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using Owlboy.ScreenManagement;
using Owlboy.Localization;

namespace Localization {
	public class Program {
		/// <summary>
		/// Windows Forms dialogs expect the main thread to be a single-threaded apartment.
		/// </summary>
		[STAThread]
		public static void Main(string[] args) {
			var choices = new LocalizerChoices();
			choices.ShowDialog();
		}
	}

	class Analysis {
		/// <summary>
		/// These wrappers read and write the progress state stored in ContentAnalysis, so counters
		/// changed here and inside ContentAnalysis calls are the same values.
		/// </summary>
		public static int progressCounter { get { return ContentAnalysis.progressCounter; } set { ContentAnalysis.progressCounter = value; } }
		public static int numSteps { get { return ContentAnalysis.numSteps; } set { ContentAnalysis.numSteps = value; } }
		public static float progressRatio { get { return ContentAnalysis.progressRatio; } set { ContentAnalysis.progressRatio = value; } }
		/// <summary>
		/// Reset to null at the start of most operations and set on failure, so callers check it
		/// after each call returns.
		/// </summary>
		public static string errorMessage;
		public static int lineSpacing;
		public static int fontSize;
		public static string fontName = "float";
		public static string spriteFontDirectory;

		public static void IncrementCounter() {
			ContentAnalysis.IncrementCounter();
		}

		/// <summary>
		/// Static and never cleared by StripUnusedEvents, so text from earlier calls stays in the
		/// builder.
		/// </summary>
		static readonly StringBuilder Text = new StringBuilder("");
		static void StripUnusedEvents(List<FileInfo> eventFiles) {
			progressCounter=0;
			progressRatio=0;
			var cur = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Scans every subdirectory three levels above the executable's folder for .ini, .lvl
			// and .cs files.
			var paths = Directory.EnumerateFiles(cur.Parent.Parent.Parent.FullName, "*.*", SearchOption.AllDirectories)
				.Where(s => s.EndsWith(".ini", StringComparison.OrdinalIgnoreCase) ||
							s.EndsWith(".lvl", StringComparison.OrdinalIgnoreCase) ||
							s.EndsWith(".cs",  StringComparison.OrdinalIgnoreCase)).ToList();
			numSteps = paths.Count;
			foreach (var file in paths) {
				// Paths containing "AutoSave" are skipped, but the counter still advances so
				// progress reaches numSteps.
				if (!file.Contains("AutoSave")) Text.Append( File.ReadAllText(file) );
				IncrementCounter();
			}
			string all = Text.ToString();

			//Now remove all events
			var remove = new List<FileInfo>();
			numSteps = eventFiles.Count;
			progressCounter=0;
			foreach (var file in eventFiles) {
				var name = file.Name;
				// This is a plain substring test on the file name with its extension, so a file
				// stays listed only if that exact name appears nowhere in the gathered text.
				if (all.Contains(name))
					remove.Add(file);
				IncrementCounter();
			}
			// Removal happens in a second loop because changing eventFiles while enumerating it
			// would throw.
			foreach (var file in remove) {
				eventFiles.Remove(file);
			}
		}
		public static void WriteDialogueTexts(string savePath) {
			errorMessage=null;
			try {
				progressCounter = 0;
				progressRatio = 0;
				numSteps = 0;

				var sceneContentDir = new DirectoryInfo( Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName, "Content", "Events") );
				var files = sceneContentDir.GetFiles("*.xnb", SearchOption.AllDirectories).ToList();

				numSteps = files.Count;

				// Entries come back in the order GetDialogueInfos returns them, and the writer
				// below relies on that order to group headers.
				List<FileDialogueInfo> result = ContentAnalysis.GetDialogueInfos(files);

				using (var sw = new StreamWriter(savePath, append: false))
				{
					string lastFile = null;
					int lineCount = 0;
					foreach (var fileinfo in result)
					{
						if(fileinfo.fileName!=lastFile) {
							sw.WriteLine(fileinfo.fileName+" :: "+fileinfo.startLine);
						} else {
							sw.WriteLine(":: "+fileinfo.startLine);
						}
						sw.WriteLine(fileinfo.speaker);
						foreach (var line in fileinfo.originalLines)
						{
							sw.WriteLine(line);
							lineCount++;
						}
						sw.WriteLine();

						lastFile = fileinfo.fileName;
					}

					// The total counts only dialogue lines, not headers, speaker lines or blank
					// separators.
					sw.WriteLine("Number of lines: "+lineCount);
				}
			}
			catch (Exception e) {
				errorMessage = "Encountered an unexpected problem.\nPlease report the following to Harbor Games:\n "+e.Message;
			}
		}

		public static List<string> GetLanguages() {
			//Search filesystem for csv file
			var content = new DirectoryInfo(Path.Combine("Content","Localizations"));
			FileInfo info = null;
			// Like GenerateSpriteFontFromCSV, this resolves Content/Localizations against the
			// current working directory, not the executable's folder as WriteDialogueTexts does.
			if (content.Name == "Localizations") {
				var files = content.GetFiles("Translations.csv", SearchOption.TopDirectoryOnly);
				if (files.Length > 0) info = files[0];
			}
			if (info==null) {
				errorMessage = "Couldn't find the CSV file.";
				return null;
			} else {
				var languages = CSV.DetectLanguages(info.FullName).ToList();
				// The "en" column is excluded, so only the other language codes are offered.
				languages.Remove("en");
				return languages;
			}
		}

		public static void GenerateSpriteFontFromCSV(string language, string directoryToSaveIn) {
			errorMessage=null;
			progressCounter = 0;
			progressRatio = 0;

			//Search filesystem for csv file
			var content = new DirectoryInfo(Path.Combine("Content","Localizations"));
			FileInfo info = null;
			if (content.Name == "Localizations") {
				var files = content.GetFiles("Translations.csv", SearchOption.TopDirectoryOnly);
				if (files.Length > 0) info = files[0];
			}
			if (info==null) {
				errorMessage = "Couldn't find the CSV file.";
				return;
			}

			//Prepare data stores
			var csv = new CSV(info.FullName);
			var languages = CSV.DetectLanguages(info.FullName).ToList();
			languages.Remove("en");

			foreach (var lang in languages) {
				// A null language means every detected language is processed.
				if (language!=null && lang!=language) continue;
				var fullLang = new FullLanguage(lang, csv);
				var locUnit = new LocalizationUnit(fullLang);
				var locEvent = new EventLocalizer(fullLang);

				// With a null language, every language writes to the same two files in
				// directoryToSaveIn, so the last one processed is what remains.
				WriteFontExtent( Localizer.GetCharSet(locUnit, locEvent), directoryToSaveIn );
			}
			// The ratio is set to 1 directly because this loop never increments the counter.
			progressRatio = 1;
		}

		public static void GenerateSpriteFont() {
			errorMessage=null;
			progressCounter = 0;
			progressRatio = 0;

			//Search filesystem for language ini files
			var content = new DirectoryInfo(spriteFontDirectory);
			var found = new List<DirectoryInfo>();
			// When a Localizations folder is chosen, each subfolder holding exactly one
			// default.ini and one dialogueOverview.txt becomes a candidate; any other folder is
			// tried on its own.
			if (content.Name == "Localizations") {
				foreach (var inDir in content.GetDirectories()) {
					var files = inDir.GetFiles("default.ini");
					var overview = inDir.GetFiles("dialogueOverview.txt");
					if (files.Length == 1 && overview.Length == 1) found.Add(inDir);
				}
			} else {
				found.Add(content);
			}

			// Stays true until at least one folder is processed, and that true value triggers the
			// error below.
			bool dirsHaveRelevantFiles = true;
			foreach (var folder in found) {
				var files = folder.GetFiles("default.ini");
				var overview = folder.GetFiles("dialogueOverview.txt");
				if (files.Length == 1 && overview.Length==1) {
					var file = files[0];
					var dialogueLines = ContentAnalysis.ParseDialogueFile(File.ReadAllLines(overview[0].FullName));
					var menuLines = ContentAnalysis.ParseMenuFile(File.ReadAllLines(file.FullName));

					var mergedLines = new List<string>();
					mergedLines.AddRange(dialogueLines);
					mergedLines.AddRange(menuLines);
					WriteFontExtentForLocale( mergedLines, folder.FullName );
					dirsHaveRelevantFiles = false;
				}
				IncrementCounter();
			}
			if (dirsHaveRelevantFiles) {
				errorMessage = "Please choose a folder that has both a default.ini and a dialogueOverview.txt";
				return;
			}
		}
		private static void WriteSpriteFont(HashSet<char> hashset, string folder) {
			var chars = hashset.ToList();
			// Sorting by code point puts neighbouring characters next to each other, so runs can
			// be found with one pass.
			chars.Sort((a,b) => ((int)a).CompareTo(((int)b)) );

			var newFile = Path.Combine(folder, "SpriteFont1.spritefont");
			var configFile = Path.Combine(folder, "speechBubbleConfig.ini");

			string ranges = "";
			if (chars.Count > 0) {
				var first = chars.First();
				char lasso = first;
				// Each gap larger than one closes the current run. For example, sorted A, B, C, E
				// closes A–C when it reaches the C to E gap and starts a new run at E. The last
				// run, E–E, is emitted after the loop.
				for (int i = 0; i < chars.Count-1; i++) {
					char current = chars[i];
					char next = chars[i+1];

					lasso = current;

					if (next-current > 1) {
						ranges += GetCharacterRange(first, lasso);
						first = next;
					}
				}
				// The final run always ends at the last character. A single character produces one
				// region from that character to itself; an empty set produces no regions.
				lasso = chars[chars.Count-1];
				ranges += GetCharacterRange(first, lasso);
			}

			var file = string.Format(
@"<?xml version=""1.0"" encoding=""utf-8""?>
<!--
This file contains an xml description of a font, and will be read by the XNA
Framework Content Pipeline. Follow the comments to customize the appearance
of the font in your game, and to change the characters which are available to draw
with.
-->
<XnaContent xmlns:Graphics=""Microsoft.Xna.Framework.Content.Pipeline.Graphics"">
  <Asset Type=""Graphics:FontDescription"">

    <!--
    Modify this string to change the font that will be imported. Redistributable sample
    fonts are available at http://go.microsoft.com/fwlink/?LinkId=104778&clcid=0x409.
    -->
    <FontName>{2}</FontName>

    <!--
    Size is a float value, measured in points. Modify this value to change
    the size of the font.
    -->
    <Size>{1}</Size>

    <!--
    Spacing is a float value, measured in pixels. Modify this value to change
    the amount of spacing in between characters.
    -->
    <Spacing>1.5</Spacing>

    <!--
    UseKerning controls the layout of the font. If this value is true, kerning information
    will be used when placing characters.
    -->
    <UseKerning>false</UseKerning>

    <!--
    Style controls the style of the font. Valid entries are ""Regular"", ""Bold"", ""Italic"",
    and ""Bold, Italic"", and are case sensitive.
    -->
    <Style>Regular</Style>
    
    <!--
    CharacterRegions control what letters are available in the font. Every
    character from Start to End will be built and made available for drawing. The
    default range is from 32, (ASCII space), to 126, ('~'), covering the basic Latin
    character set. The characters are ordered according to the Unicode standard.
    See the documentation for more information.
    -->
    <CharacterRegions>
{0}
    </CharacterRegions>
  </Asset>
</XnaContent>", ranges, fontSize, fontName);

			var configText =
string.Format(@"[Config]
LineSpacing={0}
", lineSpacing);

			File.WriteAllText(newFile, file);
			File.WriteAllText(configFile, configText);
		}
		private static string GetCharacterRange(char start, char end) {
			// Start and End hold the literal characters, so XML-special ones such as & and " are
			// escaped as entities.
			return string.Format("      <CharacterRegion><Start>{0}</Start><End>{1}</End></CharacterRegion>\n", System.Security.SecurityElement.Escape(start.ToString()), System.Security.SecurityElement.Escape(end.ToString()));
		}

		private static void WriteFontExtent(string charset, string folder) {
			var all = new HashSet<char>();
			foreach (var c in charset) all.Add(c);
			// This fixed set is added to every font, even when no text uses these characters.
			foreach (var c in "ABCDEFGHIJKLMNOPQRSTUVWXYZ.,-;:_*\\+=()/&%¤#\"!|§abcdefghijklmnopqrstuvwxyz0123456789") all.Add(c); //Always include these

			// Angle and square brackets are left out of the generated font even if the text
			// contains them.
			all.Remove('<');
			all.Remove('>');

			all.Remove('[');
			all.Remove(']');
			
			WriteSpriteFont(all, folder);
		}

		/// <summary>
		/// Characters are collected from every merged dialogue and menu line, so the font covers
		/// exactly what those files use plus the fixed set.
		/// </summary>
		private static void WriteFontExtentForLocale(IEnumerable<string> dialogueLines, string folder=null) {
			var all = new HashSet<char>();
			foreach (var line in dialogueLines) {
				foreach (var c in line) all.Add(c);
			}
			foreach (var c in "ABCDEFGHIJKLMNOPQRSTUVWXYZ.,-;:_*\\+=()/&%¤#\"!|§abcdefghijklmnopqrstuvwxyz0123456789") all.Add(c); //Always include these

			all.Remove('<');
			all.Remove('>');

			all.Remove('[');
			all.Remove(']');

			WriteSpriteFont(all, folder);
		}
	}
}
