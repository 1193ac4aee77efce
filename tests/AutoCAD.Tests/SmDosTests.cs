// Part 001: the SMDOS_ functions through acad.exe's host class (the shared cases are in tests/Shared/SmDosCases.cs).

public class SmDosTests : SmDosCases
{
    /// <summary>
    /// Runs every shared case against the AutoCAD build of the plugin.
    /// </summary>
    public SmDosTests() : base("SmartSMStyle.AutoCAD.dll") { }

    // Given no path, 001 takes STARTINFOLDER (AutoCAD 20.1 or later), which ends with a separator.
    protected override void UseAsDefaultFolder(string dir) => Eval("(setvar \"STARTINFOLDER\" " + Q(dir + "/") + ")");
}
