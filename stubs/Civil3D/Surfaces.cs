// Stand-in for Civil 3D's surfaces (Autodesk.Civil.DatabaseServices), written from what the parts call
// (002_CivilAPI), not from the maker's API. Elevations come from the shared TIN engine (stubs/Civil/Tin.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;
using StandIn;

namespace Autodesk.Civil
{
    public enum SurfaceBoundaryType
    {
        /// <summary>
        /// Only DataClip is defined in this stub. Civil 3D's SurfaceBoundaryType also has Outer,
        /// Hide and Show.
        /// </summary>
        DataClip,
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A Civil 3D surface. Drawing file keys: name, description, style (a SurfaceStyle handle).</summary>
    public abstract class Surface : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        internal ObjectId StyleId { get; set; }

        public abstract bool IsVolumeSurface { get; }

        public SurfaceDefinitionBoundaries BoundariesDefinition { get { return new SurfaceDefinitionBoundaries(this); } }

        /// <summary>The surface's TIN model (stubs/Civil/Tin.cs).</summary>
        internal abstract StandIn.Civil.Tin Tin { get; }

        /// <summary>Elevation at (x, y), or null where the surface has none.</summary>
        internal double? ElevationAt(double x, double y) { return Tin.ElevationAt(x, y); }

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name", "");
            Description = f.Str("description", "");
            StyleId = f.Id("style");
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name);
            f.Set("description", Description);
            f.Set("style", StyleId);
        }
    }

    /// <summary>A TIN surface: its points, the contours added to it (their vertices become points) and its
    /// boundaries. Drawing file keys: points=((x y z) ...), contours=(((x y z) ...) ...),
    /// boundaries=(("DataClip" (x y) ...) ...).</summary>
    public class TinSurface : Surface
    {
        internal readonly List<Point3d> Points = new List<Point3d>();
        internal readonly List<Point3d[]> Contours = new List<Point3d[]>();
        internal readonly List<KeyValuePair<SurfaceBoundaryType, Point3d[]>> Boundaries =
            new List<KeyValuePair<SurfaceBoundaryType, Point3d[]>>();
        private StandIn.Civil.Tin tin;

        public override bool IsVolumeSurface { get { return false; } }

        public SurfaceDefinitionContours ContoursDefinition { get { return new SurfaceDefinitionContours(this); } }

        internal void Changed() { tin = null; }

        internal override StandIn.Civil.Tin Tin
        {
            get
            {
                if (tin != null) return tin;
                var t = new StandIn.Civil.Tin();
                foreach (Point3d p in Points) t.AddPoint(p.X, p.Y, p.Z);
                foreach (Point3d[] c in Contours) t.AddVertices(c.Select(CivilDb.Xyz));
                foreach (var b in Boundaries)
                    t.AddBoundary((StandIn.Civil.TinBoundaryKind)Enum.Parse(typeof(StandIn.Civil.TinBoundaryKind), b.Key.ToString()), b.Value.Select(CivilDb.Xyz));
                return tin = t;
            }
        }

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Points.Clear(); Contours.Clear(); Boundaries.Clear(); Changed();
            Points.AddRange(f.Points("points"));
            foreach (object c in f.List("contours"))
                Contours.Add(CivilDb.ToPoints(c));
            foreach (object b in f.List("boundaries"))
            {
                var l = (List<object>)b;
                var type = (SurfaceBoundaryType)Enum.Parse(typeof(SurfaceBoundaryType), (string)l[0], true);
                Boundaries.Add(new KeyValuePair<SurfaceBoundaryType, Point3d[]>(type, CivilDb.ToPoints(l.Skip(1).ToList())));
            }
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("points", Points.ToList());
            f.Set("contours", Contours.Select(c => c.ToList()).ToList());
            f.Set("boundaries", Boundaries.Select(b =>
                new List<object> { b.Key.ToString() }.Concat(b.Value.Cast<object>()).ToList()).ToList());
        }
    }

    /// <summary>A TIN volume surface: the comparison surface's elevation minus the base surface's, where both
    /// have one. Drawing file keys: base, comparison (surface handles).</summary>
    public class TinVolumeSurface : Surface
    {
        internal ObjectId BaseId { get; set; }
        internal ObjectId ComparisonId { get; set; }

        public override bool IsVolumeSurface { get { return true; } }

        /// <summary>Creates the volume surface in the working database and returns its id.</summary>
        public static ObjectId Create(string surfaceName, ObjectId baseSurfaceId, ObjectId comparisonSurfaceId, ObjectId styleId)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            if (!(baseSurfaceId.Target is Surface) || !(comparisonSurfaceId.Target is Surface))
                throw new ArgumentException("base and comparison must be surfaces");
            if (!(styleId.Target is SurfaceStyle))
                throw new ArgumentException("not a surface style");
            var s = new TinVolumeSurface { Name = surfaceName, BaseId = baseSurfaceId, ComparisonId = comparisonSurfaceId, StyleId = styleId };
            return CivilDb.AddEntity(db, s);
        }

        /// <summary>Built from the two surfaces as they are now (no cache).</summary>
        internal override StandIn.Civil.Tin Tin
        {
            get
            {
                var b = BaseId.Target as Surface;
                var c = ComparisonId.Target as Surface;
                return StandIn.Civil.Tin.Volume(b?.Tin ?? new StandIn.Civil.Tin(), c?.Tin ?? new StandIn.Civil.Tin());
            }
        }

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            BaseId = f.Id("base");
            ComparisonId = f.Id("comparison");
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("base", BaseId);
            f.Set("comparison", ComparisonId);
        }
    }

    public sealed class SurfaceDefinitionBoundaries
    {
        private readonly Surface surface;
        internal SurfaceDefinitionBoundaries(Surface surface) { this.surface = surface; }

        /// <summary>Adds each curve's vertices as a boundary of that type.</summary>
        public void AddBoundaries(ObjectIdCollection boundaryEntities, double midOrdinateDistance,
            SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline)
        {
            // This stub ignores midOrdinateDistance and useNonDestructiveBreakline, so a boundary
            // is only the curve's vertices. Civil 3D uses them to tessellate arcs and to choose
            // how triangles are cut at the boundary.
            var tin = surface as TinSurface;
            if (tin == null) throw new InvalidOperationException("boundaries apply to TIN surfaces");
            tin.AssertWriteEnabled();
            foreach (ObjectId id in boundaryEntities)
                tin.Boundaries.Add(new KeyValuePair<SurfaceBoundaryType, Point3d[]>(boundaryType, CivilDb.Vertices(id)));
            tin.Changed();
        }
    }

    public sealed class SurfaceDefinitionContours
    {
        private readonly TinSurface surface;
        internal SurfaceDefinitionContours(TinSurface surface) { this.surface = surface; }

        /// <summary>Adds each polyline's vertices, at its elevation, to the surface.</summary>
        public void AddContours(ObjectIdCollection contourEntities, double midOrdinateDistance, double maximumDistance,
            double weedingDistance, double weedingAngle)
        {
            // This stub ignores the distance and angle arguments and does not check that the
            // surface is open for write. Civil 3D uses those arguments to add and weed contour
            // vertices, and it needs the surface open for write.
            foreach (ObjectId id in contourEntities)
                surface.Contours.Add(CivilDb.Vertices(id));
            surface.Changed();
        }
    }
}
