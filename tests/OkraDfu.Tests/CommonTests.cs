/*
 * Checks Logger's file output and the app name string. A fresh GUID in each message picks out this
 * run's lines, and its file, from whatever else the log directory already holds.
 */
using System.Text.RegularExpressions;
using OkraDfu.Common;
using Xunit;

namespace OkraDfu.Tests;

public class CommonTests
{
    [Fact]
    public void Logger_AfterInit_WritesItsLineFormatToTheLogFile()
    {
        var id = Guid.NewGuid().ToString("N");
        Logger.Init();

        Logger.Info("Test", "hello " + id);
        Logger.Error("Test", "failed " + id, new InvalidOperationException("bad state"));

        var file = new DirectoryInfo(Logger.LogDirectory).GetFiles("app-*.log")
            .Single(f => File.ReadAllText(f.FullName).Contains(id));
        var lines = File.ReadAllLines(file.FullName).Where(l => l.Contains(id)).ToArray();
        // The time is given to milliseconds, and the level is padded to five characters, so "Info"
        // gains a space to line up with "Error".
        Assert.Matches(new Regex(@"^\[\d\d:\d\d:\d\d\.\d{3}\] \[Info \] \[Test\] hello " + id + "$"), lines[0]);
        // A passed exception is appended after the message as its type name and its message.
        Assert.Matches(new Regex(@"^\[\d\d:\d\d:\d\d\.\d{3}\] \[Error\] \[Test\] failed " + id +
                                 ": InvalidOperationException: bad state$"), lines[1]);
    }

    [Fact]
    public void AppName_IsReadFromTheStringsResource()
    {
        Assert.Equal("OkraDfu Firmware Updater", AppConfig.AppName);
    }
}
