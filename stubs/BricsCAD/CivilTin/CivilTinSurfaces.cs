// Stand-in of BricsCAD's Bricscad.CivilTin surfaces (CivilTinSurface, CivilTinVolumeSurface, CivilTinGrading),
// written from what the plug-ins call (004_Civil TinSurface), not from the maker's API. The surface is computed by the
// shared engine StandIn.Civil.Tin (stubs/Civil/Tin.cs); each kind persists itself in the stand-in drawing file.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using StandIn.Civil;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.CivilTin
{
    /// <summary>Display flags of a surface; 004 casts an int 0..31 to it.</summary>
    [Flags]
    public enum TinSurfaceStyle { None = 0, Points = 1, Triangles = 2, Boundary = 4, MajorContours = 8, MinorContours = 16 }

    /// <summary>How a boundary clips the surface. 004 passes 2 for the boundary it adds around a surface: Outer.</summary>
    public enum TinBoundaryType { Void = 0, Hide = 1, Outer = 2, DataClip = 3 }

    /// <summary>How IntersectionsWithLine reads its two points; 004 passes 1: the plan line through them.</summary>
    public enum TinSurfaceIntersectType { HorizontalLineThrough3dPt = 1 }

    /// <summary>A boundary taken from a polyline (its vertices in plan) when added to a surface.</summary>
    public class TINSurfaceBoundary
    {
        internal ObjectId Source;
        public TINSurfaceBoundary(TinBoundaryType type) { BoundaryType = type; }
        public TinBoundaryType BoundaryType { get; }
        public void SetData(ObjectId curveId, double midOrdinateDistance) { Source = curveId; }
    }

    /// <summary>What the three surface kinds share: name, description, display style, contour settings, and the
    /// computed surface (elevations, drape, line intersections).</summary>
    public abstract class CivilTinSurfaceBase : Entity
    {
        /// <summary>This surface's own points and boundaries (a volume surface has boundaries only).</summary>
        internal Tin Own = new Tin();
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public TinSurfaceStyle Style { get; set; }
        public double MinorContoursInterval { get; set; }
        public ushort MinorContoursColor { get; set; }
        public double MajorContoursInterval { get; set; }
        public ushort MajorContoursColor { get; set; }

        protected CivilTinSurfaceBase() { SetDatabaseDefaults(); }

        /// <summary>Default display: boundary and contours, minor every 1 in colour 8, major every 5 in colour 1.</summary>
        public void SetDatabaseDefaults()
        {
            Style = TinSurfaceStyle.Boundary | TinSurfaceStyle.MajorContours | TinSurfaceStyle.MinorContours;
            MinorContoursInterval = 1; MinorContoursColor = 8; MajorContoursInterval = 5; MajorContoursColor = 1;
        }

        /// <summary>The surface that the queries read.</summary>
        internal virtual Tin Model => Own;

        /// <summary>The elevation at the point in plan; throws when it is not on the surface.</summary>
        public double ElevationAtPoint(Point3d p) =>
            Model.ElevationAt(p.X, p.Y) ?? throw new InvalidOperationException("eInvalidInput: the point is not on the surface");

        public double MinElevation(bool visibleOnly) => Model.MinElevation ?? throw Empty();
        public double MaxElevation(bool visibleOnly) => Model.MaxElevation ?? throw Empty();
        static Exception Empty() => new InvalidOperationException("eNotApplicable: the surface has no triangles");

        /// <summary>For each segment of the points: its points on the surface where it crosses triangle edges.</summary>
        public List<Point3dCollection> Drape(Point3dCollection points) =>
            Model.Drape(points.Select(Xyz).ToList()).Select(Collection).ToList();

        public Point3dCollection IntersectionsWithLine(Point3d start, Point3d end, TinSurfaceIntersectType type, bool extend) =>
            Collection(Model.IntersectionsWithLine(Xyz(start), Xyz(end), extend));

        public void AddPoint(Point3d p) => Model.AddPoint(p.X, p.Y, p.Z);

        /// <summary>Adds the boundary's polyline; false when it has no polyline of 3 or more vertices.</summary>
        public bool AddConstraint(TINSurfaceBoundary boundary, bool addReactor)
        {
            Point3d[] ring = (boundary.Source.IsValid ? boundary.Source.Target as Curve : null)?.VertexPoints();
            if (ring == null || ring.Length < 3) return false;
            Own.AddBoundary(Kind(boundary.BoundaryType), ring.Select(Xyz));
            return true;
        }

        static TinBoundaryKind Kind(TinBoundaryType t) =>
            t == TinBoundaryType.Outer ? TinBoundaryKind.Outer : t == TinBoundaryType.DataClip ? TinBoundaryKind.DataClip
            : t == TinBoundaryType.Void ? TinBoundaryKind.Void : TinBoundaryKind.Hide;

        static double[] Xyz(Point3d p) => new[] { p.X, p.Y, p.Z };
        static Point3dCollection Collection(IEnumerable<double[]> pts) =>
            new Point3dCollection(pts.Select(p => new Point3d(p[0], p[1], p.Length > 2 ? p[2] : 0)).ToArray());

        /// <summary>Drawing file: name, description, style, minor/major interval and colour, points ((x y z) ...),
        /// boundaries (("Outer" (x y) ...) ...).</summary>
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name"); Description = f.Str("description");
            Style = (TinSurfaceStyle)f.Int("style", 28);
            MinorContoursInterval = f.Num("minorInterval", 1); MinorContoursColor = (ushort)f.Int("minorColor", 8);
            MajorContoursInterval = f.Num("majorInterval", 5); MajorContoursColor = (ushort)f.Int("majorColor", 1);
            Own = TinFiling.Load(f);
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name); f.Set("description", Description); f.Set("style", (int)Style);
            f.Set("minorInterval", MinorContoursInterval); f.Set("minorColor", (int)MinorContoursColor);
            f.Set("majorInterval", MajorContoursInterval); f.Set("majorColor", (int)MajorContoursColor);
            TinFiling.Save(f, Own);
        }
    }

    /// <summary>A TIN surface from points and boundaries.</summary>
    public class CivilTinSurface : CivilTinSurfaceBase
    {
        internal override string DxfName => "BSYSCVDBTINSURFACE";
    }

    /// <summary>A grading's surface: its points and boundaries.</summary>
    public class CivilTinGrading : CivilTinSurfaceBase { }

    /// <summary>The comparison surface minus the base surface where both exist, within its own boundaries.
    /// Drawing file: base=HANDLE comparison=HANDLE, plus the common keys (no points).</summary>
    public class CivilTinVolumeSurface : CivilTinSurfaceBase
    {
        internal ObjectId BaseId, ComparisonId;
        internal override string DxfName => "BSYSCVDBTINVOLUMESURFACE";

        internal override Tin Model
        {
            get
            {
                Tin v = Tin.Volume(Surface(BaseId), Surface(ComparisonId));
                foreach (var b in Own.Boundaries) v.AddBoundary(b.Kind, b.Ring);
                return v;
            }
        }

        static Tin Surface(ObjectId id) =>
            (id.IsValid ? id.Target as CivilTinSurfaceBase : null)?.Model
            ?? throw new InvalidOperationException("eInvalidInput: the volume surface lacks its surface " + id.Handle);

        protected internal override void Load(DwgFiler f) { base.Load(f); BaseId = f.Id("base"); ComparisonId = f.Id("comparison"); }
        protected internal override void Save(DwgFiler f) { base.Save(f); f.Set("base", BaseId); f.Set("comparison", ComparisonId); }
    }
}
