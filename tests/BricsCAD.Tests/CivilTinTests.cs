// Part 004: TinSurface's LISP functions on Bricscad.CivilTin surfaces, through bricscad.exe's host class.
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Bricscad.CivilTin;
using Teigha.DatabaseServices;
using Xunit;

public class CivilTinTests
{
    /// <summary>
    /// The plug-in assembly that every session below loads beside the tests.
    /// </summary>
    const string Plugin = "SmartSMStyle.Civil.dll";

    // EG: the plane z = 100 + x + 2y on a 10 x 10 square with its centre; FG: flat at 120 with its own contour
    // settings; VOL = FG - EG = 20 - x - 2y; PAD: z = 10 + y on a triangle; 1B0: a square from (2 2) to (8 8).
    const string Drawing = @"
CivilTinSurface 1A0 name=""EG"" description=""existing ground"" points=((0 0 100) (10 0 110) (0 10 120) (10 10 130) (5 5 115))
Polyline 1B0 closed=T points=((2 2) (8 2) (8 8) (2 8))
CivilTinSurface 1C0 name=""FG"" description=""finished ground"" minorInterval=0.5 minorColor=3 majorInterval=2.5 majorColor=5
  points=((0 0 120) (10 0 120) (0 10 120) (10 10 120) (5 5 120))
CivilTinVolumeSurface 1D0 name=""VOL"" description=""cut and fill"" base=1A0 comparison=1C0
CivilTinGrading 1E0 name=""PAD"" description=""grading"" points=((0 0 10) (10 0 10) (0 10 20))
";

    /// <summary>
    /// Each call opens a new session, so no test sees another test's renames, boundaries or added
    /// points. Passing null opens a new empty drawing instead of the five-entity drawing above.
    /// </summary>
    static HostSession Session(string drawing = Drawing) => new HostSession(drawing, Plugin);

    /// <summary>The numbers of a printed result, to compare reals without caring for the last digit.</summary>
    static void AssertNumbers(string expected, string actual)
    {
        // Pulls every number out of a printed result, including an optional sign, fraction and
        // exponent; "(0.0 5.0 110.0)" gives 0, 5 and 110.
        double[] Nums(string s) => Regex.Matches(s, @"-?\d+(\.\d+)?(E-?\d+)?").Cast<Match>()
            .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
        // Turns every run of digits, signs, dots and E into "#", so that the brackets, spaces and
        // quotes must match exactly. "((0.0 5.0 110.0))" becomes "((# # #))".
        Assert.Equal(Regex.Replace(expected, @"[-\d.E]+", "#"), Regex.Replace(actual, @"[-\d.E]+", "#"));
        // Compares the numbers pairwise with an absolute tolerance, so a printed
        // 1.4000000000000001 still equals 1.4.
        Assert.Equal(Nums(expected), Nums(actual), new Close());
    }

    /// <summary>
    /// Treats two reals as equal when they differ by less than 1e-9.
    /// </summary>
    sealed class Close : System.Collections.Generic.IEqualityComparer<double>
    {
        public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-9;
        /// <summary>
        /// A constant hash leaves Equals to decide. Two reals within 1e-9 of each other could
        /// otherwise land in different hash buckets.
        /// </summary>
        public int GetHashCode(double d) => 0;
    }

    [Fact]
    public void NewSurfaceTakesPointsAndGivesElevations()
    {
        var s = Session(null);
        // The new surface's handle comes back as a quoted LISP string, and the quotes are removed
        // so it can be spliced into later calls.
        string h = s.Eval(@"(smAddSurface ""NEW"" ""new ground"" ""0"")").Trim('"');
        Assert.Equal("T", s.Eval($"(smAddSurfacePt \"{h}\" '(0 0 1))"));
        Assert.Equal("T", s.Eval($"(smAddSurfacePt \"{h}\" '(10 0 2))"));
        // Two points make no triangle yet, so there is no elevation anywhere.
        Assert.Equal("nil", s.Eval($"(smGetTINSurfaceElev \"{h}\" '(2 1 0))"));
        Assert.Equal("T", s.Eval($"(smAddSurfacePt \"{h}\" '(0 10 3))"));
        // The three points span the plane z = 1 + 0.1x + 0.2y, so at (2 1) the elevation is 1 +
        // 0.2 + 0.2 = 1.4.
        AssertNumbers("1.4", s.Eval($"(smGetTINSurfaceElev \"{h}\" '(2 1 0))"));
        // (20 1) lies outside the only triangle, so the result is nil rather than an extrapolated
        // value.
        Assert.Equal("nil", s.Eval($"(smGetTINSurfaceElev \"{h}\" '(20 1 0))"));
        Assert.Equal("T", s.Eval(@"(smTINSurfaceExist ""NEW"")"));
    }

    [Fact]
    public void BoundaryClipsElevations()
    {
        var s = Session();
        // Before clipping, (1 1) on EG gives 100 + 1 + 2·1 = 103.
        AssertNumbers("103.0", s.Eval("(smGetTINSurfaceElev \"1A0\" '(1 1 0))"));
        Assert.Equal("T", s.Eval(@"(smAddSurfaceBndy ""1A0"" ""1B0"")"));
        // The boundary square runs from 2 to 8, so (1 1) is now outside it.
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceElev \"1A0\" '(1 1 0))"));
        // The centre stays inside the boundary: 100 + 5 + 2·5 = 115.
        AssertNumbers("115.0", s.Eval("(smGetTINSurfaceElev \"1A0\" '(5 5 0))"));
        Assert.Equal("nil", s.Eval(@"(smAddSurfaceBndy ""1A0"" ""1D0"")"));   // no polyline: no boundary
    }

    [Fact]
    public void SectionIsDrapedOnTheTriangles()
    {
        // The result holds the polyline's vertices plus each point where it crosses a triangle
        // edge. Along y = 5 the only crossing is the centre vertex (5 5). On EG, (0 5) gives 110,
        // (10 5) gives 120 and (10 0) gives 110.
        AssertNumbers("((0.0 5.0 110.0) (5.0 5.0 115.0) (10.0 5.0 120.0) (10.0 0.0 110.0))",
            Session().Eval("(smGetSurfaceXS \"1A0\" '((0 5 0) (10 5 0) (10 0 0)))"));
    }

    [Fact]
    public void LineMeetsTheTriangleEdges()
    {
        var s = Session();
        // y = 2 crosses the diagonal y = x at (2 2) and the diagonal from (10 0) to the centre at
        // (8 2). EG then gives 100 + x + 4 at x = 0, 2, 8 and 10.
        AssertNumbers("((0.0 2.0 104.0) (2.0 2.0 106.0) (8.0 2.0 112.0) (10.0 2.0 114.0))",
            s.Eval("(smGetSurfacePts \"1A0\" '(0 2 0) '(10 2 0))"));
        // A line lying wholly off the surface gives nil, not an empty list.
        Assert.Equal("nil", s.Eval("(smGetSurfacePts \"1A0\" '(20 2 0) '(30 2 0))"));
    }

    [Fact]
    public void NamesAreReadChangedAndFound()
    {
        var s = Session();
        // Returns the name and the description as a two-string list.
        Assert.Equal("(\"EG\" \"existing ground\")", s.Eval(@"(smGetSurfaceName ""1A0"")"));
        Assert.Equal("T", s.Eval(@"(smSetSurfaceName ""1A0"" ""OG"" ""original ground"")"));
        Assert.Equal("(\"OG\" \"original ground\")", s.Eval(@"(smGetSurfaceName ""1A0"")"));
        Assert.Equal("T", s.Eval(@"(smTINSurfaceExist ""OG"")"));
        // After the rename, the old name is no longer found.
        Assert.Equal("nil", s.Eval(@"(smTINSurfaceExist ""EG"")"));
        Assert.Equal("T", s.Eval(@"(smTINSurfaceExist ""VOL"")"));
        Assert.Equal("nil", s.Eval(@"(smTINSurfaceExist ""PAD"")"));   // GetSurfaceLst looks at surfaces and volumes only
        // A new empty drawing has no surfaces, so no name is found.
        Assert.Equal("nil", Session(null).Eval(@"(smTINSurfaceExist ""EG"")"));
    }

    [Fact]
    public void VisibilityAndContourProperties()
    {
        var s = Session();
        Assert.Equal("T", s.Eval(@"(smSetTINSurfaceVisibility ""1A0"" 3)"));
        // The value 3 is stored as the Points and Triangles flags together. Reading the entity
        // back checks the stored style, not only the returned T.
        Assert.Equal(TinSurfaceStyle.Points | TinSurfaceStyle.Triangles, Surface(s, 0x1A0).Style);
        Assert.Equal("nil", s.Eval(@"(smSetTINSurfaceVisibility ""1A0"" 32)"));
        // Values outside 0 to 31 are rejected, with the range given in the message.
        Assert.Contains("; error: requests an int between 0 and 31", s.Output);
        // The list gives minor interval, minor colour, major interval and major colour. 1A0 sets
        // none of them, so these are its defaults. 1C0 returns exactly the values written in the
        // drawing.
        Assert.Equal("(1.0 8 5.0 1)", s.Eval(@"(smGetTINSurfaceContourProperties ""1A0"")"));
        Assert.Equal("(0.5 3 2.5 5)", s.Eval(@"(smGetTINSurfaceContourProperties ""1C0"")"));
    }

    [Fact]
    public void VolumeSurfaceIsTheDifference()
    {
        var s = Session();
        // VOL = 20 - x - 2y, so at (5 5) it gives 20 - 5 - 10 = 5.
        AssertNumbers("5.0", s.Eval("(smGetTINSurfaceElev \"1D0\" '(5 5 0))"));
        // Along y = 5 the difference gives 10, 5 and 0 at x = 0, 5 and 10.
        AssertNumbers("((0.0 5.0 10.0) (5.0 5.0 5.0) (10.0 5.0 0.0))", s.Eval("(smGetSurfaceXS \"1D0\" '((0 5 0) (10 5 0)))"));
        // Along y = 2 it gives 20 - x - 4: 16, 14, 8 and 6.
        AssertNumbers("((0.0 2.0 16.0) (2.0 2.0 14.0) (8.0 2.0 8.0) (10.0 2.0 6.0))", s.Eval("(smGetSurfacePts \"1D0\" '(0 2 0) '(10 2 0))"));
        Assert.Equal("T", s.Eval(@"(smSetSurfaceName ""1D0"" ""V2"" ""volume"")"));
        Assert.Equal("(\"V2\" \"volume\")", s.Eval(@"(smGetSurfaceName ""1D0"")"));
        Assert.Equal("T", s.Eval(@"(smSetTINSurfaceVisibility ""1D0"" 0)"));
        // VOL sets no contour values, so it reports the same defaults as EG.
        Assert.Equal("(1.0 8 5.0 1)", s.Eval(@"(smGetTINSurfaceContourProperties ""1D0"")"));
        Assert.Equal("T", s.Eval(@"(smAddSurfaceBndy ""1D0"" ""1B0"")"));
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceElev \"1D0\" '(1 1 0))"));
        Assert.Equal("nil", s.Eval("(smAddSurfacePt \"1D0\" '(1 1 1))"));   // its points are its surfaces'
        // The refused point reports the exception's message in the session output.
        Assert.Contains("Exception Message is", s.Output);
    }

    [Fact]
    public void GradingIsASurface()
    {
        var s = Session();
        // On PAD, z = 10 + y, so (2 2) gives 12.
        AssertNumbers("12.0", s.Eval("(smGetTINSurfaceElev \"1E0\" '(2 2 0))"));
        // (8 8 30) lies off the plane z = 10 + y, which would give 18 there, so PAD is no longer
        // planar.
        Assert.Equal("T", s.Eval("(smAddSurfacePt \"1E0\" '(8 8 30))"));
        // (6 5) falls in the triangle (0 0 10) (10 0 10) (8 8 30), whose plane is z = 10 + 2.5y.
        // That gives 10 + 12.5 = 22.5, so the new quadrilateral is split along (0 0)-(8 8).
        AssertNumbers("22.5", s.Eval("(smGetTINSurfaceElev \"1E0\" '(6 5 0))"));
        // The section meets that diagonal at (5 5) and then leaves the surface at the hull edge x
        // = 10 - y/4, which is x = 8.75 at y = 5. (10 5) lies outside, so it is not in the list.
        AssertNumbers("((0.0 5.0 15.0) (5.0 5.0 22.5) (8.75 5.0 22.5))", s.Eval("(smGetSurfaceXS \"1E0\" '((0 5 0) (10 5 0)))"));
        Assert.Equal("(\"PAD\" \"grading\")", s.Eval(@"(smGetSurfaceName ""1E0"")"));
        // 31 is the top of the accepted range.
        Assert.Equal("T", s.Eval(@"(smSetTINSurfaceVisibility ""1E0"" 31)"));
        Assert.Equal("T", s.Eval(@"(smAddSurfaceBndy ""1E0"" ""1B0"")"));
        Assert.Equal("nil", s.Eval("(smGetTINSurfaceElev \"1E0\" '(1 1 0))"));
    }

    /// <summary>
    /// Opens the surface by its handle for reading. The handle 0x1A0 is the drawing's "1A0" written
    /// as a number.
    /// </summary>
    static CivilTinSurfaceBase Surface(HostSession s, long handle)
    {
        // The transaction ends on return without a commit, so the read changes nothing.
        using (Transaction tr = s.Host.Database.TransactionManager.StartTransaction())
            return (CivilTinSurfaceBase)tr.GetObject(s.Host.Database.GetObjectId(false, new Handle(handle), 0), OpenMode.ForRead);
    }

    /// <summary>
    /// Each malformed call prints its error in the host's "; error: " form and returns nil.
    /// </summary>
    [Theory]
    [InlineData("(smAddSurface \"A\" \"B\")", "too few arguments")]
    [InlineData("(smAddSurface \"A\" \"B\" \"0\" \"X\")", "too many arguments")]
    [InlineData("(smAddSurface \"A\" 1 \"0\")", "bad argument type: stringp 1")]
    [InlineData("(smAddSurfacePt \"1A0\")", "too few arguments")]
    [InlineData("(smAddSurfacePt \"1A0\" '(1 1 1) 2)", "too many arguments")]
    [InlineData("(smAddSurfacePt \"1A0\" 2)", "bad argument type: Point3d 2")]
    [InlineData("(smAddSurfaceBndy \"1A0\")", "too few arguments")]
    [InlineData("(smAddSurfaceBndy \"1A0\" \"1B0\" 1)", "too many arguments")]
    [InlineData("(smAddSurfaceBndy \"1A0\" 1)", "bad argument type: stringp 1")]
    [InlineData("(smGetTINSurfaceElev)", "too few arguments")]
    [InlineData("(smGetTINSurfaceElev \"1A0\" '(1 1 0) 1)", "too many arguments")]
    [InlineData("(smGetTINSurfaceElev 1 '(1 1 0))", "bad argument type: stringp 1")]
    [InlineData("(smGetSurfaceXS \"1A0\" '((0 0 0)))", "too few arguments")]
    [InlineData("(smGetSurfaceXS \"1A0\" 1 2 3 4)", "bad argument type: listp")]
    [InlineData("(smGetSurfaceXS \"1A0\" '((0 0 0) \"x\"))", "bad argument type: Point3d x")]
    [InlineData("(smGetSurfacePts \"1A0\" '(0 0 0))", "too few arguments")]
    [InlineData("(smGetSurfacePts \"1A0\" '(0 0 0) '(1 1 0) 1)", "too many arguments")]
    [InlineData("(smGetSurfacePts \"1A0\" '(0 0 0) 1)", "bad argument type: Point3d 1")]
    [InlineData("(smGetSurfaceName)", "too few arguments")]
    [InlineData("(smGetSurfaceName \"1A0\" 1)", "too many arguments")]
    [InlineData("(smGetSurfaceName 1)", "bad argument type: stringp 1")]
    [InlineData("(smSetSurfaceName \"1A0\" \"N\")", "too few arguments")]
    [InlineData("(smSetSurfaceName \"1A0\" \"N\" \"D\" 1)", "too many arguments")]
    [InlineData("(smSetSurfaceName \"1A0\" \"N\" 1)", "bad argument type: stringp 1")]
    [InlineData("(smTINSurfaceExist)", "too few arguments")]
    [InlineData("(smTINSurfaceExist \"EG\" 1)", "too many arguments")]
    [InlineData("(smTINSurfaceExist 1)", "bad argument type: stringp 1")]
    [InlineData("(smSetTINSurfaceVisibility \"1A0\")", "too few arguments")]
    [InlineData("(smSetTINSurfaceVisibility \"1A0\" 1 2)", "too many arguments")]
    [InlineData("(smSetTINSurfaceVisibility \"1A0\" 1.5)", "bad argument type: int 1.5")]
    [InlineData("(smGetTINSurfaceContourProperties)", "too few arguments")]
    [InlineData("(smGetTINSurfaceContourProperties \"1A0\" 1)", "too many arguments")]
    [InlineData("(smGetTINSurfaceContourProperties 1)", "bad argument type: stringp 1")]
    public void ArgumentErrors(string call, string message)
    {
        var s = Session();
        // The session is new for each case, so the output holds only this call's messages.
        Assert.Equal("nil", s.Eval(call));
        Assert.Contains("; error: " + message, s.Output);
    }
}
