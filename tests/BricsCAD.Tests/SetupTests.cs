// Part 003: SMSetup's LISP functions, through bricscad.exe's host class.
using Xunit;

public class SetupTests
{
    const string Plugin = "SmartSMStyle.BricsCAD.dll";

    [Fact]
    public void AssembliesAreListedAndThisIsNoCivil3D()
    {
        var s = new HostSession(null, Plugin);
        Assert.Matches("\\(\"SmartSMStyle.BricsCAD.dll\" \"1.0.0.0\"\\)", s.Eval("(smGetAssemblies)"));
        // smListAssemblies gives the names upper-cased, unlike smGetAssemblies.
        Assert.Contains("\"SMARTSMSTYLE.BRICSCAD.DLL\"", s.Eval("(smListAssemblies)"));
        Assert.IsType<Teigha.DatabaseServices.ResultBuffer>(new VellaVo.ACADTools.SMSetup().smListAssemblies(null));   // what BricsCAD hands to LISP
        // Under BricsCAD the Civil 3D check is nil.
        Assert.Equal("nil", s.Eval("(smIsCivil3d)"));
    }
}
