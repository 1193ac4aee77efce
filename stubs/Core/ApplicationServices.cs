// Stand-in of the CAD program's application, documents and editor (AutoCAD's Autodesk.AutoCAD.ApplicationServices and
// EditorInput, BricsCAD's Bricscad.ApplicationServices and EditorInput), written from what the plug-ins call. The host
// program (StandIn.Host) sets the active document; the editor's messages go to the host's output as they are written.
using System;
using System.Collections.Generic;
using System.IO;
#if BRICSCAD
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
namespace Bricscad.ApplicationServices
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
namespace Autodesk.AutoCAD.ApplicationServices
#endif
{
    public static partial class Application
    {
#if BRICSCAD
        public static Version Version => new Version(21, 2);
#else
        public static Version Version => new Version(24, 0);
#endif
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Defaults of the system variables that the plug-ins read; a drawing's own values come first.</summary>
        internal static readonly Dictionary<string, object> SysVarDefaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["TILEMODE"] = (short)1, ["CVPORT"] = (short)2, ["WSCURRENT"] = "Drafting & Annotation",
            ["MENUNAME"] = Path.Combine(Path.GetTempPath(), "acad"), ["STARTINFOLDER"] = "",
            ["VIEWTWIST"] = 0.0, ["AUPREC"] = (short)4, ["DIMALTF"] = 25.4,
        };

        public static object GetSystemVariable(string name)
        {
            Database db = DocumentManager.MdiActiveDocument?.Database;
            bool known = SysVarDefaults.TryGetValue(name, out object def);
            if (db != null && db.SysVars.TryGetValue(name, out object v)) return known ? Convert.ChangeType(v, def.GetType()) : v;
            if (known) return def;
            throw new ArgumentException("eInvalidInput: unknown system variable " + name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!SysVarDefaults.TryGetValue(name, out object def)) throw new ArgumentException("eInvalidInput: unknown system variable " + name);
            DocumentManager.MdiActiveDocument.Database.SysVars[name.ToUpperInvariant()] = Convert.ChangeType(value, def.GetType());
        }
    }

    public partial class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
    }

    public partial class Document
    {
        internal Document(Database db, TextWriter output) { Database = db; Editor = new Editor(this, output); }
        public Database Database { get; }
        public Editor Editor { get; }
    }
}

#if BRICSCAD
namespace Bricscad.EditorInput
{
    using Bricscad.ApplicationServices;
#else
namespace Autodesk.AutoCAD.EditorInput
{
    using Autodesk.AutoCAD.ApplicationServices;
#endif
    public partial class Editor
    {
        readonly TextWriter output;
        internal Editor(Document document, TextWriter output) { Document = document; this.output = output; }
        public Document Document { get; }
        public void WriteMessage(string message) { output.Write(message); output.Flush(); }
        public void WriteMessage(string format, params object[] args) => WriteMessage(string.Format(format, args));
    }
}

#if !BRICSCAD
namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The core application object: the same application as Autodesk.AutoCAD.ApplicationServices.Application.</summary>
    public static class Application
    {
        public static Version Version => ApplicationServices.Application.Version;
        public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
        public static object GetSystemVariable(string name) => ApplicationServices.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => ApplicationServices.Application.SetSystemVariable(name, value);
    }
}
#endif
