// Stand-in for Civil 3D's Autodesk.Civil.DatabaseServices.Styles, written from what the parts call
// (002_CivilAPI), not from the maker's API.
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using StandIn;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public sealed class StylesRoot
    {
        private readonly Database db;
        internal StylesRoot(Database db) { this.db = db; }
        public SurfaceStyleCollection SurfaceStyles { get { return new SurfaceStyleCollection(db); } }
    }

    /// <summary>The drawing's surface styles (every SurfaceStyle object), in handle order.</summary>
    public sealed class SurfaceStyleCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids = new List<ObjectId>();

        internal SurfaceStyleCollection(Database db)
        {
            foreach (DBObject o in CivilDb.Objects(db))
                if (o is SurfaceStyle) ids.Add(o.ObjectId);
        }

        public int Count { get { return ids.Count; } }
        public IEnumerator<ObjectId> GetEnumerator() { return ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Drawing file: <c>SurfaceStyle 2A name="Standard"</c>.</summary>
    public class SurfaceStyle : DBObject
    {
        public string Name { get; set; } = "";

        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Name = f.Str("name", "");
        }

        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("name", Name);
        }
    }
}
