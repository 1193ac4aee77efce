// Stand-in of BricsCAD's Bricscad.Civil TIN surfaces (TinSurfaceStatic, TinSurface, TinVolumeSurface, Grading),
// written from what the plug-ins call (005_SandBox SMTinSurface), not from the maker's API.
// The surface model is the shared engine StandIn.Civil.Tin (stubs/Civil/Tin.cs).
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
    /// drape and line intersections from its model.</summary>
    public abstract class TinSurfaceStatic : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public TinSurfaceStyle Style { get; set; }
        public double MajorContoursInterval { get; set; }
        public double MinorContoursInterval { get; set; }
        public ushort MajorContoursColor { get; set; }
        public ushort MinorContoursColor { get; set; }

        protected TinSurfaceStatic() { SetDatabaseDefaults(); }

        /// <summary>Default display: boundary and contours, minor every 1 in colour 8, major every 5 in colour 1.</summary>
        public void SetDatabaseDefaults()
        {
            Style = TinSurfaceStyle.Boundary | TinSurfaceStyle.MajorContours | TinSurfaceStyle.MinorContours;
            MinorContoursInterval = 1; MinorContoursColor = 8; MajorContoursInterval = 5; MajorContoursColor = 1;
        }

        /// <summary>The surface model the answers come from.</summary>
        internal abstract Tin Model { get; }

        public double GetElevationAtPoint(Point3d point) =>
            Model.ElevationAt(point.X, point.Y) ?? throw new InvalidOperationException("ePointNotOnEntity: the point is outside the surface");

        public Point3dCollection[] Drape(Point3dCollection points) =>
            Model.Drape(points.Select(Xyz).ToList()).Select(Collection).ToArray();

        public Point3dCollection GetIntersectionsWithLine(Point3d start, Point3d end, TinSurfaceIntersectType type, bool extend) =>
            Collection(Model.IntersectionsWithLine(Xyz(start), Xyz(end), extend));

        internal static double[] Xyz(Point3d p) => new[] { p.X, p.Y, p.Z };
        internal static Point3dCollection Collection(IEnumerable<double[]> pts) =>
            new Point3dCollection(pts.Select(p => new Point3d(p[0], p[1], p[2])).ToArray());

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name");
            Description = f.Str("description");
            Style = (TinSurfaceStyle)f.Int("style", 28);
            MajorContoursInterval = f.Num("majorInterval", 5);
            MinorContoursInterval = f.Num("minorInterval", 1);
            MajorContoursColor = (ushort)f.Int("majorColor", 1);
            MinorContoursColor = (ushort)f.Int("minorColor", 8);
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name);
            f.Set("description", Description);
            f.Set("style", Style);
            f.Set("majorInterval", MajorContoursInterval);
            f.Set("minorInterval", MinorContoursInterval);
            f.Set("majorColor", (int)MajorContoursColor);
            f.Set("minorColor", (int)MinorContoursColor);
        }
    }

    /// <summary>A surface from points, breaklines (their vertices) and boundaries.</summary>
    public class TinSurface : TinSurfaceStatic
    {
        Tin tin = new Tin();
        internal override Tin Model => tin;
        internal override string DxfName => "BSYSCVDBTINSURFACE";

        public void AddPoint(Point3d point) => tin.AddPoint(point.X, point.Y, point.Z);

        public void AddConstraint(TinSurfaceConstraint constraint, bool addReactor) => AddConstraints(new[] { constraint }, addReactor);

        public void AddConstraints(IEnumerable<TinSurfaceConstraint> constraints, bool addReactor)
        {
            foreach (var c in constraints.ToList())
            {
                var vertices = c.Vertices().Select(Xyz).ToList();
                if (c is TinSurfaceBoundary b) tin.AddBoundary((TinBoundaryKind)b.Type, vertices);   // same order
                else tin.AddVertices(vertices);
            }
        }

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            tin = TinFiling.Load(f);
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            TinFiling.Save(f, tin);
        }
    }

    /// <summary>The comparison surface minus the base surface where both exist, inside a boundary (if any).</summary>
    public class TinVolumeSurface : TinSurfaceStatic
    {
        ObjectId baseId, compareId;
        Point3d[] boundary = new Point3d[0];
        internal override string DxfName => "BSYSCVDBTINVOLUMESURFACE";

        TinVolumeSurface() { }

        public TinVolumeSurface(TinSurface baseSurface, TinSurface compareSurface, ObjectId boundaryId, double midOrdinateDistance)
            : this(baseSurface, compareSurface, new Point3dCollection(TinSurfaceConstraint.CurveVertices(boundaryId))) { }

        public TinVolumeSurface(TinSurface baseSurface, TinSurface compareSurface, Point3dCollection boundary)
        {
            baseId = baseSurface.ObjectId;
            compareId = compareSurface.ObjectId;
            this.boundary = boundary.ToArray();
        }

        // Built on each use from the two surfaces as they stand now.
        internal override Tin Model => Tin.Volume(Surface(baseId), Surface(compareId), boundary.Select(Xyz));

        static Tin Surface(ObjectId id) =>
            (id.Target as TinSurface)?.Model ?? throw new InvalidOperationException("eInvalidInput: a volume surface needs two TIN surfaces");

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            baseId = f.Id("base");
            compareId = f.Id("comparison");
            boundary = f.Points("boundary");
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("base", baseId);
            f.Set("comparison", compareId);
            f.Set("boundary", boundary);
        }
    }

    /// <summary>A grading: its surface's points, style and contour settings.</summary>
    public class Grading : TinSurfaceStatic
    {
        Tin tin = new Tin();
        internal override Tin Model => tin;

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            tin = TinFiling.Load(f);
        }

        protected internal override void Save(DwgFiler f) { base.Save(f); TinFiling.Save(f, tin); }
    }
}
