// Test helper: one host program session (acad.exe or bricscad.exe, whichever host the test project references),
// driven in-process as the host program is: open a drawing, load plug-ins, evaluate input lines.
using System;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class HostSession
{
    readonly StringWriter output = new StringWriter();

    /// <param name="drawing">the stand-in drawing file's text, or null for a new empty drawing</param>
    /// <param name="plugins">plug-in assembly files beside the tests</param>
    public HostSession(string drawing, params string[] plugins)
    {
        Host = new Host(output);
        // The drawing text goes to a uniquely named temp .dwg; null opens a new empty drawing.
        DrawingPath = drawing == null ? null : TempFile(drawing, ".dwg");
        Host.Open(DrawingPath);
        // Plug-ins are found beside the tests, not in the current directory, which the SMDOS_
        // tests change.
        foreach (string p in plugins) Host.Load(Path.Combine(AppContext.BaseDirectory, p));
    }

    public Host Host { get; }
    public string DrawingPath { get; }
    /// <summary>All that the session printed so far: messages and results.</summary>
    public string Output => output.ToString();

    public string Eval(string line) => Host.Eval(line);

    public static string TempFile(string text, string extension)
    {
        // A GUID name keeps sessions and the two test processes from sharing a file.
        string path = Path.Combine(Path.GetTempPath(), "sm-" + Guid.NewGuid().ToString("N") + extension);
        File.WriteAllText(path, text);
        return path;
    }
}
