/*
 * Appends time-stamped lines to one log file and creates the file's folder in the constructor.
 */
using System;
using System.IO;

public class LogToFile
{
    private readonly string _path;

    public LogToFile(string path)
    {
        _path = path;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
    }

    public void AddNormalLine(string line)
    {
        // Each call opens, appends to and closes the file, and the stamp holds only the time of
        // day.
        File.AppendAllText(_path, $"{DateTime.Now:HH:mm:ss} {line}{Environment.NewLine}");
    }

    public void AddWarningLine(string line)
    {
        File.AppendAllText(_path, $"{DateTime.Now:HH:mm:ss} WARNING {line}{Environment.NewLine}");
    }
}
