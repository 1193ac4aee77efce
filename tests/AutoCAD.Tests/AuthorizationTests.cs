// Part 001: smGetAuthorization (the cases in tests/Shared/Authorization.cs) through acad.exe's host class.
public class AuthorizationTests : AuthorizationCases
{
    /// <summary>
    /// Runs the shared authorization cases against this plug-in file and sample name.
    /// </summary>
    public AuthorizationTests() : base("SmartSMStyle.AutoCAD.dll", "sample_authorization") { }
}
