// Part of the CAD stand-ins (AutoCAD, BricsCAD): the host program, acad.exe or bricscad.exe. It loads plug-ins as
// NETLOAD does, opens the drawing, and reads standard input a line at a time as the command line and AutoLISP would:
// `(name arg ...)` calls a LISP function, `(setvar "NAME" value)` / `(getvar "NAME")` set and read system variables,
// a bare word runs a command. Each result is printed on a line of its own in AutoLISP notation. It runs a window
// message loop, as the CAD programs do, so it needs a display.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
#if BRICSCAD
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Bricscad.ApplicationServices;
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
#endif

namespace StandIn
{
    public class Host
    {
        readonly LineWriter output;
        readonly Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public Host(TextWriter output) { this.output = new LineWriter(output); }

        public Database Database { get; private set; }

        /// <summary>Opens a stand-in drawing file (null: a new empty drawing) as the active document.</summary>
        public void Open(string drawing)
        {
            var db = new Database(drawing == null, false);
            if (drawing != null) db.ReadDwgFile(drawing, FileOpenMode.OpenForReadAndAllShare, true, "");
            Database = db;
            HostApplicationServices.WorkingDatabase = db;
            Application.DocumentManager.MdiActiveDocument = new Document(db, output);
        }

        /// <summary>Loads a plug-in as NETLOAD does: registers its LISP functions and commands; a later name replaces an earlier one.</summary>
        public void Load(string assemblyPath) => Load(Assembly.LoadFrom(assemblyPath));

        public void Load(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (MethodInfo m in types.SelectMany(t => t.GetMethods(all)))
            {
                foreach (LispFunctionAttribute a in m.GetCustomAttributes<LispFunctionAttribute>()) functions[a.GlobalName] = m;
                foreach (CommandMethodAttribute a in m.GetCustomAttributes<CommandMethodAttribute>()) commands[a.GlobalName] = m;
            }
        }

        /// <summary>Evaluates one input line; prints and returns the result in AutoLISP notation (null for a command).</summary>
        public string Eval(string line)
        {
            line = line.Trim();
            if (line == "") return null;
            string result;
            try
            {
                result = line.StartsWith("(") || line.StartsWith("'") ? Call(line) : Command(line);
            }
            catch (System.Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                result = "; error: " + e.Message;
            }
            if (result != null) output.WriteResult(result);
            return result;
        }

        string Call(string line)
        {
            var exprs = Lisp.ReadAll(line);
            if (exprs.Count != 1 || !(exprs[0] is List<object> call) || !(call[0] is LispSymbol fn))
                return Lisp.Print(exprs.LastOrDefault());
            List<object> args = call.Skip(1).ToList();
            switch (fn.Name.ToLowerInvariant())
            {
                case "setvar":
                    Application.SetSystemVariable((string)args[0], args[1]);
                    return Lisp.Print(Application.GetSystemVariable((string)args[0]));
                case "getvar":
                    return Lisp.Print(Application.GetSystemVariable((string)args[0]));
            }
            if (!functions.TryGetValue(fn.Name, out MethodInfo m))
                return "; error: no function definition: " + fn.Name.ToUpperInvariant();
            ResultBuffer rb = args.Count == 0 ? null : new ResultBuffer(args.SelectMany(Lisp.ToTypedValues).ToArray());
            return Lisp.Print(Invoke(m, rb));
        }

        string Command(string name)
        {
            if (!commands.TryGetValue(name, out MethodInfo m))
            {
                output.WriteResult("Unknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.");
                return null;
            }
            Invoke(m, null);
            return null;
        }

        object Invoke(MethodInfo m, ResultBuffer rb)
        {
            object target = null;
            if (!m.IsStatic && !instances.TryGetValue(m.DeclaringType, out target))
                instances[m.DeclaringType] = target = Activator.CreateInstance(m.DeclaringType, true);
            return m.Invoke(target, m.GetParameters().Length == 0 ? new object[0] : new object[] { rb });
        }

        /// <summary>The host program: `[--civil3d] [--dwg DRAWING] PLUGIN.dll...`, then input lines from standard input.</summary>
        public static int Main(string[] args)
        {
            var host = new Host(Console.Out);
            string drawing = null;
            var plugins = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--dwg") drawing = args[++i];
#if !BRICSCAD
                else if (args[i] == "--civil3d") LoadCivil3D();
#endif
                else plugins.Add(args[i]);
            }
            host.Open(drawing);
            foreach (string p in plugins) host.Load(Path.GetFullPath(p));
            // As the CAD programs do, the main thread runs the window message loop, so that the clipboard and windows are
            // served while the host waits for input; the lines are read on another thread and each call runs on this one.
            var ui = new System.Windows.Forms.Control();
            ui.CreateControl();
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) ui.Invoke((Action<string>)(l => host.Eval(l)), line);
                ui.BeginInvoke((Action)System.Windows.Forms.Application.ExitThread);
            }) { IsBackground = true }.Start();
            System.Windows.Forms.Application.Run();
            return 0;
        }

#if !BRICSCAD
        /// <summary>Loads Civil 3D's AeccUiMgd.dll from beside the host program, as Civil 3D does at start.</summary>
        public static void LoadCivil3D() =>
            Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath), "AeccUiMgd.dll"));
#endif

        /// <summary>Standard output that knows whether it stands at the start of a line, so each result gets a line of its own.</summary>
        sealed class LineWriter : TextWriter
        {
            readonly TextWriter inner;
            bool atLineStart = true;
            public LineWriter(TextWriter inner) { this.inner = inner; }
            public override Encoding Encoding => inner.Encoding;
            public override void Write(char value) { inner.Write(value); atLineStart = value == '\n'; }
            public override void Write(string value)
            {
                if (string.IsNullOrEmpty(value)) return;
                inner.Write(value);
                atLineStart = value.EndsWith("\n");
            }
            public override void Flush() => inner.Flush();
            public void WriteResult(string text)
            {
                if (!atLineStart) Write("\n");
                Write(text + "\n");
                Flush();
            }
        }
    }
}
