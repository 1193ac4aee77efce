// Stand-in engine (not a CAD API): the geometry behind the stand-ins' civil alignments, written from what the
// plug-ins' alignment calls need. Plain doubles; angles in radians, counter-clockwise from the X axis.
// Horizontal: a chain of lines, circular curves and clothoid spirals, tangent to each other, from a start point,
// direction and station; the parameter along it is the station. Offsets are positive to the right.
// Vertical: PVIs (station, elevation) joined by tangents, with a parabola or a circular arc of a given horizontal
// length at an inner PVI; an element's Length is its horizontal length, grades are rise over run.
using System;
using System.Collections.Generic;

namespace StandIn.Civil
{
    internal enum HKind { Line, Curve, Spiral }

    internal sealed class HElement
    {
        public HKind Kind;
        public double StartStation, Length, X0, Y0, Dir0;
        public double K0, K1; // signed curvature at start and end (+ turns left)
        public double EndStation => StartStation + Length;

        /// <summary>Point and direction at distance s from the element's start.</summary>
        public void At(double s, out double x, out double y, out double dir)
        {
            dir = Dir0 + K0 * s + (K1 - K0) * s * s / (2 * Length);
            if (Kind == HKind.Line || (K0 == 0 && K1 == 0)) { x = X0 + s * Math.Cos(Dir0); y = Y0 + s * Math.Sin(Dir0); return; }
            if (Kind == HKind.Curve)
            {
                double r = 1 / K0;
                x = X0 + r * (Math.Sin(dir) - Math.Sin(Dir0));
                y = Y0 - r * (Math.Cos(dir) - Math.Cos(Dir0));
                return;
            }
            int n = Math.Max(2, (int)Math.Ceiling(s / Length * 200)) & ~1; // Simpson over the clothoid
            double h = s / n, sx = 0, sy = 0;
            for (int i = 0; i <= n; i++)
            {
                double t = i * h, a = Dir0 + K0 * t + (K1 - K0) * t * t / (2 * Length);
                double w = i == 0 || i == n ? 1 : (i % 2 == 1 ? 4 : 2);
                sx += w * Math.Cos(a); sy += w * Math.Sin(a);
            }
            x = X0 + sx * h / 3; y = Y0 + sy * h / 3;
        }
    }

    internal sealed class HAlignment
    {
        public readonly List<HElement> Elements = new List<HElement>();
        public double StartStation, StartX, StartY, StartDir;

        public HAlignment(double station, double x, double y, double dir) { StartStation = station; StartX = x; StartY = y; StartDir = dir; }

        public double EndStation => Elements.Count == 0 ? StartStation : Elements[Elements.Count - 1].EndStation;

        HElement Add(HKind kind, double length, double k0, double k1)
        {
            if (!(length > 0)) throw new ArgumentException("element length must be positive");
            var e = new HElement { Kind = kind, Length = length, K0 = k0, K1 = k1, StartStation = EndStation };
            if (Elements.Count == 0) { e.X0 = StartX; e.Y0 = StartY; e.Dir0 = StartDir; }
            else Elements[Elements.Count - 1].At(Elements[Elements.Count - 1].Length, out e.X0, out e.Y0, out e.Dir0);
            Elements.Add(e);
            return e;
        }

        static double K(double radius) => radius == 0 ? 0 : 1 / radius;
        public HElement AddLine(double length) => Add(HKind.Line, length, 0, 0);
        /// <summary>Radius positive for a left (counter-clockwise) turn, negative for a right one.</summary>
        public HElement AddCurve(double length, double radius) =>
            radius == 0 ? throw new ArgumentException("curve radius must not be 0") : Add(HKind.Curve, length, K(radius), K(radius));
        /// <summary>Clothoid from radius r0 to radius r1 (0 = infinite), signed as for a curve.</summary>
        public HElement AddSpiral(double length, double r0, double r1) => Add(HKind.Spiral, length, K(r0), K(r1));

        HElement ElementAt(double station)
        {
            if (Elements.Count == 0) throw new InvalidOperationException("alignment has no elements");
            const double tol = 1e-9;
            if (station < StartStation - tol || station > EndStation + tol)
                throw new ArgumentOutOfRangeException(nameof(station), "station outside the alignment");
            foreach (var e in Elements) if (station <= e.EndStation) return e;
            return Elements[Elements.Count - 1];
        }

        /// <summary>Point and direction at a station; offset positive to the right.</summary>
        public void PointAt(double station, double offset, out double x, out double y, out double dir)
        {
            var e = ElementAt(station);
            e.At(Math.Max(0, Math.Min(e.Length, station - e.StartStation)), out x, out y, out dir);
            x += offset * Math.Sin(dir); y -= offset * Math.Cos(dir);
        }

        /// <summary>Station and offset of the nearest point of the chain to (px, py).</summary>
        public void StationOffset(double px, double py, out double station, out double offset)
        {
            if (Elements.Count == 0) throw new InvalidOperationException("alignment has no elements");
            double best = double.MaxValue; station = StartStation;
            foreach (var e in Elements)
            {
                Func<double, double> d2 = q => { e.At(q, out double x, out double y, out _); return (x - px) * (x - px) + (y - py) * (y - py); };
                const int n = 64;
                int bi = 0; double bv = double.MaxValue;
                for (int i = 0; i <= n; i++) { double v = d2(e.Length * i / n); if (v < bv) { bv = v; bi = i; } }
                double a = e.Length * Math.Max(0, bi - 1) / n, b = e.Length * Math.Min(n, bi + 1) / n, g = (Math.Sqrt(5) - 1) / 2;
                while (b - a > 1e-10 * Math.Max(1, e.Length))
                {
                    double c = b - g * (b - a), d = a + g * (b - a);
                    if (d2(c) < d2(d)) b = d; else a = c;
                }
                double s = (a + b) / 2;
                for (int i = 0; i < 8; i++) // refine: move along the tangent by the point's projection on it
                {
                    e.At(s, out double x, out double y, out double t);
                    s = Math.Max(0, Math.Min(e.Length, s + (px - x) * Math.Cos(t) + (py - y) * Math.Sin(t)));
                }
                double v2 = d2(s);
                if (v2 < best) { best = v2; station = e.StartStation + s; }
            }
            PointAt(station, 0, out double fx, out double fy, out double dir);
            offset = (px - fx) * Math.Sin(dir) - (py - fy) * Math.Cos(dir);
        }
    }

    internal enum VKind { Tangent, Parabola, Arc }

    internal sealed class Pvi
    {
        public double Station, Elevation, CurveLength; // CurveLength 0: no curve
        public VKind Curve;
    }

    internal sealed class VElement
    {
        public VKind Kind;
        public double StartStation, StartElevation, EndStation, EndElevation, GradeIn, GradeOut;
        public int PviIndex = -1; // the PVI a curve belongs to
        public double Radius, CenterStation, CenterElevation; // arc only
        public double Length => EndStation - StartStation;

        public double ElevationAt(double sta)
        {
            double dx = sta - StartStation;
            switch (Kind)
            {
                case VKind.Parabola: return StartElevation + GradeIn * dx + (GradeOut - GradeIn) * dx * dx / (2 * Length);
                case VKind.Arc:
                    double u = sta - CenterStation, h = Math.Sqrt(Math.Max(0, Radius * Radius - u * u));
                    return GradeOut < GradeIn ? CenterElevation + h : CenterElevation - h;
                default: return StartElevation + GradeIn * dx;
            }
        }

        /// <summary>Station of the curve's high (crest) or low (sag) point when it lies inside the curve, else null.</summary>
        public double? HighLowStation()
        {
            double s = Kind == VKind.Parabola && GradeOut != GradeIn ? StartStation - GradeIn * Length / (GradeOut - GradeIn)
                     : Kind == VKind.Arc ? CenterStation : double.NaN;
            return s >= StartStation && s <= EndStation ? s : (double?)null;
        }
    }

    internal sealed class VProfile
    {
        public readonly List<Pvi> Pvis = new List<Pvi>();
        public readonly List<VElement> Elements = new List<VElement>();

        public Pvi AddPvi(double station, double elevation, VKind curve = VKind.Tangent, double curveLength = 0)
        {
            var p = new Pvi { Station = station, Elevation = elevation, Curve = curve, CurveLength = curve == VKind.Tangent ? 0 : curveLength };
            Pvis.Add(p);
            return p;
        }

        /// <summary>Builds the elements from the PVIs; throws when the PVIs or curves do not fit.</summary>
        public void Build()
        {
            Elements.Clear();
            if (Pvis.Count < 2) throw new InvalidOperationException("a vertical alignment needs at least two PVIs");
            var g = new double[Pvis.Count - 1];
            for (int i = 0; i < g.Length; i++)
            {
                double run = Pvis[i + 1].Station - Pvis[i].Station;
                if (!(run > 0)) throw new InvalidOperationException("PVI stations must increase");
                g[i] = (Pvis[i + 1].Elevation - Pvis[i].Elevation) / run;
            }
            double sta = Pvis[0].Station, elev = Pvis[0].Elevation;
            for (int i = 1; i < Pvis.Count; i++)
            {
                var p = Pvis[i];
                VElement curve = null;
                if (i < Pvis.Count - 1 && p.Curve != VKind.Tangent && p.CurveLength > 0 && g[i - 1] != g[i])
                    curve = p.Curve == VKind.Parabola ? Parabola(p, g[i - 1], g[i]) : Arc(p, g[i - 1], g[i]);
                double end = curve?.StartStation ?? p.Station;
                if (end < sta - 1e-9) throw new InvalidOperationException("vertical curves overlap at PVI " + i);
                if (end > sta + 1e-9)
                    Elements.Add(new VElement { Kind = VKind.Tangent, StartStation = sta, StartElevation = elev, EndStation = end,
                        EndElevation = curve?.StartElevation ?? p.Elevation, GradeIn = g[i - 1], GradeOut = g[i - 1] });
                if (curve != null) { curve.PviIndex = i; Elements.Add(curve); sta = curve.EndStation; elev = curve.EndElevation; }
                else { sta = p.Station; elev = p.Elevation; }
            }
        }

        static VElement Parabola(Pvi p, double g1, double g2)
        {
            double h = p.CurveLength / 2;
            return new VElement { Kind = VKind.Parabola, GradeIn = g1, GradeOut = g2,
                StartStation = p.Station - h, StartElevation = p.Elevation - g1 * h,
                EndStation = p.Station + h, EndElevation = p.Elevation + g2 * h };
        }

        // Circular arc tangent to both grades whose horizontal length is the PVI's curve length.
        static VElement Arc(Pvi p, double g1, double g2)
        {
            double a1 = Math.Atan(g1), a2 = Math.Atan(g2);
            double t = p.CurveLength / (Math.Cos(a1) + Math.Cos(a2)); // tangent length along each grade
            double r = t / Math.Tan(Math.Abs(a2 - a1) / 2);
            double side = a2 > a1 ? 1 : -1; // sag: centre above, crest: centre below
            double s0 = p.Station - t * Math.Cos(a1), e0 = p.Elevation - t * Math.Sin(a1);
            return new VElement { Kind = VKind.Arc, GradeIn = g1, GradeOut = g2, Radius = r,
                StartStation = s0, StartElevation = e0,
                EndStation = p.Station + t * Math.Cos(a2), EndElevation = p.Elevation + t * Math.Sin(a2),
                CenterStation = s0 - side * r * Math.Sin(a1), CenterElevation = e0 + side * r * Math.Cos(a1) };
        }

        public VElement ElementAt(double station)
        {
            if (Elements.Count == 0) Build();
            const double tol = 1e-9;
            if (station < Elements[0].StartStation - tol || station > Elements[Elements.Count - 1].EndStation + tol)
                throw new ArgumentOutOfRangeException(nameof(station), "station outside the vertical alignment");
            foreach (var e in Elements) if (station <= e.EndStation) return e;
            return Elements[Elements.Count - 1];
        }

        public double ElevationAt(double station) => ElementAt(station).ElevationAt(station);
    }
}
