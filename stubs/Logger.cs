// Stand-in for the maker's logging library, which can't be had here: only the members that
// Analyze PXE Properties calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Fluke.Calibration.Logger;

/// <summary>
/// Only the level the program sets is here.
/// </summary>
public enum LogMessageVerbosity
{
    High
}

/// <summary>
/// Keeps time-stamped lines until Flush appends them to &lt;directory&gt;/&lt;name&gt;.log.
/// </summary>
public class Logger
{
    private readonly List<string> _lines = new();
    private string _directory = AppDomain.CurrentDomain.BaseDirectory;
    private string _name = "log";

    public LogMessageVerbosity Verbosity { get; set; }

    public bool UseUTC { get; set; }

    public bool Enabled { get; set; }

    public void SetLogDirectory(string directory) => _directory = directory;

    public void SetLogName(string name) => _name = name;

    public void Log(string message)
    {
        if (Enabled)
            _lines.Add($"{(UseUTC ? DateTime.UtcNow : DateTime.Now):yyyy-MM-dd HH:mm:ss.fff} {message}");
    }

    public void Log(Exception exception, bool isError) => Log($"{(isError ? "ERROR" : "INFO")}: {exception}");

    public void Flush()
    {
        File.AppendAllLines(Path.Combine(_directory, _name + ".log"), _lines);
        _lines.Clear();
    }
}
