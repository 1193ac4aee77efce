// Tests of smGetAuthorization, which 001 and 003 take alike (fourteen strings; the row goes into tblAuthorization
// of the part's database): each test project derives its class with its plug-in and database.
// Server settings: the variables and defaults of .ci/mariadb.sh.
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

public abstract class AuthorizationCases
{
    readonly string plugin, database;
    protected AuthorizationCases(string plugin, string database) { this.plugin = plugin; this.database = database; }

    /// <summary>
    /// An empty variable counts as unset.
    /// </summary>
    static string Env(string name, string def) =>
        string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)) ? def : Environment.GetEnvironmentVariable(name);
    static readonly string Server = Env("SM_DB_HOST", "localhost"), Port = Env("SM_DB_PORT", "3306"),
        User = Env("SM_DB_USER", "smtest"), Password = Env("SM_DB_PASSWORD", "smtest");
    const string Table = "tblAuthorization";

    // The nine row values: txtLoginName … txtNote2; txtSerialNumber is new each call, to find the row again.
    static string[] Values() => new[] { "jdoe", "WS-07", "O'Brien Survey", Guid.NewGuid().ToString("N"),
        "SmartSM", "24.3", "CAD", "first note", "second; note" };

    /// <summary>
    /// The five settings come first, then the row values. Each is put in double quotes with no
    /// escaping, so no value may hold a double quote; extra is appended as it stands.
    /// </summary>
    static string Call(HostSession s, string password, IEnumerable<string> values, string extra = "") =>
        s.Eval("(smGetAuthorization " + string.Join(" ", new[] { Server, Port, Table, User, password }
            .Concat(values).Select(v => "\"" + v + "\"")) + extra + ")");

    /// <summary>
    /// Finds the rows by the serial number, passed as a parameter.
    /// </summary>
    List<object[]> Rows(string serial)
    {
        using (var c = new MySqlConnection($"server={Server};port={Port};user id={User};pwd={Password};database={database}"))
        using (var cmd = new MySqlCommand("SELECT txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, " +
            "txtCADVersion, txtCADType, txtNote1, txtNote2, dtEntered FROM " + Table + " WHERE txtSerialNumber = @s", c))
        {
            cmd.Parameters.AddWithValue("@s", serial);
            c.Open();
            var rows = new List<object[]>();
            using (var r = cmd.ExecuteReader())
                while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            return rows;
        }
    }

    [Fact]
    public void InsertsTheRow()
    {
        var s = new HostSession(null, plugin);
        string[] values = Values();
        // "5" means inserted; the wrong password gives "1" and bad arguments "0".
        Assert.Equal("5", Call(s, Password, values));
        object[] row = Assert.Single(Rows(values[3]));
        Assert.Equal(values, row.Take(9));
        // dtEntered must fall within the last minute, with one second of slack after now.
        Assert.InRange((DateTime)row[9], DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));
    }

    [Fact]
    public void WrongPasswordInsertsNothing()
    {
        var s = new HostSession(null, plugin);
        string[] values = Values();
        Assert.Equal("1", Call(s, Password + "-wrong", values));
        Assert.Empty(Rows(values[3]));
    }

    /// <summary>13 arguments, 15, and a number among 14: each prints its error and returns 0.</summary>
    [Fact]
    public void BadArgumentsReturnZero()
    {
        var s = new HostSession(null, plugin);
        string[] values = Values();
        // Skip(1) leaves 13 strings; with " 42" the fourteenth argument is a number.
        foreach (var (rest, extra, error) in new[] { (values.Skip(1), "", "too few arguments"),
            (values, " \"more\"", "too many arguments"), (values.Skip(1), " 42", "are not strings") })
        {
            // Output holds the whole session, so only what this call printed is searched.
            int from = s.Output.Length;
            Assert.Equal("0", Call(s, Password, rest, extra));
            Assert.Contains(error, s.Output.Substring(from), StringComparison.OrdinalIgnoreCase);
        }
        // None of the three calls may leave a row.
        Assert.Empty(Rows(values[3]));
    }
}
