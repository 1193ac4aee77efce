// Stand-in of the BricsCAD geometry that 005's SMPoints, SMMath and SMAlignment call besides the shared core
// (Teigha.Geometry: Plane, Matrix3d, CoordinateSystem3d, Vector3d.AngleOnPlane; Teigha.DatabaseServices: Extents3d,
// Handle equality), written from those callers, never from the maker's API.
using System;
using Teigha.Geometry;

namespace Teigha.Geometry
{
    public partial struct Vector3d
    {
        internal double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        internal Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        internal Vector3d Unit() => Length == 0 ? this : this * (1 / Length);

        /// <summary>The angle of this vector projected on the plane, from the plane's X axis counter-clockwise about
        /// its normal, in [0, 2π).</summary>
        public double AngleOnPlane(Plane plane)
        {
            double a = Math.Atan2(DotProduct(plane.YAxis), DotProduct(plane.XAxis));
            return a < 0 ? a + 2 * Math.PI : a;
        }
    }

    /// <summary>A plane by a point and its normal (X axis by the arbitrary axis rule), or by a point and two axes.</summary>
    public sealed class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Normal = normal.Unit();
            var w = Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1);
            XAxis = w.CrossProduct(Normal).Unit();
            YAxis = Normal.CrossProduct(XAxis);
        }

        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            Origin = origin;
            Normal = uAxis.CrossProduct(vAxis).Unit();
            XAxis = uAxis.Unit();
            YAxis = Normal.CrossProduct(XAxis);
        }

        internal Point3d Origin { get; }
        internal Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
        internal Vector3d YAxis { get; }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis);
    }

    /// <summary>A coordinate system matrix: origin and axes (the identity when default).</summary>
    public struct Matrix3d
    {
        /// <summary>
        /// Unlike Teigha's Matrix3d, a full 4x4 transform, this keeps only an origin and axes.
        /// </summary>
        readonly bool set;
        readonly CoordinateSystem3d cs;
        internal Matrix3d(CoordinateSystem3d cs) { set = true; this.cs = cs; }
        public static Matrix3d Identity => new Matrix3d(new CoordinateSystem3d(Point3d.Origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0)));
        public CoordinateSystem3d CoordinateSystem3d => set ? cs : Identity.cs;
    }
}

namespace Teigha.DatabaseServices
{
    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }
}

namespace Teigha.DatabaseServices
{
    public partial struct Handle
    {
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public override bool Equals(object o) => o is Handle h && h.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }
}
