/*
 * Makes BricsCAD civil TIN surfaces scriptable from AutoLISP through functions registered with
 * LispFunction. Each function unpacks its ResultBuffer and checks the argument count and type
 * codes. On a mismatch it prints an AutoLISP-style error and returns false or null, which LISP
 * sees as nil. Past the checks, most functions parse a hexadecimal entity handle, resolve and open
 * the object inside one transaction, and test its civil type before reading or changing it.
 * Handles travel as hex strings both ways: the creating functions return Handle.ToString() values
 * that the others parse back with base 16.
 */
using Bricscad.ApplicationServices;
using Bricscad.Civil;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace VellaVo.BCTools
{
    /// <summary>
    /// Has no fields, so nothing is carried between calls: each LISP function opens, uses and
    /// disposes its own transaction, and the only shared code path is GetSurfaceLst, called by
    /// smTINSurfaceExist.
    /// </summary>
    class SMTinSurface
    {
        #region TIN surface Check
        /// <summary>
        /// To check whether the handle refers to a TIN surface
        /// </summary>
        /// <param name="resBuf">Handle value as string</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smIsSurface")]
        public bool smIsSurface(ResultBuffer resBuf)
        {
            // The active document's editor is taken first because the argument checks below
            // already report through it, before any database work starts.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // A LISP call with no arguments reaches the function as a null buffer, so this branch
            // is the zero-argument case; the false result arrives in LISP as nil.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly one argument, the handle string, is accepted; a call passing a handle and a
            // point stops at the too-many branch below without touching the drawing.
            if (args.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            // argValues holds the same entries as args, taken from the buffer a second time; the
            // type tests index argValues while the messages read from args.
            TypedValue[] argValues = resBuf.AsArray();
            // Only a LISP string passes; an integer such as 42 arrives with the Int16 code
            // instead, and Convert.ToString turns it into the message text "bad argument type:
            // stringp 42".
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            try
            {
                // The using block disposes the transaction on every exit, including the early
                // returns inside it and any exception that escapes to the catch below.
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The string is read as hexadecimal, so "1F3" becomes 499 and "2A" becomes 42;
                    // characters outside 0-9 and A-F make Convert throw, and the catch turns that
                    // into nil.
                    long n = Convert.ToInt64(elementHandle, 16);
                    bool flag = false;


                    var elementIdHandle = new Handle(n);
                    // The lookup passes false so no entry is created for an unknown handle; if
                    // resolving or opening a handle that names nothing throws, the catch below
                    // answers nil without a message.
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    // The is test accepts TinSurfaceStatic and every type derived from it, so any
                    // object the runtime types that way answers T, while polylines, lines and
                    // other entities answer nil.
                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        flag = true;
                    }

                    // Commit is reached for both answers; the object was opened only for read, so
                    // committing changes nothing in the drawing.
                    Tx.Commit();
                    return flag;
                }
            }
            catch
            {
                // Unlike the other functions, this catch prints nothing, so a LISP caller can
                // probe any string with this predicate and get a quiet nil for malformed or
                // unknown handles.
                return false;
            }

        }
        #endregion TIN Surface Check
        #region TIN Surface Elevation
        /// <summary>
        /// smGetTINSurfaceElev
        /// </summary>
        /// <param name="resBuf">Handle value as string, point</param>
        /// <returns></returns>
        [LispFunction("smGetTINSurfaceElev")]
        public double? smGetTINSurfaceElev(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            // Two arguments in a fixed order: the handle string first, then the point at which the
            // surface is sampled.
            if (args.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (args.Length > 2)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            // The point is checked only by its type code; the cast further down depends on this
            // check, since a value with another code could not be unboxed as Point3d.
            if (argValues[1].TypeCode != (int)LispDataType.Point3d)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: Point3d {argType} ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The point is unboxed inside the try, so any failure while reading it still
                    // ends in the catch and a nil answer.
                    var pt = (Point3d)((TypedValue)args.GetValue(1)).Value;

                    long n = Convert.ToInt64(elementHandle, 16);

                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);
                    // This value marks that no elevation was computed: it survives only when the
                    // object is not a static TIN surface, and the test after the commit turns it
                    // into null.
                    double result = -99999999999999;

                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        // The object is fetched again with the same id and mode to obtain a typed
                        // reference for the elevation query.
                        var tin = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        // Any exception from the elevation query leaves the transaction without a
                        // commit and is printed by the catch below, so the caller receives nil.
                        result = tin.GetElevationAtPoint(pt);

                    }

                    Tx.Commit();

                    // Only the exact marker value becomes nil; a computed elevation such as 12.5
                    // is returned through the nullable double as a LISP real.
                    if (result == -99999999999999)
                        return null;
                    else
                        return result;
                }
            }
            catch(System.Exception e)
            {
                // Exceptions, such as a non-hex handle, print their message on the command line
                // and the function answers nil, the same value returned for a non-surface object.
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }
        #endregion TIN Surface Elevation
        #region TIN Surface Cross-Section
        /// <summary>
        /// smGetSurfaceXS
        /// </summary>
        /// <param name="resBuf">Handle value as string, list of points</param>
        /// <returns></returns>
        [LispFunction("smGetSurfaceXS")]
        public static ResultBuffer smGetSurfaceXS(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            // Arguments arrive flattened. Index 0 is the handle and index 1 is the ListBegin
            // marker of the point list. The points follow, and the last index holds the ListEnd
            // marker, so the points start at index 2.
            int intStartIndex = 2;
            // intEndIndex addresses the closing ListEnd, and the loops stop before it: a handle
            // plus three points gives a length of 6, an end index of 5 and points at indices 2, 3
            // and 4.
            int intEndIndex = (args.Length - 1);
            // Five entries are the fewest that can hold a handle, both list markers and two
            // points, so a list with fewer than two points is refused here.
            if (args.Length < 5)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }


            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            // The second argument must open a list; passing a single point instead of a list of
            // points fails here with listp.
            if (argValues[1].TypeCode != (int)LispDataType.ListBegin)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: listp {argType} ");
                return null;
            }
            // The last entry must close the list; an extra argument after the point list sits
            // where ListEnd is expected and fails this test.
            if (argValues[intEndIndex].TypeCode != (int)LispDataType.ListEnd)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(intEndIndex)).Value);
                ed.WriteMessage($"\n; error: bad argument type: listp {argType} ");
                return null;
            }

            // Every entry between the markers must be a 3D point; the first one of another kind,
            // such as a number or a nested list marker, ends the call and is echoed in the
            // message.
            for (int i = intStartIndex; i < intEndIndex; i = i + 1)
            {
                if (argValues[i].TypeCode != (int)LispDataType.Point3d)
                {
                    string argType = Convert.ToString(((TypedValue)args.GetValue(i)).Value);
                    ed.WriteMessage($"\n; error: bad argument type: Point3d {argType} ");
                    return null;
                }
            }



            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The points are copied in the order the caller listed them, and this
                    // collection is what is handed to Drape.
                    var wireAlignPts = new Point3dCollection();
                    for (int i = intStartIndex; i < intEndIndex; i = i + 1)
                    {
                        Point3d ptWireAlign = (Point3d)((TypedValue)args.GetValue(i)).Value;
                        wireAlignPts.Add(ptWireAlign);
                    }
                    

                    long n = Convert.ToInt64(elementHandle, 16);

                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);

                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    // getList stays null when the handle does not name a static TIN surface, and
                    // that null is what makes the function answer nil after the commit.
                    IEnumerable<Point3dCollection> getList = null;

                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        var tin = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        // Drape yields a sequence of point collections, consumed below as
                        // consecutive segments of the draped path.
                        getList = tin.Drape(wireAlignPts);

                    }

                    Tx.Commit();
                    if (getList != null)
                    {
                        // The result is one flat LISP list of reals, x y z for each point in turn,
                        // not a list of points; callers regroup it in threes.
                        ResultBuffer resBuffer = new ResultBuffer();
                        resBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Counting starts at 1, so the first segment is told apart by segmentNo ==
                        // 1.
                        int segmentNo = 1;

                        foreach (var itemList in getList)
                        {
                            int pointNo = 1;
                            foreach (Point3d item in itemList)
                            {
                                // Every point of the first segment is written, but each later
                                // segment drops its first point. A point where one segment meets
                                // the next is listed once. Two segments of three points give 3 + 2
                                // = 5 points, that is 15 reals.
                                if (segmentNo == 1 || pointNo != 1)
                                {
                                    resBuffer.Add(new TypedValue((int)LispDataType.Double, item.X));
                                    resBuffer.Add(new TypedValue((int)LispDataType.Double, item.Y));
                                    resBuffer.Add(new TypedValue((int)LispDataType.Double, item.Z));
                                }
                                pointNo++;
                            }
                            segmentNo++;

                        }
                        // An empty getList still yields just the two markers, an empty list, which
                        // LISP reads as nil.
                        resBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                        return resBuffer;
                    }
                    else
                        return null;
                }
            }
            catch(System.Exception e)
            {
                // A malformed handle or a failure inside Drape prints the exception text and
                // answers nil.
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }
        #endregion TIN Surface Cross-Section
        #region TIN Surface Hnds
        /// <summary>
        /// smTINSurfaceHnds
        /// </summary>
        /// <param name="resBuf">Surface name, surface description, list of polyline handles as strings</param>
        /// <returns></returns>
        [LispFunction("smTINSurfaceHnds")]
        public static string smTINSurfaceHnds(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();


            // Layout is 0 name, 1 description, 2 ListBegin, handles from 3, ListEnd last; name,
            // description and one handle give the minimum length of 5 checked below.
            int intStartIndex = 3;
            int intEndIndex = (args.Length - 1);
            // strHnds stays null unless the surface is built and its handle is read, which is the
            // only path to a non-nil answer.
            string strHnds = null;

            if (args.Length < 5)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }


            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            // The third argument must open a list of handles; a single handle string outside a
            // list fails here.
            if (argValues[2].TypeCode != (int)LispDataType.ListBegin)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                ed.WriteMessage($"\n; error: bad argument type: listp {argType} ");
                return null;
            }
            if (argValues[intEndIndex].TypeCode != (int)LispDataType.ListEnd)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(intEndIndex)).Value);
                ed.WriteMessage($"\n; error: bad argument type: listp {argType} ");
                return null;
            }

            // Every entry inside the list must be a string; a LISP entity name or number fails
            // with stringp and nothing is created.
            for (int i = intStartIndex; i < intEndIndex; i = i + 1)
            {
                if (argValues[i].TypeCode != (int)LispDataType.Text)
                {
                    string argType = Convert.ToString(((TypedValue)args.GetValue(i)).Value);
                    ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                    return null;
                }
            }

            string strSurfaceName = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            string strSurfaceDesc = Convert.ToString(((TypedValue)args.GetValue(1)).Value);

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;


            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The surface is configured in memory with name and description first and
                    // database defaults after; smAddSurface applies the same steps in the opposite
                    // order.
                    var tin = new TinSurface();
                    tin.Name = strSurfaceName;
                    tin.Description = strSurfaceDesc;
                    tin.SetDatabaseDefaults();

                    // ts collects one breakline per accepted handle, and all of them are added
                    // together after the loop.
                    var ts = new List<TinSurfaceConstraint>();
                    for (int i = intStartIndex; i < intEndIndex; i = i + 1)
                    {
                        string hndPolyLine = Convert.ToString(((TypedValue)args.GetValue(i)).Value);
                        // Each handle is parsed as hex inside the loop, so one malformed entry
                        // throws, abandons the whole call in the outer catch and adds no surface.
                        long n = Convert.ToInt64(hndPolyLine, 16);
                        var elementIdHandle = new Handle(n);
                        var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                        var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);


                        // Handles naming anything other than a lightweight Polyline are skipped
                        // without a message, so the surface may be built from fewer breaklines
                        // than handles passed, or from none.
                        if (obj is Polyline)
                        {
                            var tsBreakLine = new Bricscad.Civil.TinSurfaceBreakline(TinBreaklineType.Standard);
                            // The breakline takes the polyline's id and the value 0.1, the same
                            // value this file passes for every breakline, boundary and volume
                            // region.
                            tsBreakLine.SetData(acadObjId, 0.1d);
                            ts.Add(tsBreakLine);
                        }
                    }
                    try
                    {
                        // All collected breaklines are added in one call with true, the same flag
                        // every constraint call in this file uses.
                        tin.AddConstraints(ts, true);
                        // Post to model space.
                        Utils.AddToModelSpace(tin);
                        // Handle.ToString gives the hex form that the other functions parse with
                        // base 16, so the result can go straight to smIsSurface or
                        // smGetTINSurfaceElev.
                        strHnds = tin.Handle.ToString();
                    }
                    catch
                    {
                        // This inner catch covers adding the constraints, posting the surface and
                        // reading its handle; its return leaves the using block without Commit,
                        // and the outer catch is not reached.
                        ed.WriteMessage("\nFailed to add polylines");
                        return null;
                    }

                    // Commit follows a successful build, and the hex handle read above is what
                    // LISP receives.
                    Tx.Commit();
                    return strHnds;
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }
        #endregion TIN Surface Hnds
        #region TIN Surface Add Boundary
        /// <summary>
        /// smAddSurfBoundary
        /// </summary>
        /// <param name="resBuf">Surface handle and polyline handle as strings</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smAddSurfBoundary")]
        public static bool smAddSurfBoundary(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly two strings: the surface handle first, then the polyline handle.
            if (args.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 2)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandleSurface = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            string elementHandlePolyline = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
            // flag turns true only after the constraint is accepted; every other path, including a
            // non-TinSurface object, answers nil.
            bool flag = false;
            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //Get Surface
                    long n = Convert.ToInt64(elementHandleSurface, 16);
                    var elementIdHandle = new Handle(n);
                    var acadObjIdSurface = db.GetObjectId(false, elementIdHandle, 0);
                    var objSurface = Tx.GetObject(acadObjIdSurface, OpenMode.ForRead);

                    //Get Polyline
                    n = Convert.ToInt64(elementHandlePolyline, 16);
                    elementIdHandle = new Handle(n);
                    // Only the polyline's id is resolved here; unlike smAddSurfaceBndy, this
                    // function does not open it to test its type before building the boundary.
                    var acadObjIdPolyLine = db.GetObjectId(false, elementIdHandle, 0);

                    // Only a TinSurface takes the boundary; a volume surface or any other entity
                    // leaves flag false, and the transaction is still committed without changes.
                    if (objSurface is Bricscad.Civil.TinSurface)
                    {
                        // The surface is fetched again, now for write, because adding a constraint
                        // modifies it.
                        var tin = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjIdSurface, OpenMode.ForWrite);
                        // The boundary is of the Void kind and takes its geometry from the
                        // polyline id with the file's 0.1 value.
                        var tsBoundary = new TinSurfaceBoundary(TinBoundaryType.Void);
                        tsBoundary.SetData(acadObjIdPolyLine, 0.1d);
                        try
                        {
                            tin.AddConstraint(tsBoundary, true);
                            flag = true;
                        }
                        catch
                        {
                            // A rejected constraint is reported but not rethrown, so execution
                            // reaches Commit and the function answers nil.
                            ed.WriteMessage("\nFailed to add Boundary");

                        }
                    }

                    // Commit runs whether or not the boundary was accepted.
                    Tx.Commit();
                    return flag;
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return false;
            }
        }
        #endregion TIN Surface Add Boundary
        #region Get Surface TIN volume
        /// <summary>
        /// smGetSurfaceTINVolume
        /// </summary>
        /// <param name="resBuf">Name, description, base surface, design surface and polyline handles as strings</param>
        /// <returns>Handle of the created volume surface as string</returns>
        [LispFunction("smGetSurfTinVolume")]
        public static string smGetSurfTinVolume(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            // Exactly five strings, in this order: new surface name, description, base surface
            // handle, design surface handle, polyline handle.
            if (args.Length < 5)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (args.Length > 5)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[2].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[3].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[4].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(4)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string strSurfName = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            string strSurfDesc = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
            string elementHandleBaseSurface = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
            string elementHandleDesignSurface = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
            string elementHandlePolyline = Convert.ToString(((TypedValue)args.GetValue(4)).Value);

            // strHande remains null unless a volume surface is created, and that null becomes nil
            // in LISP.
            string strHande = null;

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //Get BaseSurface
                    long n = Convert.ToInt64(elementHandleBaseSurface, 16);
                    var elementIdHandle = new Handle(n);
                    var acadObjIdBaseSurface = db.GetObjectId(false, elementIdHandle, 0);
                    // Both surfaces are first opened for read only to test their types; they are
                    // fetched again below as typed references.
                    var baseSurface = Tx.GetObject(acadObjIdBaseSurface, OpenMode.ForRead);

                    //Get designSurface
                    n = Convert.ToInt64(elementHandleDesignSurface, 16);
                    elementIdHandle = new Handle(n);
                    var acadObjIdDesignurface = db.GetObjectId(false, elementIdHandle, 0);
                    var designSurface = Tx.GetObject(acadObjIdDesignurface, OpenMode.ForRead);

                    // Both inputs must be TinSurface objects; if either is anything else, nothing
                    // is created, the transaction commits unchanged and the function answers nil.
                    if ((baseSurface is Bricscad.Civil.TinSurface) && (designSurface is Bricscad.Civil.TinSurface))
                    {
                        var baseTinSurface = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjIdBaseSurface, OpenMode.ForRead);
                        var designTinSurface = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjIdDesignurface, OpenMode.ForRead);

                        //Get Polyline
                        n = Convert.ToInt64(elementHandlePolyline, 16);
                        // The polyline handle is parsed only once both surfaces qualify, yet it
                        // must still be valid hex: a malformed string throws into the catch, while
                        // a valid handle naming a non-polyline takes the else branch.
                        elementIdHandle = new Handle(n);
                        var acadObjIdPolyline = db.GetObjectId(false, elementIdHandle, 0);
                        var objPolyLine = Tx.GetObject(acadObjIdPolyline, OpenMode.ForRead);

                        // A lightweight Polyline selects the constructor that takes its id; any
                        // other object falls through to the constructor with a point collection.
                        if (objPolyLine is Polyline)
                        {
                            // The region receives both surfaces, the polyline id and the file's
                            // 0.1 value; defaults are applied before the caller's name and
                            // description so those are not overwritten.
                            var volumeRegion = new TinVolumeSurface(baseTinSurface, designTinSurface, acadObjIdPolyline, 0.1d);
                            volumeRegion.SetDatabaseDefaults();
                            volumeRegion.Name = strSurfName;
                            volumeRegion.Description = strSurfDesc;
                            // Post to model space.
                            Utils.AddToModelSpace(volumeRegion);
                            // Read after Utils.AddToModelSpace, the hex handle can be passed to
                            // smSetTINSurfaceVisibility and smGetTINSurfaceContourProperties, both
                            // of which handle TinVolumeSurface.
                            strHande = volumeRegion.Handle.ToString();
                        }
                        else
                        {
                            // Here an empty point collection is passed where the other branch
                            // passes the polyline id; the steps that follow are the same in both
                            // branches.
                            var volumeRegion = new TinVolumeSurface(baseTinSurface, designTinSurface, new Point3dCollection());
                            volumeRegion.SetDatabaseDefaults();
                            volumeRegion.Name = strSurfName;
                            volumeRegion.Description = strSurfDesc;
                            // Post to model space.
                            Utils.AddToModelSpace(volumeRegion);
                            strHande = volumeRegion.Handle.ToString();
                        }
                    }

                    Tx.Commit();
                    // The answer is the new volume surface's hex handle, or null when either input
                    // surface was not a TinSurface.
                    return strHande;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }

        #endregion Get Surface TIN volume
        #region TIN Surface Visibility
        /// <summary>
        /// To set the display style of a TIN surface
        /// </summary>
        /// <param name="resBuf">Handle value as string, style as int</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smSetTINSurfaceVisibility")]
        public bool smSetTINSurfaceVisibility(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly two arguments: the handle string and an integer style code.
            if (args.Length < 2)
            {
              ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 2)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            // The style must be a LISP integer, which arrives as Int16; a real such as 3.0 fails
            // here even though its value is whole.
            if (argValues[1].TypeCode != (int)LispDataType.Int16)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: int {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            bool flag = false;
            // The checked short is widened to int so the range test below can compare it directly.
            int intValue = Convert.ToInt16(((TypedValue)args.GetValue(1)).Value);
            // The accepted range is 0 through 31 inclusive; 32 or -1 prints the range message and
            // answers nil before any transaction is opened.
            if (intValue < 0 || intValue > 31)
            {
                ed.WriteMessage("\n; error: requests an int between 0 and 31 ");
                return false;
            }

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long n = Convert.ToInt64(elementHandle, 16);
                    var elementIdHandle = new Handle(n);

                    // Casting an int to an enum succeeds for any number, with or without a
                    // matching member, so the range test above is the only filter on the style
                    // value.
                    TinSurfaceStyle enumValue = (TinSurfaceStyle)intValue;
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    // The type tests run in the order TinSurface, TinVolumeSurface, Grading; the
                    // first match wins, and each branch reopens the object for write before
                    // assigning Style.
                    if (obj is Bricscad.Civil.TinSurface)
                    {
                        var tin = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjId, OpenMode.ForWrite);
                        tin.Style = enumValue;
                        flag = true;
                    }
                    else if (obj is Bricscad.Civil.TinVolumeSurface)
                    {
                        var tin = (Bricscad.Civil.TinVolumeSurface)Tx.GetObject(acadObjId, OpenMode.ForWrite);
                        tin.Style = enumValue;
                        flag = true;
                    }
                    else if (obj is Bricscad.Civil.Grading)
                    {
                        var tin = (Bricscad.Civil.Grading)Tx.GetObject(acadObjId, OpenMode.ForWrite);
                        tin.Style = enumValue;
                        flag = true;
                    }
                    else
                    {
                        // Any other object answers nil at once; the transaction is disposed
                        // without Commit, and nothing had been changed.
                        return false;
                    }

                    // Reached only after one of the three branches assigned the style, so flag is
                    // true at this point.
                    Tx.Commit();
                    return flag;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return false;
            }

        }
        #endregion TIN Surface Visibility
        #region TIN Surface Contour Properties
        /// <summary>
        /// To get the contour intervals and colors of a surface
        /// </summary>
        /// <param name="resBuf">Handle value as string</param>
        /// <returns>List of minor interval, minor color, major interval, major color</returns>
        [LispFunction("smGetTINSurfaceContourProperties")]
        public ResultBuffer smGetTINSurfaceContourProperties(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            if (args.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (args.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long n = Convert.ToInt64(elementHandle, 16);
                    // These starting values are placeholders only: each branch that reaches the
                    // result overwrites all four, and an unmatched object returns nil before they
                    // are used.
                    double dblMinorContoursInterval = 1.0;
                    ushort usMinorContoursColor = 1;
                    double dblMajorContoursInterval = 1.0;
                    ushort usMajorContoursColor = 1;

                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    // The same three types as in smSetTINSurfaceVisibility are accepted, tested in
                    // the same order, each opened only for read.
                    if (obj is Bricscad.Civil.TinSurface)
                    {
                        var tin = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        dblMinorContoursInterval = tin.MinorContoursInterval;
                        usMinorContoursColor = tin.MinorContoursColor;
                        dblMajorContoursInterval = tin.MajorContoursInterval;
                        usMajorContoursColor = tin.MajorContoursColor;
                    }
                    else if (obj is Bricscad.Civil.TinVolumeSurface)
                    {
                        var tin = (Bricscad.Civil.TinVolumeSurface)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        dblMinorContoursInterval = tin.MinorContoursInterval;
                        usMinorContoursColor = tin.MinorContoursColor;
                        dblMajorContoursInterval = tin.MajorContoursInterval;
                        usMajorContoursColor = tin.MajorContoursColor;
                    }
                    else if (obj is Bricscad.Civil.Grading)
                    {
                        var tin = (Bricscad.Civil.Grading)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        dblMinorContoursInterval = tin.MinorContoursInterval;
                        usMinorContoursColor = tin.MinorContoursColor;
                        dblMajorContoursInterval = tin.MajorContoursInterval;
                        usMajorContoursColor = tin.MajorContoursColor;
                    }
                    else
                    {
                        return null;
                    }

                    // The four values are plain numbers copied into locals, so building the result
                    // after Commit needs no open objects.
                    Tx.Commit();

                    //Create Resultbuffer to return values to lisp
                    ResultBuffer resBuffer = new ResultBuffer();
                    // The list order is minor interval, minor color, major interval, major color;
                    // smSetSurfaceProperties takes majors before minors, so the values must be
                    // reordered when passed back.
                    resBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                    resBuffer.Add(new TypedValue((int)LispDataType.Double, dblMinorContoursInterval));
                    // Each ushort color is sent with the Int16 code, so LISP receives it as an
                    // integer.
                    resBuffer.Add(new TypedValue((int)LispDataType.Int16, usMinorContoursColor));
                    resBuffer.Add(new TypedValue((int)LispDataType.Double, dblMajorContoursInterval));
                    resBuffer.Add(new TypedValue((int)LispDataType.Int16, usMajorContoursColor));
                    resBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                    return resBuffer;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }
        /// <summary>
        /// To get the name and description of a surface
        /// </summary>
        /// <param name="resBuf">Handle value as string</param>
        /// <returns>List of name and description</returns>
        [LispFunction("smGetSurfaceName")]
        public ResultBuffer smGetSurfaceName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            if (args.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (args.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long n = Convert.ToInt64(elementHandle, 16);
                    // If the object is not a static TIN surface these starting values go back
                    // unchanged inside a two-element list, so the answer is a list rather than
                    // nil.
                    string strName = "";
                    string strDesc = "";
                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        var bcObj = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        strName = bcObj.Name;
                        strDesc = bcObj.Description;
                    }

                    // Commit runs in both cases, since only reads were made.
                    Tx.Commit();

                    //Create Resultbuffer to return values to lisp
                    ResultBuffer resBuffer = new ResultBuffer();
                    resBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                    resBuffer.Add(new TypedValue((int)LispDataType.Text, strName));
                    resBuffer.Add(new TypedValue((int)LispDataType.Text, strDesc));
                    resBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                    return resBuffer;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }

        /// <summary>
        /// To set the name and description of a surface
        /// </summary>
        /// <param name="resBuf">Handle value, name and description as strings</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smSetSurfaceName")]
        public bool smSetSurfaceName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly three strings: handle, new name and new description; both texts are always
            // written, so keeping one means passing its current value, for example from
            // smGetSurfaceName.
            if (args.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            if (argValues[2].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long n = Convert.ToInt64(elementHandle, 16);
                    string strName = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                    string strDesc = Convert.ToString(((TypedValue)args.GetValue(2)).Value);


                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    // Any object passing the TinSurfaceStatic test is reopened for write and gets
                    // both new texts; anything else answers nil.
                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        var bcObj = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(acadObjId, OpenMode.ForWrite);
                        bcObj.Name = strName;
                        bcObj.Description = strDesc;
                    }
                    else
                    {
                        // The early return skips Commit; nothing was opened for write, so the
                        // drawing is unchanged.
                        return false;
                    }

                    Tx.Commit();


                    return true;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return false;
            }
        }
        /// <summary>
        /// To set the contour intervals and colors of a surface
        /// </summary>
        /// <param name="resBuf">Handle value as string, two intervals, two colors</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smSetSurfaceProperties")]
        public bool smSetSurfaceProperties(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Five arguments, in this order: handle, major interval, minor interval, major color,
            // minor color.
            if (args.Length < 5)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 5)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            // Intervals must be LISP reals; an integer such as 5 arrives as Int16 and fails here,
            // so callers pass 5.0.
            if (argValues[1].TypeCode != (int)LispDataType.Double)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: numberp {argType} ");
                return false;
            }
            if (argValues[2].TypeCode != (int)LispDataType.Double)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                ed.WriteMessage($"\n; error: bad argument type: numberp {argType} ");
                return false;
            }
            // Colors must be LISP integers; the message says numberp for interval and color checks
            // alike.
            if (argValues[3].TypeCode != (int)LispDataType.Int16)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
                ed.WriteMessage($"\n; error: bad argument type: numberp {argType} ");
                return false;
            }
            if (argValues[4].TypeCode != (int)LispDataType.Int16)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(4)).Value);
                ed.WriteMessage($"\n; error: bad argument type: numberp {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long n = Convert.ToInt64(elementHandle, 16);
                    double majorContoursInterval = Convert.ToDouble(((TypedValue)args.GetValue(1)).Value);
                    double minorContoursInterval = Convert.ToDouble(((TypedValue)args.GetValue(2)).Value);
                    // Convert.ToUInt16 throws OverflowException for a negative short, so a color
                    // of -1 reaches the catch and answers nil; 0 through 32767 convert unchanged.
                    ushort majorContoursColor = Convert.ToUInt16(((TypedValue)args.GetValue(3)).Value);
                    ushort minorContoursColor = Convert.ToUInt16(((TypedValue)args.GetValue(4)).Value);

                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);

                    // This setter tests TinSurfaceStatic as a whole instead of checking
                    // TinSurface, TinVolumeSurface and Grading one by one as the getter does.
                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        var bcObj = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(acadObjId, OpenMode.ForWrite);
                        bcObj.MajorContoursInterval = majorContoursInterval;
                        bcObj.MinorContoursInterval = minorContoursInterval;
                        bcObj.MajorContoursColor = majorContoursColor;
                        bcObj.MinorContoursColor = minorContoursColor;
                    }
                    else
                    {
                        return false;
                    }

                    Tx.Commit();
                    return true;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return false;
            }
        }
        /// <summary>
        /// To get the intersection points of a line with a surface
        /// </summary>
        /// <param name="resBuf">Handle value as string, two points</param>
        /// <returns>List of points</returns>
        [LispFunction("smGetSurfacePts")]
        public ResultBuffer smGetSurfacePts(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            // Exactly three arguments: the handle string and the two points that define the line.
            if (args.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (args.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Point3d)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: Point3d {argType} ");
                return null;
            }
            if (argValues[2].TypeCode != (int)LispDataType.Point3d)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                ed.WriteMessage($"\n; error: bad argument type: Point3d {argType} ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandle = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Both points are unboxed inside the try, after their type codes were checked
                    // above.
                    var pt0 = (Point3d)((TypedValue)args.GetValue(1)).Value;
                    var pt1 = (Point3d)((TypedValue)args.GetValue(2)).Value;
                    long n = Convert.ToInt64(elementHandle, 16);

                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);
                    // The collection starts empty, so a non-surface object flows into the Count
                    // test below and yields nil without a separate flag.
                    Point3dCollection pts = new Point3dCollection();

                    if (obj is Bricscad.Civil.TinSurfaceStatic)
                    {
                        var tin = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(acadObjId, OpenMode.ForRead);
                        // The line through pt0 and pt1 is intersected in the
                        // HorizontalLineThrough3dPt mode with the flag false, and the returned
                        // collection replaces the empty one.
                        pts = tin.GetIntersectionsWithLine(pt0,pt1, TinSurfaceIntersectType.HorizontalLineThrough3dPt, false);
                    }

                    Tx.Commit();

                    // No intersection, or an object that is not a static TIN surface, answers nil
                    // instead of an empty list.
                    if (pts.Count == 0)
                    {
                        return null;
                    }

                    //Create Resultbuffer to return values to lisp
                    ResultBuffer resBuffer = new ResultBuffer();

                    if (0 < pts.Count)
                    {
                        resBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (Point3d item in pts)
                        {
                            // Unlike smGetSurfaceXS, each point goes back as one Point3d value, so
                            // LISP receives a list of (x y z) points rather than a flat list of
                            // reals.
                            resBuffer.Add(new TypedValue((int)LispDataType.Point3d, item));
                        }
                        resBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                    return resBuffer;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }
        #endregion TIN Surface Contour Properties
        #region Surface Exists
        /// <summary>
        /// TIN SurfaceExist
        /// </summary>
        /// <param name="resBuf">TIN Surface name as string</param>
        /// <returns></returns>
        [LispFunction("smTINSurfaceExist")]
        public bool smTINSurfaceExist(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly one argument, the surface name; no handle is involved in this lookup.
            if (args.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string strSurfaceName = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            // The name is matched against every TIN and TIN volume surface name that GetSurfaceLst
            // collects from the drawing.
            var surfaceList= GetSurfaceLst();
            // List.Contains uses plain string equality, so the match is exact and case-sensitive:
            // "Ground" does not find a surface named "GROUND".
            if (surfaceList.Contains(strSurfaceName))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Gathers names by two SelectAll scans, one per DXF entity name, and returns them sorted;
        /// it takes no arguments and is the only non-LISP member.
        /// </summary>
        public static List<string> GetSurfaceLst()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The list is returned even after an exception, so a failure part-way yields the names
            // gathered so far rather than null.
            List<string> lstSurfaceNames= new List<string>();

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // DxfCode.Start filters on the entity's DXF type name, so only objects
                    // carrying exactly this name are selected.
                    TypedValue[] filter = { new TypedValue((int)DxfCode.Start, "BSYSCVDBTINSURFACE") };
                    SelectionFilter selFilter = new SelectionFilter(filter);

                    // SelectAll asks the user for nothing; a status other than OK, as when nothing
                    // matches, skips the loop and leaves the list as it is.
                    PromptSelectionResult psrSelect = ed.SelectAll(selFilter);

                    //Check if any surfaces were found
                    if (psrSelect.Status == PromptStatus.OK)
                    {
                        SelectionSet ss = psrSelect.Value;
                        ObjectId[] ids = ss.GetObjectIds();

                        foreach (ObjectId id in ids)
                        {
                            // Each selected object is opened for read and cast explicitly; an
                            // object that does not cast throws InvalidCastException, which ends
                            // both scans in the catch.
                            var obj = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(id, OpenMode.ForRead);
                            lstSurfaceNames.Add(obj.Name);
                        }
                    }

                    // The second scan repeats the pattern for volume surfaces and appends their
                    // names after those of the first scan.
                    TypedValue[] filter1 = { new TypedValue((int)DxfCode.Start, "BSYSCVDBTINVOLUMESURFACE") };
                    SelectionFilter selFilter1 = new SelectionFilter(filter1);

                    PromptSelectionResult psrSelect1 = ed.SelectAll(selFilter1);

                    //Check if any volume surfaces were found
                    if (psrSelect1.Status == PromptStatus.OK)
                    {
                        SelectionSet ss = psrSelect1.Value;
                        ObjectId[] ids = ss.GetObjectIds();

                        foreach (ObjectId id in ids)
                        {
                            var obj = (Bricscad.Civil.TinSurfaceStatic)Tx.GetObject(id, OpenMode.ForRead);
                            lstSurfaceNames.Add(obj.Name);
                        }
                    }

                    // The names are strings copied into the list, so they remain usable after the
                    // transaction ends.
                    Tx.Commit();


                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
            }
            // Sort uses the default string comparer, which is culture-aware rather than ordinal,
            // and names found more than once stay in the list.
            lstSurfaceNames.Sort();
            return (lstSurfaceNames);

        }
        #endregion Surface Exists
        #region TIN Surface Create
        /// <summary>
        /// To Create TIN Surface
        /// </summary>
        /// <param name="resBuf"> Surface Name, surface description,layername </param>
        /// <returns> return string (the created surface handle as string)</returns>
        [LispFunction("smAddSurface")]
        public string smAddSurface(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var args = resBuf.AsArray();
            // Exactly three strings: surface name, description and the name of the layer the
            // surface goes on.
            if (args.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (args.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }
            if (argValues[2].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string strSurfaceName = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            string strSurfaceDesc = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
            // The third string is used only as the new surface's layer name.
            string strlayerName = Convert.ToString(((TypedValue)args.GetValue(2)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //Create and  and open the TinSurface in write mode
                    var tin = new TinSurface();
                    // Defaults are applied first, so the name, description and layer set next
                    // override whatever the defaults filled in.
                    tin.SetDatabaseDefaults();
                    tin.Name = strSurfaceName;
                    tin.Description = strSurfaceDesc;
                    tin.Layer = strlayerName;

                    // Post to model space.
                    Utils.AddToModelSpace(tin);
                    // AddNewlyCreatedDBObject ties the new surface to this transaction, so Commit
                    // keeps it and an exception before Commit discards it with the transaction.
                    Tx.AddNewlyCreatedDBObject(tin, true);

                    // The handle string is read before Commit and returned after it; this hex
                    // value is what smAddSurfacePt, smAddSurfaceBndy and the other handle-based
                    // functions expect.
                    string strSurfName = tin.Handle.ToString();

                    // Save the new object to the database
                    Tx.Commit();

                    return strSurfName;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return null;
            }
        }
        /// <summary>
        /// To add a point to a TIN Surface
        /// </summary>
        /// <param name="resBuf"> Surface handle, Point to add</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smAddSurfacePt")]
        public bool smAddSurfacePt(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            bool flag = false;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly two arguments: the surface handle string, then the 3D point to add.
            if (args.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 2)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Point3d)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: Point3d {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // strSurfaceName holds the first argument, the surface handle, and is parsed as hex
            // below.
            string strSurfaceName = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    var pt = (Point3d)((TypedValue)args.GetValue(1)).Value;
                    long n = Convert.ToInt64(strSurfaceName, 16);

                    var elementIdHandle = new Handle(n);
                    var acadObjId = db.GetObjectId(false, elementIdHandle, 0);
                    var obj = Tx.GetObject(acadObjId, OpenMode.ForRead);
                    Point3dCollection pts = new Point3dCollection();

                    // Only a TinSurface accepts points here; a volume surface or any other object
                    // leaves flag false, yet the transaction is still committed.
                    if (obj is Bricscad.Civil.TinSurface)
                    {
                        var tin = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjId, OpenMode.ForWrite);
                        // One point per call, so adding many points costs one call, one
                        // transaction and one reopen for write per point.
                        tin.AddPoint(pt);
                        flag = true;
                    }

                    Tx.Commit();
                    return flag;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return false;
            }
        }
        /// <summary>
        /// To add a boundary to a TIN Surface
        /// </summary>
        /// <param name="resBuf"> Surface handle, polyline handle</param>
        /// <returns>T or nil value</returns>
        [LispFunction("smAddSurfaceBndy")]
        public bool smAddSurfaceBndy(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            bool flag = false;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();
            // Exactly two strings: the surface handle first, then the handle of the boundary
            // polyline.
            if (args.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (args.Length > 2)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] argValues = resBuf.AsArray();
            if (argValues[0].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }
            if (argValues[1].TypeCode != (int)LispDataType.Text)
            {
                string argType = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                ed.WriteMessage($"\n; error: bad argument type: stringp {argType} ");
                return false;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string elementHandleSurface = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            string elementHandlePolyline = Convert.ToString(((TypedValue)args.GetValue(1)).Value);

            try
            {
                using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Both handles are parsed before anything is opened, so a malformed string in
                    // either one fails before any object is read.
                    long n = Convert.ToInt64(elementHandleSurface, 16);
                    var elementIdHandle = new Handle(n);
                    var acadObjIdSurface = db.GetObjectId(false, elementIdHandle, 0);

                    n = Convert.ToInt64(elementHandlePolyline, 16);
                    elementIdHandle = new Handle(n);
                    var acadObjIdPolyline = db.GetObjectId(false, elementIdHandle, 0);

                    // The boundary is created before the polyline is examined; the branches below
                    // give it data only for a lightweight Polyline, a Polyline2d or a Polyline3d,
                    // each in the same way with the 0.1 value.
                    var tsBoundary = new TinSurfaceBoundary(TinBoundaryType.Void);

                    // The polyline is opened before the surface, so a bad polyline handle fails
                    // first even when the surface handle is also wrong.
                    var objPolyline = Tx.GetObject(acadObjIdPolyline, OpenMode.ForRead);
                    if (objPolyline is Polyline)
                    {
                        tsBoundary.SetData(acadObjIdPolyline, 0.1d);
                    }
                    else if (objPolyline is Polyline2d)
                    {
                        tsBoundary.SetData(acadObjIdPolyline, 0.1d);
                    }
                    else if (objPolyline is Polyline3d)
                    {
                        tsBoundary.SetData(acadObjIdPolyline, 0.1d);
                    }

                    var objSurface = Tx.GetObject(acadObjIdSurface, OpenMode.ForRead);
                    // Only a TinSurface receives the boundary; it is reopened for write and flag
                    // records success.
                    if (objSurface is Bricscad.Civil.TinSurface)
                    {
                        var tin = (Bricscad.Civil.TinSurface)Tx.GetObject(acadObjIdSurface, OpenMode.ForWrite);
                        // Unlike smAddSurfBoundary, a rejected constraint here is not caught
                        // locally: the exception skips Commit, reaches the outer catch, is printed
                        // and answers nil.
                        tin.AddConstraint(tsBoundary, true);
                        flag = true;
                    }

                    // Commit also runs when the surface test fails, in which case nothing was
                    // changed and the answer is nil.
                    Tx.Commit();
                    return flag;
                }
            }
            catch(System.Exception e)
            {
                ed.WriteMessage($"\nException Message is  : {e.Message.ToString()}");
                return false;
            }
        }

        #endregion TIN Surface Create
    }
}
