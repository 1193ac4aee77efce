/*
 * Gives static access to the host application's current working database, and starts transactions
 * on that database's transaction manager for callers to use and dispose.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace LorreZo
{
    public class AutoCADApplicationManager
    {
     
        public static Database WorkingDatabase
        {
            get { return HostApplicationServices.WorkingDatabase; }
        }

        public static Transaction StartTransaction()
        {
            return HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
        }
    
    }
}
