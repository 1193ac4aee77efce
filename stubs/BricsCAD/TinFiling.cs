// Part of the BricsCAD stand-in, written for the TIN surfaces of both civil APIs (Bricscad.Civil and
// Bricscad.CivilTin): how a surface's points and boundaries stand in the stand-in drawing file.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;

namespace StandIn.Civil
{
    internal static class TinFiling
    {
        /// <summary>A surface from `points=((x y z) ...)` and `boundaries=(("Void" (x y) ...) ...)`.</summary>
        public static Tin Load(DwgFiler f)
        {
            var tin = new Tin();
            foreach (Point3d p in f.Points("points")) tin.AddPoint(p.X, p.Y, p.Z);
            foreach (List<object> b in f.List("boundaries"))
                tin.AddBoundary((TinBoundaryKind)Enum.Parse(typeof(TinBoundaryKind), (string)b[0], true),
                    b.Skip(1).Cast<List<object>>().Select(v => v.Select(Convert.ToDouble).ToArray()));
            return tin;
        }

        public static void Save(DwgFiler f, Tin tin)
        {
            if (tin.Points.Count > 0) f.Set("points", tin.Points);
            if (tin.Boundaries.Count > 0) f.Set("boundaries", tin.Boundaries.Select(b => new object[] { b.Kind.ToString() }.Concat(b.Ring.Select(p => p.Take(2)))));
        }
    }
}
