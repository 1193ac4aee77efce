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
    public abstract class TinSurfaceStatic : TinSurfaceEntity<TinSurfaceStyle>
    {
        public double GetElevationAtPoint(Point3d point) =>
            Model.ElevationAt(point.X, point.Y) ?? throw new InvalidOperationException("ePointNotOnEntity: the point is outside the surface");

        public Point3dCollection[] Drape(Point3dCollection points) =>
            Model.Drape(points.Select(Xyz).ToList()).Select(Collection).ToArray();

        public Point3dCollection GetIntersectionsWithLine(Point3d start, Point3d end, TinSurfaceIntersectType type, bool extend) =>
            Collection(Model.IntersectionsWithLine(Xyz(start), Xyz(end), extend));
    }

    /// <summary>A surface from points, breaklines (their vertices) and boundaries.</summary>
    public class TinSurface : TinSurfaceStatic
    {
        internal override string DxfName => "BSYSCVDBTINSURFACE";

        public void AddPoint(Point3d point) => Own.AddPoint(point.X, point.Y, point.Z);

        public void AddConstraint(TinSurfaceConstraint constraint, bool addReactor) => AddConstraints(new[] { constraint }, addReactor);

        public void AddConstraints(IEnumerable<TinSurfaceConstraint> constraints, bool addReactor)
        {
            AssertWriteEnabled();
            foreach (var c in constraints.ToList())
            {
                var vertices = c.Vertices().Select(Xyz).ToList();
                if (c is TinSurfaceBoundary b) Own.AddBoundary((TinBoundaryKind)b.Type, vertices);   // same order
                else Own.AddVertices(vertices);
            }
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
    public class Grading : TinSurfaceStatic { }
}
