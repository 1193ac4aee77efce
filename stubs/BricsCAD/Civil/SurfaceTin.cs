// Stand-in of BricsCAD's Bricscad.Civil TIN surfaces (TinSurfaceStatic, TinSurface, TinVolumeSurface, Grading),
// written from what the plug-ins call (005_SandBox SMTinSurface), not from the maker's API.
// The surface model is computed by the shared engine StandIn.Civil.Tin (stubs/Civil/Tin.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using StandIn.Civil;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    /// <summary>What every TIN surface has: name, description, display style, contour settings; elevations,
    /// drape and line intersections from its triangles.</summary>
    public abstract class TinSurfaceStatic : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public TinSurfaceStyle Style { get; set; } = TinSurfaceStyle.Boundary | TinSurfaceStyle.MajorContours | TinSurfaceStyle.MinorContours;
        public double MajorContoursInterval { get; set; } = 5.0;
        public double MinorContoursInterval { get; set; } = 1.0;
        public ushort MajorContoursColor { get; set; } = 1;
        public ushort MinorContoursColor { get; set; } = 8;

        Tin model;
        /// <summary>The triangulated surface, built on first use and dropped on any change.</summary>
        internal Tin Model => model ?? (model = Build());
        internal abstract Tin Build();
        internal void Changed() => model = null;

        public double GetElevationAtPoint(Point3d p) => Model.ElevationAt(p.X, p.Y);

        public Point3dCollection[] Drape(Point3dCollection points)
            => Model.Drape(points.Select(Xyz.Of).ToList()).Select(SurfaceGeometry.Collection).ToArray();

        public Point3dCollection GetIntersectionsWithLine(Point3d start, Point3d end, TinSurfaceIntersectType type, bool visibleOnly)
            => SurfaceGeometry.Collection(Model.IntersectionsWithLine(Xyz.Of(start), Xyz.Of(end)));

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name", "");
            Description = f.Str("description", "");
            Style = (TinSurfaceStyle)f.Int("style", (int)Style);
            MajorContoursInterval = f.Num("majorInterval", 5.0);
            MinorContoursInterval = f.Num("minorInterval", 1.0);
            MajorContoursColor = (ushort)f.Int("majorColor", 1);
            MinorContoursColor = (ushort)f.Int("minorColor", 8);
            Changed();
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name);
            f.Set("description", Description);
            f.Set("style", (int)Style);
            f.Set("majorInterval", MajorContoursInterval);
            f.Set("minorInterval", MinorContoursInterval);
            f.Set("majorColor", (int)MajorContoursColor);
            f.Set("minorColor", (int)MinorContoursColor);
        }
    }

    /// <summary>A surface from points, breaklines and boundaries.</summary>
    public class TinSurface : TinSurfaceStatic
    {
        internal readonly List<Point3d> Points = new List<Point3d>();
        internal readonly List<Point3d[]> Breaklines = new List<Point3d[]>();
        internal readonly List<KeyValuePair<TinBoundaryType, Point3d[]>> Boundaries = new List<KeyValuePair<TinBoundaryType, Point3d[]>>();

        public void AddPoint(Point3d p) { Points.Add(p); Changed(); }

        public void AddConstraint(TinSurfaceConstraint constraint, bool addReactor)
            => AddConstraints(new[] { constraint }, addReactor);

        public void AddConstraints(IEnumerable<TinSurfaceConstraint> constraints, bool addReactor)
        {
            foreach (var c in constraints.ToList())
            {
                var vertices = c.Vertices().ToArray();
                if (c is TinSurfaceBoundary b) Boundaries.Add(new KeyValuePair<TinBoundaryType, Point3d[]>(b.Type, vertices));
                else Breaklines.Add(vertices);
            }
            Changed();
        }

        internal override Tin Build()
            => Tin.Build(Points.Select(Xyz.Of), Breaklines.Select(SurfaceGeometry.Xyz),
                Boundaries.Select(b => new TinBoundary(SurfaceGeometry.Kind(b.Key), SurfaceGeometry.Xyz(b.Value))));

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Points.Clear(); Points.AddRange(f.Points("points") ?? new Point3d[0]);
            Breaklines.Clear();
            foreach (var l in f.List("breaklines") ?? new List<object>()) Breaklines.Add(SurfaceGeometry.Points(l));
            Boundaries.Clear();
            foreach (var b in f.List("boundaries") ?? new List<object>())
            {
                var item = (List<object>)b;
                var type = (TinBoundaryType)Enum.Parse(typeof(TinBoundaryType), (string)item[0], true);
                Boundaries.Add(new KeyValuePair<TinBoundaryType, Point3d[]>(type, SurfaceGeometry.Points(item.Skip(1).ToList())));
            }
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("points", Points);
            f.Set("breaklines", Breaklines);
            f.Set("boundaries", Boundaries.Select(b => new object[] { b.Key.ToString() }.Concat(b.Value.Cast<object>()).ToList()).ToList());
        }
    }

    /// <summary>The comparison surface minus the base surface where both exist, inside a boundary.</summary>
    public class TinVolumeSurface : TinSurfaceStatic
    {
        internal ObjectId BaseId, CompareId;
        internal Point3d[] Boundary = new Point3d[0];

        internal TinVolumeSurface() { }

        public TinVolumeSurface(TinSurface baseSurface, TinSurface compareSurface, ObjectId boundaryId, double midOrdinateDistance)
            : this(baseSurface, compareSurface, new Point3dCollection(SurfaceGeometry.CurveVertices(boundaryId).ToArray())) { }

        public TinVolumeSurface(TinSurface baseSurface, TinSurface compareSurface, Point3dCollection boundary)
        {
            BaseId = baseSurface.ObjectId;
            CompareId = compareSurface.ObjectId;
            Boundary = boundary.ToArray();
        }

        internal override Tin Build()
            => Tin.Volume(SurfaceGeometry.Surface(BaseId).Model, SurfaceGeometry.Surface(CompareId).Model,
                Boundary.Length > 2 ? SurfaceGeometry.Xyz(Boundary) : null);

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            BaseId = f.Id("base");
            CompareId = f.Id("compare");
            Boundary = f.Points("boundary") ?? new Point3d[0];
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("base", BaseId);
            f.Set("compare", CompareId);
            f.Set("boundary", Boundary);
        }
    }

    /// <summary>A grading's surface: its points, style and contour settings.</summary>
    public class Grading : TinSurfaceStatic
    {
        internal readonly List<Point3d> Points = new List<Point3d>();

        internal override Tin Build() => Tin.Build(Points.Select(Xyz.Of), null, null);

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Points.Clear(); Points.AddRange(f.Points("points") ?? new Point3d[0]);
        }

        protected internal override void Save(DwgFiler f) { base.Save(f); f.Set("points", Points); }
    }

    /// <summary>Conversions between the host's geometry and the engine's, and curve vertices.</summary>
    static class SurfaceGeometry
    {
        // TODO: adapt to core + engine once they exist.
        internal static List<Point3d> CurveVertices(ObjectId id) => throw new NotImplementedException();
        internal static TinSurfaceStatic Surface(ObjectId id) => throw new NotImplementedException();
        internal static Point3dCollection Collection(IEnumerable<Xyz> pts) => new Point3dCollection(pts.Select(p => new Point3d(p.X, p.Y, p.Z)).ToArray());
        internal static List<Xyz> Xyz(IEnumerable<Point3d> pts) => pts.Select(StandIn.Civil.Xyz.Of).ToList();
        internal static Point3d[] Points(object lispList) => ((IEnumerable<object>)lispList).Select(o => { var l = (List<object>)o; return new Point3d(Convert.ToDouble(l[0]), Convert.ToDouble(l[1]), l.Count > 2 ? Convert.ToDouble(l[2]) : 0); }).ToArray();
        internal static TinBoundaryKind Kind(TinBoundaryType t) => (TinBoundaryKind)(int)t;
    }
}
