/*
 * Exposes TIN surface operations to AutoLISP. Each registered function checks its ResultBuffer for
 * argument count and each argument's LISP type code; on a mismatch it prints an AutoLISP-style
 * error and returns null or false. A surface is named by its handle, passed as hexadecimal text,
 * which is turned into an ObjectId in the active document's database and opened inside a
 * transaction. The opened object is tested against three kinds (tin surface, volume surface and
 * grading), and the same member is used on whichever one matches. smAddSurface returns a handle
 * string in the form the other functions take, and smTINSurfaceExist gets its name list from
 * GetSurfaceLst.
 */
using System;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

using Teigha;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Colors;
using TD = Teigha.DatabaseServices;
using SIO = System.IO;
using SCG = System.Collections.Generic;
using CDB = Bricscad.CivilTin;
using Teigha.Runtime ;
using System.Collections.Generic ;


namespace VellaVo.BCTools
{
    /// <summary>
    /// Declares no fields. Each method works only from its own arguments and the active document,
    /// so calls share no state and need no order beyond having a surface handle before reading or
    /// editing a surface.
    /// </summary>
    class TinSurface
    {

        //+++++++++++[Civil Surface Objects]

        [LispFunction ("smGetTINSurfaceElev")]
        public double?   smGetTINSurfaceElev(ResultBuffer resBuf)
        {
            // Expects exactly two arguments, a handle string and a point, and returns the surface
            // elevation at that point or null. The editor is fetched first because every error
            // path, including the exception handler, reports through it.
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            // Read once as a plain Array so values can be taken by index. The typed copy below is
            // used for the TypeCode tests. Both come from the same buffer, so index 0 is the
            // handle and index 1 the point.
            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 2 args

            if (arr.Length < 2) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            //// if argument is null then maximum 2 args

            if (2 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return null ;
            }


            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text ) {
                    // The value is converted to text only so the message can show the offending
                    // argument; passing 5 where "2A" is expected prints "bad argument type:
                    // stringp 5".
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null ;
                }

            //// TypeCode  Point3d :5009

                if (aTVal[1].TypeCode != (short)LispDataType.Point3d ) {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: Point3d " + arg + " ") ;
                    return null ;
                }

            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            // The handle text is read outside the try, but it is parsed inside it, so a bad string
            // is reported as a message rather than thrown back to LISP.
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Point3d pt = (Point3d)( ((TypedValue)(arr.GetValue(1))).Value) ;

                    // Parses the handle as base 16, so "2A" becomes 42. Text that is not
                    // hexadecimal throws a FormatException, which the catch below turns into a
                    // message and a null result.
                    long iH = Convert.ToInt64(Sh, 16) ;
                    Handle h = new Handle(iH) ;
                    // The first argument, false, is createIfNotFound, so an unknown handle is not
                    // given a new id here.
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    // Opened as a plain DBObject only to test its runtime type. Each branch below
                    // opens the same id again as the matching class.
                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;

                    // This starting value remains when the object is none of the three surface
                    // kinds. The test after Commit then turns it into a null result.
                    double res = -9.9999999999999E+13 ;
                    double mx = 0 ;
                    double mn = 0 ;
                    if (srf is CDB.CivilTinSurface)
                    {
                        // Reopening the id in the same transaction gives the typed surface.
                        // Elevation and the overall max and min are read together so the result
                        // can be range checked afterwards.
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        res = tSurf.ElevationAtPoint(pt) ;
                        mx = tSurf.MaxElevation (false) ;
                        mn = tSurf.MinElevation (false) ;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        res = svSurf.ElevationAtPoint(pt) ;
                        mx = svSurf.MaxElevation (false) ;
                        mn = svSurf.MinElevation (false) ;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForRead) ;
                        res = gSurf.ElevationAtPoint(pt) ;
                        mx = gSurf.MaxElevation (false) ;
                        mn = gSurf.MinElevation (false) ;
                    }

                    // Nothing was modified, so Commit only ends the read transaction before the
                    // result is chosen.
                    tr.Commit() ;
                    // The elevation is kept only inside the inclusive range [mn, mx]. With mn 10
                    // and mx 50, an elevation of 60 returns null, while 30 or exactly 50 is
                    // returned as is.
                    if ( res == -9.9999999999999E+13)
                    { return null;}
                    else { if (mn <= res && res <= mx ) { return res;} else { return null;}}       
                }
            }
            catch (System.Exception ex) 
            {
                // Any failure inside the try ends here, such as non-hex text or a failed open.
                // Disposing the uncommitted transaction abandons it, and null is returned.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return null ;
            }

        }        


        /// <summary>
        /// Takes a handle string followed by a LISP list of points. It returns the surface drape
        /// along that path as one flat list of 3D points, or null when the drape is empty or the
        /// input is bad. Unlike the other functions here it is static.
        /// </summary>
        [LispFunction ("smGetSurfaceXS")]
        public static ResultBuffer smGetSurfaceXS(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)  {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            Array arr  = resBuf.AsArray();

            // m is the index of the first point; the points run from m up to n-1. For ("2A" (p1 p2
            // p3)) the buffer holds Text, ListBegin, p1, p2, p3, ListEnd, so n is 5 and the points
            // sit at 2, 3 and 4.
            int m = 2;
            // n is the index of the closing ListEnd marker. The count check below needs at least
            // five entries: handle, ListBegin, two points and ListEnd. So a list with a single
            // point is rejected as too few arguments.
            int n = arr.Length - 1;
            
            //// if argument is null then minimum 5 args

            if (arr.Length < 5) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null;
                }

            //// TypeCode  ListBegin :5016
            
                if (aTVal[1].TypeCode != (short)LispDataType.ListBegin )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: listp " + arg + " ") ;
                    return null ;
                }

            //// TypeCode  ListEnd :5017

                if (aTVal[n].TypeCode != (short)LispDataType.ListEnd )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(n))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: listp " + arg + " ") ;
                    return null ;
                }
            
            // Every entry between the list markers must be a point. A nested list or a number
            // stops the call, and the offending value is shown.
            for (int i = m; i < n; i++)
            {
                //// TypeCode  DXFCode.DXF10  Point3d :5009

                    if (aTVal[i].TypeCode != (short)LispDataType.Point3d )
                    {
                        string arg = Convert.ToString( ((TypedValue)(arr.GetValue(i))).Value) ;
                        ed.WriteMessage("\n; error: bad argument type: Point3d " + arg + " ") ;
                        return null ;
                    }
            }

            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;

            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {

                    // Captures the Points 
                    Point3dCollection Pts = new Point3dCollection();
                    // Points are copied in the order given, so the path passed to Drape keeps the
                    // caller's sequence.
                    for (int i = m; i < n; i++)
                    {
                        Point3d pt = (Point3d)( ((TypedValue)(arr.GetValue(i))).Value) ;
                        Pts.Add(pt) ;

                    }

                    // Parsed inside the try like the handle in the other functions, so non-hex
                    // text gives a message and null rather than an exception.
                    long iH = Convert.ToInt64(Sh, 16) ;
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;

                    // Starts empty, so an object of none of the three kinds reaches the Count test
                    // below with zero items and returns null.
                    SCG.List<Point3dCollection> res = new SCG.List<Point3dCollection>();  

                    if (srf is CDB.CivilTinSurface)
                    {
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        // Drape returns a list of point collections for the path; they are
                        // flattened into one LISP list below.
                        res = tSurf.Drape(Pts) ;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        res = svSurf.Drape(Pts) ;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForRead) ;
                        res = gSurf.Drape(Pts) ;
                    }

                    // Commit only closes the read transaction; the draped points are already held
                    // in res.
                    tr.Commit() ;
                    //// Creates result buffer
                    if (0 < res.Count)
                    {
                        ResultBuffer retval = new ResultBuffer();
                        // ListBegin and ListEnd wrap the points so LISP receives one list rather
                        // than separate values.
                        retval.Add(new TypedValue((int)LispDataType.ListBegin)) ;
                        int i = 1;
                        // The first collection is copied whole. From every later collection the
                        // first point is skipped; that is the i == 1 || j != 1 test. For
                        // collections of 3 and 4 points the output holds 3 + 3 = 6 points.
                        foreach (Point3dCollection p3dc in res)
                        {
                            int j = 1;
                            foreach (Point3d p in p3dc)
                            {
                                if (i==1 || j!=1)
                                {retval.Add(new TypedValue((int)LispDataType.Point3d, p));}
                                j++ ;
                            }
                            i++ ;
                        }
                        retval.Add(new TypedValue((int)LispDataType.ListEnd)) ;
                        return retval;

                    } else {return null;}
                }
            }
            catch (System.Exception ex) 
            {
                // A failed parse, open or Drape call ends here with a message and a null result
                // instead of a partial list.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return null ;
            }

        }


        /// <summary>
        /// Takes a handle string and a short integer, casts the integer to TinSurfaceStyle and
        /// writes it to the surface's Style. It returns true once the transaction commits,
        /// including when the object matched none of the three kinds.
        /// </summary>
        [LispFunction ("smSetTINSurfaceVisibility")]
        public bool smSetTINSurfaceVisibility(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false;
            }

            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 2 args

            if (arr.Length < 2) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }

            //// if argument is null then maximum 2 args

            if (2 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return false ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false;
                }

            //// TypeCode  int :5003
            
                if (aTVal[1].TypeCode != (short)LispDataType.Int16 )
                {
                    // Only a LISP integer with the Int16 code passes here, so a real such as 3.0
                    // is rejected with the value shown.
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: int " + arg + " ") ;
                    return false ;
                }

            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
            // The value is read before the range test, so no transaction is started for a value
            // that is out of range.
            int nVal = Convert.ToInt16( ((TypedValue)(arr.GetValue(1))).Value) ;


            // Accepts 0 to 31 inclusive. For example, 32 or -1 prints the message and returns
            // false before any database work.
            if (nVal < 0 || 31 < nVal)

            {
                ed.WriteMessage("\n; error: requests an int between 0 and 31 ") ;
                return false ;
            }

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {

                    long iH = Convert.ToInt64(Sh, 16) ;
                    Handle h = new Handle(iH) ;
                    // The cast itself does no checking. The bound above is what limits which
                    // integers can reach Style.
                    Bricscad.CivilTin.TinSurfaceStyle ts = (Bricscad.CivilTin.TinSurfaceStyle)nVal ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;


                    if (srf is CDB.CivilTinSurface)
                    {
                        // Opened ForWrite in the same transaction so the Style assignment is
                        // permitted. The ForRead open above served only to find the type.
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForWrite) ;
                        tSurf.Style = ts;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForWrite) ;
                        svSurf.Style = ts;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForWrite) ;
                        gSurf.Style = ts;
                    }

                    // Commit keeps the new Style. true follows whether or not one of the three
                    // branches ran.
                    tr.Commit() ;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // An exception before Commit leaves the transaction uncommitted, so its disposal
                // drops any change and false is returned.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return false ;
            }

        }

        /// <summary>
        /// Takes one handle string and returns a four-item list: minor contour interval, minor
        /// contour color, major contour interval and major contour color. It returns null on bad
        /// input or failure.
        /// </summary>
        [LispFunction ("smGetTINSurfaceContourProperties")]
        public ResultBuffer   smGetTINSurfaceContourProperties(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 1 args

            if (arr.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            //// if argument is null then 1 args

            if ( 1 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return null ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null;
                }


            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            // Only the handle is read outside the try; it is parsed inside the try so a bad string
            // is caught.
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {

                    long iH = Convert.ToInt64(Sh, 16) ;

                    // These values of 1 are what the caller receives when the handle names an
                    // object of none of the three kinds. The f suffix makes a float literal that
                    // widens to double.
                    double mnrInt  = 1f ;
                    ushort mnrColor  = 1 ;    
                    double mjrInt  = 1f ;
                    ushort mjrColor  = 1 ;               
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;

                    if (srf is CDB.CivilTinSurface)
                    {
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        mnrInt  = tSurf.MinorContoursInterval  ;
                        // Colors are read as ushort and are sent back to LISP under the Int16 type
                        // code below.
                        mnrColor  = tSurf.MinorContoursColor  ;    
                        mjrInt  = tSurf.MajorContoursInterval  ;
                        mjrColor  = tSurf.MajorContoursColor  ;      
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        mnrInt  = svSurf.MinorContoursInterval  ;
                        mnrColor  = svSurf.MinorContoursColor  ;    
                        mjrInt  = svSurf.MajorContoursInterval  ;
                        mjrColor  = svSurf.MajorContoursColor  ;  
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForRead) ;
                        mnrInt  = gSurf.MinorContoursInterval  ;
                        mnrColor  = gSurf.MinorContoursColor  ;    
                        mjrInt  = gSurf.MajorContoursInterval  ;
                        mjrColor  = gSurf.MajorContoursColor  ;  
                    }

                    tr.Commit() ;
                    //// Creates result buffer
                        ResultBuffer retval = new ResultBuffer();
                        retval.Add(new TypedValue((int)LispDataType.ListBegin)) ;
                        // The list order is fixed as (minorInterval minorColor majorInterval
                        // majorColor), for example (1.0 8 5.0 1). Callers pick items by position.
                        retval.Add(new TypedValue((int)LispDataType.Double, mnrInt)) ;
                        retval.Add(new TypedValue((int)LispDataType.Int16, mnrColor)) ;
                        retval.Add(new TypedValue((int)LispDataType.Double, mjrInt)) ;
                        retval.Add(new TypedValue((int)LispDataType.Int16, mjrColor)) ;
                        retval.Add(new TypedValue((int)LispDataType.ListEnd)) ;
                        return retval;
                }

            }
            catch (System.Exception ex) 
            {
                // Any failure returns null, so a caller cannot tell a missing surface from bad hex
                // text except through the printed message.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return null ;
            }
        } 

        /// <summary>
        /// Takes one handle string and returns the list (name description) for that surface, or
        /// null on bad input or failure.
        /// </summary>
        [LispFunction ("smGetSurfaceName")]
        public ResultBuffer   smGetSurfaceName(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;

            }
            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 1 args

            if (arr.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            ////  if argument is null then  1 args

            if (1 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return null ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null;
                }

            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    long iH = Convert.ToInt64(Sh, 16) ;
                    // Both strings keep these initial values when the object is none of the three
                    // kinds, and the list is still returned.
                    string nm = "" ;
                    string ds = "" ;
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;

                    if (srf is CDB.CivilTinSurface)
                    {
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        nm = tSurf.Name ;
                        ds = tSurf.Description ;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForRead) ;
                        nm = svSurf.Name ;
                        ds = svSurf.Description ;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForRead) ;
                        nm = gSurf.Name ;
                        ds = gSurf.Description ;
                    }

                    tr.Commit() ;

                    //// Creates result buffer

                        ResultBuffer retval = new ResultBuffer();
                        retval.Add(new TypedValue((int)LispDataType.ListBegin)) ;
                        // The name comes first and the description second, for example ("Ground"
                        // "Existing grade"). This is the same pair smSetSurfaceName takes after
                        // the handle.
                        retval.Add(new TypedValue((int)LispDataType.Text, nm)) ;
                        retval.Add(new TypedValue((int)LispDataType.Text, ds)) ;
                        retval.Add(new TypedValue((int)LispDataType.ListEnd)) ;
                        return retval;
                }
            }
            catch (System.Exception ex) 
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return null ;
            }
        }        

        /// <summary>
        /// Takes a handle string, a new name and a new description, writes both to the surface and
        /// returns true after commit. Both are written together, so changing only the name means
        /// passing the current description, which smGetSurfaceName returns.
        /// </summary>
        [LispFunction ("smSetSurfaceName")]
        public bool smSetSurfaceName(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false;
            }

            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 3 args

            if (arr.Length < 3) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }

            ////  if argument is null then  3 args

            if ( 3 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return false ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false;
                }

            //// TypeCode  rstring :5005

                if (aTVal[1].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false ;
                }

            //// TypeCode  rstring :5005

                if (aTVal[2].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(2))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false ;
                }
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;


            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    // Parsed inside the try, so non-hex text prints the exception message and
                    // returns false without touching any object.
                    long iH = Convert.ToInt64(Sh, 16) ;
                    string nm = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    string ds = Convert.ToString( ((TypedValue)(arr.GetValue(2))).Value) ;
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;


                    if (srf is CDB.CivilTinSurface)
                    {
                        // Reopened ForWrite so the name and description can be assigned. The
                        // earlier ForRead open only decided which branch runs.
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForWrite) ;
                        tSurf.Name = nm;
                        tSurf.Description = ds;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForWrite) ;
                        svSurf.Name = nm;
                        svSurf.Description = ds;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForWrite) ;
                        gSurf.Name = nm;
                        gSurf.Description = ds;
                    }

                    // Commit keeps both new values. true is returned even when no branch matched
                    // and nothing was written.
                    tr.Commit() ;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return false ;
            }

        }

        /// <summary>
        /// Takes a handle string and two points. It returns the points where the line given by
        /// those points meets the surface, as a LISP list, or null when there are none or the input
        /// is bad.
        /// </summary>
        [LispFunction ("smGetSurfacePts")]
        public ResultBuffer     smGetSurfacePts(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null;
            }

            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 3 args

            if (arr.Length < 3) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            //// if argument is null then maximum 3 args

            if (3 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return null ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCode  kstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null;
                }

            //// TypeCode  Point3d :5009
            
                if (aTVal[1].TypeCode != (short)LispDataType.Point3d )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: Point3d " + arg + " ") ;
                    return null ;
                }

            //// TypeCode  Point3d :5009

                if (aTVal[2].TypeCode != (short)LispDataType.Point3d )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(2))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: Point3d " + arg + " ") ;
                    return null ;
                }


            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    // Both points are read inside the try, after the type checks above have
                    // confirmed they are Point3d values, so the casts match.
                    Point3d pt1 = (Point3d)( ((TypedValue)(arr.GetValue(1))).Value) ;
                    Point3d pt2 = (Point3d)( ((TypedValue)(arr.GetValue(2))).Value) ;

                    long iH = Convert.ToInt64(Sh, 16) ;
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;

                    Point3dCollection res = new Point3dCollection();

                    if (srf is CDB.CivilTinSurface)
                    {
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForRead) ;

                        // All three branches pass the same intersect type, enum value 1, and the
                        // same final flag, false.
                        res = tSurf.IntersectionsWithLine( pt1,  pt2,  (CDB.TinSurfaceIntersectType)1, false) ;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForRead) ;

                        res = svSurf.IntersectionsWithLine( pt1,  pt2,  (CDB.TinSurfaceIntersectType)1, false) ;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForRead) ;

                        res = gSurf.IntersectionsWithLine( pt1,  pt2,  (CDB.TinSurfaceIntersectType)1, false) ;
                     }

                    tr.Commit() ;

                    // An empty result returns null instead of an empty list. This includes an
                    // object of none of the three kinds, where res stays the new empty collection.
                    if (res.Count == 0)
                    {
                        return null ;
                    }

                    //// Creates result buffer
                        ResultBuffer retval = new ResultBuffer();
                        // After the early return above, Count is at least 1 here, so the list
                        // markers are written around every non-empty result.
                        if (0 < res.Count)
                        {
                            retval.Add(new TypedValue((int)LispDataType.ListBegin)) ;
                            foreach (Point3d p3 in res)
                            {
                                retval.Add(new TypedValue((int)LispDataType.Point3d, p3)) ;
                            }
                            retval.Add(new TypedValue((int)LispDataType.ListEnd)) ;
                        }
                        return retval;
                }
                
            }
            catch (System.Exception ex) 
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return null ;
            }

        }        

        /// <summary>
        /// Takes one string and returns true when it equals one of the names gathered by
        /// GetSurfaceLst. The string is read into Sh as the handle arguments are elsewhere, but it
        /// is compared with names and is not parsed as hex.
        /// </summary>
        [LispFunction ("smTINSurfaceExist")]
        public bool smTINSurfaceExist(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false;
            }

            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 1 args

            if (arr.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }

            //// if argument is null then maximum 1 args

            if (1 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return false ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCodekstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false ;
                }


            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            // Each call rebuilds the whole list by selecting every matching surface in the
            // drawing, so the cost grows with the number of surfaces.
            SCG.List<string> surfsLst =GetSurfaceLst() ;
            // Contains uses case-sensitive string equality, so "ground" does not match a surface
            // named "Ground".
            if ( surfsLst.Contains(Sh) ) 
            {return true;}
            else
            {return false;}

        }

        /// <summary>
        /// Collects the names of every tin surface and every volume surface found by two SelectAll
        /// queries, sorts them and returns them. Grading objects are not selected. On an exception,
        /// the names gathered so far are still sorted and returned after the message, so the result
        /// is never null.
        /// </summary>
        public static SCG.List<string> GetSurfaceLst()
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            SCG.List<string> surfsLst = new SCG.List<string>();
            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {

                    // DxfCode.Start is group 0, the entity type name. Only objects whose type name
                    // is exactly this text are selected.
                    TypedValue[] tinFilterList = new TypedValue[1]
                    {
                        new TypedValue((int)DxfCode.Start, "BSYSCVDBTINSURFACE")
                    };
                    SelectionFilter selectionFilter =   new SelectionFilter(tinFilterList);

                    PromptSelectionResult all = ed.SelectAll(selectionFilter) ;

                    // Any status other than OK skips this kind without a message, and the list may
                    // stay empty.
                    if (all.Status == PromptStatus.OK)
                    {
                        SelectionSet values = all.Value ;
                        ObjectId[] idSet = values.GetObjectIds() ;

                        foreach (ObjectId id1 in idSet)
                        {
                            // The direct cast depends on the filter having selected only tin
                            // surfaces. A failed cast would throw into the catch below.
                            CDB.CivilTinSurface tinBase = (CDB.CivilTinSurface)tr.GetObject(id1, OpenMode.ForRead) ;
                            surfsLst.Add(tinBase.Name);
                        }
                    }


                    TypedValue[] volumeFilterList = new TypedValue[1]
                    {
                        new TypedValue((int)DxfCode.Start, "BSYSCVDBTINVOLUMESURFACE")
                    };
                    // The filter and result variables are reused for the second query, so the
                    // first selection is no longer held.
                    selectionFilter =   new SelectionFilter(volumeFilterList);

                    all = ed.SelectAll(selectionFilter) ;

                    if (all.Status == PromptStatus.OK)
                    {
                        SelectionSet values = all.Value ;
                        ObjectId[] idSet = values.GetObjectIds() ;

                        foreach (ObjectId id1 in idSet)
                        {
                            CDB.CivilTinVolumeSurface tinBase = (CDB.CivilTinVolumeSurface)tr.GetObject(id1, OpenMode.ForRead) ;
                            // Volume surface names are appended after the tin surface names.
                            // Duplicate names across or within kinds are kept, because a List
                            // allows repeats.
                            surfsLst.Add(tinBase.Name);
                        }
                    }

                    tr.Commit() ;
                }
            }
            catch (System.Exception ex) 
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
            }

            // List.Sort on strings uses the current culture's comparison, so "apple" sorts before
            // "Banana", whereas an ordinal sort would put "Banana" first.
            surfsLst.Sort() ;
            return surfsLst ;

        }        

        /// <summary>
        /// Takes name, description and layer strings and creates an empty tin surface with them in
        /// model space. It returns the new surface's handle as text, which is the form every other
        /// function here takes as its first argument. It returns null on bad input or failure.
        /// </summary>
        [LispFunction ("smAddSurface")]
        public string    smAddSurface(ResultBuffer resBuf)

        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 3 args

            if (arr.Length < 3) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return null ;
            }

            //// if argument is null then 3 args

            if ( 3 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return null ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCodekstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null;
                }

            //// TypeCode  rstring :5005
            
                if (aTVal[1].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null ;
                }

            //// TypeCode  rstring :5005

                if (aTVal[2].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(2))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return null ;
                }

            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string nm = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
            string ds = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
            string ly = Convert.ToString( ((TypedValue)(arr.GetValue(2))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    CDB.CivilTinSurface tSurf = new CDB.CivilTinSurface();

                    // Defaults are applied first, so the explicit name, description and layer set
                    // next are the values that remain.
                    tSurf.SetDatabaseDefaults();

                    tSurf.Name  = nm ;
                    tSurf.Description  = ds ;
                    tSurf.Layer  = ly ;

                    // The surface goes to Utils.AddToModelSpace first and is then registered with
                    // tr through AddNewlyCreatedDBObject. The handle is read only after both
                    // steps.
                    Utils.AddToModelSpace(new Entity[1]{tSurf});

                    tr.AddNewlyCreatedDBObject(tSurf, true) ;

                    // Handle.ToString gives hexadecimal text, so handle 42 becomes "2A".
                    // Convert.ToInt64 with base 16 in the other functions turns it back into the
                    // same handle.
                    string id = tSurf.Handle.ToString() ;

                    tr.Commit() ;
                    return id;
                }
            }
            catch (System.Exception ex)
            {
                // A failure anywhere in creation returns null, so a caller can test the result
                // before using it as a handle.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return null ;
            }
        }
        

        /// <summary>
        /// Takes a handle string and a point and adds that point to the surface. It returns true
        /// only when the object was one of the three kinds and AddPoint finished without an
        /// exception.
        /// </summary>
        [LispFunction ("smAddSurfacePt")]
        public bool   smAddSurfacePt(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            // Stays false when the object matches none of the three kinds, and that false is
            // returned after the commit.
            bool res = false ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }
            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 2 args

            if (arr.Length < 2) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }

            //// if argument is null then 2 args

            if (2 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return false ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCodekstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false;
                }

            //// TypeCode  3Dpoint :5009
            
                if (aTVal[1].TypeCode != (short)LispDataType.Point3d )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: Point3d " + arg + " ") ;
                    return false ;
                }
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Point3d pt = (Point3d)( ((TypedValue)(arr.GetValue(1))).Value) ;

                    long iH = Convert.ToInt64(Sh, 16) ;
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;

                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;
                    Point3dCollection ptc = new Point3dCollection();

                    if (srf is CDB.CivilTinSurface)
                    {
                        // Reopened ForWrite so AddPoint may change the surface. Any exception from
                        // AddPoint skips Commit and returns false.
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForWrite) ;
                        tSurf.AddPoint( pt) ;
                        res = true ;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForWrite) ;
                        svSurf.AddPoint( pt) ;
                        res = true ;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForWrite) ;
                        gSurf.AddPoint( pt) ;
                        res = true ;
                    }

                    // Commit runs in every branch, including when no kind matched, and res reports
                    // which case happened.
                    tr.Commit() ;
                    return res;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return false ;
            }
        }

        /// <summary>
        /// Takes a surface handle string and a polyline handle string, builds a boundary constraint
        /// from the polyline and adds it to the surface. It returns the result of AddConstraint, or
        /// false on bad input, an unmatched surface or an exception.
        /// </summary>
        [LispFunction ("smAddSurfaceBndy")]
        public bool    smAddSurfaceBndy(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor ;
            bool res = false ;
            // resC holds what AddConstraint reports, and res becomes true only from it. Both stay
            // false when the surface is none of the three kinds.
            bool resC = false ;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }
            Array arr  = resBuf.AsArray();

            //// if argument is null then minimum 2 args

            if (arr.Length < 2) {
                ed.WriteMessage("\n; error: too few arguments ") ;
                return false ;
            }

            //// if argument is null then 2 args

            if (2 < arr.Length) {
                ed.WriteMessage("\n; error: too many arguments ") ;
                return false ;
            }

            TypedValue[] aTVal = resBuf.AsArray() ;

            //// TypeCodekstring :5005

                if (aTVal[0].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false;
                }

            //// TypeCode  kstring :5005
            
                if (aTVal[1].TypeCode != (short)LispDataType.Text )
                {
                    string arg = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg + " ") ;
                    return false ;
                }

            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            TD.Database db = doc.Database;
            string Sh = Convert.ToString( ((TypedValue)(arr.GetValue(0))).Value) ;
            string ShPl = Convert.ToString( ((TypedValue)(arr.GetValue(1))).Value) ;

            try 
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {

                    long iH = Convert.ToInt64(Sh, 16) ;
                    Handle h = new Handle(iH) ;
                    ObjectId id = db.GetObjectId(false, h, 0) ;


                    // iH is reused for the second handle. Both handles are parsed before any
                    // object is opened, so bad hex text in either argument fails before the
                    // surface is touched.
                    iH = Convert.ToInt64(ShPl, 16) ;
                    Handle hh = new Handle(iH) ;
                    ObjectId idPl = db.GetObjectId(false, hh, 0) ;

                    // The boundary kind is passed as enum value 2, the same for every call.
                    CDB.TINSurfaceBoundary constraint = new CDB.TINSurfaceBoundary( (CDB.TinBoundaryType)2 ) ;
                    DBObject plBase = tr.GetObject(idPl, OpenMode.ForRead) ;
                    // Lightweight, 2D and 3D polylines all get the same SetData call with the
                    // polyline's id and 0.1. Any other object type leaves the constraint without
                    // that data.
                    if (plBase is Polyline)
                    {
                        constraint.SetData(idPl, 0.1);
                    }
                    else if (plBase is Polyline2d)
                    {
                        constraint.SetData(idPl, 0.1);
                    }
                    else if (plBase is Polyline3d)
                    {
                        constraint.SetData(idPl, 0.1);
                    }

                    // The surface is opened only after the constraint is prepared, so a failure on
                    // the polyline side ends the call before the surface is opened for write.
                    DBObject srf = tr.GetObject(id, OpenMode.ForRead) ;

                    if (srf is CDB.CivilTinSurface)
                    {
                        CDB.CivilTinSurface tSurf = (CDB.CivilTinSurface)tr.GetObject(id, OpenMode.ForWrite) ;

                        // The constraint is passed with true, and the boolean that comes back is
                        // what LISP finally receives.
                        resC = tSurf.AddConstraint( constraint,  true) ;
                    }
                    else if (srf is CDB.CivilTinVolumeSurface)
                    {
                        CDB.CivilTinVolumeSurface svSurf = (CDB.CivilTinVolumeSurface)tr.GetObject(id, OpenMode.ForWrite) ;

                        resC = svSurf.AddConstraint( constraint,  true) ;
                    }
                    else if (srf is CDB.CivilTinGrading)
                    {
                        CDB.CivilTinGrading gSurf = (CDB.CivilTinGrading)tr.GetObject(id, OpenMode.ForWrite) ;

                        resC = gSurf.AddConstraint( constraint,  true) ;
                    }

                    if(resC){res = true;}
                    // Commit runs whatever resC is, so the return value, not the commit, tells the
                    // caller whether the boundary was accepted.
                    tr.Commit() ;
                    return res;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString()) ;
                return false ;
            }
        }

    }
}
