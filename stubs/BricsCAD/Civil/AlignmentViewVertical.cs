// Stand-in of BricsCAD's Bricscad.Civil vertical alignment view (profile view), written from what 005's
// SMVerticalAlignment calls (never from the maker's API). It spans its horizontal alignment's stations from its
// origin (lower left corner): Length stations wide at the horizontal scale, Height drawing units high; its bottom
// is at BaseElevation and its top at BaseElevation + Height / VerticalScale.
// Drawing file: AlignmentViewVertical HANDLE horizontal=HANDLE origin=(X Y) base=ELEV height=H vscale=V hscale=S
using System;
using StandIn;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    public class AlignmentViewVertical : Entity
    {
        public ObjectId BaseHorizontalAlignment { get; internal set; }
        public double BaseElevation { get; set; }
        public double Height { get; set; }
        public double VerticalScale { get; internal set; } = 1;
        public double HorizontalScale { get; internal set; } = 1;
        double x0, y0;

        /// <summary>The station length it shows: its horizontal alignment's.</summary>
        public double Length
        {
            get
            {
                var h = BaseHorizontalAlignment.Target as AlignmentHorizontal ?? throw new InvalidOperationException("no horizontal alignment");
                return h.Geometry.EndStation - h.Geometry.StartStation;
            }
        }

        public Extents3d? Bounds => new Extents3d(new Point3d(x0, y0, 0), new Point3d(x0 + Length * HorizontalScale, y0 + Height, 0));

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            BaseHorizontalAlignment = f.Id("horizontal");
            var o = f.List("origin");
            x0 = o != null && o.Count > 0 ? Convert.ToDouble(o[0]) : 0;
            y0 = o != null && o.Count > 1 ? Convert.ToDouble(o[1]) : 0;
            BaseElevation = f.Num("base", 0);
            Height = f.Num("height", 0);
            VerticalScale = f.Num("vscale", 1);
            HorizontalScale = f.Num("hscale", 1);
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("horizontal", BaseHorizontalAlignment);
            f.Set("origin", new object[] { x0, y0 });
            f.Set("base", BaseElevation);
            f.Set("height", Height);
            f.Set("vscale", VerticalScale);
            f.Set("hscale", HorizontalScale);
        }
    }
}
