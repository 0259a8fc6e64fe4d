/*
 * Parses a translation CSV into parallel lists for one locale. The constructor first checks that
 * each row has as many cells as the first row, and throws CSVVerificationException with the faulty
 * row rebuilt as text if one does not. It then reads each data row's event name, original text,
 * translated text and line number. Finally it splits them: rows whose event name is "default.ini"
 * become menu texts, and all others stay dialogue together with their event name and line number.
 * Localizer.SetLanguage builds one of these for each non-English load and hands it to its lookup
 * units.
 */
using GamedevUtility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.Localization
{
    /// <summary>
    /// Raised by FullLanguage when a row's cell count differs from the first row's; Localizer shows
    /// FaultyLineNumber on screen when it catches one.
    /// </summary>
    public class CSVVerificationException : Exception
    {
        /// <summary>
        /// Holds the whole "Error found at line: N" text with N one-based, not a bare number;
        /// FaultyLine holds the row's cells rejoined with commas.
        /// </summary>
        public String FaultyLineNumber;
        public String FaultyLine;

        public CSVVerificationException(String message)
            : base(message)
        {
        }
    }

    public class FullLanguage
    {
        //order matters
        public readonly List<string> originalDialogue;
        public readonly List<string> translatedDialogue;
        /// <summary>
        /// Menu lists hold only the rows whose event name is "default.ini"; they are index-aligned
        /// with each other but not with the dialogue lists.
        /// </summary>
        public readonly List<string> originalMenuTexts;
        public readonly List<string> translatedMenuTexts;
        /// <summary>
        /// Same length and order as originalDialogue: entry i is the source line number of dialogue
        /// i, and eventNames entry i is its event.
        /// </summary>
        public readonly List<int> lineNumbers;
        public readonly List<string> eventNames;

        public readonly string locale;

        /// <summary>
        /// Assumes:
        /// First row is empty 0 A B C D ... (Due to Excel)
        /// Second row is the actual header, such as 
        /// [Context] [ID]  [original language] [2nd locale] ...
        /// Each row after that is ... say a dialogue event like
        /// [NPC_EGG_COUNTAINER] [NA] [Hello.] ...
        /// 
        /// </summary>
        public FullLanguage(string locale, CSV csv)
        {
            this.locale = locale;

            var length = csv.Width;
            var rows = csv.Height;

            const int START_AT = 3; // A - Context, B - ID, C - Original Language
            var end = length - 2; // - Stage / Result
            int localeStart = 2; // originalEnglish
            // Only header cells from column 3 up to width minus 3 are searched, so the last two
            // columns never match a locale. With width 8, columns 3, 4 and 5 are checked; a locale
            // found in column 4 sets localeStart to 4, and an unknown locale leaves it at 2, so
            // every translation equals the original text.
            for (int i = START_AT; i < end; i ++)
            {
                var name = csv[1, i];
                if (name == locale)
                {
                    localeStart = i;
                    break;
                }
            }

            const int ORIGINAL_ENGLISH_COLUMN = 2;

            // The second-to-last column is read as each row's event name and the last column as
            // its line number.
            var ENGLISH_COLUMN = length - 2;
            var LINE_NO_COLUMN = length - 1;
            var ORIGINAL_COLUMN = 2;

            List<string> eventNames = new List<string>(rows);
            List<string> originalDialogue = new List<string>(rows);
            List<string> translatedDialogue = new List<string>(rows);
            List<int> lineNumbers = new List<int>(rows);

            var firstRow = csv.GetRow(0);
            // Row 0 sets the expected cell count for every later row, the header row included.
            var numColumns = firstRow.Count;
            for (int r = 1; r < csv.Height; r++)
            {
                var row = csv.GetRow(r);
                var isLastRow = r == csv.Height - 1;
                // A last row with exactly one cell is let through; any other count mismatch stops
                // the whole load.
                var lastRowFormattingIssue = isLastRow && row.Count == 1;
                if (!lastRowFormattingIssue && row.Count != numColumns)
                {
                    // r is zero-based, so r + 1 is the one-based row number.
                    var errorText = "Error found at line: " + (r + 1);
                    string faultyLineText = "";
                    for (int c = 0; c < row.Count; c++)
                    {
                        string s = row[c];
                        faultyLineText += s;
                        if (c != row.Count - 1)
                        {
                            faultyLineText += ",";
                        }
                    }

                    var verificationException = new CSVVerificationException("There was an unexpected line break in the CSV. Did you remember to save as UTF-8?");
                    verificationException.FaultyLine = faultyLineText;
                    verificationException.FaultyLineNumber = errorText;
                    throw verificationException;
                }
            }

            // Row 1 took part in the check above but holds the header, so data reading starts at
            // row 2.
            for (int r = 2; r < csv.Height; r++)
            {
                var context = csv[r, ENGLISH_COLUMN];
                var originalText = csv[r, ORIGINAL_ENGLISH_COLUMN];
                var translatedText = csv[r, localeStart];
                var lineNo = csv[r, LINE_NO_COLUMN];

                eventNames.Add(context);
                originalDialogue.Add(originalText);
                translatedDialogue.Add(translatedText);
                lineNumbers.Add(lineNo.AsInt());

            }

            // The fields are sized for the case where every row lands in one group. The locals of
            // the same names above still hold the unfiltered rows, which the loop below reads by
            // index while writing into the this-qualified fields.
            this.originalDialogue = new List<string>(translatedDialogue.Count);
            this.translatedDialogue = new List<string>(translatedDialogue.Count);

            originalMenuTexts = new List<string>(translatedDialogue.Count);
            translatedMenuTexts = new List<string>(translatedDialogue.Count);

            this.eventNames = new List<string>(translatedDialogue.Count);
            this.lineNumbers = new List<int>(translatedDialogue.Count);


            for (int i = 0; i < eventNames.Count; i++)
            {
                var eventName = eventNames[i];
                var originalLine = originalDialogue[i];
                var translatedLine = translatedDialogue[i];
                var lineNo = lineNumbers[i];

                // Rows with this event name are menu text and drop their event name and line
                // number.
                if (eventName == "default.ini")
                {
                    originalMenuTexts.Add(originalLine);
                    translatedMenuTexts.Add(translatedLine);
                }
                else
                {
                    this.originalDialogue.Add(originalLine);
                    this.translatedDialogue.Add(translatedLine);

                    this.eventNames.Add(eventName);
                    this.lineNumbers.Add(lineNo);
                }

            }
        }
    }
}
