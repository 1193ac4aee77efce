// Part 003: the SMDOS_ functions through bricscad.exe's host class (the shared cases are in tests/Shared/SmDosCases.cs).
using System;

public class SmDosTests : SmDosCases
{
    readonly string cwd = Environment.CurrentDirectory;

    public SmDosTests() : base("SmartSMStyle.BricsCAD.dll") { }

    // Given no path, 003 takes the current directory.
    protected override void UseAsDefaultFolder(string dir) => Environment.CurrentDirectory = dir;

    public override void Dispose()
    {
        // Restores the process-wide current directory that UseAsDefaultFolder changed, before the
        // base deletes that folder.
        Environment.CurrentDirectory = cwd;
        base.Dispose();
    }
}
