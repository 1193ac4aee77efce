// Part of the BricsCAD stand-in, written for the TIN surfaces of both civil APIs (Bricscad.Civil and
// Bricscad.CivilTin): how a surface's points and boundaries stand in the stand-in drawing file.
// Both APIs' surface base classes (TinSurfaceStatic, CivilTinSurfaceBase) derive from TinSurfaceEntity here: the
// display members the plug-ins call, written from the callers, not from the maker's API.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn.Civil;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace StandIn
{
    /// <summary>Name, description, display style and contour settings of a TIN surface, and its own points and
    /// boundaries. TStyle is the API's TinSurfaceStyle flags (the same members in both APIs).</summary>
    public abstract class TinSurfaceEntity<TStyle> : Entity where TStyle : struct, Enum
    {
        static readonly TStyle DefaultStyle = (TStyle)Enum.Parse(typeof(TStyle), "Boundary, MajorContours, MinorContours");

        /// <summary>This surface's own points and boundaries (a volume surface's model comes from other surfaces).</summary>
        internal Tin Own = new Tin();
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public TStyle Style { get; set; }
        public double MinorContoursInterval { get; set; }
        public ushort MinorContoursColor { get; set; }
        public double MajorContoursInterval { get; set; }
        public ushort MajorContoursColor { get; set; }

        protected TinSurfaceEntity() { SetDatabaseDefaults(); }

        /// <summary>Default display: boundary and contours, minor every 1 in colour 8, major every 5 in colour 1.</summary>
        public void SetDatabaseDefaults()
        {
            Style = DefaultStyle;
            MinorContoursInterval = 1; MinorContoursColor = 8; MajorContoursInterval = 5; MajorContoursColor = 1;
        }

        /// <summary>The surface that the queries read.</summary>
        internal virtual Tin Model => Own;

        internal static double[] Xyz(Point3d p) => new[] { p.X, p.Y, p.Z };
        internal static Point3dCollection Collection(IEnumerable<double[]> pts) =>
            new Point3dCollection(pts.Select(p => new Point3d(p[0], p[1], p.Length > 2 ? p[2] : 0)).ToArray());

        /// <summary>Drawing file: name, description, style, minor/major interval and colour, points=((x y z) ...),
        /// boundaries=(("Void" (x y) ...) ...).</summary>
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name"); Description = f.Str("description");
            Style = (TStyle)Enum.ToObject(typeof(TStyle), f.Int("style", Convert.ToInt32(DefaultStyle)));
            MinorContoursInterval = f.Num("minorInterval", 1); MinorContoursColor = (ushort)f.Int("minorColor", 8);
            MajorContoursInterval = f.Num("majorInterval", 5); MajorContoursColor = (ushort)f.Int("majorColor", 1);
            Own = new Tin();
            foreach (Point3d p in f.Points("points")) Own.AddPoint(p.X, p.Y, p.Z);
            foreach (List<object> b in f.List("boundaries"))
                Own.AddBoundary((TinBoundaryKind)Enum.Parse(typeof(TinBoundaryKind), (string)b[0], true),
                    b.Skip(1).Cast<List<object>>().Select(v => v.Select(Convert.ToDouble).ToArray()));
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name); f.Set("description", Description); f.Set("style", Style);
            f.Set("minorInterval", MinorContoursInterval); f.Set("minorColor", (int)MinorContoursColor);
            f.Set("majorInterval", MajorContoursInterval); f.Set("majorColor", (int)MajorContoursColor);
            if (Own.Points.Count > 0) f.Set("points", Own.Points);
            if (Own.Boundaries.Count > 0) f.Set("boundaries", Own.Boundaries.Select(b => new object[] { b.Kind.ToString() }.Concat(b.Ring.Select(p => p.Take(2)))));
        }
    }
}
