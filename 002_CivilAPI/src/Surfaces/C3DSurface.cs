/*
 * Exposes AutoLISP functions that create a TIN volume surface from two surfaces, add a data-clip
 * boundary to a surface, and add contour polylines to a TIN surface, all in the active drawing.
 * Each function first checks the ResultBuffer's type codes against the RT constants, then converts
 * the string arguments by position. It resolves surfaces by name through Exist and GetSurfaceId,
 * and styles through ExistSty, GetSurfStyLst and SurfaceStyleManager.GetStyleId. The edits happen
 * inside a transaction that those helpers nest their own transactions in. Entities travel between
 * LISP and these functions as hexadecimal handle strings. Argument errors are printed on the
 * command line, and failures become nil or false results.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using ACDB = Autodesk.AutoCAD.DatabaseServices;
using ACRT = Autodesk.AutoCAD.Runtime;
using ACGM = Autodesk.AutoCAD.Geometry;
using ACED = Autodesk.AutoCAD.EditorInput ;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Civil.DatabaseServices.Styles;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace LorreZo
{
    public class C3DSurface
    {
        /// <summary>
        /// These codes are compared with TypedValue.TypeCode of the LISP arguments; the functions
        /// below read only RTSTR, RTLB and RTLE.
        /// </summary>
        private const int RTNONE = 5000;      /* Result code: no result        */
        private const int RTREAL = 5001;      /* Result code: real number      */
        private const int RTPOINT = 5002;     /* Result code: 2D point         */
        private const int RTSHORT = 5003;     /* Result code: integer          */
        private const int RTANG = 5004;       /* Result code: angle in radians */
        private const int RTSTR = 5005;       /* Result code: text string      */
        private const int RTENAME = 5006;     /* Result code: entity name      */
        private const int RTPICKS = 5007;     /* Result code: selection set    */
        private const int RTORINT = 5008;     /* Result code: osnap point      */
        private const int RT3DPOINT = 5009;   /* Result code: 3D point         */
        private const int RTLONG = 5010;      /* Result code: long int         */
        private const int RTVOID = 5014;      /* Result code: blank, null arg  */
        private const int RTLB = 5016;        /* Result code: list begin       */
        private const int RTLE = 5017;        /* Result code: list end         */
        private const int RTDOTE = 5018;      /* Result code: dotted pair end  */
        private const int RTNIL = 5019;       /* Result code: nil              */
        private const int RTDXF0 = 5020;      /* Result code: DXF group code 0 */
        private const int RTT = 5021;         /* Result code: T (true)         */
        private const int RTRESBUF = 5023;    /* Result code: resbuf follows   */
        private const int RTMODELESS = 5027;  /* Result code: modeless dialog  */

        //  Method to search for a surface in a drawing.
        //  Returns true if found, otherwise returns false.
        public static bool Exist (string surfName)
        {
            // Rebuilds the full sorted list of non-volume surface names on every call, so each
            // check opens every surface; the match is exact and case-sensitive, and a volume
            // surface name is never found here.
            List<string> surfLst = GetSurfaceLst();
            if (surfLst.Contains(surfName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Same as above except Volume Surfaces
        public bool ExistVol(string surfName)
        {
            // Same lookup restricted to volume surfaces; unlike Exist this is an instance member,
            // so it needs a C3DSurface object to call it.
            List<string> surfLst = GetSurfacaeLstVol();
            if (surfLst.Contains(surfName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        // returns boolean if surface style is found
        public static bool ExistSty(string surfStyName)
        {
            // Style names are compared exactly as stored, so a name differing only in letter case
            // counts as missing.
            List<string> surfStyLst = GetSurfStyLst();
            if (surfStyLst.Contains(surfStyName))
            {
                return true;
            }

            return false;
        }
        //  Method to get Surface ID
        public static ObjectId GetSurfaceId(string surfName)
        {
            CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;

            // ObjectId.GetObject opens objects through the top transaction, so this one must exist
            // before the loop; it is disposed without Commit, which aborts it, and nothing was
            // opened for write.
            using (Transaction Tx = AutoCADApplicationManager.StartTransaction())
            {
                foreach (ObjectId id in civilDoc.GetSurfaceIds())
                {
                    Surface surf = id.GetObject(OpenMode.ForRead) as Surface;

                    // Returns the first surface whose name matches exactly, volume surfaces
                    // included; when a caller already has a transaction open, this one is nested
                    // inside it.
                    if (surf.Name == surfName)
                    {
                        return id;
                    }
                }
            }
            // ObjectId.Null signals that no surface in the drawing has this name.
            return ObjectId.Null;
        }

        // Method to return surface names of drawing.
        // Does not include Volume surfaces, use GetSurfacaeLstVol.
        public static List<string> GetSurfaceLst ()
        {
            List<string> surfNameLst = new List<string>();

            CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;
            ObjectIdCollection idLst = civilDoc.GetSurfaceIds();
            // With no surfaces the transaction is skipped and an empty list is returned.
            if (idLst.Count > 0)
            {
                using (Transaction Tx = AutoCADApplicationManager.StartTransaction())
                {
                    foreach (ObjectId id in idLst)
                    {
                        // cast surface and get name
                        Surface surf = (Surface)Tx.GetObject(id, OpenMode.ForRead);
                        // Volume surfaces are left out here and collected only by
                        // GetSurfacaeLstVol, so the two lists split the drawing's surfaces without
                        // overlap.
                        bool isVolSurf = surf.IsVolumeSurface;
                        if (!isVolSurf)
                        {
                            surfNameLst.Add(surf.Name);
                        }
                    }
                    // Commit just ends the transaction; every object was opened for read only.
                    Tx.Commit();
                }
            }
            // Sort
            surfNameLst.Sort();
            // Sorted with the default culture-aware string comparison, e.g. Existing, Design, Base
            // come back as Base, Design, Existing.
            return surfNameLst;
        }

        // Method to get Volume Surface Names
        public static List<string> GetSurfacaeLstVol()
        {
            List<string> surfNameLst = new List<string>();

            CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;
            ObjectIdCollection idLst = civilDoc.GetSurfaceIds();
            if (idLst.Count > 0)
            {
                using (Transaction Tx = AutoCADApplicationManager.StartTransaction())
                {
                    foreach (ObjectId id in idLst)
                    {
                        // cast surface and get name
                        Surface surf = (Surface)Tx.GetObject(id, OpenMode.ForRead);
                        bool isVolSurf = surf.IsVolumeSurface;
                        // The inverse of the test in GetSurfaceLst: only surfaces flagged as
                        // volume surfaces, such as TIN volume surfaces made by SMGetSurfTinVolume,
                        // are collected.
                        if (isVolSurf)
                        {
                            surfNameLst.Add(surf.Name);
                        }
                    }
                    Tx.Commit();
                }
            }
            // Sort
            surfNameLst.Sort();
            return surfNameLst;
        }

        // Method to return a list of surface style names
        public static List<string> GetSurfStyLst()
        {
            List<string> result = new List<string>();

            // Uses the MDI active document's database for its transaction, while the surface
            // helpers start theirs on the host's working database.
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = document.Database;
            CivilDocument civildoc = CivilApplication.ActiveDocument;
            StylesRoot styleRoot = civildoc.Styles;
            SurfaceStyleCollection styleColl = styleRoot.SurfaceStyles;

            // An empty style collection returns an empty list without starting a transaction,
            // which leaves GetTinVolumeSurf with no fallback style.
            if (styleColl.Count > 0)
            {
                using (Transaction Tx = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in styleColl)
                    {
                        // A style that fails to open, or is not a SurfaceStyle so the as-cast
                        // gives null and reading Name throws, is skipped without ending the
                        // listing.
                        try
                        {
                            SurfaceStyle surfStyle = id.GetObject(OpenMode.ForRead) as SurfaceStyle;
                            result.Add(surfStyle.Name);
                        }
                        catch
                        { }
                    }
                    Tx.Commit();
                }
            }
            // Sort
            result.Sort();
            // Sorting makes GetTinVolumeSurf's fallback to the first entry pick the alphabetically
            // first style.
            return result;
        }

        // Method to create TIN volume surface from 2 existing surfaces
        [LispFunction("SMGetSurfTinVolume")]
        public static Object GetTinVolumeSurf (ResultBuffer resbuf)
        {
            // Called from AutoLISP as (SMGetSurfTinVolume base comparison baseLayer layer name
            // description style) with seven strings; returns the new surface's handle string on
            // success, and nil after printing a message on any failure.
            Editor ed=Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer resultBuf = new ResultBuffer();
            Object result = null;
            // get arguments
            if (resbuf == null)
            {
                ed.WriteMessage("\n; error too few arguments: baseSurfure, comparisonSurfure, baseLayer, layer, name, description, style ");
                return null;
            }
            
            Array resBufArray = resbuf.AsArray();
            // Any count other than seven is rejected here, too many as well as too few.
            if (resBufArray.Length != 7)
            {
                ed.WriteMessage("\n; error too few arguments: baseSurfure, comparisonSurfure, baseLayer, layer, name, description, style ");
                return result;
            }
            
            // check arguments valid
            TypedValue[] array = resbuf.AsArray();
            // Every argument must be a string; a number or list in any position stops the call
            // before any surface or style is looked up.
            for (int i = 0; i < 7; i++)
            {
                if (array[i].TypeCode != RTSTR)
                {
                    ed.WriteMessage ("\nInvalid argument. All arguments at strings. ");
                    return result;
                }
            }
            string baseSurfName;
            string compSurfName;
            string baseLayer;
            string layer;
            string name;
            string description;
            string style;
            try
            {
                // Arguments are taken purely by position, so their order in the LISP call fixes
                // their meaning.
                baseSurfName = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
                compSurfName = Convert.ToString(((TypedValue)resBufArray.GetValue(1)).Value);
                baseLayer = Convert.ToString(((TypedValue)resBufArray.GetValue(2)).Value);
                layer = Convert.ToString(((TypedValue)resBufArray.GetValue(3)).Value);
                name = Convert.ToString(((TypedValue)resBufArray.GetValue(4)).Value);
                description = Convert.ToString(((TypedValue)resBufArray.GetValue(5)).Value);
                style = Convert.ToString(((TypedValue)resBufArray.GetValue(6)).Value);

                // Check style exists
                string msg;
                List<string> existingStyles;
                // A missing style is replaced rather than rejected: Standard if present, otherwise
                // the alphabetically first style; e.g. asked for Contours 2m in a drawing with
                // styles Border and Standard, the surface gets Standard and a warning is printed.
                if (!ExistSty(style))
                {
                    msg = style;
                    existingStyles = GetSurfStyLst();
                    if (existingStyles.Contains("Standard"))
                    {
                        style = "Standard";
                    }
                    else
                    {
                        // With no surface styles at all, indexing the empty list throws
                        // ArgumentOutOfRangeException, which the outer catch turns into an error
                        // message and a nil result.
                        style = existingStyles[0];
                    }
                    ed.WriteMessage("\nWarning: Surface style " + msg + " not found. Setting style to " + style + ". ");
                }

                //get document 
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                CivilDocument civilDoc = CivilApplication.ActiveDocument;

                // Get Surface IDs
                ObjectId tinVolSurfid = ObjectId.Null;

                // This transaction wraps the creation; GetSurfaceId and
                // SurfaceStyleManager.GetStyleId start their own transactions nested inside it.
                using (Transaction Tx = db.TransactionManager.StartTransaction())
                {

                    try
                    {
                        // get surface ids
                        ObjectId bSurfID = GetSurfaceId(baseSurfName);
                        // A surface name that matches nothing yields ObjectId.Null, which is
                        // passed to TinVolumeSurface.Create as it is.
                        ObjectId cSurfID = GetSurfaceId(compSurfName);
                        ObjectId surfStyleID = SurfaceStyleManager.GetStyleId(style);
                        // GetStyleId returns ObjectId.Null when no style has this name; the
                        // exception raised here passes through the rethrow to the outer catch,
                        // which prints its message.
                        if (surfStyleID == ObjectId.Null)
                        {
                            throw new CreateSurfaceException("Unable to create Surface object.");
                        }

                        // create surface
                        tinVolSurfid = TinVolumeSurface.Create(name, bSurfID, cSurfID, surfStyleID);

                        // Modify TIN volume surface layer
                        TinVolumeSurface tinSurf = (TinVolumeSurface)Tx.GetObject(tinVolSurfid, OpenMode.ForWrite);
                        // The new surface is opened for write in this transaction so that its
                        // layer and description can be set before Commit.
                        tinSurf.Layer = layer;
                        tinSurf.Description = description;

                        // Handle.ToString gives the hexadecimal handle, the same form
                        // SMAddSurfBoundary and SMAddSurfContours parse back with base 16.
                        result = tinSurf.Handle.ToString();
                    }
                    catch
                    {
                        // Rethrowing skips Commit, so disposing the transaction aborts it and
                        // discards the changes made through it.
                        throw;
                    }
                    Tx.Commit(); 
                }
            }
            catch (System.Exception e)
            {
                // Every failure after the argument checks ends here: the exception message is
                // printed and nil is returned to LISP.
                ed.WriteMessage("\nError: " + e.Message + " ");
                result = null;
            }
            finally
            {}
            return result;
        }

        // Method to add surface boundary
        [LispFunction("SMAddSurfBoundary")]
        public static bool AddSurfBoundary (ResultBuffer resbuf)
        {
            // Called from AutoLISP with exactly two strings, the surface name and the boundary
            // entity's hex handle; returns T after adding the boundary and nil on any failure.
            Editor ed=Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer resultBuf = new ResultBuffer();
            bool result = false;
            // get arguments
            if (resbuf == null)
            {
                ed.WriteMessage("\n; error too few arguments: baseSurfure, surfaceName, boundary handle ");
                return false;
            }
            
            Array resBufArray = resbuf.AsArray();
            if (resBufArray.Length < 2)
            {
                ed.WriteMessage("\n; error too few arguments: baseSurfure, surfaceName, boundary handle ");
                return false;
            }
            if (resBufArray.Length > 2)
            {
                ed.WriteMessage("\n; error too many arguments: baseSurfure, surfaceName, boundary handle ");
                return false;
            }
            
            // check arguments valid
            TypedValue[] array = resbuf.AsArray();
            for (int i = 0; i < 2; i++)
            {
                if (array[i].TypeCode != RTSTR)
                {
                    ed.WriteMessage ("\nInvalid argument. All arguments at strings. ");
                    return false;
                }
            }
            string baseSurfName;
            string handle;

            try
            {
                baseSurfName = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
                handle = Convert.ToString(((TypedValue)resBufArray.GetValue(1)).Value);
                // check surface exists
                if (!Exist(baseSurfName))
                {
                    // Exist sees only non-volume surfaces, so a volume surface name is reported as
                    // not found; throwing sends control to the catch, which returns false.
                    ed.WriteMessage("\nError: Surface not found. ");
                    throw new InvalidOperationException();
                }
                //get document 
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;

                using (Transaction Tx = AutoCADApplicationManager.StartTransaction())
                {
                    // Convert handle to Objktid
                    long hval = Convert.ToInt64(handle, 16);
                    // The handle string is read as hexadecimal, e.g. "2A3" becomes 675; a string
                    // that is not valid hex throws FormatException and the call returns false.
                    Handle h = new Handle(hval);
                    // GetObjectId with createIfNotFound set to false maps the handle to an
                    // ObjectId in the active drawing's database.
                    ObjectId id = db.GetObjectId(false, h, 0);

                    // Get Surface readt to edit
                    foreach (ObjectId surfId in civilDoc.GetSurfaceIds())
                    {
                        Surface surf = surfId.GetObject(OpenMode.ForRead) as Surface;

                        // Every surface with a matching name gets the boundary, not only the first
                        // one found.
                        if (surf.Name == baseSurfName)
                        {
                            // Each surface is opened for read and upgraded to write only when its
                            // name matches, so the other surfaces are never opened for write.
                            surf.UpgradeOpen();
                            ObjectIdCollection objCol = new ObjectIdCollection();
                            objCol.Add(id);

                            SurfaceDefinitionBoundaries boundary = surf.BoundariesDefinition;
                            // Adds the entity as a data-clip boundary, with 1.0 as the
                            // mid-ordinate distance for approximating curves and true requesting a
                            // non-destructive breakline.
                            boundary.AddBoundaries (objCol, 1.0, SurfaceBoundaryType.DataClip, true);
                        }
                    }
                    // Commit keeps the boundary; an exception before this point skips it, and the
                    // disposed transaction is aborted.
                    Tx.Commit();
                }
                
                result = true;
            }
            catch (System.Exception e)
            {
                // The message is only stored in a local, so apart from the surface-not-found case,
                // failures after the argument checks return nil without any output.
                string message = e.Message;
                result = false;
            }
            finally
            {}
            return result;
        }

        [LispFunction("SMAddSurfContours")]
        public static bool AddSurfContours (ResultBuffer resbuf)
        {
            // Called from AutoLISP as (SMAddSurfContours name '("h1" "h2")); the quoted handle
            // list arrives as RTLB, one RTSTR per handle, then RTLE.
            Editor ed=Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            if (resbuf == null)
            {
                ed.WriteMessage("\n; error too few arguments: surfaceName, handle list (polylines) ");
                return false;
            }
            bool result = false;
            Array resBufArray = resbuf.AsArray();
            TypedValue[] array = resbuf.AsArray();
            // The smallest accepted buffer has four items: the name, list begin, one handle and
            // list end; with two handles the length is 5 and RTLE sits at index 4.
            int arrLength = resBufArray.Length;
            // finding where list ends
            int endLstIndex = 0;
            string surfaceName="";

            // check args
            if (resBufArray.Length < 4)
            {
                ed.WriteMessage("\n; error too few arguments: surfaceName, handle list (polylines) ");
                return false;
            }
            if (array[0].TypeCode != RTSTR)
            {
                ed.WriteMessage("\nInvalid argument. surfaceName not a string. ");
                return false;
            }
            if (array[1].TypeCode != RTLB)
            {
                ed.WriteMessage("\nInvalid 2nd argument. not a handle list. ");
                return false;
            }

            // Check if polyline are only strings or end of list
            for (int i = 2; i < arrLength; i++)
            {
                // The scan stops at the first RTLE; every item from index 2 up to it must be a
                // string, so a number or nested list among the handles is rejected.
                if (array[i].TypeCode == RTLE)
                {
                    // set arraylsit end index
                    endLstIndex = i;
                    break;
                }
                if (array[i].TypeCode != RTSTR)
                {
                    ed.WriteMessage ("\nInvalid handle. ");
                    return false;
                }
            }
            // RTLE must be the last item, so trailing arguments fail here, and so does a buffer
            // with no RTLE because endLstIndex stays 0; e.g. length 5 with RTLE at 4 passes since
            // 4 is not less than 4.
            if (endLstIndex < arrLength - 1)
            {
                ed.WriteMessage("\n; error too many arguments: surfaceName, contour handles list ");
                return false;
            } 

            try
            {
                //fill in DXF groupcode and value pairs.
                surfaceName = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
                // check surface exists
                if (!Exist(surfaceName))
                {
                    // The name must belong to a non-volume surface, because Exist consults
                    // GetSurfaceLst.
                    ed.WriteMessage("\nError: Surface not found. ");
                    throw new InvalidOperationException();
                }

                //get document 
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;

                using (Transaction Tx = AutoCADApplicationManager.StartTransaction())
                {
                    TypedValue tv = (TypedValue)resBufArray.GetValue(1);
                    ObjectIdCollection objColl = new ObjectIdCollection();
                    string h = "";

                    // Handles run from index 2 up to but not including the RTLE index, each parsed
                    // as hex into an ObjectId; one bad handle throws, Commit is skipped and no
                    // contours are added.
                    for (int i = 2; i < endLstIndex; i++)
                    {
                        // get handle string
                        h = Convert.ToString(((TypedValue)resBufArray.GetValue(i)).Value);
                        
                        long hval = Convert.ToInt64(h, 16);
                        Handle han = new Handle(hval);
                        ObjectId id = db.GetObjectId(false, han, 0);
                        objColl.Add(id);
                    }
                    // get surface edit mode
                    ObjectId surfId = GetSurfaceId(surfaceName);
                    // The cast requires a TIN surface; any other surface type throws
                    // InvalidCastException and the call returns false.
                    TinSurface surf = (TinSurface)surfId.GetObject(OpenMode.ForWrite);
                    // The description is overwritten with fixed text on every call that reaches
                    // this point, replacing what the surface had.
                    surf.Description = "Contours of HEC-RAS data by LorreZo for Ploodplain";

                    // Add contours to surface definition
                    SurfaceDefinitionContours surfCon = surf.ContoursDefinition;
                    // Passes a mid-ordinate distance of 1.0, a maximum distance of 100000, a
                    // weeding distance of 10 and a weeding angle of 4, applied to every polyline
                    // in the collection.
                    surfCon.AddContours(objColl, 1.0, 100000, 10d, 4);

                    Tx.Commit();
                }
                // Reached only after Commit, so true means the contours were added to the surface
                // definition.
                result = true;
            }
            catch (System.Exception e)
            {
                string message = e.Message;
                result = false;
            }
            finally
            {}
            return result;
        }
    }

    /// <summary>
    /// Thrown by GetTinVolumeSurf when the requested style cannot be resolved; its message reaches
    /// the command line through that function's general catch.
    /// </summary>
    public class CreateSurfaceException : ApplicationException
    {
        public CreateSurfaceException(string message):base(message)
        { 
        }
    }
}
