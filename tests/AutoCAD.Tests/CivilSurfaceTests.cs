// Part 002: C3DSurface's LISP functions and the public calls of C3DSurface and SurfaceStyleManager, through acad.exe's
// host class run as Civil 3D (AeccUiMgd.dll loaded first, as `acad.exe --civil3d` does).
using System;
using System.Diagnostics;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using LorreZo;
using StandIn;
using Xunit;

public class CivilSurfaceTests
{
    const string Plugin = "CivilAPI.dll";
    // FG is the plane z = 12 + 0.02 (x + y) over 0..100; EG is flat at 10; polylines 60 (a square), 61 and 62 (contours at 11).
    const string Site = @"# two TIN surfaces, polylines and surface styles
SurfaceStyle 40 name=""Standard""
SurfaceStyle 41 name=""Contours 1m""
TinSurface 50 name=""FG"" style=40 points=((0 0 12) (100 0 14) (100 100 16) (0 100 14))
TinSurface 51 name=""EG"" style=41
  points=((0 0 10) (100 0 10) (100 100 10) (0 100 10))
Polyline 60 elevation=0.0 closed=T points=((10 10) (60 10) (60 60) (10 60))
Polyline 61 elevation=11.0 points=((20 80) (50 80) (80 80))
Polyline 62 elevation=11.0 points=((20 20) (80 20))
";
    /// <summary>
    /// Passes EG first and FG second; the volume surface it creates holds FG minus EG, so with EG
    /// flat at 10 its elevation at (x, y) is 2 + 0.02 (x + y).
    /// </summary>
    const string Volume = "(SMGetSurfTinVolume \"EG\" \"FG\" \"0\" \"VOL\" \"Vol1\" \"cut and fill\" \"Standard\")";

    /// <summary>
    /// Loads AeccUiMgd.dll before the plug-in session starts, as `acad.exe --civil3d` does before
    /// loading plug-ins.
    /// </summary>
    static HostSession Civil3D(string drawing = Site)
    {
        Host.LoadCivil3D();
        return new HostSession(drawing, Plugin);
    }

    /// <summary>
    /// The transaction is disposed once f returns, so f must copy a value out of the surface rather
    /// than hand the surface back.
    /// </summary>
    static T Read<T>(Database db, string surface, Func<Surface, T> f)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
            return f((Surface)tr.GetObject(C3DSurface.GetSurfaceId(surface), OpenMode.ForRead));
    }

    /// <summary>
    /// Gives null where (x, y) lies outside the surface, as at (150, 50), which is beyond the
    /// 0..100 square.
    /// </summary>
    static double? Z(Database db, string surface, double x, double y) => Read(db, surface, s => s.ElevationAt(x, y));

    /// <summary>Saves the session's drawing and opens it again in a new session.</summary>
    static HostSession Reopen(HostSession s)
    {
        string path = HostSession.TempFile("", ".dwg");
        s.Host.Database.SaveAs(path, DwgVersion.Current);
        return Civil3D(File.ReadAllText(path));
    }

    [Fact]
    public void TinVolumeSurfaceIsComparisonMinusBase()
    {
        var s = Civil3D();
        // Eval returns the handle in AutoLISP notation, as a quoted string; the quotes are trimmed
        // off so it compares with Handle.ToString().
        string handle = s.Eval(Volume).Trim('"');
        s = Reopen(s);
        Database db = s.Host.Database;
        Assert.Equal(handle, C3DSurface.GetSurfaceId("Vol1").Handle.ToString());
        Assert.Equal(new[] { "Vol1" }, C3DSurface.GetSurfacaeLstVol());
        Assert.Equal(new[] { "EG", "FG" }, C3DSurface.GetSurfaceLst());
        Assert.Equal("VOL", Read(db, "Vol1", v => v.Layer));
        Assert.Equal("cut and fill", Read(db, "Vol1", v => v.Description));
        // At (50, 50) FG is 12 + 0.02 × 100 = 14 and EG is 10, so the volume surface gives 4.
        Assert.Equal(4.0, Z(db, "Vol1", 50, 50).Value, 9);
        // At (10, 20) FG is 12 + 0.02 × 30 = 12.6, less 10 gives 2.6.
        Assert.Equal(2.6, Z(db, "Vol1", 10, 20).Value, 9);
        Assert.Null(Z(db, "Vol1", 150, 50));
    }

    [Theory]
    [InlineData(Site, "Nope", "Setting style to Standard.")]
    [InlineData("SurfaceStyle 40 name=\"Zebra\"\nSurfaceStyle 41 name=\"Border\"\nTinSurface 50 name=\"FG\" style=40 points=((0 0 1) (9 0 1) (0 9 1))\n"
        + "TinSurface 51 name=\"EG\" style=40 points=((0 0 0) (9 0 0) (0 9 0))\n", "Standard", "Setting style to Border.")]
    public void TinVolumeStyleFallsBackToStandardElseTheFirst(string drawing, string style, string warning)
    {
        var s = Civil3D(drawing);
        // The return value is a quoted handle in hex digits, which shows the volume surface was
        // still made after the warning.
        Assert.Matches("^\"[0-9A-F]+\"$", s.Eval($"(SMGetSurfTinVolume \"EG\" \"FG\" \"0\" \"VOL\" \"V\" \"d\" \"{style}\")"));
        Assert.Contains($"Warning: Surface style {style} not found. {warning}", s.Output);
        Assert.True(new C3DSurface().ExistVol("V"));
    }

    [Theory]
    [InlineData("(SMGetSurfTinVolume \"EG\" \"XX\" \"0\" \"VOL\" \"V\" \"d\" \"Standard\")", "Error: ")]
    [InlineData("(SMGetSurfTinVolume \"EG\" \"FG\" \"0\" \"VOL\" \"V\" \"d\")", "error too few arguments")]
    [InlineData("(SMGetSurfTinVolume)", "error too few arguments")]
    [InlineData("(SMGetSurfTinVolume \"EG\" \"FG\" \"0\" \"VOL\" \"V\" \"d\" 5)", "Invalid argument. All arguments at strings.")]
    [InlineData("(SMAddSurfBoundary \"XX\" \"60\")", "Error: Surface not found.")]
    [InlineData("(SMAddSurfBoundary \"EG\")", "error too few arguments")]
    [InlineData("(SMAddSurfBoundary)", "error too few arguments")]
    [InlineData("(SMAddSurfBoundary \"EG\" \"60\" \"61\")", "error too many arguments")]
    [InlineData("(SMAddSurfBoundary \"EG\" 30)", "Invalid argument.")]
    [InlineData("(SMAddSurfContours \"XX\" '(\"61\" \"62\"))", "Error: Surface not found.")]
    [InlineData("(SMAddSurfContours \"FG\" \"61\" \"62\" \"60\")", "Invalid 2nd argument. not a handle list.")]
    [InlineData("(SMAddSurfContours \"FG\" '(\"61\" 62))", "Invalid handle.")]
    [InlineData("(SMAddSurfContours \"FG\")", "error too few arguments")]
    [InlineData("(SMAddSurfContours \"FG\" '(\"60\") \"extra\")", "error too many arguments")]
    public void ErrorsPrintTheirMessageAndReturnNil(string call, string error)
    {
        var s = Civil3D();
        Assert.Equal("nil", s.Eval(call));
        Assert.Contains(error, s.Output);
        // The last two checks show a failed call changed nothing: EG is unclipped at (80, 80), and
        // FG at (50, 80) is still the plane's 12 + 0.02 × 130 = 14.6.
        Assert.Empty(C3DSurface.GetSurfacaeLstVol());
        Assert.Equal(10.0, Z(s.Host.Database, "EG", 80, 80));
        Assert.Equal(14.6, Z(s.Host.Database, "FG", 50, 80).Value, 9);
    }

    [Fact]
    public void BoundaryClipsTheSurface()
    {
        var s = Civil3D();
        // (80, 80) lies outside polyline 60, the square from 10 to 60, so it must give 10 here and
        // null once the boundary is added.
        Assert.Equal(10.0, Z(s.Host.Database, "EG", 80, 80));
        Assert.Equal("T", s.Eval("(SMAddSurfBoundary \"EG\" \"60\")"));
        s = Reopen(s);
        Assert.Equal(10.0, Z(s.Host.Database, "EG", 30, 30));
        Assert.Null(Z(s.Host.Database, "EG", 80, 80));
        // FG keeps its plane value 12 + 0.02 × 100 = 14, so the boundary applies only to the
        // surface it was added to.
        Assert.Equal(14.0, Z(s.Host.Database, "FG", 50, 50).Value, 9);
    }

    [Fact]
    public void ContoursBecomeSurfacePoints()
    {
        var s = Civil3D();
        Assert.Equal(14.6, Z(s.Host.Database, "FG", 50, 80).Value, 9);
        // Polylines 61 and 62 lie at elevation 11 along y = 80 and y = 20, so after this call FG
        // passes through 11 at (50, 80) and at (80, 20) in place of 14.6 and 13.
        Assert.Equal("T", s.Eval("(SMAddSurfContours \"FG\" '(\"61\" \"62\"))"));
        s = Reopen(s);
        Database db = s.Host.Database;
        Assert.Equal(11.0, Z(db, "FG", 50, 80).Value, 9);
        Assert.Equal(11.0, Z(db, "FG", 80, 20).Value, 9);
        Assert.Equal("Contours of HEC-RAS data by LorreZo for Ploodplain", Read(db, "FG", f => f.Description));
    }

    [Fact]
    public void PublicCallsAnswerFromTheDrawing()
    {
        // Adds a volume surface to Site, so the checks below can tell TIN surfaces apart from
        // volume surfaces.
        Civil3D(Site + "TinVolumeSurface 70 name=\"Cut\" base=51 comparison=50 style=41\n");
        Assert.True(C3DSurface.Exist("EG"));
        Assert.False(C3DSurface.Exist("Cut"));
        Assert.True(new C3DSurface().ExistVol("Cut"));
        Assert.False(new C3DSurface().ExistVol("EG"));
        Assert.True(C3DSurface.ExistSty("Contours 1m"));
        Assert.False(C3DSurface.ExistSty("Nope"));
        Assert.Equal("51", C3DSurface.GetSurfaceId("EG").Handle.ToString());
        Assert.True(C3DSurface.GetSurfaceId("XX").IsNull);
        Assert.Equal(new[] { "EG", "FG" }, C3DSurface.GetSurfaceLst());
        Assert.Equal(new[] { "Cut" }, C3DSurface.GetSurfacaeLstVol());
        // Standard has the lower handle yet comes second, so the style list is in name order.
        Assert.Equal(new[] { "Contours 1m", "Standard" }, C3DSurface.GetSurfStyLst());
        Assert.Equal("41", SurfaceStyleManager.GetStyleId("Contours 1m").Handle.ToString());
        Assert.Equal(ObjectId.Null, SurfaceStyleManager.GetStyleId("Nope"));
    }

    [Theory]
    [InlineData("--civil3d ", "T")]
    [InlineData("", "nil")]
    public void IsCivil3dOnlyWhenAcadRunsAsCivil3D(string option, string answer)
    {
        // Runs acad.exe as a separate process, since this test process may already have loaded
        // AeccUiMgd.dll in other tests, and then the case without --civil3d could not be checked
        // here.
        var p = Process.Start(new ProcessStartInfo("mono", $"acad.exe {option}SmartSMStyle.AutoCAD.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true,
        });
        p.StandardInput.WriteLine("(smIsCivil3d)");
        // Closing standard input ends the host's reader loop, which then exits the message loop,
        // so ReadToEnd and WaitForExit return.
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(answer, output.Trim());
        // Once AeccUiMgd.dll is loaded into this process, IsCivil3D must answer true here as well.
        Host.LoadCivil3D();
        Assert.True(VellaVo.ACADTools.SMSetup.IsCivil3D());
    }
}
