/*
 * Reads a comma-separated file into rows of string cells, handling quoted cells and doubled
 * quotes, and writes the table back in the same form. Each physical line becomes one row. The
 * constructor splits a line with a small state machine that tracks whether the cursor is inside
 * quotes. Save re-quotes any cell containing a comma or quote so the constructor can read it back.
 * DetectLanguages reads only the second line to list the language columns.
 */
using System.Collections.Generic;
using System.IO;
using GamedevUtility;
using System.Linq;

namespace Owlboy.Localization
{
    // Handles localization .csv files
    public class CSV
    {
        const string comma = ",";
        const string quot = "\"\"";
        const string stringDelimiter = "\"";
        /// <summary>
        /// A quoted cell only ends at a quote directly followed by a comma, or at a quote ending the
        /// line, which closes the last cell.
        /// </summary>
        const string stringDelimiterEnd = "\",";

        /// <summary>
        /// One list of cells per line; rows can differ in length.
        /// </summary>
        readonly List<List<string>> rowList;

        public CSV(string path)
        {
            rowList = new List<List<string>>();

            string[] lines = ResExt.ReadAllLines(path);
            foreach (var line in lines)
            {
                // Example: a,"b,c",d splits into a, b,c and d; an empty line gives a row with one
                // empty cell.
                bool inString = false;
                int lastCursor = 0;

                List<string> cellList = new List<string>();

                // Split into pieces
                for (int i = 0; i < line.Length; i++)
                {
                    if (!inString)
                    {
                        if (IsAtPosition(comma, line, i))
                        {
                            // Two adjacent commas produce an empty cell, and a trailing comma
                            // leaves an empty last cell taken from the rest.
                            if (i - lastCursor > 0)
                            {
                                string str = line.Substring(lastCursor, i - lastCursor);
                                cellList.Add(str);
                                lastCursor = i + 1;
                            }
                            else
                            {
                                cellList.Add("");
                                lastCursor = i + 1;
                            }
                        }
                        else if (IsAtPosition(stringDelimiter, line, i))
                        {
                            inString = true;
                            // The cell text starts after the opening quote, so the quote itself is
                            // not kept.
                            lastCursor = i + 1;
                        }
                    }
                    else
                    {
                        // Doubled quotes are checked before the closing pair, so a literal quote
                        // right before a comma stays in the cell: "a""",b gives a" and b.
                        if (IsAtPosition(quot, line, i))
                        {
                            // A doubled quote is literal text, so both halves are skipped.
                            i++;
                        }
                        else if (IsAtPosition(stringDelimiterEnd, line, i))
                        {
                            inString = false;
                            string str = line.Substring(lastCursor, i - lastCursor);
                            cellList.Add(str);
                            // Moves to the comma so the next cell starts right after it.
                            i += stringDelimiterEnd.Length - 1;
                            lastCursor = i + 1;
                        }
                    }
                }

                string rest = line.Substring(lastCursor, line.Length - lastCursor);
                // A quoted last cell has no comma after its closing quote, so that quote is
                // stripped here instead.
                if (inString && rest.EndsWith(stringDelimiter))
                    rest = rest.Substring(0, rest.Length - stringDelimiter.Length);
                cellList.Add(rest);

                rowList.Add(cellList);

                // Doubled quotes become single ones only after splitting, so the splitter above
                // still sees them in pairs.
                for (int i = 0; i < cellList.Count; i++)
                {
                    string cellString = cellList[i];
                    cellList[i] = cellString.Replace(quot, "\"");
                }
            }
        }

        public static string[] DetectLanguages(string path)
        {
            // Returns null when the file is missing or has no second line.
            if (!ResExt.Exists(path))
                return null;

            using (FileStream fs = ResExt.OpenRead(path))
            {
                using (StreamReader reader = new StreamReader(fs))
                {
                    reader.ReadLine();
                    string secondLine = reader.ReadLine();
                    if (secondLine != null)
                    {
                        // Splits on plain commas with no quote handling, drops the first three and
                        // last two columns and appends en. Columns c0 to c7 yield c3, c4, c5 and
                        // en, and fewer than six columns yield just en.
                        string[] splitted = secondLine.Split(',');
                        var temp = splitted.Skip(3);

                        temp = temp.ToList().Take(temp.Count() - 2);
                        temp = temp.ToArray();

                        List<string> temp2 = temp.ToList();
                        temp2.Add("en");
                        return temp2.ToArray();

                    }
                    else
                    {
                        return null;
                    }
                }
            }

        }

        public List<string> GetRow(int index)
        {
            return rowList[index];
        }

        public string this[int row, int col]
        {
            get
            {
                List<string> rowList = this.rowList[row];
                return rowList[col];
            }
            set
            {
                List<string> rowList = this.rowList[row];
                rowList[col] = value;
            }
        }

        /// <summary>
        /// Taken from the first row only.
        /// </summary>
        public int Width
        {
            get
            {
                if (rowList.Count == 0)
                    return 0;
                return rowList[0].Count;
            }
        }

        public int Height => rowList.Count;

        private bool IsAtPosition(string token, string source, int position)
        {
            if (position + token.Length > source.Length)
                return false;

            for (int i = 0; i < token.Length; i++)
            {
                if (source[position + i] != token[i])
                    return false;
            }
            return true;
        }

        public void Save(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                for (int i = 0; i < Height; i++)
                {
                    int rowWidth = GetRow(i).Count;
                    for (int j = 0; j < rowWidth; j++)
                    {
                        string cell = this[i, j];
                        // Quotes are doubled first, so a cell holding a quote is both wrapped and
                        // doubled, which the constructor undoes.
                        cell = cell.Replace("\"", quot);
                        if (!cell.Contains(',') && !cell.Contains('"'))
                            writer.Write(cell);
                        else
                        {
                            writer.Write('"');
                            writer.Write(cell);
                            writer.Write('"');
                        }

                        // Every row, including the last, ends with a bare newline.
                        if (j + 1 < rowWidth)
                            writer.Write(comma);
                        else
                            writer.Write("\n");
                    }
                }
            }
        }
    }
}
