// Part 005: SMTinSurface's LISP functions (Bricscad.Civil TIN surfaces) through bricscad.exe's host class, on a
// drawing with two plane surfaces (EG: z = y, FG: z = y/2 + 5, over 0..10 x 0..10) and polylines.
using System.IO;
using System.Linq;
using Teigha.DatabaseServices;
using Xunit;

public class CivilSurfaceTests
{
    /// <summary>
    /// Polylines 100 and 101 lie along y = 0 at elevation 0 and y = 10 at elevation 10, and closed
    /// 102 is the square from (4 4) to (6 6); EG rises from 0 to 10 across y, FG from 5 to 10.
    /// </summary>
    const string Drawing = @"Polyline 100 points=((0 0) (10 0)) elevation=0.0
Polyline 101 points=((0 10) (10 10)) elevation=10.0
Polyline 102 points=((4 4) (6 4) (6 6) (4 6)) closed=T
TinSurface 110 name=""EG"" points=((0 0 0) (10 0 0) (10 10 10) (0 10 10))
TinSurface 111 name=""FG"" description=""design"" points=((0 0 5) (10 0 5) (10 10 10) (0 10 10))
";

    /// <summary>
    /// Each call loads the drawing text afresh, so tests do not share changes.
    /// </summary>
    static HostSession Session() => new HostSession(Drawing, "SandBox.dll");

    /// <summary>
    /// Saves the session's database to a temp path and returns the file's text, which a new
    /// HostSession can load and the asserts can search.
    /// </summary>
    static string Saved(HostSession s)
    {
        string path = HostSession.TempFile("", ".dwg");
        s.Host.Database.SaveAs(path, DwgVersion.Current);
        return File.ReadAllText(path);
    }

    [Fact]
    public void AddSurfaceAndPointsMakesATinThatIsSavedWithTheDrawing()
    {
        var s = Session();
        // The new surface's handle comes back as a LISP string; Trim drops the quotes for later
        // calls.
        string h = s.Eval("(smAddSurface \"New\" \"made here\" \"C-TOPO\")").Trim('"');
        // The four corners lie on z = 1 + 2y, so the middle point (5 5) is 1 + 10 = 11.
        foreach (string p in new[] { "0 0 1", "10 0 1", "10 10 21", "0 10 21" })
            Assert.Equal("T", s.Eval($"(smAddSurfacePt \"{h}\" '({p}))"));
        Assert.Equal("11.0", s.Eval($"(smGetTINSurfaceElev \"{h}\" '(5 5 0))"));
        Assert.Equal("nil", s.Eval("(smAddSurfacePt \"100\" '(1 1 1))"));   // no TIN surface

        // Reopening from the saved text shows that the added points, name, description and layer
        // were stored in the drawing.
        var reopened = new HostSession(Saved(s), "SandBox.dll");
        Assert.Equal("11.0", reopened.Eval($"(smGetTINSurfaceElev \"{h}\" '(5 5 0))"));
        Assert.Equal("(\"New\" \"made here\")", reopened.Eval($"(smGetSurfaceName \"{h}\")"));
        Assert.Contains($"TinSurface {h} layer=\"C-TOPO\" name=\"New\"", Saved(reopened));
    }

    [Fact]
    public void IsSurfaceAnswersForSurfacesOnly()
    {
        var s = Session();
        Assert.Equal("T", s.Eval("(smIsSurface \"110\")"));
        Assert.Equal("nil", s.Eval("(smIsSurface \"100\")"));
        // An unknown handle gives nil, not an error.
        Assert.Equal("nil", s.Eval("(smIsSurface \"FFFF\")"));
    }

    [Fact]
    public void SurfaceFromPolylinesTakesTheirVerticesAsBreaklines()
    {
        var s = Session();
        // The vertices of 100 and 101 are (0 0 0), (10 0 0), (0 10 10) and (10 10 10), so the TIN
        // is z = y and (2 7.5) reads 7.5.
        string h = s.Eval("(smTINSurfaceHnds \"BL\" \"from lines\" '(\"100\" \"101\"))").Trim('"');
        Assert.Equal("7.5", s.Eval($"(smGetTINSurfaceElev \"{h}\" '(2 7.5 0))"));
        Assert.Equal("(\"BL\" \"from lines\")", s.Eval($"(smGetSurfaceName \"{h}\")"));
    }

    [Fact]
    public void ElevationIsFromTheTrianglesAndNilOffTheSurface()
    {
        var s = Session();
        // FG at y = 3: 5 + 3/2 = 6.5.
        Assert.Equal("6.5", s.Eval("(smGetTINSurfaceElev \"111\" '(7 3 0))"));
        // x 11 is past the surface's 0..10, so the call gives nil and prints a message.
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceElev \"110\" '(11 5 0))"));
        Assert.Contains("outside the surface", s.Output);
    }

    /// <summary>
    /// The result is a flat list of x y z triples: (1 5 5), the diagonal crossing (5 5 5), the bend
    /// (9 5 5) and the end (9 8 8), each z equal to y on EG.
    /// </summary>
    [Fact]
    public void CrossSectionDrapesEachSegmentOnTheTriangles()
    {
        // y = 5 crosses the cell's diagonal at (5 5) whichever way it runs; x = 9 from 5 to 8 crosses none.
        Assert.Equal("(1.0 5.0 5.0 5.0 5.0 5.0 9.0 5.0 5.0 9.0 8.0 8.0)",
            Session().Eval("(smGetSurfaceXS \"110\" '((1 5 0) (9 5 0) (9 8 0)))"));
    }

    [Fact]
    public void SurfacePointsAreWhereTheLineCrossesTriangleEdges()
    {
        // Only the crossing inside the segment comes back, not its two ends.
        Assert.Equal("((5.0 5.0 5.0))", Session().Eval("(smGetSurfacePts \"110\" '(1 5 0) '(9 5 0))"));
    }

    [Fact]
    public void VoidBoundariesCutTheSurface()
    {
        var s = Session();
        // Both functions add polyline 102 as a void, here one on each surface.
        Assert.Equal("T", s.Eval("(smAddSurfaceBndy \"110\" \"102\")"));
        Assert.Equal("T", s.Eval("(smAddSurfBoundary \"111\" \"102\")"));
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceElev \"110\" '(5 5 0))"));
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceElev \"111\" '(5 5 0))"));
        // Outside the void EG still answers, z = y = 2.
        Assert.Equal("2.0", s.Eval("(smGetTINSurfaceElev \"110\" '(2 2 0))"));
        // what is no polyline adds no boundary
        Assert.Equal("nil", s.Eval("(smAddSurfaceBndy \"110\" \"111\")"));
        Assert.Equal("nil", s.Eval("(smAddSurfBoundary \"110\" \"111\")"));
        // Failed boundary calls print this message as well as returning nil.
        Assert.Contains("Failed to add Boundary", s.Output);
        // A void is saved with its surface as a named list of the polyline's 2D vertices.
        Assert.Contains("boundaries=((\"Void\" (4.0 4.0) (6.0 4.0) (6.0 6.0) (4.0 6.0)))", Saved(s));
    }

    [Fact]
    public void VolumeSurfaceIsDesignMinusBaseInsideThePolylineOrWhereBothExist()
    {
        var s = Session();
        // Base 110 and design 111 are clipped to square 102: at (5 5) the volume surface is 7.5 −
        // 5 = 2.5, and outside the square it has no value.
        string clipped = s.Eval("(smGetSurfTinVolume \"V1\" \"cut\" \"110\" \"111\" \"102\")").Trim('"');
        // Passing surface 110 as the boundary, which is not a polyline, gives the whole overlap:
        // at (2 2) it is 6 − 2 = 4.0.
        string whole = s.Eval("(smGetSurfTinVolume \"V2\" \"all\" \"110\" \"111\" \"110\")").Trim('"');
        Assert.Equal("2.5", s.Eval($"(smGetTINSurfaceElev \"{clipped}\" '(5 5 0))"));
        Assert.Equal("nil", s.Eval($"(smGetTINSurfaceElev \"{clipped}\" '(2 2 0))"));
        Assert.Equal("4.0", s.Eval($"(smGetTINSurfaceElev \"{whole}\" '(2 2 0))"));
        Assert.Equal("(\"V1\" \"cut\")", s.Eval($"(smGetSurfaceName \"{clipped}\")"));
        // A volume surface is found by its name, like a TIN.
        Assert.Equal("T", s.Eval("(smTINSurfaceExist \"V2\")"));
        Assert.Equal("nil", s.Eval("(smGetSurfTinVolume \"V3\" \"\" \"100\" \"111\" \"102\")"));   // base no TIN

        // The volume surface survives a save and reload with its clipped values.
        var reopened = new HostSession(Saved(s), "SandBox.dll");
        Assert.Equal("2.5", reopened.Eval($"(smGetTINSurfaceElev \"{clipped}\" '(5 5 0))"));
    }

    [Fact]
    public void NameAndDescriptionAreReadAndChanged()
    {
        var s = Session();
        // EG has no description, so the second string is empty; a handle that is not a surface
        // gives two empty strings rather than nil.
        Assert.Equal("(\"EG\" \"\")", s.Eval("(smGetSurfaceName \"110\")"));
        Assert.Equal("T", s.Eval("(smSetSurfaceName \"110\" \"Existing\" \"survey\")"));
        Assert.Equal("(\"Existing\" \"survey\")", s.Eval("(smGetSurfaceName \"110\")"));
        Assert.Equal("(\"\" \"\")", s.Eval("(smGetSurfaceName \"100\")"));
    }

    [Fact]
    public void ContourPropertiesAreSetAndRead()
    {
        var s = Session();
        // These are the default contour properties as they read back.
        Assert.Equal("(1.0 8 5.0 1)", s.Eval("(smGetTINSurfaceContourProperties \"110\")"));
        Assert.Equal("T", s.Eval("(smSetSurfaceProperties \"110\" 2.0 0.5 3 4)"));
        // Reading back reorders the four set values as the second, fourth, first and third
        // arguments: 2.0 0.5 3 4 reads as 0.5 4 2.0 3.
        Assert.Equal("(0.5 4 2.0 3)", s.Eval("(smGetTINSurfaceContourProperties \"110\")"));
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceContourProperties \"100\")"));
    }

    [Fact]
    public void VisibilitySetsTheDisplayStyle()
    {
        var s = Session();
        // The value becomes the saved style number; the error rows below limit it to 0..31.
        Assert.Equal("T", s.Eval("(smSetTINSurfaceVisibility \"110\" 3)"));
        Assert.Equal("nil", s.Eval("(smSetTINSurfaceVisibility \"100\" 3)"));
        // A volume surface takes a visibility setting too and saves it under its own
        // TinVolumeSurface entry.
        string v = s.Eval("(smGetSurfTinVolume \"V\" \"\" \"110\" \"111\" \"110\")").Trim('"');
        Assert.Equal("T", s.Eval($"(smSetTINSurfaceVisibility \"{v}\" 1)"));
        string saved = Saved(s);
        Assert.Contains("TinSurface 110 layer=\"0\" name=\"EG\" description=\"\" style=3", saved);
        Assert.Contains($"TinVolumeSurface {v} layer=\"0\" name=\"V\" description=\"\" style=1", saved);
    }

    [Fact]
    public void SurfaceExistAnswersFromTheDrawing()
    {
        var s = Session();
        Assert.Equal("T", s.Eval("(smTINSurfaceExist \"FG\")"));
        // Names match case-sensitively, and a drawing with no surfaces gives nil.
        Assert.Equal("nil", s.Eval("(smTINSurfaceExist \"fg\")"));
        Assert.Equal("nil", new HostSession(null, "SandBox.dll").Eval("(smTINSurfaceExist \"FG\")"));
    }

    [Fact]
    public void ArgumentErrorsAreReportedWithNil()
    {
        var s = Session();
        // Each pair is a call and a fragment of its error text, and all of them run in one
        // session.
        string[][] cases =
        {
            new[] { "(smIsSurface)", "too few arguments" }, new[] { "(smIsSurface \"1\" \"2\")", "too many arguments" },
            new[] { "(smIsSurface 5)", "bad argument type: stringp 5" },
            new[] { "(smGetTINSurfaceElev \"110\")", "too few" }, new[] { "(smGetTINSurfaceElev \"110\" '(1 1 1) 3)", "too many" },
            new[] { "(smGetTINSurfaceElev 1 '(1 1 1))", "stringp 1" }, new[] { "(smGetTINSurfaceElev \"110\" \"p\")", "Point3d p" },
            new[] { "(smGetSurfaceXS \"110\" '((1 1 1)))", "too few" }, new[] { "(smGetSurfaceXS 1 '((1 1 1) (2 2 2)))", "stringp 1" },
            new[] { "(smGetSurfaceXS \"110\" 1 2 3 4)", "listp 1" }, new[] { "(smGetSurfaceXS \"110\" '((1 1 1) (2 2 2)) 7)", "listp 7" },
            new[] { "(smGetSurfaceXS \"110\" '((1 1 1) \"q\"))", "Point3d q" },
            new[] { "(smTINSurfaceHnds \"a\" \"b\" nil)", "too few" }, new[] { "(smTINSurfaceHnds 1 \"b\" '(\"100\"))", "stringp 1" },
            new[] { "(smTINSurfaceHnds \"a\" 2 '(\"100\"))", "stringp 2" }, new[] { "(smTINSurfaceHnds \"a\" \"b\" 3 4 5)", "listp 3" },
            new[] { "(smTINSurfaceHnds \"a\" \"b\" '(\"100\") 6)", "listp 6" }, new[] { "(smTINSurfaceHnds \"a\" \"b\" '(\"100\" 7))", "stringp 7" },
            new[] { "(smAddSurfBoundary \"110\")", "too few" }, new[] { "(smAddSurfBoundary \"110\" \"102\" 3)", "too many" },
            new[] { "(smAddSurfBoundary 1 \"102\")", "stringp 1" }, new[] { "(smAddSurfBoundary \"110\" 2)", "stringp 2" },
            new[] { "(smGetSurfTinVolume \"a\" \"b\" \"110\" \"111\")", "too few" },
            new[] { "(smGetSurfTinVolume \"a\" \"b\" \"110\" \"111\" \"102\" 6)", "too many" },
            new[] { "(smGetSurfTinVolume 1 \"b\" \"110\" \"111\" \"102\")", "stringp 1" },
            new[] { "(smGetSurfTinVolume \"a\" 2 \"110\" \"111\" \"102\")", "stringp 2" },
            new[] { "(smGetSurfTinVolume \"a\" \"b\" 3 \"111\" \"102\")", "stringp 3" },
            new[] { "(smGetSurfTinVolume \"a\" \"b\" \"110\" 4 \"102\")", "stringp 4" },
            new[] { "(smGetSurfTinVolume \"a\" \"b\" \"110\" \"111\" 5)", "stringp 5" },
            new[] { "(smSetTINSurfaceVisibility \"110\")", "too few" }, new[] { "(smSetTINSurfaceVisibility \"110\" 1 2)", "too many" },
            new[] { "(smSetTINSurfaceVisibility 1 1)", "stringp 1" }, new[] { "(smSetTINSurfaceVisibility \"110\" 1.5)", "int 1.5" },
            new[] { "(smSetTINSurfaceVisibility \"110\" 32)", "requests an int between 0 and 31" },
            new[] { "(smGetTINSurfaceContourProperties)", "too few" }, new[] { "(smGetTINSurfaceContourProperties \"1\" \"2\")", "too many" },
            new[] { "(smGetTINSurfaceContourProperties 1)", "stringp 1" },
            new[] { "(smGetSurfaceName)", "too few" }, new[] { "(smGetSurfaceName \"1\" \"2\")", "too many" },
            new[] { "(smGetSurfaceName 1)", "stringp 1" },
            new[] { "(smSetSurfaceName \"110\" \"n\")", "too few" }, new[] { "(smSetSurfaceName \"110\" \"n\" \"d\" 4)", "too many" },
            new[] { "(smSetSurfaceName 1 \"n\" \"d\")", "stringp 1" }, new[] { "(smSetSurfaceName \"110\" 2 \"d\")", "stringp 2" },
            new[] { "(smSetSurfaceName \"110\" \"n\" 3)", "stringp 3" },
            new[] { "(smSetSurfaceProperties \"110\" 1.0 1.0 1)", "too few" },
            new[] { "(smSetSurfaceProperties \"110\" 1.0 1.0 1 1 1)", "too many" },
            new[] { "(smSetSurfaceProperties 1 1.0 1.0 1 1)", "stringp 1" },
            new[] { "(smSetSurfaceProperties \"110\" 2 1.0 1 1)", "numberp 2" },
            new[] { "(smSetSurfaceProperties \"110\" 1.0 3 1 1)", "numberp 3" },
            new[] { "(smSetSurfaceProperties \"110\" 1.0 1.0 4.5 1)", "numberp 4.5" },
            new[] { "(smSetSurfaceProperties \"110\" 1.0 1.0 1 5.5)", "numberp 5.5" },
            new[] { "(smGetSurfacePts \"110\" '(1 1 1))", "too few" }, new[] { "(smGetSurfacePts \"110\" '(1 1 1) '(2 2 2) 4)", "too many" },
            new[] { "(smGetSurfacePts 1 '(1 1 1) '(2 2 2))", "stringp 1" }, new[] { "(smGetSurfacePts \"110\" 2 '(2 2 2))", "Point3d 2" },
            new[] { "(smGetSurfacePts \"110\" '(1 1 1) 3)", "Point3d 3" },
            new[] { "(smTINSurfaceExist)", "too few" }, new[] { "(smTINSurfaceExist \"a\" \"b\")", "too many" },
            new[] { "(smTINSurfaceExist 1)", "stringp 1" },
            new[] { "(smAddSurface \"a\" \"b\")", "too few" }, new[] { "(smAddSurface \"a\" \"b\" \"c\" \"d\")", "too many" },
            new[] { "(smAddSurface 1 \"b\" \"c\")", "stringp 1" }, new[] { "(smAddSurface \"a\" 2 \"c\")", "stringp 2" },
            new[] { "(smAddSurface \"a\" \"b\" 3)", "stringp 3" },
            new[] { "(smAddSurfacePt \"110\")", "too few" }, new[] { "(smAddSurfacePt \"110\" '(1 1 1) 3)", "too many" },
            new[] { "(smAddSurfacePt 1 '(1 1 1))", "stringp 1" }, new[] { "(smAddSurfacePt \"110\" 2)", "Point3d 2" },
            new[] { "(smAddSurfaceBndy \"110\")", "too few" }, new[] { "(smAddSurfaceBndy \"110\" \"102\" 3)", "too many" },
            new[] { "(smAddSurfaceBndy 1 \"102\")", "stringp 1" }, new[] { "(smAddSurfaceBndy \"110\" 2)", "stringp 2" },
        };
        // Output is cut at its length before each call, so each check sees only that call's
        // printed text, which must hold "; error: " and the fragment.
        foreach (var c in cases)
        {
            int before = s.Output.Length;
            Assert.True(s.Eval(c[0]) == "nil", c[0] + " gave a result");
            string printed = s.Output.Substring(before);
            Assert.True(printed.Contains("; error: ") && printed.Contains(c[1]), c[0] + " printed " + printed);
        }
    }
}
