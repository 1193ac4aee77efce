/*
 * Resolves a surface style name to its object ID by scanning the active Civil document's surface
 * styles inside a transaction on the active drawing's database. The first exact, case-sensitive
 * match wins, and the transaction is committed on a match and aborted otherwise. ObjectId.Null
 * means no style has that name, and GetTinVolumeSurf treats that as an error.
 */
using ACAP =Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace LorreZo
{
    public class SurfaceStyleManager
    {
        // Method to return surface style id given name
        public static ObjectId GetStyleId (string styleName)
        {
            ACAP.Document doc = ACAP.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction Tx = db.TransactionManager.StartTransaction())
            {
                Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;
                SurfaceStyleCollection surfStyles = civilDoc.Styles.SurfaceStyles;

                foreach (ObjectId id in surfStyles)
                {
                    SurfaceStyle surfStyle = id.GetObject(OpenMode.ForRead) as SurfaceStyle;
                    if (styleName == surfStyle.Name)
                    {
                        Tx.Commit();
                        return id;
                    }
                }
                Tx.Abort();
            }
            return ObjectId.Null;
        }
    }
}
