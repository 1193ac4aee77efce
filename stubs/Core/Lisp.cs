// Part of the CAD stand-ins (AutoCAD, BricsCAD): the host program's AutoLISP reader and printer, and the conversion of
// LISP values to and from the TypedValues that the CAD program hands to .NET. The stand-in drawing file uses the same
// notation for its values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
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
    /// <summary>A dotted pair (a . b).</summary>
    public sealed class LispPair
    {
        public LispPair(object car, object cdr) { Car = car; Cdr = cdr; }
        public object Car { get; }
        public object Cdr { get; }
    }

    /// <summary>A bare symbol other than nil and T.</summary>
    public sealed class LispSymbol
    {
        public LispSymbol(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public static class Lisp
    {
        /// <summary>Reads every expression of a text: strings, integers, reals, nil, T, symbols, lists, dotted pairs;
        /// a quote is read as the expression it quotes.</summary>
        public static List<object> ReadAll(string text)
        {
            int i = 0;
            var all = new List<object>();
            while (SkipSpace(text, ref i)) all.Add(Read(text, ref i));
            return all;
        }

        static bool SkipSpace(string s, ref int i)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ';'))
                if (s[i] == ';') while (i < s.Length && s[i] != '\n') i++; else i++;
            return i < s.Length;
        }

        static object Read(string s, ref int i)
        {
            if (!SkipSpace(s, ref i)) throw new FormatException("malformed list on input");
            char c = s[i];
            if (c == '\'') { i++; return Read(s, ref i); }
            if (c == '"') return ReadString(s, ref i);
            if (c == ')') throw new FormatException("extra right paren on input");
            if (c != '(') return Atom(ReadToken(s, ref i));
            i++;
            var list = new List<object>();
            while (true)
            {
                if (!SkipSpace(s, ref i)) throw new FormatException("malformed list on input");
                if (s[i] == ')') { i++; return list.Count == 0 ? null : list; }
                if (s[i] == '.' && i + 1 < s.Length && (char.IsWhiteSpace(s[i + 1]) || s[i + 1] == '(' || s[i + 1] == '"'))
                {
                    i++;
                    object cdr = Read(s, ref i);
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != ')' || list.Count != 1) throw new FormatException("malformed dotted pair");
                    i++;
                    return new LispPair(list[0], cdr);
                }
                list.Add(Read(s, ref i));
            }
        }

        static string ReadString(string s, ref int i)
        {
            var sb = new StringBuilder();
            for (i++; i < s.Length && s[i] != '"'; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char e = s[++i];
                sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'e' ? '\x1b' : e);
            }
            if (i >= s.Length) throw new FormatException("malformed string on input");
            i++;
            return sb.ToString();
        }

        static string ReadToken(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')' && s[i] != '"' && s[i] != '\'') i++;
            return s.Substring(start, i - start);
        }

        static object Atom(string token)
        {
            if (string.Equals(token, "nil", StringComparison.OrdinalIgnoreCase)) return null;
            if (string.Equals(token, "T", StringComparison.OrdinalIgnoreCase)) return true;
            if (int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int n)) return n;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return new LispSymbol(token);
        }

        /// <summary>Prints a value in AutoLISP notation.</summary>
        public static string Print(object v)
        {
            switch (v)
            {
                case null: return "nil";
                case bool b: return b ? "T" : "nil";
                case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
                case double d: return Real(d);
                case float f: return Real(f);
                case short _: case int _: case long _: case byte _: return Convert.ToString(v, CultureInfo.InvariantCulture);
                case Point3d p: return "(" + Real(p.X) + " " + Real(p.Y) + " " + Real(p.Z) + ")";
                case Point2d p: return "(" + Real(p.X) + " " + Real(p.Y) + ")";
                case LispPair p: return "(" + Print(p.Car) + " . " + Print(p.Cdr) + ")";
                case ObjectId id: return "<Entity name: " + id.Handle + ">";
                case TypedValue tv: return Print(FromTypedValues(new[] { tv }));
                case ResultBuffer rb: return Print(FromTypedValues(rb.AsArray()));
                case DottedList dl: return dl.ToString();
                case IEnumerable e:
                    var items = e.Cast<object>().Select(Print).ToList();
                    return items.Count == 0 ? "nil" : "(" + string.Join(" ", items) + ")";
                default: return v.ToString();
            }
        }

        static string Real(double d)
        {
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            return s.Contains(".") || s.Contains("E") || s.Contains("N") || s.Contains("I") ? s : s + ".0";
        }

        /// <summary>A LISP value as the CAD program hands it to .NET.</summary>
        public static IEnumerable<TypedValue> ToTypedValues(object v)
        {
            switch (v)
            {
                case null: yield return new TypedValue((int)LispDataType.Nil); break;
                case true: yield return new TypedValue((int)LispDataType.T_atom); break;
                case string s: yield return new TypedValue((int)LispDataType.Text, s); break;
                case int n when n >= short.MinValue && n <= short.MaxValue: yield return new TypedValue((int)LispDataType.Int16, (short)n); break;
                case int n: yield return new TypedValue((int)LispDataType.Int32, n); break;
                case double d: yield return new TypedValue((int)LispDataType.Double, d); break;
                case LispSymbol sym: yield return new TypedValue((int)LispDataType.Text, sym.Name); break;
                case LispPair p:
                    yield return new TypedValue((int)LispDataType.ListBegin);
                    foreach (var t in ToTypedValues(p.Car).Concat(ToTypedValues(p.Cdr))) yield return t;
                    yield return new TypedValue((int)LispDataType.DottedPair);
                    break;
                case List<object> list:
                    if ((list.Count == 2 || list.Count == 3) && list.All(x => x is int || x is double))
                    {
                        var c = list.Select(Convert.ToDouble).ToList();
                        yield return list.Count == 2 ? new TypedValue((int)LispDataType.Point2d, new Point2d(c[0], c[1]))
                                                     : new TypedValue((int)LispDataType.Point3d, new Point3d(c[0], c[1], c[2]));
                        break;
                    }
                    yield return new TypedValue((int)LispDataType.ListBegin);
                    foreach (var t in list.SelectMany(ToTypedValues)) yield return t;
                    yield return new TypedValue((int)LispDataType.ListEnd);
                    break;
                default: throw new ArgumentException("bad argument type: " + v);
            }
        }

        /// <summary>TypedValues as a LISP value: one value alone, several as a list, with ListBegin/ListEnd/DottedPair
        /// nesting.</summary>
        public static object FromTypedValues(TypedValue[] values)
        {
            var stack = new Stack<List<object>>();
            var top = new List<object>();
            foreach (TypedValue tv in values)
            {
                switch ((LispDataType)tv.TypeCode)
                {
                    case LispDataType.ListBegin: stack.Push(top); top = new List<object>(); break;
                    case LispDataType.ListEnd:
                    case LispDataType.DottedPair:
                        object done = tv.TypeCode == (short)LispDataType.DottedPair && top.Count >= 2
                            ? DottedTail(top) : (top.Count == 0 ? null : top);
                        top = stack.Count > 0 ? stack.Pop() : new List<object>();
                        top.Add(done);
                        break;
                    case LispDataType.Nil: top.Add(null); break;
                    case LispDataType.T_atom: top.Add(true); break;
                    default: top.Add(tv.Value); break;
                }
            }
            return top.Count == 1 ? top[0] : top.Count == 0 ? null : top;
        }

        static object DottedTail(List<object> items) =>
            items.Count == 2 ? new LispPair(items[0], items[1]) : (object)new DottedList(items);

        /// <summary>A list whose last cdr is not nil: (a b . c).</summary>
        sealed class DottedList : IEnumerable
        {
            readonly List<object> items;
            public DottedList(List<object> items) { this.items = items; }
            public IEnumerator GetEnumerator() => items.GetEnumerator();
            public override string ToString() =>
                "(" + string.Join(" ", items.Take(items.Count - 1).Select(Print)) + " . " + Print(items.Last()) + ")";
        }
    }
}
