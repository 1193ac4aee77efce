// Stand-in engine, written from the callers (002 C3DSurface, 004 TinSurface, 005 SMTinSurface), not from any
// maker's API: the TIN surface model behind the Civil 3D and BricsCAD surface stand-ins. Host-independent: doubles
// and NetTopologySuite only. A point is a double[] {x, y, z}; a ring or polyline is a list of such points (z unused
// for rings). Elevation comes from the plane of the Delaunay triangle that holds the point; outside the triangles or
// the boundaries there is none (null).
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace StandIn.Civil
{
    /// <summary>How a boundary acts: Outer and DataClip keep what is inside, Void and Hide cut it out.</summary>
    internal enum TinBoundaryKind { Outer, DataClip, Void, Hide }

    /// <summary>A closed ring in plan (the last point joins the first) and how it clips the surface.</summary>
    internal sealed class TinBoundary
    {
        public TinBoundaryKind Kind;
        public List<double[]> Ring;
        public TinBoundary(TinBoundaryKind kind, IEnumerable<double[]> ring) { Kind = kind; Ring = ring.ToList(); }
        public bool Keeps => Kind == TinBoundaryKind.Outer || Kind == TinBoundaryKind.DataClip;
    }

    /// <summary>A TIN surface, or a volume surface (comparison minus base) when <see cref="Base"/> is set.
    /// Its state is <see cref="Points"/> and <see cref="Boundaries"/> (plus Base/Comparison for a volume);
    /// everything else is computed from them on demand.</summary>
    internal class Tin
    {
        const double Eps = 1e-9;
        readonly List<double[]> points = new List<double[]>();
        readonly List<TinBoundary> boundaries = new List<TinBoundary>();
        List<double[][]> triangles;   // cache: each {a, b, c} with z
        List<double[][]> edges;       // cache: unique triangle edges {p, q}

        /// <summary>The points (x, y, z), in the order added; one per plan position.</summary>
        public IReadOnlyList<double[]> Points => points;
        /// <summary>The boundaries, in the order added; all of them apply.</summary>
        public IReadOnlyList<TinBoundary> Boundaries => boundaries;
        /// <summary>For a volume surface: the base and comparison surfaces (null for a plain TIN).</summary>
        public Tin Base { get; private set; }
        public Tin Comparison { get; private set; }
        public bool IsVolume => Base != null;

        /// <summary>A volume surface: Comparison minus Base where both exist, clipped to <paramref name="clip"/>
        /// (a ring in plan) when that has 3 or more points.</summary>
        public static Tin Volume(Tin baseTin, Tin comparison, IEnumerable<double[]> clip = null)
        {
            if (baseTin == null || comparison == null) throw new ArgumentNullException(baseTin == null ? "baseTin" : "comparison");
            var v = new Tin { Base = baseTin, Comparison = comparison };
            if (clip != null && clip.Count() >= 3) v.AddBoundary(TinBoundaryKind.DataClip, clip);
            return v;
        }

        /// <summary>Adds a point; a point at the plan position of an earlier one replaces its z.</summary>
        public void AddPoint(double x, double y, double z)
        {
            if (IsVolume) throw new InvalidOperationException("A volume surface takes its points from its two surfaces.");
            int i = points.FindIndex(p => p[0] == x && p[1] == y);
            if (i >= 0) points[i] = new[] { x, y, z }; else points.Add(new[] { x, y, z });
            triangles = null; edges = null;
        }

        /// <summary>Adds the vertices of a breakline or contour as points ({x, y, z} each).</summary>
        public void AddVertices(IEnumerable<double[]> vertices)
        {
            foreach (var v in vertices) AddPoint(v[0], v[1], v.Length > 2 ? v[2] : 0.0);
        }

        /// <summary>Adds a boundary ring (3 or more points in plan).</summary>
        public void AddBoundary(TinBoundaryKind kind, IEnumerable<double[]> ring)
        {
            var b = new TinBoundary(kind, ring);
            if (b.Ring.Count < 3) throw new ArgumentException("A boundary needs 3 or more vertices.");
            boundaries.Add(b);
        }

        /// <summary>The Delaunay triangles of the points (NetTopologySuite), each as three {x, y, z}; none for a
        /// volume surface.</summary>
        public IReadOnlyList<double[][]> Triangles
        {
            get
            {
                if (triangles != null) return triangles;
                triangles = new List<double[][]>();
                if (points.Count < 3) return triangles;
                var z = new Dictionary<Coordinate, double>();
                foreach (var p in points) z[new Coordinate(p[0], p[1])] = p[2];
                var builder = new DelaunayTriangulationBuilder();
                builder.SetSites(z.Keys.ToList());
                var tris = builder.GetTriangles(new GeometryFactory());
                for (int i = 0; i < tris.NumGeometries; i++)
                {
                    var c = tris.GetGeometryN(i).Coordinates;
                    triangles.Add(new[] { c[0], c[1], c[2] }.Select(k => new[] { k.X, k.Y, z[new Coordinate(k.X, k.Y)] }).ToArray());
                }
                return triangles;
            }
        }

        /// <summary>Elevation at (x, y): the plane of the triangle holding it (for a volume surface, comparison
        /// minus base); null outside the triangles, outside a keeping boundary or inside a cutting one.</summary>
        public double? ElevationAt(double x, double y)
        {
            foreach (var b in boundaries)
            {
                int side = Side(b.Ring, x, y);   // 1 inside, 0 on the ring, -1 outside: the ring belongs to the surface
                if (b.Keeps ? side < 0 : side > 0) return null;
            }
            if (IsVolume)
            {
                double? zb = Base.ElevationAt(x, y), zc = Comparison.ElevationAt(x, y);
                return zb.HasValue && zc.HasValue ? zc - zb : null;
            }
            foreach (var t in Triangles)
            {
                double[] a = t[0], b = t[1], c = t[2];
                double d = (b[1] - c[1]) * (a[0] - c[0]) + (c[0] - b[0]) * (a[1] - c[1]);
                if (Math.Abs(d) < 1e-300) continue;
                double l1 = ((b[1] - c[1]) * (x - c[0]) + (c[0] - b[0]) * (y - c[1])) / d;
                double l2 = ((c[1] - a[1]) * (x - c[0]) + (a[0] - c[0]) * (y - c[1])) / d;
                double l3 = 1 - l1 - l2;
                if (l1 >= -Eps && l2 >= -Eps && l3 >= -Eps)   // kept within the corners' range against rounding
                    return Math.Min(Math.Max(l1 * a[2] + l2 * b[2] + l3 * c[2], Math.Min(a[2], Math.Min(b[2], c[2]))), Math.Max(a[2], Math.Max(b[2], c[2])));
            }
            return null;
        }

        /// <summary>Lowest elevation: of the points for a TIN; for a volume surface, of the difference at every
        /// vertex and edge crossing of the two triangulations and the boundaries. Null when there is none.</summary>
        public double? MinElevation => Extremes()?.Item1;
        /// <summary>Highest elevation, as <see cref="MinElevation"/>.</summary>
        public double? MaxElevation => Extremes()?.Item2;

        Tuple<double, double> Extremes()
        {
            IEnumerable<double> zs;
            if (!IsVolume) zs = points.Select(p => p[2]);
            else
            {
                var es = Edges(true);
                var cand = es.SelectMany(e => e).ToList();
                for (int i = 0; i < es.Count; i++)
                    for (int j = i + 1; j < es.Count; j++)
                        cand.AddRange(Crossings(es[i][0], es[i][1], es[j]).Select(t => Lerp(es[i][0], es[i][1], t)));
                zs = cand.Select(p => ElevationAt(p[0], p[1])).Where(z => z.HasValue).Select(z => z.Value).ToList();
            }
            return zs.Any() ? Tuple.Create(zs.Min(), zs.Max()) : null;
        }

        /// <summary>Drapes a polyline (plan points {x, y, ...}) on the surface: for each segment, its start, the
        /// points where it crosses triangle (and boundary) edges, and its end, in order, each with the surface's z;
        /// parts off the surface are left out. One list per segment.</summary>
        public List<List<double[]>> Drape(IList<double[]> polyline)
        {
            var es = Edges(true);
            var result = new List<List<double[]>>();
            for (int i = 0; i + 1 < polyline.Count; i++)
            {
                double[] a = polyline[i], b = polyline[i + 1];
                var ts = new List<double> { 0, 1 };
                foreach (var e in es) ts.AddRange(Crossings(a, b, e));
                result.Add(OnSurface(a, b, ts));
            }
            return result;
        }

        /// <summary>The points, with the surface's z, where the line from p1 to p2 (in plan; extended across the
        /// whole surface when <paramref name="extend"/>) crosses the triangles' edges, ordered from p1.</summary>
        public List<double[]> IntersectionsWithLine(double[] p1, double[] p2, bool extend = false)
        {
            var a = p1; var b = p2;
            if (extend)
            {
                var all = Edges(false).SelectMany(e => e).ToList();
                double dx = p2[0] - p1[0], dy = p2[1] - p1[1], len = Math.Sqrt(dx * dx + dy * dy);
                if (all.Count == 0 || len == 0) return new List<double[]>();
                double far = all.Max(p => Math.Abs(p[0] - p1[0]) + Math.Abs(p[1] - p1[1])) + 1;
                a = new[] { p1[0] - dx / len * far, p1[1] - dy / len * far };
                b = new[] { p1[0] + dx / len * far, p1[1] + dy / len * far };
            }
            var ts = new List<double>();
            foreach (var e in Edges(false)) ts.AddRange(Crossings(a, b, e));
            return OnSurface(a, b, ts);
        }

        // The points of segment a-b at the parameters ts (sorted, once each) that lie on the surface, with its z.
        List<double[]> OnSurface(double[] a, double[] b, List<double> ts)
        {
            var list = new List<double[]>();
            double last = double.NaN;
            foreach (var t in ts.OrderBy(t => t))
            {
                if (t - last < Eps) continue;
                var p = Lerp(a, b, t);
                var z = ElevationAt(p[0], p[1]);
                if (!z.HasValue) continue;
                list.Add(new[] { p[0], p[1], z.Value });
                last = t;
            }
            return list;
        }

        // Edges in plan: the triangles' (of both surfaces for a volume), with the boundary rings' when asked.
        List<double[][]> Edges(bool withBoundaries)
        {
            List<double[][]> es;
            if (IsVolume) es = Base.Edges(withBoundaries).Concat(Comparison.Edges(withBoundaries)).ToList();
            else
            {
                if (edges == null)
                {
                    var seen = new HashSet<string>();
                    edges = new List<double[][]>();
                    foreach (var t in Triangles)
                        for (int k = 0; k < 3; k++)
                        {
                            double[] p = t[k], q = t[(k + 1) % 3];
                            string key1 = p[0] + "," + p[1] + ";" + q[0] + "," + q[1], key2 = q[0] + "," + q[1] + ";" + p[0] + "," + p[1];
                            if (seen.Add(key1) && seen.Add(key2)) edges.Add(new[] { p, q });
                        }
                }
                es = new List<double[][]>(edges);
            }
            if (withBoundaries)
                foreach (var b in boundaries)
                    for (int k = 0; k < b.Ring.Count; k++) es.Add(new[] { b.Ring[k], b.Ring[(k + 1) % b.Ring.Count] });
            return es;
        }

        // Parameters t in [0, 1] along a-b where it meets edge e (both ends of an overlap when collinear).
        static IEnumerable<double> Crossings(double[] a, double[] b, double[][] e)
        {
            double[] p = e[0], q = e[1];
            double rx = b[0] - a[0], ry = b[1] - a[1], sx = q[0] - p[0], sy = q[1] - p[1];
            double den = rx * sy - ry * sx, rr = rx * rx + ry * ry;
            double scale = Math.Sqrt(rr * (sx * sx + sy * sy));
            if (rr == 0) yield break;
            if (Math.Abs(den) <= Eps * scale)
            {
                if (Math.Abs((p[0] - a[0]) * ry - (p[1] - a[1]) * rx) > Eps * scale) yield break;   // parallel apart
                foreach (var v in new[] { p, q })
                {
                    double t = ((v[0] - a[0]) * rx + (v[1] - a[1]) * ry) / rr;
                    if (t >= -Eps && t <= 1 + Eps) yield return Math.Min(1, Math.Max(0, t));
                }
                yield break;
            }
            double tt = ((p[0] - a[0]) * sy - (p[1] - a[1]) * sx) / den;
            double u = ((p[0] - a[0]) * ry - (p[1] - a[1]) * rx) / den;
            if (tt >= -Eps && tt <= 1 + Eps && u >= -Eps && u <= 1 + Eps) yield return Math.Min(1, Math.Max(0, tt));
        }

        static double[] Lerp(double[] a, double[] b, double t) =>
            new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t };

        // 1 inside the ring, 0 on it (within a small tolerance), -1 outside (even-odd rule).
        static int Side(List<double[]> ring, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double[] p = ring[i], q = ring[j];
                double dx = q[0] - p[0], dy = q[1] - p[1], l2 = dx * dx + dy * dy;
                double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - p[0]) * dx + (y - p[1]) * dy) / l2));
                double ex = p[0] + t * dx - x, ey = p[1] + t * dy - y;
                if (ex * ex + ey * ey <= 1e-12 * Math.Max(1, l2)) return 0;
                if ((p[1] > y) != (q[1] > y) && x < p[0] + (y - p[1]) * dx / dy) inside = !inside;
            }
            return inside ? 1 : -1;
        }
    }
}
