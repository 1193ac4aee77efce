// Stand-in of BricsCAD's Bricscad.Civil vertical alignment, written from what 005's SMAlignment calls (never from
// the maker's API). The profile comes from StandIn.Civil.VProfile (stubs/Civil/Alignment.cs).
// Drawing file: AlignmentVertical HANDLE name="..." horizontal=HANDLE
//                 pvis=((STA ELEV) (STA ELEV "parabola" LENGTH) (STA ELEV "arc" LENGTH) ... (STA ELEV))
//               or, taken from a surface: AlignmentVertical HANDLE name="..." horizontal=HANDLE surface=HANDLE
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using StandIn.Civil;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    public enum VAElementType { Tangent, Parabola, Arc }

    public enum VAlignmentType { Layout, Surface }

    public class AlignmentVerticalPVI
    {
        internal AlignmentVerticalPVI(Pvi p) { Location = new Point2d(p.Station, p.Elevation); }
        /// <summary>Station (X) and elevation (Y).</summary>
        public Point2d Location { get; }
    }

    /// <summary>An element of a vertical alignment; ids run 1, 2, ... along it, the last one's next is 0.
    /// Points are (station, elevation); grades are rise over run.</summary>
    public abstract class AlignmentVerticalElement
    {
        internal AlignmentVerticalElement(VElement e, ulong next) { Element = e; NextElementId = next; }
        internal readonly VElement Element;
        public abstract VAElementType ElementType { get; }
        public ulong NextElementId { get; }
        public Point2d StartPoint => new Point2d(Element.StartStation, Element.StartElevation);
        public Point2d EndPoint => new Point2d(Element.EndStation, Element.EndElevation);
        /// <summary>Horizontal length.</summary>
        public double Length => Element.Length;
        public double GradeIn => Element.GradeIn;
        public double GradeOut => Element.GradeOut;
    }

    public class AlignmentVerticalTangent : AlignmentVerticalElement
    {
        internal AlignmentVerticalTangent(VElement e, ulong next) : base(e, next) { }
        public override VAElementType ElementType => VAElementType.Tangent;
    }

    public class AlignmentVerticalParabola : AlignmentVerticalElement
    {
        internal AlignmentVerticalParabola(VElement e, ulong next) : base(e, next) { }
        public override VAElementType ElementType => VAElementType.Parabola;
    }

    public class AlignmentVerticalArc : AlignmentVerticalElement
    {
        internal AlignmentVerticalArc(VElement e, ulong next) : base(e, next) { }
        public override VAElementType ElementType => VAElementType.Arc;
    }

    public class AlignmentVertical : Entity
    {
        public string Name { get; set; } = "";
        public ObjectId BaseHorizontalAlignment { get; internal set; }
        public ObjectId BaseSurface { get; internal set; }
        public VAlignmentType Type => BaseSurface.IsNull ? VAlignmentType.Layout : VAlignmentType.Surface;
        List<List<object>> pvis = new List<List<object>>(); // as in the drawing file
        VProfile profile;

        internal VProfile Profile
        {
            get
            {
                if (profile != null) return profile;
                var p = new VProfile();
                foreach (var v in pvis)
                {
                    string kind = v.Count > 2 ? Convert.ToString(v[2]).ToLowerInvariant() : "";
                    VKind k = kind == "parabola" ? VKind.Parabola : kind == "arc" ? VKind.Arc : VKind.Tangent;
                    if (kind != "" && k == VKind.Tangent) throw new InvalidOperationException("unknown vertical curve: " + kind);
                    p.AddPvi(Convert.ToDouble(v[0]), Convert.ToDouble(v[1]), k, v.Count > 3 ? Convert.ToDouble(v[3]) : 0);
                }
                if (p.Pvis.Count > 0) p.Build();
                return profile = p;
            }
        }

        public ulong FirstVAElementId => Profile.Elements.Count == 0 ? 0UL : 1UL;
        public ulong LastVAElementId => (ulong)Profile.Elements.Count;

        public AlignmentVerticalElement get_VAElement(ulong id)
        {
            var els = Profile.Elements;
            if (id < 1 || id > (ulong)els.Count) throw new ArgumentOutOfRangeException(nameof(id), "no vertical alignment element " + id);
            VElement e = els[(int)id - 1];
            ulong next = id == (ulong)els.Count ? 0 : id + 1;
            switch (e.Kind)
            {
                case VKind.Parabola: return new AlignmentVerticalParabola(e, next);
                case VKind.Arc: return new AlignmentVerticalArc(e, next);
                default: return new AlignmentVerticalTangent(e, next);
            }
        }

        public AlignmentVerticalPVI GetPVIAtCurve(AlignmentVerticalElement curve)
        {
            if (curve == null || curve.Element.PviIndex < 0) throw new ArgumentException("eInvalidInput: not a vertical curve");
            return new AlignmentVerticalPVI(Profile.Pvis[curve.Element.PviIndex]);
        }

        /// <summary>Elevation at a station: from the PVIs, or from the base surface along the horizontal alignment.</summary>
        public double GetElevationAt(double station)
        {
            if (Type == VAlignmentType.Layout) return Profile.ElevationAt(station);
            var h = BaseHorizontalAlignment.Target as AlignmentHorizontal ?? throw new InvalidOperationException("no horizontal alignment");
            Point2d pt = h.GetPointAtStation(station);
            return SurfaceElevation(BaseSurface.Target, pt.X, pt.Y);
        }

        // The elevation of the base surface at a point (throws where the surface has none).
        static double SurfaceElevation(DBObject surface, double x, double y) =>
            (surface as TinSurfaceStatic ?? throw new InvalidOperationException("the base surface is no TIN surface"))
                .GetElevationAtPoint(new Point3d(x, y, 0));

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name", "");
            BaseHorizontalAlignment = f.Id("horizontal");
            BaseSurface = f.Id("surface");
            pvis = (f.List("pvis") ?? new List<object>()).Select(e => ((IEnumerable<object>)e).Select(v => v is LispSymbol s ? s.Name : v).ToList()).ToList();
            profile = null;
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name);
            f.Set("horizontal", BaseHorizontalAlignment);
            if (!BaseSurface.IsNull) f.Set("surface", BaseSurface);
            if (pvis.Count > 0) f.Set("pvis", pvis);
        }
    }
}
