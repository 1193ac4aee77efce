// Stand-in of BricsCAD's Bricscad.Civil horizontal alignment, written from what 005's SMAlignment calls (never from
// the maker's API). The geometry comes from StandIn.Civil.HAlignment (stubs/Civil/Alignment.cs).
// Drawing file: AlignmentHorizontal HANDLE name="..." station=START start=(X Y) direction=RADIANS
//                 elements=(("line" LENGTH) ("curve" LENGTH RADIUS) ("spiral" LENGTH R0 R1))
// (radius positive for a left turn, negative for a right one; 0 for a spiral end means an infinite radius).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using StandIn.Civil;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    public enum HAElementType { Line, Curve, Spiral }

    /// <summary>An element of a horizontal alignment; ids run 1, 2, ... along the chain, the last one's next is 0.</summary>
    public abstract class AlignmentHorizontalElement
    {
        internal AlignmentHorizontalElement(HElement e, ulong next) { element = e; NextElementId = next; }
        readonly HElement element;
        public abstract HAElementType ElementType { get; }
        public ulong NextElementId { get; }
        public double StartStation => element.StartStation;
        public double EndStation => element.EndStation;
        public double Length => element.Length;
        public Point2d StartPoint => PointAt(0);
        public Point2d EndPoint => PointAt(element.Length);
        Point2d PointAt(double s) { element.At(s, out double x, out double y, out _); return new Point2d(x, y); }
    }

    public class AlignmentHorizontalLine : AlignmentHorizontalElement
    {
        internal AlignmentHorizontalLine(HElement e, ulong next) : base(e, next) { }
        public override HAElementType ElementType => HAElementType.Line;
    }

    public class AlignmentHorizontalCurve : AlignmentHorizontalElement
    {
        internal AlignmentHorizontalCurve(HElement e, ulong next) : base(e, next) { }
        public override HAElementType ElementType => HAElementType.Curve;
    }

    public class AlignmentHorizontalSpiral : AlignmentHorizontalElement
    {
        internal AlignmentHorizontalSpiral(HElement e, ulong next) : base(e, next) { }
        public override HAElementType ElementType => HAElementType.Spiral;
    }

    public class AlignmentHorizontal : Curve
    {
        public string Name { get; set; } = "";
        double station, x0, y0, direction;
        List<List<object>> elements = new List<List<object>>(); // as in the drawing file
        HAlignment geometry;

        internal HAlignment Geometry
        {
            get
            {
                if (geometry != null) return geometry;
                var g = new HAlignment(station, x0, y0, direction);
                foreach (var e in elements)
                {
                    string kind = Convert.ToString(e[0]).ToLowerInvariant();
                    Func<int, double> num = i => i < e.Count ? Convert.ToDouble(e[i]) : 0;
                    if (kind == "line") g.AddLine(num(1));
                    else if (kind == "curve") g.AddCurve(num(1), num(2));
                    else if (kind == "spiral") g.AddSpiral(num(1), num(2), num(3));
                    else throw new InvalidOperationException("unknown horizontal alignment element: " + kind);
                }
                return geometry = g;
            }
        }

        public ulong FirstHAElementId => Geometry.Elements.Count == 0 ? 0UL : 1UL;
        public ulong LastHAElementId => (ulong)Geometry.Elements.Count;

        public AlignmentHorizontalElement get_HAElement(ulong id) =>
            AlignmentElements.Get(Geometry.Elements, id, "alignment element", Element);

        static AlignmentHorizontalElement Element(HElement e, ulong next)
        {
            switch (e.Kind)
            {
                case HKind.Curve: return new AlignmentHorizontalCurve(e, next);
                case HKind.Spiral: return new AlignmentHorizontalSpiral(e, next);
                default: return new AlignmentHorizontalLine(e, next);
            }
        }

        public Point3d StartPoint => new Point3d(x0, y0, 0);

        public Point2d GetPointAtStation(double station)
        {
            Geometry.PointAt(station, 0, out double x, out double y, out _);
            return new Point2d(x, y);
        }

        public void GetStationOffsetAtPoint(Point2d point, ref double station, ref double offset) =>
            Geometry.StationOffset(point.X, point.Y, out station, out offset);

        /// <summary>
        /// extend is ignored in this stub, unlike Curve.GetClosestPointTo, which may extend the
        /// curve.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            Geometry.StationOffset(givenPoint.X, givenPoint.Y, out double s, out _);
            Geometry.PointAt(s, 0, out double x, out double y, out _);
            return new Point3d(x, y, 0);
        }

        /// <summary>The parameter is the station; the point must lie on the alignment.</summary>
        public double GetParameterAtPoint(Point3d point)
        {
            Geometry.StationOffset(point.X, point.Y, out double s, out double off);
            if (Math.Abs(off) > 1e-6) throw new ArgumentException("eInvalidInput: point is not on the alignment");
            return s;
        }

        public Vector3d GetFirstDerivative(double param)
        {
            Geometry.PointAt(param, 0, out _, out _, out double dir);
            return new Vector3d(Math.Cos(dir), Math.Sin(dir), 0);
        }

        // The vertical alignments, 3D alignments and vertical views based on this one, in handle order.
        List<T> Based<T>(Func<T, ObjectId> baseOf) where T : DBObject =>
            Database == null ? new List<T>() :
            Database.objects.Values.OfType<T>().Where(o => baseOf(o) == ObjectId).OrderBy(o => o.Handle.Value).ToList();

        public uint VerticalAlignmentCount => (uint)Based<AlignmentVertical>(v => v.BaseHorizontalAlignment).Count;
        public ObjectId get_VerticalAlignment(uint index) => Based<AlignmentVertical>(v => v.BaseHorizontalAlignment)[(int)index].ObjectId;
        public uint Alignment3dCount => (uint)Based<Alignment3d>(a => a.BaseHorizontalAlignment).Count;
        public ObjectId get_Alignment3d(uint index) => Based<Alignment3d>(a => a.BaseHorizontalAlignment)[(int)index].ObjectId;
        public uint VerticalAlignmentViewCount => (uint)Based<AlignmentViewVertical>(v => v.BaseHorizontalAlignment).Count;
        public ObjectId get_VerticalAlignmentView(uint index) => Based<AlignmentViewVertical>(v => v.BaseHorizontalAlignment)[(int)index].ObjectId;

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name", "");
            station = f.Num("station", 0);
            List<object> start = f.List("start");
            x0 = start != null && start.Count > 0 ? Convert.ToDouble(start[0]) : 0;
            y0 = start != null && start.Count > 1 ? Convert.ToDouble(start[1]) : 0;
            direction = f.Num("direction", 0);
            elements = AlignmentElements.Rows(f, "elements");
            geometry = null;
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name);
            f.Set("station", station);
            f.Set("start", new object[] { x0, y0 });
            f.Set("direction", direction);
            f.Set("elements", elements);
        }
    }
}
