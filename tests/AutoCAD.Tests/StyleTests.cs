// Part 001: SMStyle and the settings it reads from the drawing, through acad.exe's host class.
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

public class StyleTests
{
    const string Plugin = "SmartSMStyle.AutoCAD.dll";

    /// <summary>
    /// Returns the named text style record, or null when the table lacks that name, so a test can
    /// assert that a style was not made.
    /// </summary>
    static TextStyleTableRecord Style(Database db, string name)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var table = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
            return table.Has(name) ? (TextStyleTableRecord)tr.GetObject(table[name], OpenMode.ForRead) : null;
        }
    }

    /// <summary>
    /// Returns the values of one setting's Xrecord from the RAC_DWG_Values dictionary, in their
    /// stored order.
    /// </summary>
    static object[] Setting(Database db, string key)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            var dict = (DBDictionary)tr.GetObject(nod.GetAt("RAC_DWG_Values"), OpenMode.ForRead);
            return ((Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForRead)).Data.Select(v => v.Value).ToArray();
        }
    }

    [Fact]
    public void StyleMediumInAnEmptyDrawingIsL150AtTheDefaultScale()
    {
        var s = new HostSession(null, Plugin);
        Assert.Equal("\"L150\"", s.Eval("(SMStyle \"StyleMedium\")"));
        TextStyleTableRecord style = Style(s.Host.Database, "L150");
        Assert.Equal("MONOPLEX", style.FileName);
        // Model height is plot height times the horizontal scale: 0.15 × a default of 40 = 6.0,
        // which the HorizScale 20 and metric cases below bear out.
        Assert.Equal(6.0, style.TextSize, 9);
        Assert.Equal(AnnotativeStates.False, style.Annotative);
        // The style just made also becomes the drawing's current text style.
        Assert.Equal(style.ObjectId, s.Host.Database.Textstyle);
        Assert.Null(Style(s.Host.Database, "L150-PS"));
    }

    [Fact]
    public void AnnotativeSettingMakesAnAnnotativeStyleAtPlotHeight()
    {
        // Group code 90 with value 1 in AnnotativeStyles turns on annotative styles, and the
        // height then stays the unscaled plot height, 0.15.
        var s = new HostSession(@"
DBDictionary 100 owner=C key=""RAC_DWG_Values""
Xrecord 101 owner=100 key=""AnnotativeStyles"" data=((90 . 1))
", Plugin);
        s.Eval("(SMStyle \"StyleMedium\")");
        TextStyleTableRecord style = Style(s.Host.Database, "L150");
        Assert.Equal(AnnotativeStates.True, style.Annotative);
        Assert.Equal(0.15, style.TextSize, 9);
    }

    [Fact]
    public void DrawingSettingsChangeTheStyleAndOutOfRangeValuesAreWrittenBack()
    {
        // StyleMedium's record holds name, font, plot height, width factor and obliquing angle;
        // the width 9.0 and the angle 99.0 are out of range.
        var s = new HostSession(@"
DBDictionary 100 owner=C key=""RAC_DWG_Values""
Xrecord 101 owner=100 key=""HorizScale"" data=((40 . 20.0))
Xrecord 102 owner=100 key=""StyleMedium"" data=((1 . ""M150"") (1 . ""ROMANS"") (40 . 0.2) (40 . 9.0) (40 . 99.0))
", Plugin);
        Assert.Equal("\"M150\"", s.Eval("(SMStyle \"StyleMedium\")"));
        TextStyleTableRecord style = Style(s.Host.Database, "M150");
        Assert.Equal("ROMANS", style.FileName);
        // 0.2 plot height × HorizScale 20 = 4.0.
        Assert.Equal(4.0, style.TextSize, 9);
        Assert.Equal(1.0, style.XScale);
        Assert.Equal(0.0, style.ObliquingAngle);
        // The out-of-range width and angle are replaced by 1.0 and 0.0, both on the style and in
        // the stored record.
        Assert.Equal(new object[] { "M150", "ROMANS", 0.2, 1.0, 0.0 }, Setting(s.Host.Database, "StyleMedium"));
    }

    [Fact]
    public void MetricUnitsScaleByInches()
    {
        var s = new HostSession(@"
DBDictionary 100 owner=C key=""RAC_DWG_Values""
Xrecord 101 owner=100 key=""UnitType"" data=((1 . ""Metric""))
", Plugin);
        s.Eval("(SMStyle \"StyleLarge\")");
        // Metric drawings add the 0.0254 factor: 0.2 × 40 × 0.0254 ≈ 0.2032.
        Assert.Equal(0.2 * 40 * 0.0254, Style(s.Host.Database, "L200").TextSize, 9);
    }

    [Fact]
    public void PaperSpaceViewportWithAnAnnotativeStyleAddsThePsStyle()
    {
        // TILEMODE 0 with CVPORT 1 makes the paper space viewport current, and an annotative L150
        // already exists before the call.
        var s = new HostSession(@"
sysvar TILEMODE 0
sysvar CVPORT 1
TextStyleTableRecord 200 name=""L150"" font=""MONOPLEX"" annotative=T
", Plugin);
        Assert.Equal("\"L150\"", s.Eval("(SMStyle \"StyleMedium\")"));
        TextStyleTableRecord ps = Style(s.Host.Database, "L150-PS");
        Assert.Equal(0.15, ps.TextSize, 9);
        // The -PS copy gets the plot height 0.15, while L150 itself ends at the scaled 6.0.
        Assert.Equal(6.0, Style(s.Host.Database, "L150").TextSize, 9);
    }

    [Theory]
    [InlineData("(SMStyle)", "too few arguments")]
    [InlineData("(SMStyle \"StyleSmall\" \"StyleLarge\")", "too many arguments")]
    [InlineData("(SMStyle 3)", "argument is not a string")]
    public void BadArgumentsPrintTheirErrorAndReturnNil(string call, string error)
    {
        var s = new HostSession(null, Plugin);
        Assert.Equal("nil", s.Eval(call));
        Assert.Contains(error, s.Output);
    }
}
