// Stand-in of BricsCAD's Bricscad.Civil TIN surface constraints and enums, written from what the plug-ins call
// (005_SandBox SMTinSurface), not from the maker's API.
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    /// <summary>Display flags of a TIN surface; SMTinSurface casts an int 0..31 to it.</summary>
    [Flags]
    public enum TinSurfaceStyle { None = 0, Points = 1, Triangles = 2, Boundary = 4, MajorContours = 8, MinorContours = 16 }

    public enum TinBreaklineType { Standard = 0 }

    /// <summary>Same order as the engine's TinBoundaryKind: Outer and DataClip keep inside, Void and Hide cut out.</summary>
    public enum TinBoundaryType { Outer, DataClip, Void, Hide }

    public enum TinSurfaceIntersectType { HorizontalLineThrough3dPt = 1 }

    /// <summary>A breakline or boundary taken from a curve entity (its vertices, a Polyline's elevation as Z).</summary>
    public abstract class TinSurfaceConstraint
    {
        internal ObjectId SourceId;

        /// <summary>Takes the curve; the stand-in's polylines have straight segments only, so the mid-ordinate
        /// distance (for arcs) is not used.</summary>
        public void SetData(ObjectId id, double midOrdinateDistance) => SourceId = id;

        /// <summary>The source entity's vertices; throws when there is no data or it is no polyline.</summary>
        internal Point3d[] Vertices()
        {
            if (SourceId.IsNull) throw new InvalidOperationException("eInvalidInput: the constraint has no data");
            return CurveVertices(SourceId);
        }

        /// <summary>A polyline's vertices (a Polyline's elevation as Z); throws for anything else.</summary>
        internal static Point3d[] CurveVertices(ObjectId id) =>
            (id.Target as Curve)?.VertexPoints() ?? throw new InvalidOperationException("eInvalidInput: the entity is no polyline");
    }

    public class TinSurfaceBreakline : TinSurfaceConstraint
    {
        public TinSurfaceBreakline(TinBreaklineType type) { Type = type; }
        public TinBreaklineType Type { get; }
    }

    public class TinSurfaceBoundary : TinSurfaceConstraint
    {
        public TinSurfaceBoundary(TinBoundaryType type) { Type = type; }
        public TinBoundaryType Type { get; }
    }
}
