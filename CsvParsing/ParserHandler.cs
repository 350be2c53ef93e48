/*
 * Splits semicolon-separated CSV text into rows of cells. Parsing first rejoins records broken
 * across lines, which also sets _countAllDelimiters from the header, then ReadCells splits each
 * record and pads short rows using that count, so the two must run in that order. A ';' directly
 * followed by '"' is not a separator unless that quote is the line's last character, and cells
 * lose their surrounding quotes and doubled quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CsvParsing
{

public class ParserHandler
{
    /// <summary>
    /// The header line's separator count, set by ParsingCsvFileLines and read by ReadCells.
    /// </summary>
    private int _countAllDelimiters;
    
    public List<string[]> Parsing(string content)
    {
        var newLines = ParsingCsvFileLines(content);
        return ReadCells(newLines);
    }

    List<string[]> ReadCells(string[] newLines)
    {
        List<string[]> tables = new List<string[]>();
        foreach (var line in newLines)
        {
            var values = new List<string>();
            var startPosition = 0;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == ';')
                {
                    // Uses the same separator rule as CountChars, so cell splits agree with the
                    // counts used to join lines.
                    if (i + 1 >= line.Length-1 || line[i + 1] != '"')
                    {
                        var columnCell = line.Substring(startPosition, i - startPosition);
                        columnCell = RemoveEscChars(columnCell);
                        values.Add(columnCell);
                        startPosition = i+1;
                    } 
                }
            }

            // A trailing ';' adds no empty last cell here, though the padding below may supply
            // one.
            if (startPosition < line.Length)
            {
                values.Add(RemoveEscChars(line.Substring(startPosition)));
            }

            // Pads the row to the header's separator count; e.g. a header with 3 separators and
            // the row "a;b" give [a, b, ""]. Longer rows are kept as they are.
            var addingColumns = _countAllDelimiters - values.Count;
            for (int i = 0; i < addingColumns; i++)
            {
                values.Add("");
            }
            tables.Add(values.ToArray());
        }

        return tables;
    }

    /// <summary>
    /// Values of two or more characters wrapped in quotes lose the outer pair, then ;" becomes ;
    /// and doubled quotes collapse to one; e.g. "5"" roll" gives 5" roll.
    /// </summary>
    string RemoveEscChars(string text)
    {
        if(string.IsNullOrEmpty(text))
        {
            return text;
        }
        var newValue = text;
        try
        {
            if (newValue.Length > 1)
            {
                if (newValue[0] == '\"' && newValue[newValue.Length - 1] == '\"')
                {
                    newValue = newValue.Remove(0, 1);
                    newValue = newValue.Remove(newValue.Length - 1, 1);
                }

                newValue = newValue.Replace(";\"", ";");
                newValue = newValue.Replace("\"\"", "\"");
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
        return newValue;
    }

    public string[] ParsingCsvFileLines(string content)
    {
        var allLines = content.Split('\n');
        var lastLine = allLines[0];
        _countAllDelimiters = CountChars(lastLine, ';');

        var newLines = new List<string>();
        StringBuilder last = null;
        int delimiters = 0;
        
        foreach (var line in allLines)
        {
            var countChars = CountChars(line, ';');
            // Unlike CSVParserTools, this tracks the running separator count of the record being
            // built, so a line is appended only while the total stays within the header's count.
            if (countChars+delimiters <= _countAllDelimiters && last != null)
            {
                last.Append(line);
                delimiters = CountChars(last.ToString(), ';');
            }
            else
            {
                if (last != null)
                {
                    var updatedString = UpdateString(last.ToString());
                    newLines.Add(updatedString);
                }
                delimiters = countChars;
                last = new StringBuilder(line);
            }
        }

        if (last != null)
        {
            var updatedString = UpdateString(last.ToString());
            newLines.Add(updatedString);
        }

        return newLines.ToArray();
    }

    /// <summary>
    /// Trims the joined record, then strips any CR or LF sequences still inside it.
    /// </summary>
    private string UpdateString(string inString)
    {
        return Regex.Replace(inString.Trim(), @"\r\n|\n\r|\r|\n", "");
    }

    private int CountChars(string line, char ch)
    {
        var cnt = 0;
        for (var index = 0; index < line.Length; index++)
        {
            if (line[index] == ch)
            {
                if (index + 1 >= line.Length-1 || line[index + 1] != '"') 
                {
                    cnt++;
                }
            }
        }

        return cnt;
    }
}
}
