// Part 001: SMSetup's LISP functions and public calls, through acad.exe's host class.
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

public class SetupTests
{
    const string Plugin = "SmartSMStyle.AutoCAD.dll";

    [Fact]
    public void SurveyWorkingFolderIsWrittenIntoTheOtherDrawing()
    {
        // The function is given a drawing file other than the session's own, so the write has to
        // reach a database opened from disk rather than the current one.
        string other = HostSession.TempFile("# another drawing\n", ".dwg");
        var s = new HostSession(null, Plugin);
        Assert.Equal("T", s.Eval($"(smSetSurveyWorkingFolder \"{other}\" \"/survey/jobs\")"));
        // An empty database not tied to a document; ReadDwgFile then fills it from the file the
        // LISP call just changed, so the assertion sees what was saved there.
        var db = new Database(false, true);
        db.ReadDwgFile(other, FileOpenMode.OpenForReadAndAllShare, true, "");
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            // The value sits in an Xrecord under the RAC_DWG_Values dictionary of the named
            // objects dictionary, keyed by setting name, with the folder as the record's first
            // value.
            var dict = (DBDictionary)tr.GetObject(nod.GetAt("RAC_DWG_Values"), OpenMode.ForRead);
            var rec = (Xrecord)tr.GetObject(dict.GetAt("SurveyWorkingFolder"), OpenMode.ForRead);
            Assert.Equal("/survey/jobs", rec.Data.AsArray()[0].Value);
        }
    }

    /// <summary>
    /// Each row pairs a call with text that must appear in the session output; every one of these
    /// failures returns nil instead of raising.
    /// </summary>
    [Theory]
    [InlineData("(smSetSurveyWorkingFolder \"/no/such/drawing.dwg\" \"f\")", "Unable to read drawing file")]
    [InlineData("(smSetSurveyWorkingFolder \"a.dwg\")", "too few arguments")]
    [InlineData("(smSetSurveyWorkingFolder \"a.dwg\" \"f\" \"g\")", "too many arguments")]
    [InlineData("(smSetSurveyWorkingFolder \"a.dwg\" 5)", "bad argument type: stringp 5")]
    public void SurveyWorkingFolderErrorsReturnNil(string call, string error)
    {
        var s = new HostSession(null, Plugin);
        Assert.Equal("nil", s.Eval(call));
        Assert.Contains(error, s.Output);
    }

    [Fact]
    public void AssembliesAreListedWithVersionsAndInUpperCase()
    {
        var s = new HostSession(null, Plugin);
        // smGetAssemblies gives (name . version) pairs, while smListAssemblies gives the names
        // alone, upper-cased.
        Assert.Contains("(\"SmartSMStyle.AutoCAD.dll\" . \"1.0.0.0\")", s.Eval("(smGetAssemblies)"));
        Assert.Contains("\"SMARTSMSTYLE.AUTOCAD.DLL\"", s.Eval("(smListAssemblies)"));
        Assert.IsType<ResultBuffer>(new VellaVo.ACADTools.SMSetup().smListAssemblies(null));   // what AutoCAD hands to LISP
    }

    [Fact]
    public void VersionIsMajorPlusMinorTenths()
    {
        // The session is built only for the host it sets up; both classes then report the same
        // version, 24.0.
        new HostSession(null, Plugin);
        Assert.Equal(24.0, VellaVo.ACADTools.SMTools.AutoCADVersion());
        Assert.Equal(24.0, VellaVo.ACADTools.SMSetup.AutoCADVersion());
    }
}
