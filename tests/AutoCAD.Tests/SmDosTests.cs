// Part 001: the SMDOS_ functions through acad.exe's host class (the shared cases are in tests/Shared/SmDosCases.cs).
using System.IO;
using Xunit;

public class SmDosTests : SmDosCases
{
    public SmDosTests() : base("SmartSMStyle.AutoCAD.dll") { }

    // Given no path, 001 takes STARTINFOLDER (AutoCAD 20.1 or later), which ends with a separator.
    protected override void UseAsDefaultFolder(string dir) => Eval("(setvar \"STARTINFOLDER\" " + Q(dir + "/") + ")");

    [Fact]
    public void DirAttribWithNoPathReadsTheStartInFolder()
    {
        UseAsDefaultFolder(Dir);
        Assert.Equal("((" + Q(Path.GetFileName(Dir)) + " . 0))", Eval("(SMDOS_DIRATTRIB)"));
    }
}
