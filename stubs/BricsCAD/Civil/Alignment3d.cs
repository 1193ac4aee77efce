// Stand-in of BricsCAD's Bricscad.Civil 3D alignment, written from what 005's SMAlignment calls (never from the
// maker's API): a vertical alignment over its horizontal one.
// Drawing file: Alignment3d HANDLE vertical=HANDLE   (its horizontal alignment is the vertical one's)
using System;
using StandIn;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    public class Alignment3d : Curve
    {
        public ObjectId VerticalAlignment { get; internal set; }
        public ObjectId BaseHorizontalAlignment => (VerticalAlignment.Target as AlignmentVertical)?.BaseHorizontalAlignment ?? ObjectId.Null;

        /// <summary>The nearest point of the horizontal alignment, with the vertical alignment's elevation there as Z.</summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            var v = VerticalAlignment.Target as AlignmentVertical ?? throw new InvalidOperationException("no vertical alignment");
            var h = v.BaseHorizontalAlignment.Target as AlignmentHorizontal ?? throw new InvalidOperationException("no horizontal alignment");
            h.Geometry.StationOffset(givenPoint.X, givenPoint.Y, out double station, out _);
            h.Geometry.PointAt(station, 0, out double x, out double y, out _);
            return new Point3d(x, y, v.GetElevationAt(station));
        }

        protected internal override void Load(DwgFiler f) { base.Load(f); VerticalAlignment = f.Id("vertical"); }
        protected internal override void Save(DwgFiler f) { base.Save(f); f.Set("vertical", VerticalAlignment); }
    }
}
