// Tests of the thirteen SMDOS_ LISP functions, shared by part 001 (acad.exe) and part 003 (bricscad.exe), whose
// SMDosLib copies take the same paths; each test project names its host's plug-in in a small subclass.
// Each test works in a fresh folder: a.txt, b.txt, c.dat, empty/, sab/, sub/deep/.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test and disposes it afterwards. Each test therefore gets
/// its own session and its own folder.
/// </summary>
public abstract class SmDosCases : IDisposable
{
    /// <summary>
    /// Opened with a new empty drawing and the host's plug-in.
    /// </summary>
    protected readonly HostSession S;
    /// <summary>
    /// Kept so the clipboard test can load the same plug-in into a separate host process.
    /// </summary>
    readonly string plugin;
    /// <summary>
    /// The GUID gives every instance its own folder, so tests never find each other's files.
    /// </summary>
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "smdos-" + Guid.NewGuid().ToString("N"));

    protected SmDosCases(string plugin)
    {
        S = new HostSession(null, plugin);
        this.plugin = plugin;
        // Creating "sub/deep" also creates "sub". "empty" has no files and "sab" shares the "s"
        // prefix with "sub" for the wildcard tests.
        foreach (string d in new[] { "empty", "sab", "sub/deep" }) Directory.CreateDirectory(P(d));
        // The three files have different lengths and contents, so a copy can be traced back to its
        // source by reading it.
        File.WriteAllText(P("a.txt"), "a");
        File.WriteAllText(P("b.txt"), "bb");
        File.WriteAllText(P("c.dat"), "ccc");
    }

    /// <summary>
    /// Clears the ReadOnly flag on every entry first, because the attribute tests set it on files
    /// and folders. Otherwise the recursive delete could be stopped by them.
    /// </summary>
    public virtual void Dispose()
    {
        foreach (string e in Directory.GetFileSystemEntries(Dir, "*", SearchOption.AllDirectories))
            File.SetAttributes(e, File.GetAttributes(e) & ~FileAttributes.ReadOnly);
        Directory.Delete(Dir, true);
    }

    /// <summary>
    /// Builds a path inside this test's folder.
    /// </summary>
    protected string P(string name) => Path.Combine(Dir, name);

    /// <summary>A LISP string literal.</summary>
    protected static string Q(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>
    /// Evaluates a LISP line in this test's session.
    /// </summary>
    protected string Eval(string line) => S.Eval(line);

    /// <summary>Makes dir the folder that SMDOS_ functions use when given no path.</summary>
    protected abstract void UseAsDefaultFolder(string dir);

    [Fact]
    public void DirListsTheMatchingFilesSorted()
    {
        // Only the .txt files match, and they are returned by name without the folder.
        Assert.Equal("(\"a.txt\" \"b.txt\")", Eval("(SMDOS_DIR " + Q(P("*.txt")) + ")"));
        // A trailing separator lists every file in the folder. The three subfolders are left out.
        Assert.Equal("(\"a.txt\" \"b.txt\" \"c.dat\")", Eval("(SMDOS_DIR " + Q(Dir + "/") + ")"));
        // A folder without files gives nil rather than an empty list.
        Assert.Equal("nil", Eval("(SMDOS_DIR " + Q(P("empty") + "/") + ")"));
    }

    [Fact]
    public void DirTreeListsThePathAndEveryFolderUnderIt()
    {
        // The path itself comes first, then every folder under it in sorted order. Each ends with
        // a backslash even though Dir uses forward slashes.
        string[] tree = { "", "/empty", "/sab", "/sub", "/sub/deep" };
        Assert.Equal("(" + string.Join(" ", tree.Select(t => Q(Dir + t + "\\"))) + ")", Eval("(SMDOS_DIRTREE " + Q(Dir) + ")"));
        // A folder with no subfolders gives nil, even though a folder that has subfolders lists
        // itself first.
        Assert.Equal("nil", Eval("(SMDOS_DIRTREE " + Q(P("empty")) + ")"));
    }

    [Fact]
    public void AttribReadsAndSetsReadOnly()
    {
        // Each file comes back paired with its read-only state, 0 or 1.
        Assert.Equal("((\"a.txt\" . 0) (\"b.txt\" . 0))", Eval("(SMDOS_ATTRIB " + Q(P("*.txt")) + ")"));
        // Given a mode, the file is changed and the mode is echoed in its pair.
        Assert.Equal("((\"a.txt\" . 1))", Eval("(SMDOS_ATTRIB " + Q(P("a.txt")) + " 1)"));
        Assert.True(File.GetAttributes(P("a.txt")).HasFlag(FileAttributes.ReadOnly));
        Assert.Equal("((\"a.txt\" . 1) (\"b.txt\" . 0))", Eval("(SMDOS_ATTRIB " + Q(P("*.txt")) + ")"));
        // A pattern that matches nothing gives nil.
        Assert.Equal("nil", Eval("(SMDOS_ATTRIB " + Q(P("none.txt")) + ")"));
        // Mode 11 is echoed as given and still sets read-only.
        Assert.Equal("((\"b.txt\" . 11))", Eval("(SMDOS_ATTRIB " + Q(P("b.txt")) + " 11)"));
        Assert.True(File.GetAttributes(P("b.txt")).HasFlag(FileAttributes.ReadOnly));
        // Mode -1 is accepted and echoed.
        Assert.Equal("((\"c.dat\" . -1))", Eval("(SMDOS_ATTRIB " + Q(P("c.dat")) + " -1)"));
    }

    [Fact]
    public void AttribWithNoPathReadsTheDefaultFolder()
    {
        UseAsDefaultFolder(Dir);
        // With no argument, every file in the default folder is listed, while the folders are left
        // out.
        Assert.Equal("((\"a.txt\" . 0) (\"b.txt\" . 0) (\"c.dat\" . 0))", Eval("(SMDOS_ATTRIB)"));
    }

    [Fact]
    public void DirAttribReadsAndSetsFolders()
    {
        // The wildcard matches the two folders and skips the files.
        Assert.Equal("((\"sab\" . 0) (\"sub\" . 0))", Eval("(SMDOS_DIRATTRIB " + Q(P("s*")) + ")"));
        // A trailing backslash names the folder itself.
        Assert.Equal("((\"sub\" . 1))", Eval("(SMDOS_DIRATTRIB " + Q(P("sub") + "\\") + " 1)"));
        Assert.True(File.GetAttributes(P("sub")).HasFlag(FileAttributes.ReadOnly));
        Assert.Equal("((\"sab\" . 0) (\"sub\" . 1))", Eval("(SMDOS_DIRATTRIB " + Q(P("s*")) + ")"));
        // A missing folder gives nil.
        Assert.Equal("nil", Eval("(SMDOS_DIRATTRIB " + Q(P("none") + "\\") + ")"));
        // A forward slash works as well, and the flag set above is read back as 1.
        Assert.Equal("((\"sub\" . 1))", Eval("(SMDOS_DIRATTRIB " + Q(P("sub") + "/") + ")"));
        Assert.Equal("((\"sab\" . 11))", Eval("(SMDOS_DIRATTRIB " + Q(P("sab") + "\\") + " 11)"));
        Assert.True(File.GetAttributes(P("sab")).HasFlag(FileAttributes.ReadOnly));
        Assert.Equal("((\"empty\" . -1))", Eval("(SMDOS_DIRATTRIB " + Q(P("empty") + "\\") + " -1)"));
    }

    [Fact]
    public void DirAttribWithNoPathReadsTheDefaultFolder()
    {
        UseAsDefaultFolder(Dir);
        // With no argument, the default folder itself is reported by its name, not its contents,
        // unlike SMDOS_ATTRIB.
        Assert.Equal("((" + Q(Path.GetFileName(Dir)) + " . 0))", Eval("(SMDOS_DIRATTRIB)"));
    }

    [Fact]
    public void CopyCopiesIntoAFolderOrUnderANewName()
    {
        // A target ending in a separator is a folder, and the copies keep their names.
        Assert.Equal("T", Eval("(SMDOS_COPY " + Q(P("*.txt")) + " " + Q(P("sub") + "\\") + ")"));
        Assert.Equal("bb", File.ReadAllText(P("sub/b.txt")));
        Assert.True(File.Exists(P("sub/a.txt")));
        // A target without a separator is the new file name.
        Assert.Equal("T", Eval("(SMDOS_COPY " + Q(P("c.dat")) + " " + Q(P("sub/e.dat")) + ")"));
        Assert.Equal("ccc", File.ReadAllText(P("sub/e.dat")));
        // A source that matches nothing gives nil.
        Assert.Equal("nil", Eval("(SMDOS_COPY " + Q(P("none.dat")) + " " + Q(P("sub") + "\\") + ")"));
        // A forward-slash folder target works the same.
        Assert.Equal("T", Eval("(SMDOS_COPY " + Q(P("*.txt")) + " " + Q(P("sab") + "/") + ")"));
        Assert.Equal("bb", File.ReadAllText(P("sab/b.txt")));
    }

    [Fact]
    public void DeleteDeletesTheMatchingFiles()
    {
        Assert.Equal("T", Eval("(SMDOS_DELETE " + Q(P("*.txt")) + ")"));
        // Only c.dat is left. GetFiles does not list the subfolders.
        Assert.Equal(new[] { P("c.dat") }, Directory.GetFiles(Dir));
        // Nothing matches any more, so the delete reports nil.
        Assert.Equal("nil", Eval("(SMDOS_DELETE " + Q(P("*.txt")) + ")"));
    }

    [Fact]
    public void OpenPTellsAHeldFileFromAFreeOne()
    {
        // While this handle holds c.dat with no sharing, SMDOS_OPENP returns T.
        using (File.Open(P("c.dat"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.Equal("T", Eval("(SMDOS_OPENP " + Q(P("c.dat")) + ")"));
        // Once the handle is closed, the same file gives nil.
        Assert.Equal("nil", Eval("(SMDOS_OPENP " + Q(P("c.dat")) + ")"));
        Assert.Equal("nil", Eval("(SMDOS_OPENP " + Q(P("none.dat")) + ")"));
        // A missing file, or a file in a missing folder, also gives nil.
        Assert.Equal("nil", Eval("(SMDOS_OPENP " + Q(P("none/c.dat")) + ")"));
    }

    [Fact]
    public void GetDirReturnsTheChosenFolderOrNilOnCancel()
    {
        // The same call is used twice: once answered with OK and once with Cancel. The prompt text
        // is kept so the test can check that the dialog showed it.
        string call = "(SMDOS_GETDIR \"\" " + Q(P("sub")) + " \"Pick the survey folder\")", seen = null;
        // OK returns the starting folder, written back as a LISP string with its backslashes
        // escaped.
        Assert.Equal(Q(P("sub")), Dialogs.Answer(S, call, f => { seen = Dialogs.Texts(f); return Dialogs.Click(f, "OK"); }));
        Assert.Contains("Pick the survey folder", seen);
        Assert.Equal("nil", Dialogs.Answer(S, call, f => Dialogs.Click(f, "Cancel")));
    }

    [Fact]
    public void GetFileDReturnsTheChosenFileOrNilOnCancel()
    {
        // The filter is read as description|pattern pairs.
        string call = "(SMDOS_GETFILED \"Open a list\" " + Q(Dir) + " \"Text files|*.txt|All files|*.*\")", seen = null;
        // Typing a bare name into the dialog returns the full path in that folder.
        Assert.Equal(Q(P("b.txt")), Dialogs.Answer(S, call, f => { seen = Dialogs.Texts(f); return Dialogs.Choose(f, "b.txt"); }));
        // Texts puts the form's title first, so the dialog title must be the first argument.
        Assert.StartsWith("Open a list|", seen);
        Assert.Contains("|Text files|", seen);
        Assert.Equal("nil", Dialogs.Answer(S, call, f => Dialogs.Click(f, "Cancel")));
    }

    [Fact]
    public void GetFileMReturnsTheFolderAndTheChosenFiles()
    {
        string call = "(SMDOS_GETFILEM \"Open lists\" " + Q(Dir) + " \"Text files|*.txt\")";
        // The names are typed in reverse order, yet the result is the folder with a trailing
        // backslash followed by a.txt then b.txt.
        Assert.Equal("(" + Q(Dir + "\\") + " \"a.txt\" \"b.txt\")", Dialogs.Answer(S, call, f => Dialogs.Choose(f, "\"b.txt\" \"a.txt\"")));
        Assert.Equal("nil", Dialogs.Answer(S, call, f => Dialogs.Click(f, "Cancel")));
    }

    [Fact]
    public void MsgBoxReturnsThePressedButtonsCode()
    {
        string seen = null;
        // With these arguments the box shows Yes, No and Cancel under the title, and pressing No
        // returns 3.
        Assert.Equal("3", Dialogs.Answer(S, "(SMDOS_MSGBOX \"Save the changes?\" \"Survey\" 5 4)", f => { seen = Dialogs.Texts(f); return Dialogs.Click(f, "No"); }));
        Assert.Equal("Survey|Yes|No|Cancel", seen);
        // Pressing Retry in this box returns 5.
        Assert.Equal("5", Dialogs.Answer(S, "(SMDOS_MSGBOX \"Not found\" \"Survey\" 3 1 2)", f => Dialogs.Click(f, "Retry")));
    }

    [Fact]
    public void MsgBoxExShowsTheGivenButtonTextsForThatBoxOnly()
    {
        // The given texts replace the button captions, and Skip, the second button, returns 3.
        Assert.Equal("3", Dialogs.Answer(S, "(SMDOS_MSGBOXEX \"Overwrite?\" \"Copy\" (\"Replace\" \"Skip\" \"Stop\") 4 2)", f => Dialogs.Click(f, "Skip")));
        // The single button Fine returns 4.
        Assert.Equal("4", Dialogs.Answer(S, "(SMDOS_MSGBOXEX \"Copied\" \"Copy\" (\"Fine\") 0)", f => Dialogs.Click(f, "Fine")));
        // An out-of-range default button fails before any box opens, so no answerer is needed and
        // -1 comes back.
        Assert.Equal("-1", Eval("(SMDOS_MSGBOXEX \"Keep?\" \"Copy\" (\"Keep\" \"Drop\") 4 5)"));
        string seen = null;
        // A plain box after the custom ones shows Yes and No again, so the custom texts do not
        // carry over.
        Assert.Equal("6", Dialogs.Answer(S, "(SMDOS_MSGBOX \"Go on?\" \"Copy\" 4 4)", f => { seen = Dialogs.Texts(f); return Dialogs.Click(f, "Yes"); }));
        Assert.Equal("Copy|Yes|No", seen);
    }

    [Fact]
    public void ClipboardTextCanBePastedByAnotherProgramWhileTheHostWaits()
    {
        // The host program as its users run it; xclip, another X client, pastes while the host waits for its next
        // line. The clipboard is the display's, which both test projects share: one of them at a time holds it.
        string held = Dialogs.HoldTheDisplay();
        // The finally block releases the display lock even when an assertion fails.
        try
        {
            // Runs the host assembly as its own program under mono with the plug-in, fed lines on
            // standard input.
            var host = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(StandIn.Host).Assembly.Location}\" {plugin}")
            {
                WorkingDirectory = AppContext.BaseDirectory, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true,
            });
            host.StandardInput.WriteLine("(SMDOS_CLIPBOARD \"survey 12.5\")");
            // The first output line is the echoed result of the first call.
            Assert.Equal("\"survey 12.5\"", host.StandardOutput.ReadLine());
            // Mono sends the new owner to the X server when its message loop next runs, just after the result is printed
            var paste = Process.Start(new ProcessStartInfo("timeout",
                "10 sh -c \"until xclip -o -selection clipboard 2>/dev/null; do sleep 0.1; done\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true,
            });
            // ReadToEnd returns only when the paste loop exits, either after a paste or after 10
            // s.
            string pasted = paste.StandardOutput.ReadToEnd();
            // Reads the clipboard back through the host as well.
            host.StandardInput.WriteLine("(SMDOS_CLIPBOARD)");
            // Closing the input ends the host's loop, so the next ReadToEnd can finish.
            host.StandardInput.Close();
            Assert.Equal("\"survey 12.5\"", host.StandardOutput.ReadToEnd().Trim());
            Assert.Equal("survey 12.5", pasted);
        }
        finally { File.Delete(held); }
    }

    /// <summary>
    /// The message-box functions fail with -1 and every other function fails with nil.
    /// </summary>
    [Theory]
    [InlineData("(SMDOS_DIR 3)", "bad argument type: stringp 3", "nil")]
    [InlineData("(SMDOS_DIRTREE \"a\" \"b\")", "too many arguments", "nil")]
    [InlineData("(SMDOS_ATTRIB \"a\" \"1\")", "bad argument type: fixnump: \"1\"", "nil")]
    [InlineData("(SMDOS_DIRATTRIB \"a\" 16)", "bad argument value: bit mode: \"16\"", "nil")]
    [InlineData("(SMDOS_COPY \"a\")", "too few arguments", "nil")]
    [InlineData("(SMDOS_DELETE 1)", "bad argument type: stringp 1", "nil")]
    [InlineData("(SMDOS_OPENP \"a\" \"b\" \"c\")", "too many arguments", "nil")]
    [InlineData("(SMDOS_GETDIR \"\" 3)", "bad argument type: stringp 3", "nil")]
    [InlineData("(SMDOS_GETFILED \"a\" \"b\" \"c\" \"d\")", "too many arguments", "nil")]
    [InlineData("(SMDOS_GETFILEM 1)", "bad argument type: stringp 1", "nil")]
    [InlineData("(SMDOS_MSGBOX \"m\" \"t\" 4 9)", "bad argument value: icon mode: \"9\"", "-1")]
    [InlineData("(SMDOS_MSGBOXEX \"m\" \"t\" (\"a\" \"b\") 4 5)", "bad argument value: default button mode: \"5\"", "-1")]
    [InlineData("(SMDOS_CLIPBOARD 5)", "bad argument type: stringp 5", "nil")]
    public void AWrongArgumentPrintsItsErrorAndFails(string line, string error, string result)
    {
        Assert.Equal(result, Eval(line));
        // Output is read from this test's session only, so the error must come from this call.
        Assert.Contains("; error: " + error, S.Output);
    }
}
