/*
 * Rejoins CSV records that were broken across physical lines. The header's count of ';' is taken
 * as the expected count, and every later line with fewer separators is appended, without a
 * newline, to the record before it.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

public class CSVParserTools
{
    /// <summary>
    /// Compares each line's own count, not a running total; e.g. with 3 header separators, "a;b"
    /// and then "c" are both joined onto the previous record.
    /// </summary>
    public string[] ParsingCsvFileLines(string content)
    {
        var allLines = content.Split('\n');
        var lastLine = allLines[0];
        int countAllDelimiters = CountChars(lastLine, ';');

        var newLines = new List<string>();
        StringBuilder last = null;
        
        foreach (var line in allLines)
        {
            var countChars = CountChars(line, ';');
            if (countChars < countAllDelimiters && last != null)
            {
                last.Append(line);
            }
            else
            {
                if (last != null)
                {
                    newLines.Add(last.ToString());
                }
                last = new StringBuilder(line);
            }
        }
        if (last != null)
        {
            newLines.Add(last.ToString());
        }

        return newLines.ToArray();
    }
    
    public int CountChars(string line, char ch)
    {
        int cnt = 0;
        foreach (var ch1 in line)
        {
            if (ch1 == ch)
            {
                cnt++;
            }
        }

        return cnt;
    }
}
