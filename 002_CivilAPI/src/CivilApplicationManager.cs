/*
 * Static shortcuts to the active Civil document and the host's working database, plus the fixed
 * name of the siteless site; the surface code reads the Civil document through these.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace LorreZo
{
    public class CivilApplicationManager
    {
        // Name of Siteless site
        public const string m_sSitelessName = "*Siteless*";

        // Civil properties
        public static CivilDocument ActiveCivilDocument
        {
            get { return CivilApplication.ActiveDocument; }
        }

        public static Database WorkingDatabase
        {
            get { return HostApplicationServices.WorkingDatabase; }
        }
    }
}
