// Part of the CAD stand-ins (AutoCAD, BricsCAD): the plain-text stand-in drawing file (see stubs/README.md).
// One object a line (continuation lines start with white space): `TypeName HANDLE key=VALUE ...`, VALUE an AutoLISP
// literal; `sysvar NAME VALUE` sets a system variable. `owner=HANDLE key="Name"` puts an object into a dictionary;
// table records join their table; entities without an owner are in model space.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
#if BRICSCAD
using Teigha.DatabaseServices;
using Teigha.Geometry;
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
#endif

namespace StandIn
{
    /// <summary>The properties of one object, as LISP values, for the drawing file and for a transaction's undo.</summary>
    public sealed class DwgFiler
    {
        internal readonly List<KeyValuePair<string, object>> Items = new List<KeyValuePair<string, object>>();
        readonly Database db;
        internal DwgFiler(Database db) { this.db = db; }

        public object Get(string key) => Items.Where(i => i.Key == key).Select(i => i.Value).LastOrDefault();
        public string Str(string key, string def = "") => Get(key) is object v ? Convert.ToString(v) : def;
        public double Num(string key, double def = 0) => Get(key) is object v ? Convert.ToDouble(v) : def;
        public int Int(string key, int def = 0) => Get(key) is object v ? Convert.ToInt32(v) : def;
        public bool Bool(string key, bool def = false) => Items.Any(i => i.Key == key) ? Get(key) is true : def;
        public List<object> List(string key) => Get(key) is List<object> l ? l : new List<object>();
        public Point3d Point(string key) => ToPoint(Get(key));
        public Point3d[] Points(string key) => List(key).Select(ToPoint).ToArray();
        public ObjectId Id(string key) => Get(key) is object h && h as string != "" ? new ObjectId(db, Handle(h)) : ObjectId.Null;

        /// <summary>A handle as the file writes it: a bare hex word (read as a symbol, or a number when all digits) or a string.</summary>
        internal static long Handle(object h) => Convert.ToInt64(Convert.ToString(h, System.Globalization.CultureInfo.InvariantCulture), 16);

        static Point3d ToPoint(object v)
        {
            var c = ((IEnumerable)v).Cast<object>().Select(Convert.ToDouble).ToList();
            return new Point3d(c[0], c[1], c.Count > 2 ? c[2] : 0);
        }

        /// <summary>Sets a property: a string, number, bool, point, object id (kept as its handle) or a sequence of these.</summary>
        public void Set(string key, object value)
        {
            Items.RemoveAll(i => i.Key == key);
            Items.Add(new KeyValuePair<string, object>(key, ToLisp(value)));
        }

        static object ToLisp(object v)
        {
            switch (v)
            {
                case null: case string _: case bool _: case double _: case int _: case LispPair _: return v;
                case short s: return (int)s;
                case long l: return l;
                case float f: return (double)f;
                case Enum e: return Convert.ToInt32(e);
                case ObjectId id: return id.IsNull ? "" : (object)new LispSymbol(id.Handle.ToString());
                case Point3d p: return new List<object> { p.X, p.Y, p.Z };
                case Point2d p: return new List<object> { p.X, p.Y };
                case IEnumerable e: var l2 = e.Cast<object>().Select(ToLisp).ToList(); return l2.Count == 0 ? null : l2;
                default: return v.ToString();
            }
        }

        /// <summary>A DXF group value with the type its code calls for (1-9 text, 10-59 reals, 60-79 16-bit, 90-99 32-bit).</summary>
        internal static TypedValue TypedFromDxf(int code, object value)
        {
            if (value is string || value == null) return new TypedValue(code, value);
            if (code >= 60 && code < 80 || code >= 1060 && code <= 1070) return new TypedValue(code, Convert.ToInt16(value));
            if (code >= 90 && code < 100 || code == 1071) return new TypedValue(code, Convert.ToInt32(value));
            return new TypedValue(code, Convert.ToDouble(value));
        }
    }

    public static class DrawingFile
    {
        /// <summary>Reads a stand-in drawing file into the database.</summary>
        public static void Read(Database db, string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("eFileNotFound: " + path, path);
            var records = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.TrimStart().StartsWith("#") || line.Trim() == "") continue;
                if (char.IsWhiteSpace(line[0]) && records.Count > 0) records[records.Count - 1] += " " + line.Trim();
                else records.Add(line.Trim());
            }
            var owned = new List<Tuple<DBObject, long, string>>();
            foreach (string record in records)
            {
                string[] head = record.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (head[0] == "sysvar")
                {
                    db.SysVars[head[1]] = Lisp.ReadAll(head[2]).FirstOrDefault();
                    continue;
                }
                long handle = Convert.ToInt64(head[1], 16);
                var f = new DwgFiler(db);
                foreach (var kv in Properties(head.Length > 2 ? head[2] : ""))
                    f.Items.Add(kv);
                Type type = FindType(head[0]);
                DBObject obj = db.Find(handle);
                if (obj == null || obj.GetType() != type)
                {
                    obj = (DBObject)Activator.CreateInstance(type, true);
                    obj.handle = handle;
                    if (db.Find(handle) != null) db.objects.Remove(handle);
                    db.Add(obj);
                }
                obj.Load(f);
                if (f.Get("owner") is object owner)
                    owned.Add(Tuple.Create(obj, DwgFiler.Handle(owner), f.Str("key")));
                else
                    owned.Add(Tuple.Create(obj, -1L, (string)null));
            }
            foreach (var o in owned)
            {
                DBObject obj = o.Item1;
                if (o.Item2 >= 0 && db.Find(o.Item2) is DBDictionary dict)
                {
                    dict.entries[o.Item3] = obj.ObjectId;
                    obj.OwnerId = dict.ObjectId;
                }
                else if (obj is TextStyleTableRecord ts) Join((SymbolTable)db.Find(0x3), ts);
                else if (obj is BlockTableRecord btr) Join((SymbolTable)db.Find(0x1), btr);
                else if (obj is Entity ent && !db.ModelSpace.entities.Contains(ent.ObjectId))
                {
                    db.ModelSpace.entities.Add(ent.ObjectId);
                    ent.OwnerId = db.ModelSpace.ObjectId;
                }
            }
        }

        static void Join(SymbolTable table, SymbolTableRecord record)
        {
            if (!table.records.Contains(record.ObjectId)) table.records.Add(record.ObjectId);
            record.OwnerId = table.ObjectId;
        }

        /// <summary>Splits `key=VALUE key=VALUE` where each VALUE is one LISP expression.</summary>
        static IEnumerable<KeyValuePair<string, object>> Properties(string text)
        {
            int i = 0;
            while (true)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                if (i >= text.Length) yield break;
                int eq = text.IndexOf('=', i);
                if (eq < 0) throw new FormatException("expected key=value in: " + text.Substring(i));
                string key = text.Substring(i, eq - i);
                int end = ExpressionEnd(text, eq + 1);
                yield return new KeyValuePair<string, object>(key, Lisp.ReadAll(text.Substring(eq + 1, end - eq - 1)).FirstOrDefault());
                i = end;
            }
        }

        static int ExpressionEnd(string s, int i)
        {
            int depth = 0;
            bool inString = false;
            for (; i < s.Length; i++)
            {
                char c = s[i];
                if (inString) { if (c == '\\') i++; else if (c == '"') inString = false; continue; }
                if (c == '"') inString = true;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (char.IsWhiteSpace(c) && depth == 0) return i;
            }
            return i;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out Type t)) return t;
                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                    .Where(x => typeof(DBObject).IsAssignableFrom(x) && (x.Name == name || x.FullName == name)).ToList();
                if (all.Count == 0) throw new FormatException("unknown object type in drawing: " + name);
                return types[name] = all.FirstOrDefault(x => x.FullName == name) ?? all[0];
            }
        }

        /// <summary>Writes the database as a stand-in drawing file.</summary>
        public static void Write(Database db, string path)
        {
            var sb = new StringBuilder("# stand-in drawing\n");
            foreach (var v in db.SysVars) sb.Append("sysvar ").Append(v.Key).Append(' ').Append(Lisp.Print(v.Value)).Append('\n');
            foreach (DBObject obj in db.objects.Values.OrderBy(o => o.handle))
            {
                if (obj is SymbolTable || obj.ObjectId == db.NamedObjectsDictionaryId || obj == db.ModelSpace) continue;
                var f = new DwgFiler(db);
                if (obj.OwnerId.Target is DBDictionary dict && dict.entries.ContainsValue(obj.ObjectId))
                {
                    f.Set("owner", dict.ObjectId);
                    f.Set("key", dict.entries.First(e => e.Value == obj.ObjectId).Key);
                }
                obj.Save(f);
                Type type = obj.GetType();
                sb.Append(FindType(type.Name) == type ? type.Name : type.FullName).Append(' ').Append(obj.Handle);
                foreach (var kv in f.Items) sb.Append(' ').Append(kv.Key).Append('=').Append(Lisp.Print(kv.Value));
                sb.Append('\n');
            }
            File.WriteAllText(path, sb.ToString());
        }
    }
}
