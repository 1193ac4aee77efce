// Part 003: smGetAuthorization (the cases in tests/Shared/Authorization.cs) through bricscad.exe's host class.
public class AuthorizationTests : AuthorizationCases
{
    /// <summary>
    /// Runs the shared authorization cases against the BricsCAD build, with that build's own
    /// authorization name.
    /// </summary>
    public AuthorizationTests() : base("SmartSMStyle.BricsCAD.dll", "jdoe_authorization") { }
}
