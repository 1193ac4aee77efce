// Part 005: SMAlignment's and SMVerticalAlignment's LISP functions, SMPoints and SMMath, through bricscad.exe's host
// class, on a drawing with a horizontal alignment (line, quarter circle, spiral), a vertical one (parabola, arc),
// a 3D alignment, a vertical view, and a vertical alignment taken from a TIN surface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using VellaVo.BCTools;
using Xunit;

public class AlignmentTests
{
    const string Plugin = "SandBox.dll";
    /// <summary>
    /// Horizontal 200 starts at station 1000 at the origin heading east, so the line ends at (100
    /// 0), the radius-50 curve turns left about (100 50) and ends heading north at (150 50), and
    /// the spiral follows. Vertical 210's grades are +2 %, −2 % and +2 % (1 over 50, 2 over 100, 1
    /// over 50). Ground 240 is the plane z = 91 + 0.1y. Polyline 260 serves the snaps, and 270 runs
    /// west from (500 500).
    /// </summary>
    const string Drawing = @"# line 100, quarter circle radius 50 to the left, spiral radius 50 to infinite, from station 1000
AlignmentHorizontal 200 name=""Main Road"" station=1000.0 start=(0 0) direction=0.0
  elements=((""line"" 100.0) (""curve"" 78.53981633974483 50.0) (""spiral"" 40.0 50.0 0))
AlignmentVertical 210 name=""Main Road FG"" horizontal=200
  pvis=((1000 100) (1050 101 ""parabola"" 40) (1150 99 ""arc"" 40) (1200 100))
Alignment3d 220 vertical=210
AlignmentViewVertical 230 horizontal=200 origin=(0 -100) base=95.0 height=100.0 vscale=10.0 hscale=1.0
TinSurface 240 name=""Ground"" points=((-10 -10 90) (160 -10 90) (160 100 101) (-10 100 101))
AlignmentVertical 250 name=""Main Road EG"" horizontal=200 surface=240
Polyline 260 points=((0 50) (30 90)) elevation=5.0
AlignmentHorizontal 270 name=""West Road"" station=0.0 start=(500 500) direction=3.141592653589793 elements=((""line"" 100.0))
";
    /// <summary>
    /// The quarter circle's length, the same as the curve element's 78.5398…, added to every
    /// station past the curve's start.
    /// </summary>
    static readonly double Quarter = 50 * Math.PI / 2;

    static HostSession Session() => new HostSession(Drawing, Plugin);
    /// <summary>
    /// Parses printed LISP and keeps only the first form.
    /// </summary>
    static object Read(string printed) => Lisp.ReadAll(printed)[0];
    static List<object> L(object v) => (List<object>)v;
    static double D(object v) => Convert.ToDouble(v);
    /// <summary>
    /// Round-trip format in the invariant culture, so a number written into a LISP call reads back
    /// as the same double, with a dot as the decimal separator.
    /// </summary>
    static string N(double v) => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Accepts printed text or an already parsed list, and fails on a different count before
    /// comparing each value within tol.
    /// </summary>
    static void Near(IEnumerable<double> expected, object actual, double tol = 1e-6)
    {
        var a = L(actual is string s ? Read(s) : actual).Select(D).ToList();
        Assert.Equal(expected.Count(), a.Count);
        foreach (var (e, x) in expected.Zip(a, (e, x) => (e, x))) Assert.True(Math.Abs(e - x) <= tol, $"expected {e}, got {x}");
    }

    static void Near(double expected, double actual, double tol = 1e-6) =>
        Assert.True(Math.Abs(expected - actual) <= tol, $"expected {expected}, got {actual}");

    [Fact]
    public void RelatedNamesHandlesAndTypeAreLookedUp()
    {
        var s = Session();
        Assert.Equal("\"Main Road\"", s.Eval("(smGetAlignmentName \"200\")"));
        // A 3D alignment answers with its horizontal alignment's name, while vertical 210 answers
        // nil.
        Assert.Equal("\"Main Road\"", s.Eval("(smGetAlignmentName \"220\")"));
        Assert.Equal("nil", s.Eval("(smGetAlignmentName \"210\")"));
        Assert.Equal("\"200\"", s.Eval("(smGetAlignmentHandle \"220\")"));
        Assert.Equal("(\"210\" \"250\")", s.Eval("(smGetAlignmentVAHandles \"200\")"));
        Assert.Equal("(\"210\" \"250\")", s.Eval("(smGetAlignmentVAHandles \"220\")"));
        Assert.Equal("(\"220\")", s.Eval("(smGetAlignment3dAHandles \"200\")"));
        Assert.Equal("(\"230\")", s.Eval("(smGetAlignmentVAVHandles \"220\")"));
        Assert.Equal("nil", s.Eval("(smGetAlignmentVAVHandles \"260\")"));
        Assert.Equal("\"210\"", s.Eval("(smGet3dAlignmentVAlignmentHandle \"220\")"));
        // The 3D alignment gives the name of its vertical alignment, paired with an empty second
        // string.
        Assert.Equal("(\"Main Road FG\" \"\")", s.Eval("(smGet3dAlignmentName \"220\")"));
        Assert.Equal("(\"Main Road EG\" \"\")", s.Eval("(smGetVAlignmentName \"250\")"));
        Assert.Equal("\"200\"", s.Eval("(smGetVAlignmentHAlignmentHandle \"210\")"));
        Assert.Equal("\"200\"", s.Eval("(smGetVAlignmentHAlignmentHandle \"220\")"));
        Assert.Equal("\"220\"", s.Eval("(smGetVAlignment3dAlignmentHandle \"210\")"));
        Assert.Equal("\"240\"", s.Eval("(smGetVAlignment3dAlignmentHandle \"250\")")); // no 3D alignment: its surface
        Assert.Equal("\"Layout\"", s.Eval("(smGetVA3AlignmentType \"220\")"));
        Assert.Equal("\"Surface\"", s.Eval("(smGetVA3AlignmentType \"250\")"));
        Assert.Equal("nil", s.Eval("(smGetVAlignmentName \"FFFF\")")); // unknown handle
    }

    [Fact]
    public void AlignmentDataListsEachElementWithTheMidPointOfCurves()
    {
        // Each element is start station, end station, length, start point, end point and a type
        // code (0 line, 1 curve, 2 spiral); a curve adds its mid point as a seventh item.
        var els = L(Read(Session().Eval("(smGetAlignmentData \"200\")")));
        Assert.Equal(3, els.Count);
        var line = L(els[0]);
        Near(new[] { 1000, 1100, 100.0 }, line.Take(3).ToList());
        Near(new[] { 0, 0.0 }, line[3]); Near(new[] { 100, 0.0 }, line[4]); Assert.Equal(0, line[5]);
        var curve = L(els[1]);
        Near(new[] { 1100, 1100 + Quarter, Quarter }, curve.Take(3).ToList());
        // The curve's centre is (100 50), 50 left of the east-going line, so a quarter turn ends
        // it at (150 50) and puts its mid point 45° below east of the centre, as the next line
        // computes.
        Near(new[] { 150, 50.0 }, curve[4]); Assert.Equal(1, curve[5]);
        Near(new[] { 100 + 50 * Math.Sqrt(0.5), 50 - 50 * Math.Sqrt(0.5) }, curve[6]);
        var spiral = L(els[2]);
        Near(new[] { 1100 + Quarter, 1140 + Quarter, 40 }, spiral.Take(3).ToList()); Assert.Equal(2, spiral[5]);
        // clothoid A² = RL = 2000: its chord from the radius-50 end to the straight end, by the series
        double a2 = 2000, x = 40 - Math.Pow(40, 5) / (40 * a2 * a2) + Math.Pow(40, 9) / (3456 * Math.Pow(a2, 4)),
            y = Math.Pow(40, 3) / (6 * a2) - Math.Pow(40, 7) / (336 * Math.Pow(a2, 3)) + Math.Pow(40, 11) / (42240 * Math.Pow(a2, 5));
        // Only the chord length is compared, with a looser 1e-4 tolerance for the truncated
        // series, so the way the spiral bends does not enter the check.
        var end = L(spiral[4]).Select(D).ToList();
        Near(Math.Sqrt(x * x + y * y), Math.Sqrt(Math.Pow(end[0] - 150, 2) + Math.Pow(end[1] - 50, 2)), 1e-4);
    }

    [Fact]
    public void StationOffsetOfAPointAndBack()
    {
        var s = Session();
        // mid is the station halfway round the curve; r is cos 45°, used for points on that
        // radius.
        double mid = 1100 + Quarter / 2, r = Math.Sqrt(0.5);
        // (50 −5) is 50 along from station 1000 and 5 to the right of the east-going line; right
        // gives a positive offset and left a negative one, and the 3D alignment on the next line
        // ignores z.
        Near(new[] { 1050, 5.0 }, s.Eval("(smGetAlignmentStaOffAtPt \"200\" '(50.0 -5.0))")); // right of the line
        Near(new[] { 1050, -5.0 }, s.Eval("(smGetAlignmentStaOffAtPt \"220\" '(50.0 5.0 0.0))"));
        // A point 60 from the centre lies 10 outside the left-turning curve, which is its right
        // side, so the offset is +10.
        Near(new[] { mid, 10.0 }, s.Eval($"(smGetAlignmentStaOffAtPt \"200\" '({N(100 + 60 * r)} {N(50 - 60 * r)}))"));
        Near(new[] { 50, 0.0 }, s.Eval("(smGetAlignmentPtAtStaOff \"200\" 1050.0 0.0)"));
        // The reverse call keeps the same sign rule: +5 at station 1050 puts the point at y −5.
        Near(new[] { 50, -5.0 }, s.Eval("(smGetAlignmentPtAtStaOff \"200\" 1050.0 5.0)"));
        Near(new[] { 100 + 55 * r, 50 - 55 * r }, s.Eval($"(smGetAlignmentPtAtStaOff \"220\" {N(mid)} 5.0)"));
        Assert.Equal("nil", s.Eval("(smGetAlignmentPtAtStaOff \"200\" 900.0 0.0)")); // before the start
        // Heading west from (500 500), station 30 lies at x 470 and the right side is north, so +6
        // gives y 506.
        Near(new[] { 470, 506.0 }, s.Eval("(smGetAlignmentPtAtStaOff \"270\" 30.0 6.0)")); // heading west: right is north
        Near(new[] { 470, 494.0 }, s.Eval("(smGetAlignmentPtAtStaOff \"270\" 30.0 -6.0)"));
    }

    [Fact]
    public void ThreeDAlignmentElevationIsTheProfileAtTheNearestStation()
    {
        var s = Session();
        // (50 3) projects to station 1050, the parabola's PVI; with grades +2 % and −2 % over 40
        // the curve runs (0.04 × 40)/8 = 0.2 below the PVI, so 101 − 0.2 = 100.8.
        Near(100.8, D(Read(s.Eval("(smGet3dAlignmentElev \"220\" '(50.0 3.0 0.0))")))); // parabola's crest
        // Station 1010 is on the first tangent, 100 + 0.02 × 10 = 100.2; the point's z of 7 plays
        // no part.
        Near(100.2, D(Read(s.Eval("(smGet3dAlignmentElev \"220\" '(10.0 -3.0 7.0))"))));
        // A horizontal alignment has no profile to read, so the call gives nil.
        Assert.Equal("nil", s.Eval("(smGet3dAlignmentElev \"200\" '(50.0 3.0 0.0))"));
    }

    [Fact]
    public void VerticalElementsPvisAndHighLowPoints()
    {
        var s = Session();
        var data = L(Read(s.Eval("(smGetVAlignmentData \"210\")")));
        Assert.Equal(6, data.Count);
        Near(new[] { 1000, 100.0 }, data[0]);
        // A curved PVI gives station, elevation, type code (3 parabola, 2 arc), curve start,
        // length and curve end; the start is 20 back on a 2 % grade, 101 − 0.4 = 100.6.
        Near(new[] { 1050, 101, 3, 1030, 100.6, 40, 1070, 100.6 }, data[1]);
        Near(new[] { 1150, 99, 2, 1130, 99.4, 40, 1170, 99.4 }, data[3]);
        Near(new[] { 1200, 100.0 }, data[5]);
        // g is the secant of the grade angle; with a tangent length of 20g the arc radius is
        // 20g/0.02 ≈ 1000.2 and its external distance R(g − 1) ≈ 0.2, so the low point is about
        // 99.2.
        double g = Math.Sqrt(1.0004), arcLow = 99 + 20 * (g - 1) / (0.02 / g); // arc tangent to ±2 %, 40 long
        // The five elements are tangent, parabola, tangent, arc, tangent; each starts with its own
        // number, the previous and next numbers (0 where there is none) and a type code, 1 for a
        // tangent.
        var els = L(Read(s.Eval("(smGetVAlignmentELst \"210\")")));
        Assert.Equal(5, els.Count);
        Assert.Equal(new object[] { 1.0, 0.0, 2.0, 1 }, L(els[0]).Take(4));
        // Index 10 holds the high or low point, which a tangent does not have.
        Assert.Null(L(els[0])[10]);
        // After the curve start and end come the grades in and out, the high point (1050 100.8),
        // the PVI and the length.
        Near(new[] { 2, 1, 3, 3, 1030, 100.6, 1070, 100.6, 0.02, -0.02, 1050, 100.8, 1050, 101, 40 }, els[1]);
        Near(new[] { 4, 3, 5, 2, 1130, 99.4, 1170, 99.4, -0.02, 0.02, 1150, arcLow, 1150, 99, 40 }, els[3]);
        Assert.Equal(new object[] { 5.0, 4.0, 0.0, 1 }, L(els[4]).Take(4));
        // At the PVI station the elevation is the curve's crest, not the PVI's 101.
        Near(100.8, D(Read(s.Eval("(smGetVAlignmentElevation \"210\" 1050.0)"))));
        Near(arcLow, D(Read(s.Eval("(smGetVAlignmentElevation \"210\" 1150.0)"))));
        Near(91.0, D(Read(s.Eval("(smGetVAlignmentElevation \"250\" 1020.0)")))); // the surface at (20 0)
        // Station 1500 lies past the last PVI at 1200.
        Assert.Equal("nil", s.Eval("(smGetVAlignmentElevation \"210\" 1500.0)"));
        Assert.Equal("nil", s.Eval("(smGetVAlignmentData \"250\")")); // a surface profile has no PVIs
    }

    [Fact]
    public void VerticalViewDataAndNewBaseThatIsSavedWithTheDrawing()
    {
        var s = Session();
        double len = 140 + Quarter;
        Assert.Equal("\"Main Road\"", s.Eval("(smGetVAAlignmentViewName \"230\")"));
        Assert.Equal("\"200\"", s.Eval("(smGetVAAlignmentViewHandle \"230\")"));
        // The third value matches base plus height over vscale, 95 + 100/10 = 105; after both
        // calls below it reads 90 + 60/10 = 96.
        Near(new[] { 0, len, 105, 95, 10, 0, 1, 0, -100, 0, len, 0, 0 }, Flat(s.Eval("(smGetVAAlignmentViewData \"230\")")));
        Assert.Equal("T", s.Eval("(smSetVAAlignmentViewBase \"230\" 90.0 50.0)"));
        // nil leaves the base at the 90 set just before and changes only the second value.
        Assert.Equal("T", s.Eval("(smSetVAAlignmentViewBase \"230\" nil 60)"));
        // Handle 210 is a vertical alignment, not a view.
        Assert.Equal("nil", s.Eval("(smSetVAAlignmentViewBase \"210\" 90.0)"));
        // The drawing is saved and a fresh session loads its text, so the reads below check what
        // survived the save rather than the first session's memory.
        string saved = Path.ChangeExtension(HostSession.TempFile("", ".dwg"), ".saved.dwg");
        s.Host.Database.SaveAs(saved, DwgVersion.Current);
        var t = new HostSession(File.ReadAllText(saved), Plugin);
        Near(new[] { 0, len, 96, 90, 10, 0, 1, 0, -100, 0, len, -40, 0 }, Flat(t.Eval("(smGetVAAlignmentViewData \"230\")")));
        Near(new[] { 1050, 5.0 }, t.Eval("(smGetAlignmentStaOffAtPt \"200\" '(50.0 -5.0))"));
        Near(100.8, D(Read(t.Eval("(smGetVAlignmentElevation \"210\" 1050.0)"))));
    }

    /// <summary>
    /// Flattens one level only, turning the view data's points into plain numbers for Near.
    /// </summary>
    static List<object> Flat(string printed) =>
        L(Read(printed)).SelectMany(v => v is List<object> l ? l : new List<object> { v }).ToList();

    /// <summary>
    /// Each row is a call and the error text it must print while returning nil; an integer station
    /// is rejected as not numberp.
    /// </summary>
    [Theory]
    [InlineData("(smGetAlignmentName)", "too few arguments")]
    [InlineData("(smGetAlignmentData \"200\" \"210\")", "too many arguments")]
    [InlineData("(smGetVAlignmentELst 210)", "bad argument type: stringp 210")]
    [InlineData("(smGet3dAlignmentElev \"220\")", "too few arguments")]
    [InlineData("(smGet3dAlignmentElev \"220\" 5.0)", "bad argument type: Point3d 5")]
    [InlineData("(smGetAlignmentStaOffAtPt \"200\" \"p\")", "bad argument type: 2D/3D point p")]
    [InlineData("(smGetAlignmentPtAtStaOff \"200\" 1050 0.0)", "bad argument type: numberp 1050")]
    [InlineData("(smGetAlignmentPtAtStaOff \"200\" 1050.0 0.0 1.0)", "too many arguments")]
    [InlineData("(smGetVAlignmentElevation \"210\" \"x\")", "bad argument type: numberp x")]
    [InlineData("(smGetVAAlignmentViewData)", "too few arguments")]
    [InlineData("(smGetVAAlignmentViewName 230)", "bad argument type: stringp 230")]
    [InlineData("(smSetVAAlignmentViewBase)", "too few arguments")]
    [InlineData("(smSetVAAlignmentViewBase \"230\" 1.0 2.0 3.0)", "too many arguments")]
    [InlineData("(smSetVAAlignmentViewBase \"230\" \"x\")", "bad argument type: numberp x")]
    [InlineData("(smSetVAAlignmentViewBase \"230\" 1.0 \"y\")", "bad argument type: numberp y")]
    public void ArgumentErrorsReturnNil(string call, string error)
    {
        var s = Session();
        Assert.Equal("nil", s.Eval(call));
        Assert.Contains(error, s.Output);
    }

    [Fact]
    public void PointsPolarAngleIntersAndSnap()
    {
        var s = Session();
        Point3d o = Point3d.Origin, p345 = new Point3d(3, 4, 0);
        double a = Math.Atan2(4, 3);
        // Angles are measured counter-clockwise from +x and kept in [0, 2π), so (3 −4) gives 2π −
        // atan(4/3) rather than a negative value.
        Near(a, SMPoints.Angle(o, p345));
        Near(Math.PI + a, SMPoints.Angle(p345, o));
        Near(2 * Math.PI - a, SMPoints.Angle(new Point2d(0, 0), new Point2d(3, -4)));
        // Polar moves in the XY plane and keeps z at 2.
        Point3d q = SMPoints.Polar(new Point3d(0, 0, 2), a, 5);
        Near(new[] { 3, 4, 2.0 }, new List<object> { q.X, q.Y, q.Z });
        Point2d q2 = SMPoints.Polar(new Point2d(1, 1), Math.PI / 2, 5);
        Near(new[] { 1, 6.0 }, new List<object> { q2.X, q2.Y });
        // Segment (0 0)–(4 0) meets (3 −1)–(3 4) at (3 0); the parallel pair below gives false.
        Assert.True(SMPoints.Inters(o, new Point3d(4, 0, 0), new Point3d(3, -1, 0), new Point3d(3, 4, 0), out Point3d x));
        Assert.Equal(new Point3d(3, 0, 0), x);
        Assert.False(SMPoints.Inters(new Point2d(0, 0), new Point2d(1, 0), new Point2d(0, 1), new Point2d(1, 1), out Point2d _));
        Assert.Equal(new Point3d(3, 4, 0), SMPoints.XYZ2XY(new Point3d(3, 4, 9)));
        Assert.Equal(new Point3d(3, 4, 9), SMPoints.XY2XYZ(p345, 9));
        // Snaps find polyline 260 and carry its elevation 5 as z; "_mid" works like a plain mode,
        // and with nothing in range or an unknown mode the input point comes back unchanged.
        Assert.Equal(new Point3d(0, 50, 5), SMPoints.OSnap(new Point3d(2, 49, 0), "end"));
        Assert.Equal(new Point3d(15, 70, 5), SMPoints.OSnap(new Point3d(14, 71, 0), "_mid"));
        Assert.Equal(new Point3d(500, 500, 0), SMPoints.OSnap(new Point3d(500, 500, 0), "end")); // nothing near
        Assert.Equal(new Point3d(14, 71, 0), SMPoints.OSnap(new Point3d(14, 71, 0), "xyz"));   // no such snap
        // With these arguments the result is (10 20) moved 1030 − 1000 = 30 in x and (98 − 95) ×
        // 10 = 30 in y.
        Point3d pp = SMPoints.profilePoint(new Point3d(10, 20, 0), 10, 1000, 1030, 95, 98, 0);
        Near(new[] { 40, 50, 0.0 }, new List<object> { pp.X, pp.Y, pp.Z });
    }

    [Fact]
    public void MathAnglesRoundingAndArcs()
    {
        var s = Session();
        Near(Math.PI, SMMath.DTR(180)); Near(90, SMMath.RTD(Math.PI / 2));
        // NormR wraps angles into [0, 2π): −π/2 becomes 1.5π and 2.5π becomes π/2.
        Near(1.5 * Math.PI, SMMath.NormR(-Math.PI / 2)); Near(Math.PI / 2, SMMath.NormR(2.5 * Math.PI));
        Near(Math.PI / 4, SMMath.LATR(Math.PI / 4)); Near(0, SMMath.LATR(Math.PI));   // upside-down text turned
        // With the view twisted by 1.5π, an angle of π no longer reads upside down, so LATR keeps
        // it.
        s.Eval("(setvar \"VIEWTWIST\" 4.71238898038469)");
        Near(Math.PI, SMMath.LATR(Math.PI));
        // AATR gives the second angle minus the first, wrapped into [0, 2π).
        Near(Math.PI / 2, SMMath.AATR(0, Math.PI / 2)); Near(1.5 * Math.PI, SMMath.AATR(Math.PI / 2, 0)); Near(0, SMMath.AATR(1, 1));
        double ang = SMMath.DTR(30.5 + 20.0 / 3600);                            // 30°30'20"
        Near(SMMath.DTR(30 + 30.0 / 60 + 20.0 / 3600), SMMath.RTRnd(ang));      // AUPREC 4 keeps the seconds
        // AUPREC 2 keeps minutes, 30°30′ = 30.5°, and AUPREC 0 rounds 30.5056° up to 31°.
        s.Eval("(setvar \"AUPREC\" 2)"); Near(SMMath.DTR(30.5), SMMath.RTRnd(ang));
        s.Eval("(setvar \"AUPREC\" 0)"); Near(SMMath.DTR(31), SMMath.RTRnd(ang));
        // Round rounds and Fix truncates at the given place; negative places work left of the
        // point, so 1234.5678 gives 1200 and 1230.
        Near(1234.57, SMMath.Round(1234.5678, 2)); Near(1200, SMMath.Round(1234.5678, -2));
        Near(1234.56, SMMath.Fix(1234.5678, 2)); Near(1230, SMMath.Fix(1234.5678, -1)); Near(1234, SMMath.Fix(1234.5678, 0));
        Assert.Equal(0, SMMath.NumDP(2.0001, 3)); Assert.Equal(3, SMMath.NumDP(2.5, 3));
        // smEqual compares within the tolerance: |1 − 1.05| ≤ 0.1, while |1 − 1.2| is not.
        Assert.Equal(7, SMMath.smMax(3, 7, 5)); Assert.True(SMMath.smEqual(1, 1.05, 0.1)); Assert.False(SMMath.smEqual(1, 1.2, 0.1));
        Assert.Equal(5.0, SMMath.smUlongToDouble(5));
        Near(Math.Atan2(4, 3), SMMath.smAngle(Point3d.Origin, new Point3d(3, 4, 7)));

        // quarter circle of radius 50 about the origin, counter-clockwise from (50 0) to (0 50): bulge tan(90°/4)
        var b = SMMath.smBulge2Arc(new Point3d(50, 0, 1), new Point3d(0, 50, 1), Math.Tan(Math.PI / 8), false);
        Near(Math.PI / 2, b.delta); Near(50, b.radius); Near(25 * Math.PI, b.length); Near(50, b.tangent);
        Near(50 * Math.Sqrt(2), b.chordLength); Near(0.75 * Math.PI, b.chordBearing);
        Near(new[] { 0, 0, 0.0 }, new List<object> { b.radPnt.X, b.radPnt.Y, b.radPnt.Z });
        Near(new[] { 50 * Math.Sqrt(0.5), 50 * Math.Sqrt(0.5) }, new List<object> { b.midPnt.X, b.midPnt.Y });
        // Each Alt value is the plain one times 25.4.
        Near(50 * 25.4, b.radiusAlt); Near(25 * Math.PI * 25.4, b.lengthAlt); Near(50 * 25.4, b.tangentAlt);
        // The points run clockwise; the result comes back with start and end swapped into
        // counter-clockwise order.
        var c = SMMath.smArc3Pnts(new Point3d(0, 50, 0), new Point3d(50 * Math.Sqrt(0.5), 50 * Math.Sqrt(0.5), 0), new Point3d(50, 0, 0));
        Assert.Equal(new Point3d(50, 0, 0), c.stPnt); Assert.Equal(new Point3d(0, 50, 0), c.edPnt);  // counter-clockwise order
        Near(new[] { 0, 0.0 }, new List<object> { c.radPnt.X, c.radPnt.Y });
    }
}
