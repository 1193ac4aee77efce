// Stand-in of the BricsCAD Editor members that 005's SMPoints and SMMath call (Snap, CurrentUserCoordinateSystem),
// written from those callers, never from the maker's API.
using System;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    public partial class Editor
    {
        /// <summary>The current UCS (the world system unless a caller set another).</summary>
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        /// <summary>Object snap on the drawing's polylines: takes the polyline segment nearest to the point in plan
        /// (within APERTURE drawing units, 10 by default) and returns its end point nearest to the point ("end"), its
        /// mid point ("mid") or the nearest point on it ("nea"); throws when no segment is that near or the snap
        /// mode is not one of these.</summary>
        public Point3d Snap(string snapMode, Point3d input)
        {
            string mode = (snapMode ?? "").Trim().TrimStart('_').ToLowerInvariant();
            mode = mode.Length >= 3 ? mode.Substring(0, 3) : mode;
            if (mode != "end" && mode != "mid" && mode != "nea") throw new ArgumentException("eInvalidInput: unknown snap mode " + snapMode);
            Database db = Document.Database;
            // APERTURE counts as drawing units here; in BricsCAD it is a size in pixels.
            double aperture = db.SysVars.TryGetValue("APERTURE", out object ap) ? Convert.ToDouble(ap) : 10;
            double best = double.MaxValue; Point3d a = input, b = input; double t = 0;
            // Only polylines take snaps here; BricsCAD snaps to other entities too.
            foreach (Curve c in db.objects.Values.OfType<Curve>().Where(o => o is Polyline || o is Polyline2d || o is Polyline3d))
            {
                Point3d[] v = c.VertexPoints();
                bool closed = c is Polyline p ? p.Closed : c is Polyline2d p2 ? p2.Closed : ((Polyline3d)c).Closed;
                int n = closed ? v.Length : v.Length - 1;
                for (int i = 0; i < n; i++)
                {
                    Point3d s = v[i], e = v[(i + 1) % v.Length];
                    double dx = e.X - s.X, dy = e.Y - s.Y, len2 = dx * dx + dy * dy;
                    double u = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((input.X - s.X) * dx + (input.Y - s.Y) * dy) / len2));
                    double d = Math.Sqrt(Math.Pow(s.X + u * dx - input.X, 2) + Math.Pow(s.Y + u * dy - input.Y, 2));
                    if (d < best) { best = d; a = s; b = e; t = u; }
                }
            }
            if (best > aperture) throw new InvalidOperationException("no polyline near the point to snap to");
            if (mode == "mid") return new Point3d((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
            if (mode == "nea") return new Point3d(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y), a.Z + t * (b.Z - a.Z));
            return t <= 0.5 ? a : b;
        }
    }
}
