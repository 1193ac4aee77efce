// Stand-in of Civil 3D, written from what the parts call (002_CivilAPI): how its objects sit in the stand-in
// drawing (stubs/Core): every surface and surface style is an object of the database; surfaces are in model space.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

[assembly: InternalsVisibleTo("AutoCAD.Tests")]

namespace Autodesk.Civil
{
    internal static class CivilDb
    {
        /// <summary>The database's objects in handle order.</summary>
        internal static List<DBObject> Objects(Database db) =>
            db.objects.Values.OrderBy(o => o.handle).ToList();

        /// <summary>Appends a new entity to model space; an open transaction's Abort drops it again.</summary>
        internal static ObjectId AddEntity(Database db, Entity entity) => db.ModelSpace.AppendEntity(entity);

        /// <summary>A curve's vertices (a polyline's elevation as Z).</summary>
        internal static Point3d[] Vertices(ObjectId id) =>
            (id.Target as Curve ?? throw new ArgumentException("eNotThatKindOfClass: not a curve")).VertexPoints();

        internal static double[] Xyz(Point3d p) => new[] { p.X, p.Y, p.Z };

        /// <summary>A list of points as the drawing file holds it: ((x y z) ...).</summary>
        internal static Point3d[] ToPoints(object list) =>
            ((IEnumerable)list ?? new object[0]).Cast<object>().Select(p =>
            {
                var c = ((IEnumerable)p).Cast<object>().Select(Convert.ToDouble).ToList();
                return new Point3d(c[0], c[1], c.Count > 2 ? c[2] : 0);
            }).ToArray();
    }
}
