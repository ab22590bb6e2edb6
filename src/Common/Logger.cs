/*
 * Records log entries in two ways: each call first raises OnLog for any subscriber, then, once
 * Init has chosen a file, appends a formatted line to that file. Init creates one log file per
 * run, named by the local start time under the local application data folder, and prunes older
 * files. Calls made before Init reach only the OnLog subscribers. File writes share one lock, and
 * each write opens and closes the file.
 */
using System.Text;

namespace OkraDfu.Common;

/// <summary>
/// In-memory + file logger. UI subscribes to <see cref="OnLog"/>; entries are
/// also appended to %LocalAppData%\OkraDfu\logs\app-yyyyMMdd-HHmmss.log with
/// old-file cleanup.
/// </summary>
public static class Logger
{
    public enum Level { Debug, Info, Warn, Error }

    public sealed record LogEntry(DateTime Time, Level Level, string Tag, string Message);

    public static event Action<LogEntry>? OnLog;

    private static string? _logFile;
    private static readonly object _lock = new();

    public static void Init()
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "OkraDfu", "logs");
        Directory.CreateDirectory(dir);
        _logFile = Path.Combine(dir, $"app-{DateTime.Now:yyyyMMdd-HHmmss}.log");

        // Remove old log files to prevent disk bloat.
        try
        {
            var files = new DirectoryInfo(dir).GetFiles("app-*.log");
            // With more than 20 app-*.log files, it keeps the 20 newest by creation time and
            // deletes the rest, so 25 files lose 5. The new file is not created yet, so it is not
            // counted. A file that fails to delete is skipped.
            if (files.Length > 20)
            {
                foreach (var f in files.OrderByDescending(x => x.CreationTime).Skip(20))
                {
                    try { f.Delete(); } catch { }
                }
            }
        }
        catch { }
    }

    /// <summary>Directory where log files are stored.</summary>
    public static string LogDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "OkraDfu", "logs");

    public static void Debug(string tag, string msg) => Write(Level.Debug, tag, msg);
    public static void Info(string tag, string msg)  => Write(Level.Info,  tag, msg);
    public static void Warn(string tag, string msg)  => Write(Level.Warn,  tag, msg);

    public static void Error(string tag, string msg, Exception? ex = null)
    {
        // The exception's type, message and stack trace are folded into the message text, so both
        // subscribers and the file get them in one entry.
        if (ex != null) msg = $"{msg}: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}";
        Write(Level.Error, tag, msg);
    }

    private static void Write(Level level, string tag, string msg)
    {
        var entry = new LogEntry(DateTime.Now, level, tag, msg);
        // Subscribers run on the caller's thread before the file check, so they receive entries
        // even before Init has run.
        OnLog?.Invoke(entry);

        if (_logFile == null) return;
        try
        {
            lock (_lock)
            {
                // Opening in append mode for each entry means each line is written out and closed
                // at once. The lock keeps concurrent callers from interleaving writes.
                using var sw = new StreamWriter(_logFile, append: true, Encoding.UTF8);
                // The level is padded to five characters so the tag and message columns line up.
                sw.WriteLine($"[{entry.Time:HH:mm:ss.fff}] [{level,-5}] [{tag}] {msg}");
            }
        }
        catch { /* never let logging throw into the main flow */ }
    }
}
