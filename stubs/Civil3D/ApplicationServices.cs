// Stand-in for Civil 3D's Autodesk.Civil.ApplicationServices, written from what the parts call
// (002_CivilAPI), not from the maker's API.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        /// <summary>The Civil document of the working database.</summary>
        public static CivilDocument ActiveDocument
        {
            get { return new CivilDocument(HostApplicationServices.WorkingDatabase); }
        }
    }

    public sealed class CivilDocument
    {
        private readonly Database db;

        internal CivilDocument(Database db) { this.db = db; }

        public StylesRoot Styles { get { return new StylesRoot(db); } }

        /// <summary>Ids of the drawing's surfaces, TIN and volume, in handle order.</summary>
        public ObjectIdCollection GetSurfaceIds()
        {
            var ids = new ObjectIdCollection();
            foreach (DBObject o in CivilDb.Objects(db))
                if (o is Surface) ids.Add(o.ObjectId);
            return ids;
        }
    }
}
