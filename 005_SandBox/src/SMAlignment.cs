/*
 * Exposes read-only queries on civil alignments to AutoLISP. Each public method is registered as a
 * Lisp function and receives its arguments as a ResultBuffer: a hexadecimal entity handle string,
 * plus a point, station or offset for some methods. It returns a number, a string or a Lisp list
 * built in a ResultBuffer. Every method follows the same path: check the argument count and type
 * codes, print a Lisp-style error and return nil on a mismatch, turn the handle into an ObjectId,
 * open objects for read in one transaction, move from the given horizontal, vertical or 3D
 * alignment to related objects, commit, and return nil when nothing was found. Any exception
 * inside the try block also ends in nil, and the methods share no state, so they can be called in
 * any order.
 */
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.Geometry;
using Bricscad.Civil;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

namespace VellaVo.BCTools
{
    /// <summary>
    /// Declares no fields, so nothing carries over from one Lisp call to the next; every method
    /// rebuilds its editor, document and database references on each call.
    /// </summary>
    class SMAlignment
    {
        /// <summary>
        /// Takes (handle point), where the handle names a 3D alignment and the point is a 3D point,
        /// and returns the Z of the alignment point nearest to that point, or nil. A handle for a
        /// horizontal or vertical alignment, or for any other object, leaves the marker elevation
        /// untouched and so also returns nil.
        /// </summary>
        [LispFunction("smGet3dAlignmentElev")]
        public double? smGet3dAlignmentElev(ResultBuffer resBuf)
        {
            // The editor is fetched first so every argument error can be reported on the command
            // line before any database work starts.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // A null buffer is treated as a call with no arguments and reported the same way as a
            // short argument list.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            // The arguments are flattened once for counting; exactly two values are required, so a
            // call with one or with three arguments stops in the next two checks.
            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (2 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            // A second, typed copy of the same values is used for the type-code checks; lbfr and
            // tvs hold the same items in the same order, and later code reads from either.
            TypedValue[] tvs = resBuf.AsArray();
            // The handle must arrive as a Lisp string; the message imitates the host Lisp's own
            // bad-argument text and appends the offending value so the caller can see what was
            // passed.
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            // Only a 3D point type code passes here; a 2D point fails, unlike
            // smGetAlignmentStaOffAtPt, which accepts either kind.
            if (tvs[1].TypeCode != (int)LispDataType.Point3d)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: Point3d " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // The handle text is only read here; its hex conversion happens inside the try, so a
            // non-hex string ends in the catch with an exception message rather than an argument
            // error.
            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                // The transaction comes from the working database while the ObjectId is looked up
                // through the active document's database, so the lookup works only when both refer
                // to the same database.
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Point3d pt = (Point3d)((TypedValue)lbfr.GetValue(1)).Value;

                    // The handle string is parsed as base 16; for example, "2A" becomes 42, and
                    // that number is wrapped in a Handle for the lookup.
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    // The first argument false asks GetObjectId not to create an entry when the
                    // handle is missing, so an unknown handle fails instead of adding anything to
                    // the drawing.
                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    // This value is a not-found marker: it is replaced only on the 3D-alignment
                    // branch, and the comparison after the commit turns an untouched marker into
                    // nil.
                    double dElev = -99999999999999;
                    if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        // Passing false keeps the search on the alignment itself rather than on an
                        // extension of it. Only the Z of the nearest point is kept, so the input's
                        // X and Y just choose where to measure; its own Z also takes part in
                        // finding the nearest point.
                        Point3d al3ptO = al3d.GetClosestPointTo(pt, false);
                        dElev = al3ptO.Z;
                    }
                    // Commit runs before either return, so the read-only transaction ends
                    // normally; the returned double is a plain value and no database object is
                    // used after the using block disposes the transaction.
                    tr.Commit();
                    if (dElev == -99999999999999)
                    {
                        return null;
                    }
                    else
                    {
                        return (dElev);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure inside the try, such as a non-hex handle or a handle with no object,
                // is reported with its message and ends in nil.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }

        /// <summary>
        /// Takes one handle string for a 3D alignment and returns, as text, the handle of the
        /// vertical alignment that the 3D alignment refers to. Any other kind of object returns
        /// nil.
        /// </summary>
        [LispFunction("smGet3dAlignmentVAlignmentHandle")]
        public string smGet3dAlignmentVAlignmentHandle(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            // Exactly one argument is allowed; the two checks below split the count error into too
            // few and too many.
            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            // Only a string type code is accepted for the handle; a number holding the same value
            // would be rejected here.
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                // All objects are opened for read only, so the commit below changes nothing in the
                // drawing; it simply closes the transaction.
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // A default Handle is the not-found value; it is overwritten only when the
                    // object turns out to be a 3D alignment.
                    Handle vahn = new Handle();
                    List<string> insList = new List<string>();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        // The 3D alignment stores only the ObjectId of its vertical alignment;
                        // that object must be opened in the same transaction to read its Handle.
                        ObjectId vaID = al3d.VerticalAlignment;
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(vaID, OpenMode.ForRead);
                        vahn = alv.Handle;
                        
                    }

                    tr.Commit();
                    // Comparing against a freshly built default Handle detects that the
                    // 3D-alignment branch never ran, so a horizontal or vertical alignment handle
                    // returns nil.
                    if (vahn == new Handle())
                    {
                        return null;
                    }
                    else
                    {
                        // The string conversion has its own catch, so a failure there returns nil
                        // without the message that the outer catch prints.
                        try
                        {
                            return (vahn.ToString());
                        }
                        catch
                        {
                            return (null);
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }

        /// <summary>
        /// Takes a 3D alignment handle and returns a two-item list (name ""), where name is the
        /// Name of the vertical alignment the 3D alignment refers to, not of the 3D alignment
        /// object itself. It returns nil when the object is not a 3D alignment or when that name is
        /// null or empty.
        /// </summary>
        [LispFunction("smGet3dAlignmentName")]
        public ResultBuffer smGet3dAlignmentName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // As in the other methods, the handle string is copied out before the try, and every
            // use that can fail comes after it.
            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // Starting at null lets the later test tell the unmatched-type case apart from
                    // a real name without a separate flag.
                    string val = null;
                    // The second list item is always this empty string; nothing in the method
                    // changes it, so the caller always receives a pair of the same shape.
                    string inStr = "";
                    List<string> insList = new List<string>();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId vaID = al3d.VerticalAlignment;
                        // The cast assumes the 3D alignment's VerticalAlignment id opens as an
                        // AlignmentVertical; any other result throws and ends in the silent catch.
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(vaID, OpenMode.ForRead);
                        // Retrieve the alignment name property value.
                        val = alv.Name;
                    }

                    tr.Commit();
                    // The null test covers the wrong-type case and the empty test covers an
                    // unnamed vertical alignment; both return nil instead of a list.
                    if (val == null || val == "")
                    {
                        return null;
                    }
                    else
                    {
                        ResultBuffer elst = new ResultBuffer();

                        // ListBegin and ListEnd bracket the two texts so Lisp receives one list
                        // rather than two separate values.
                        elst.Add(new TypedValue((int)LispDataType.ListBegin));
                        elst.Add(new TypedValue((int)LispDataType.Text, val));
                        elst.Add(new TypedValue((int)LispDataType.Text, inStr));
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));
                        return (elst);
                    }

                }
            }
            catch
            {
                // Unlike most methods here, this catch prints nothing, so every failure, including
                // a bad hex string, returns nil without a message.
                return (null);
            }
        }

        /// <summary>
        /// Returns the name of a horizontal alignment as plain text. The handle may name the
        /// horizontal alignment itself or a 3D alignment, whose base horizontal alignment is then
        /// used; any other object, or a null or empty name, returns nil.
        /// </summary>
        [LispFunction("smGetAlignmentName")]
        public ResultBuffer smGetAlignmentName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // A handle such as "1F" parses to 31; a value too large for Int64 or
                    // containing non-hex characters throws, and the catch reports it.
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // Starting from an empty string means the final test catches both the
                    // unmatched-type case and an empty name.
                    string val = "";

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    // The horizontal check comes first and the branches exclude each other, so at
                    // most one name is read.
                    if (dbobj is AlignmentHorizontal)
                    {
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                        val = alh.Name;
                    }
                    else if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        // A 3D alignment always goes through its BaseHorizontalAlignment id, so
                        // its own name is never returned by this method.
                        ObjectId bhaId = al3d.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                        val = alh.Name;
                    }

                    tr.Commit();

                    // Null is included in the test as well as empty, so a Name property that
                    // returns null also gives nil.
                    if (val == "" || val == null)
                    {
                        return null;
                    }
                    else
                    {
                        // The buffer holds a single text value without list brackets, so Lisp
                        // receives a plain string rather than a one-item list.
                        ResultBuffer elst = new ResultBuffer();

                        elst.Add(new TypedValue((int)LispDataType.Text, val));
                        return (elst);
                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }

        /// <summary>
        /// Lists every element of a horizontal alignment, reached directly or through a 3D
        /// alignment's base horizontal alignment. The result is one list holding a sublist per
        /// element: (startStation endStation length startPoint endPoint code [midPoint]). The code
        /// is 1 for a curve, 2 for a spiral and 0 for a line; lines carry no midpoint, so their
        /// sublists have seven items and the others eight. Nil is returned when no element of those
        /// three kinds was written.
        /// </summary>
        [LispFunction("smGetAlignmentData")]
        public ResultBuffer smGetAlignmentData(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    // elst collects the output from every branch and elstCnt counts the element
                    // sublists written; the count, not the buffer's contents, decides whether nil
                    // is returned.
                    ResultBuffer elst = new ResultBuffer();
                    int elstCnt = 0;

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    double alChkSta = 0.0d;
                    double alChkOff = 0.0d;
                    AlignmentHorizontalElement alhElement = null;
                    AlignmentHorizontal alh = null;
                    // Either branch only sets alh; the element walk below is shared, so a
                    // horizontal alignment and a 3D alignment on it give the same list.
                    if (dbobj is AlignmentHorizontal)
                    {
                        alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                    }
                    else if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = al3d.BaseHorizontalAlignment;
                        alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                    }

                    // alh stays null for any handle that names neither a horizontal nor a 3D
                    // alignment, which skips the whole walk and leaves the count at zero.
                    if (alh != null)
                    {
                        // The elements form a chain: each one names the id of the next, starting
                        // at FirstHAElementId and ending at LastHAElementId.
                        var firstElementId = alh.FirstHAElementId;
                        var lastElementId = alh.LastHAElementId;
                        ulong i = firstElementId;
                        Point3d alStPt = alh.StartPoint;
                        Point2d alaStPt = new Point2d(alStPt.X, alStPt.Y);
                        alh.GetStationOffsetAtPoint(alaStPt, ref alChkSta, ref alChkOff);

                        // This opening bracket wraps all element sublists; its matching ListEnd is
                        // added after the last element has been written.
                        elst.Add(new TypedValue((int)LispDataType.ListBegin));

                        // The loop stops on reaching the last id without handling it, so the final
                        // element is processed after the loop. With a single element, the loop
                        // body never runs and only that final step writes output.
                        while (i != lastElementId)
                        {
                            alhElement = alh.get_HAElement(i);
                            var elmType = alhElement.ElementType;

                            // An element of none of the three tested kinds writes nothing and is
                            // not counted, but the chain still moves past it through
                            // NextElementId.
                            if (alhElement is AlignmentHorizontalCurve)
                            {
                                AlignmentHorizontalCurve alc = (AlignmentHorizontalCurve)alhElement;

                                double alLen = alc.Length;
                                double alMstaIn = alc.StartStation;
                                // The midpoint station lies halfway along the curve; for example,
                                // StartStation 100 and Length 50 give 125. GetPointAtStation on
                                // the whole alignment turns that station into the plan point.
                                double alMsta = alMstaIn + (alLen / 2);
                                Point2d alaPt = alh.GetPointAtStation(alMsta);

                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, alc.StartStation));
                                elst.Add(new TypedValue((int)LispDataType.Double, alc.EndStation));
                                elst.Add(new TypedValue((int)LispDataType.Double, alc.Length));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, alc.StartPoint));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, alc.EndPoint));
                                // Code 1 marks a curve for the caller, and the midpoint follows it
                                // as the eighth item.
                                elst.Add(new TypedValue((int)LispDataType.Int32, 1));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, alaPt));
                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;
                            }
                            else if (alhElement is AlignmentHorizontalSpiral)
                            {
                                AlignmentHorizontalSpiral als = (AlignmentHorizontalSpiral)alhElement;

                                double alLen = als.Length;
                                double alMstaIn = als.StartStation;
                                // Spirals use the same halfway station as curves; for example,
                                // start 200 and length 30 give 215.
                                double alMsta = alMstaIn + (alLen / 2);
                                Point2d alaPt = alh.GetPointAtStation(alMsta);

                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartStation));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.EndStation));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.Length));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, als.StartPoint));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, als.EndPoint));
                                // Code 2 marks a spiral; the rest of the sublist matches the curve
                                // layout item for item.
                                elst.Add(new TypedValue((int)LispDataType.Int32, 2));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, alaPt));
                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;

                            }
                            else if (alhElement is AlignmentHorizontalLine)
                            {
                                AlignmentHorizontalLine all = (AlignmentHorizontalLine)alhElement;

                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, all.StartStation));
                                elst.Add(new TypedValue((int)LispDataType.Double, all.EndStation));
                                elst.Add(new TypedValue((int)LispDataType.Double, all.Length));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, all.StartPoint));
                                elst.Add(new TypedValue((int)LispDataType.Point2d, all.EndPoint));
                                // Code 0 marks a line; no midpoint is computed, so this sublist
                                // ends right after the code.
                                elst.Add(new TypedValue((int)LispDataType.Int32, 0));
                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;

                            }

                            // The id read from the current element drives the next pass, so the
                            // walk depends on the chain reaching LastHAElementId.
                            i = alhElement.NextElementId;
                        }

                        // After the loop, i equals the last id, so this reads the final element
                        // and repeats the three cases once, with the same sublist shapes as inside
                        // the loop.
                        alhElement = alh.get_HAElement(i);
                        var elmType2 = alhElement.ElementType;

                        if (alhElement is AlignmentHorizontalCurve)
                        {
                            AlignmentHorizontalCurve alc = (AlignmentHorizontalCurve)alhElement;

                            double alLen = alc.Length;
                            double alMstaIn = alc.StartStation;
                            double alMsta = alMstaIn + (alLen / 2);
                            Point2d alaPt = alh.GetPointAtStation(alMsta);

                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.StartStation));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.EndStation));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.Length));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, alc.StartPoint));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, alc.EndPoint));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 1));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, alaPt));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;
                        }
                        else if (alhElement is AlignmentHorizontalSpiral)
                        {
                            AlignmentHorizontalSpiral als = (AlignmentHorizontalSpiral)alhElement;

                            double alLen = als.Length;
                            double alMstaIn = als.StartStation;
                            double alMsta = alMstaIn + (alLen / 2);
                            Point2d alaPt = alh.GetPointAtStation(alMsta);

                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartStation));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndStation));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.Length));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, als.StartPoint));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, als.EndPoint));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 2));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, alaPt));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;

                        }
                        else if (alhElement is AlignmentHorizontalLine)
                        {
                            AlignmentHorizontalLine all = (AlignmentHorizontalLine)alhElement;

                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, all.StartStation));
                            elst.Add(new TypedValue((int)LispDataType.Double, all.EndStation));
                            elst.Add(new TypedValue((int)LispDataType.Double, all.Length));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, all.StartPoint));
                            elst.Add(new TypedValue((int)LispDataType.Point2d, all.EndPoint));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 0));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;

                        }

                        // Closes the outer list opened before the loop, so the caller gets one
                        // list of sublists.
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));

                    }

                    tr.Commit();

                    // A zero count returns nil even though list brackets may already be in the
                    // buffer, so an alignment with no recognised elements never comes back as an
                    // empty list.
                    if (elstCnt == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return (elst);
                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }

        /// <summary>
        /// Takes (handle point) and returns (station offset) for that plan point, measured against
        /// a horizontal alignment given directly or through a 3D alignment. The point may be 2D or
        /// 3D; a 3D point's Z is dropped before measuring.
        /// </summary>
        [LispFunction("smGetAlignmentStaOffAtPt")]
        public ResultBuffer smGetAlignmentStaOffAtPt(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            // Two arguments are required: the handle first and the point second, in that order.
            if (lbfr.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (2 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            // The nested test accepts a value that is either a 2D or a 3D point and rejects
            // anything else with a single message.
            if (tvs[1].TypeCode != (int)LispDataType.Point2d)
            {
                if (tvs[1].TypeCode != (int)LispDataType.Point3d)
                {
                    string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(1)).Value);
                    ed.WriteMessage("\n; error: bad argument type: 2D/3D point " + bad + " ");
                    return (null);
                }
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    ResultBuffer elst = new ResultBuffer();
                    // curPt is always set by one of the two branches below, because the type check
                    // above has already excluded every other type code.
                    Point2d curPt = new Point2d();

                    if (tvs[1].TypeCode == (int)LispDataType.Point2d)
                    {
                        curPt = (Point2d)((TypedValue)lbfr.GetValue(1)).Value;
                    }
                    else if (tvs[1].TypeCode == (int)LispDataType.Point3d)
                    {
                        Point3d bad3dPt = (Point3d)((TypedValue)lbfr.GetValue(1)).Value;
                        // Only X and Y are kept; for example, (10 20 5) is measured as (10 20),
                        // since the alignment query works in plan.
                        curPt = new Point2d(bad3dPt.X, bad3dPt.Y);
                    }

                    // Both values start at a not-found marker and change only if
                    // GetStationOffsetAtPoint runs and writes through its ref arguments.
                    double valSta = -9999.9999;
                    double valOff = -9999.9999;

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    AlignmentHorizontal alh = null;

                    if (dbobj is AlignmentHorizontal)
                    {
                        alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                    }
                    else if (dbobj is Alignment3d)
                    {
                        // The variable is named alv, but it holds the 3D alignment here; only its
                        // base horizontal alignment is used.
                        Alignment3d alv = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = alv.BaseHorizontalAlignment;
                        alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                    }

                    if (alh != null)
                    {
                        // The station and offset come back through the two ref parameters rather
                        // than a return value.
                        alh.GetStationOffsetAtPoint(curPt, ref valSta, ref valOff);
                    }


                    tr.Commit();
                    // Nil is returned only when both values still equal the marker; a result where
                    // just one of them happens to equal it is still returned.
                    if (valSta == -9999.9999 && valOff == -9999.9999)
                    {
                        return null;
                    }
                    else
                    {
                        // The pair is wrapped as a two-number list, station first and offset
                        // second.
                        elst.Add(new TypedValue((int)LispDataType.ListBegin));
                        elst.Add(new TypedValue((int)LispDataType.Double, valSta));
                        elst.Add(new TypedValue((int)LispDataType.Double, valOff));
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));
                        return (elst);
                    }

                }
            }
            catch
            {
                // This catch is silent: a non-hex handle, a missing object or a failed measurement
                // all return nil with no message.
                return (null);
            }
        }

        /// <summary>
        /// Does the reverse of smGetAlignmentStaOffAtPt: it takes (handle station offset) and
        /// returns the plan point (x y) at that station, moved sideways by the offset. Both numbers
        /// must carry the Lisp real type code; an integer such as 100 has a different code and is
        /// rejected, so callers pass 100.0.
        /// </summary>
        [LispFunction("smGetAlignmentPtAtStaOff")]
        public ResultBuffer smGetAlignmentPtAtStaOff(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (3 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            // Station and offset are checked separately so the message names whichever argument is
            // not a real.
            if (tvs[1].TypeCode != (int)LispDataType.Double)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + bad + " ");
                return (null);
            }

            if (tvs[2].TypeCode != (int)LispDataType.Double)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(2)).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    ResultBuffer elst = new ResultBuffer();


                    // The type checks above have already ensured both values are reals before
                    // these conversions run.
                    Double valSta = System.Convert.ToDouble(((TypedValue)lbfr.GetValue(1)).Value);
                    Double valOff = System.Convert.ToDouble(((TypedValue)lbfr.GetValue(2)).Value);

                    Point2d p2dOut = new Point2d();
                    // isGood2dOut records whether a point was produced; p2dOut's default value is
                    // never returned on its own.
                    bool isGood2dOut = false;

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    AlignmentHorizontal alh = null;
                    if (dbobj is AlignmentHorizontal)
                    {
                        alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                    }
                    else if (dbobj is Alignment3d)
                    {
                        Alignment3d alv = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = alv.BaseHorizontalAlignment;
                        alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);

                    }

                    if (alh != null)
                    {
                        // The on-alignment point is computed first for both cases, and a zero
                        // offset returns it unchanged with no tangent work.
                        Point2d p2dOut2 = alh.GetPointAtStation(valSta);

                        if (valOff == 0.0d)
                        {
                            p2dOut = p2dOut2;
                            isGood2dOut = true;
                        }
                        else
                        {
                            double curStartAngle = 0.0;

                            // The 2D station point is lifted to Z 0 because the closest-point and
                            // parameter calls below take 3D points.
                            Point3d curPt = new Point3d(p2dOut2.X, p2dOut2.Y, 0.0d);
                            Point3d pt0 = new Point3d(0.0d, 0.0d, 0.0d);

                            // Snapping back onto the curve gives a point at which
                            // GetParameterAtPoint can be evaluated.
                            curPt = alh.GetClosestPointTo(curPt, false);

                            double curdParam = alh.GetParameterAtPoint(curPt);
                            // The first derivative at that parameter gives the direction of travel
                            // along the alignment at the station.
                            Vector3d curdVect = alh.GetFirstDerivative(curdParam);
                            // A plane through the origin with a Z normal is the XY plane, so
                            // AngleOnPlane gives the plan angle of the direction vector, which is
                            // then passed through SMMath.NormR.
                            Plane plPerp = new Plane(pt0, new Vector3d(0.0d, 0.0d, 1.0d));

                            curStartAngle = SMMath.NormR(curdVect.AngleOnPlane(plPerp));

                            // The offset point is what SMPoints.Polar returns for the on-alignment
                            // point, the tangent angle less SMMath.DTR(90), and the distance
                            // valOff. The sign of the offset therefore decides which side of the
                            // alignment the point lands on.
                            Point3d p3dOut = SMPoints.Polar(curPt, (curStartAngle - SMMath.DTR(90)), valOff);
                            // Z is discarded; only plan coordinates are returned.
                            p2dOut = new Point2d(p3dOut.X, p3dOut.Y);
                            isGood2dOut = true;
                        }

                    }


                    tr.Commit();
                    if (isGood2dOut == false)
                    {
                        return null;
                    }
                    else
                    {
                        // The result is a two-number list (x y) of reals, not a Lisp point type
                        // code.
                        elst.Add(new TypedValue((int)LispDataType.ListBegin));
                        elst.Add(new TypedValue((int)LispDataType.Double, p2dOut.X));
                        elst.Add(new TypedValue((int)LispDataType.Double, p2dOut.Y));
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));
                        return (elst);
                    }

                }
            }
            catch
            {
                // This catch prints nothing, so an unknown handle or a station the alignment
                // rejects simply returns nil.
                return (null);
            }
        }

        /// <summary>
        /// Takes a 3D alignment handle and returns the handle text of its base horizontal
        /// alignment. Only 3D alignments are handled; a horizontal alignment's own handle, or any
        /// other object, returns nil.
        /// </summary>
        [LispFunction("smGetAlignmentHandle")]
        public string smGetAlignmentHandle(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // The default Handle stays in place for every object that is not a 3D
                    // alignment and becomes the nil signal after the commit.
                    Handle val = new Handle();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = al3d.BaseHorizontalAlignment;
                        // The base horizontal alignment is opened only to read its Handle; its
                        // geometry is not used.
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                        val = alh.Handle;
                    }

                    tr.Commit();
                    // A match with a new default Handle means the 3D branch never ran, so nil is
                    // returned.
                    if (val == new Handle())
                    {
                        return null;
                    }
                    else
                    {
                        // The inner catch returns nil silently, while the outer catch prints the
                        // exception message.
                        try
                        {
                            return (val.ToString());
                        }
                        catch
                        {
                            return (null);
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }

        /// <summary>
        /// Returns a list of handle strings, one for each vertical alignment attached to a
        /// horizontal alignment. The handle may name the horizontal alignment or a 3D alignment,
        /// whose base horizontal alignment is then used. The order follows the horizontal
        /// alignment's own index from 0 to VerticalAlignmentCount - 1.
        /// </summary>
        [LispFunction("smGetAlignmentVAHandles")]
        public ResultBuffer smGetAlignmentVAHandles(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // Handles are gathered first and turned into text only after the commit, so
                    // the output loop needs no open objects.
                    List<Handle> vhlist = new List<Handle>();
                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);

                    if (dbobj is AlignmentHorizontal)
                    {
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                        uint vaCnt = alh.VerticalAlignmentCount;

                        // The index runs from 0 to count - 1; a count of 3 visits 0, 1 and 2, and
                        // a count of 0 leaves the list empty.
                        for (uint vaVal = 0; vaVal < vaCnt; vaVal++)
                        {
                            ObjectId vaId = alh.get_VerticalAlignment(vaVal);
                            // Each vertical alignment is opened only to read its Handle; the cast
                            // assumes every id in this list opens as an AlignmentVertical.
                            AlignmentVertical p3dAva = (AlignmentVertical)tr.GetObject(vaId, OpenMode.ForRead);
                            Handle nextHandle = p3dAva.Handle;
                            vhlist.Add(nextHandle);
                        }
                    }
                    else if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = al3d.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                        uint vaCnt = alh.VerticalAlignmentCount;

                        for (uint vaVal = 0; vaVal < vaCnt; vaVal++)
                        {
                            ObjectId vaId = alh.get_VerticalAlignment(vaVal);
                            AlignmentVertical p3dAva = (AlignmentVertical)tr.GetObject(vaId, OpenMode.ForRead);
                            Handle nextHandle = p3dAva.Handle;
                            vhlist.Add(nextHandle);
                        }
                    }

                    tr.Commit();
                    // An empty list returns nil rather than an empty Lisp list.
                    if (vhlist.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        ResultBuffer rbVa = new ResultBuffer();
                        rbVa.Add(new TypedValue((int)LispDataType.ListBegin));

                        // Each handle becomes one text item inside a single list, for example
                        // ("2A" "2B").
                        foreach (Handle resHand in vhlist)
                        {
                            rbVa.Add(new TypedValue((int)LispDataType.Text, resHand.ToString()));
                        }
                        rbVa.Add(new TypedValue((int)LispDataType.ListEnd));
                        return rbVa;

                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }
        /// <summary>
        /// Follows the same pattern as smGetAlignmentVAHandles but lists the 3D alignments built on
        /// a horizontal alignment. Given a 3D alignment, the list comes from its base horizontal
        /// alignment, so related 3D alignments appear too.
        /// </summary>
        [LispFunction("smGetAlignment3dAHandles")]
        public ResultBuffer smGetAlignment3dAHandles(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // Handles collect here in index order, and that order carries through to the
                    // returned list.
                    List<Handle> ahlist = new List<Handle>();
                    
                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is AlignmentHorizontal)
                    {
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                        uint a3dCnt = alh.Alignment3dCount;

                        // The index runs over Alignment3dCount; a horizontal alignment with no 3D
                        // alignments skips the loop and the method returns nil.
                        for (uint a3dVal = 0; a3dVal < a3dCnt; a3dVal++)
                        {
                            ObjectId ava3dId = alh.get_Alignment3d(a3dVal);
                            Alignment3d p3dAva = (Alignment3d)tr.GetObject(ava3dId, OpenMode.ForRead);
                            Handle nextHandle = p3dAva.Handle;
                            ahlist.Add(nextHandle);
                        }
                    }
                    else if (dbobj is Alignment3d)
                    {
                        // From a 3D alignment, the base horizontal alignment is reached first and
                        // its list is read, exactly as in the branch above.
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = al3d.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                        uint a3dCnt = alh.Alignment3dCount;

                        for (uint a3dVal = 0; a3dVal < a3dCnt; a3dVal++)
                        {
                            ObjectId ava3dId = alh.get_Alignment3d(a3dVal);
                            Alignment3d p3dAva = (Alignment3d)tr.GetObject(ava3dId, OpenMode.ForRead);
                            Handle nextHandle = p3dAva.Handle;
                            ahlist.Add(nextHandle);
                        }
                    }



                    tr.Commit();
                    // Nil is returned for an empty list and for any handle that names neither
                    // alignment kind, since both leave ahlist empty.
                    if (ahlist.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        ResultBuffer rbA3d = new ResultBuffer();
                        rbA3d.Add(new TypedValue((int)LispDataType.ListBegin));

                        // Each 3D alignment handle is written as text, in the same order as the
                        // index loop visited them.
                        foreach (Handle resHand in ahlist)
                        {
                            rbA3d.Add(new TypedValue((int)LispDataType.Text, resHand.ToString()));
                        }
                        rbA3d.Add(new TypedValue((int)LispDataType.ListEnd));
                        return rbA3d;

                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }
        /// <summary>
        /// Returns a list of handle strings for the vertical alignment views linked to a horizontal
        /// alignment, given directly or through a 3D alignment's base horizontal alignment. It
        /// returns nil when there are none or the handle names some other object.
        /// </summary>
        [LispFunction("smGetAlignmentVAVHandles")]
        public ResultBuffer smGetAlignmentVAVHandles(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    List<Handle> vvhlist = new List<Handle>();
                    
                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);

                    if (dbobj is AlignmentHorizontal)
                    {
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(id, OpenMode.ForRead);
                        // VerticalAlignmentViewCount bounds the loop; each index yields one view
                        // id through get_VerticalAlignmentView.
                        uint vvaCnt = alh.VerticalAlignmentViewCount;

                        for (uint vvaVal = 0; vvaVal < vvaCnt; vvaVal++)
                        {
                            ObjectId vvaId = alh.get_VerticalAlignmentView(vvaVal);
                            // The cast assumes each id opens as an AlignmentViewVertical; any
                            // other type throws and the outer catch returns nil with a message.
                            AlignmentViewVertical p3dVva = (AlignmentViewVertical)tr.GetObject(vvaId, OpenMode.ForRead);
                            Handle nextHandle = p3dVva.Handle;
                            vvhlist.Add(nextHandle);
                        }
                    }
                    else if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId bhaId = al3d.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(bhaId, OpenMode.ForRead);
                        // The 3D branch reads the views of the base horizontal alignment, so its
                        // result matches a call made with that horizontal alignment's handle.
                        uint vvaCnt = alh.VerticalAlignmentViewCount;

                        for (uint vvaVal = 0; vvaVal < vvaCnt; vvaVal++)
                        {
                            ObjectId vvaId = alh.get_VerticalAlignmentView(vvaVal);
                            AlignmentViewVertical p3dVva = (AlignmentViewVertical)tr.GetObject(vvaId, OpenMode.ForRead);
                            Handle nextHandle = p3dVva.Handle;
                            vvhlist.Add(nextHandle);
                        }
                    }


                    tr.Commit();
                    // Zero views return nil rather than an empty list.
                    if (vvhlist.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        ResultBuffer rbVv = new ResultBuffer();
                        rbVv.Add(new TypedValue((int)LispDataType.ListBegin));

                        foreach (Handle resHand in vvhlist)
                        {
                            // Views are written as handle text in index order, inside one list.
                            rbVv.Add(new TypedValue((int)LispDataType.Text, resHand.ToString()));
                        }
                        rbVv.Add(new TypedValue((int)LispDataType.ListEnd));
                        return rbVv;

                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }
        }

        /// <summary>
        /// Describes a vertical alignment element by element as one list. Arcs and parabolas give
        /// (pviX pviY code startX startY span endX endY), with code 2 for an arc and 3 for a
        /// parabola; tangents give only (startX startY). The last element is followed by an extra
        /// (endX endY) pair, so the list also ends at the alignment's end point. Only a vertical
        /// alignment handle is accepted; anything else returns nil.
        /// </summary>
        [LispFunction("smGetVAlignmentData")]
        public ResultBuffer smGetVAlignmentData(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    ResultBuffer elst = new ResultBuffer();
                    // elstCnt counts elements written; an alignment whose elements match none of
                    // the three kinds returns nil even though brackets were added.
                    int elstCnt = 0;

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);
                        // As with horizontal alignments, the elements form a chain from
                        // FirstVAElementId to LastVAElementId through each element's
                        // NextElementId.
                        var firstElementId = alv.FirstVAElementId;
                        var lastElementId = alv.LastVAElementId;
                        ulong i = firstElementId;
                        AlignmentVerticalElement alhElement = null;

                        elst.Add(new TypedValue((int)LispDataType.ListBegin));

                        // The last element is not handled inside the loop; it is written after the
                        // loop so the closing end-point pair can be added to it.
                        while (i != lastElementId)
                        {
                            alhElement = alv.get_VAElement(i);
                            VAElementType elmType = alhElement.ElementType;

                            if (alhElement is AlignmentVerticalArc)
                            {
                                AlignmentVerticalArc alc = (AlignmentVerticalArc)alhElement;
                                // GetPVIAtCurve gives the intersection point that belongs to this
                                // curve, and its location is written first in the sublist.
                                AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(alc);
                                double dMin = alc.StartPoint.X;
                                double dMax = alc.EndPoint.X;
                                // The span is the X distance covered; for example, a start X of
                                // 120 and an end X of 200 give 80.
                                double dDelta = dMax - dMin;
                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                                // Code 2 marks an arc; the PVI X and Y come before it, and the
                                // start, span and end follow.
                                elst.Add(new TypedValue((int)LispDataType.Int32, 2));
                                elst.Add(new TypedValue((int)LispDataType.Double, dMin));
                                elst.Add(new TypedValue((int)LispDataType.Double, alc.StartPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, dDelta));
                                elst.Add(new TypedValue((int)LispDataType.Double, dMax));
                                elst.Add(new TypedValue((int)LispDataType.Double, alc.EndPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;
                            }
                            else if (alhElement is AlignmentVerticalParabola)
                            {
                                AlignmentVerticalParabola alp = (AlignmentVerticalParabola)alhElement;
                                AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(alp);
                                double dMin = alp.StartPoint.X;
                                double dMax = alp.EndPoint.X;
                                double dDelta = dMax - dMin;
                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                                // Code 3 marks a parabola; otherwise the sublist has the same nine
                                // items as an arc's.
                                elst.Add(new TypedValue((int)LispDataType.Int32, 3));
                                elst.Add(new TypedValue((int)LispDataType.Double, dMin));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.StartPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, dDelta));
                                elst.Add(new TypedValue((int)LispDataType.Double, dMax));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;
                            }
                            else if (alhElement is AlignmentVerticalTangent)
                            {
                                // A tangent contributes only its start, so consecutive entries
                                // chain: the next element's data picks up where this one ends.
                                AlignmentVerticalTangent als = (AlignmentVerticalTangent)alhElement;

                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;

                            }
                            // The next id is taken from the element just processed, whatever its
                            // kind, so unrecognised elements are skipped rather than ending the
                            // walk.
                            i = alhElement.NextElementId;
                        }

                        // After the loop, i equals the last id, so this reads the final element;
                        // each branch below writes its usual sublist plus the end pair.
                        alhElement = alv.get_VAElement(i);
                        VAElementType elmType3 = alhElement.ElementType;

                        if (alhElement is AlignmentVerticalArc)
                        {
                            AlignmentVerticalArc alc = (AlignmentVerticalArc)alhElement;
                            AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(alc);
                            double dMin = alc.StartPoint.X;
                            double dMax = alc.EndPoint.X;
                            double dDelta = dMax - dMin;
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 2));
                            elst.Add(new TypedValue((int)LispDataType.Double, dMin));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.StartPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, dDelta));
                            elst.Add(new TypedValue((int)LispDataType.Double, dMax));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            // This extra pair is the end point of the last element, added only
                            // here, so the caller sees the alignment's final point exactly once.
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.EndPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, alc.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;
                        }
                        else if (alhElement is AlignmentVerticalParabola)
                        {
                            AlignmentVerticalParabola alp = (AlignmentVerticalParabola)alhElement;
                            AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(alp);
                            double dMin = alp.StartPoint.X;
                            double dMax = alp.EndPoint.X;
                            double dDelta = dMax - dMin;
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 3));
                            elst.Add(new TypedValue((int)LispDataType.Double, dMin));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.StartPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, dDelta));
                            elst.Add(new TypedValue((int)LispDataType.Double, dMax));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;
                        }
                        else if (alhElement is AlignmentVerticalTangent)
                        {
                            AlignmentVerticalTangent als = (AlignmentVerticalTangent)alhElement;

                            // A final tangent writes its start as usual, then its end as a
                            // separate pair, just as the final curve branches do.
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;

                        }

                        // Closes the outer list that was opened before the element walk.
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));

                    }

                    tr.Commit();

                    if (elstCnt == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return (elst);
                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }


        }

        /// <summary>
        /// Returns a fuller per-element list for a vertical alignment, one sublist per element.
        /// Each sublist starts with (id previousId nextId code), with the ids passed through
        /// SMMath.smUlongToDouble; the code is 2 for an arc, 3 for a parabola and 1 for a tangent.
        /// Curves continue with start X and Y, end X and Y, GradeIn, GradeOut, the X and elevation
        /// of the zero-grade point, the PVI X and Y, and Length. Tangents continue with start and
        /// end X and Y, their slope twice, four nils in the zero-grade and PVI places, and their X
        /// span, so every sublist has fifteen items.
        /// </summary>
        [LispFunction("smGetVAlignmentELst")]
        public ResultBuffer smGetVAlignmentELst(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    ResultBuffer elst = new ResultBuffer();
                    int elstCnt = 0;

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);
                        var firstElementId = alv.FirstVAElementId;
                        var lastElementId = alv.LastVAElementId;
                        ulong i = firstElementId;
                        // lastEl starts at 0, so the first element reports 0 as its previous id;
                        // afterwards it holds the id of the element just written.
                        ulong lastEl = 0;
                        ulong nextEl = 0;
                        AlignmentVerticalElement alhElement = null;

                        elst.Add(new TypedValue((int)LispDataType.ListBegin));
                        alhElement = alv.get_VAElement(i);

                        while (i != lastElementId)
                        {
                            alhElement = alv.get_VAElement(i);
                            VAElementType elmType = alhElement.ElementType;
                            // The next id is read before the output is built because it is written
                            // into the sublist and then drives the loop.
                            nextEl = alhElement.NextElementId;
                            if (alhElement is AlignmentVerticalArc)
                            {
                                AlignmentVerticalArc als = (AlignmentVerticalArc)alhElement;
                                AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(als);
                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                // The element ids are ulong values; they pass through
                                // SMMath.smUlongToDouble so they can be sent as Lisp reals.
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(i)));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(lastEl)));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(nextEl)));
                                elst.Add(new TypedValue((int)LispDataType.Int32, 2));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.GradeIn));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.GradeOut));
                                double dLenV = als.Length;
                                // The entry grade is a percent slope from the start point to the
                                // PVI; for example, a start of (0, 10) and a PVI of (50, 11) give
                                // 1 / 50 * 100 = 2.
                                double dEGrdI = (pviCur.Location.Y - als.StartPoint.Y) / (pviCur.Location.X - als.StartPoint.X) * 100.0;
                                // The exit grade runs from the PVI to the end; for example, a PVI
                                // of (50, 11) and an end of (100, 10) give -1 / 50 * 100 = -2.
                                double dEGrdO = (als.EndPoint.Y - pviCur.Location.Y) / (als.EndPoint.X - pviCur.Location.X) * 100.0;
                                // This is the distance from the start to where the grade passes
                                // zero, taking the grade to change evenly over Length: -g1 / ((g2
                                // - g1) / L). With g1 = 2, g2 = -2 and Length 100, it is -2 /
                                // (-0.04) = 50.
                                double alDif = -1.0 * dEGrdI / ((dEGrdO - dEGrdI) / dLenV);
                                // Adding the start X turns the distance into an absolute X, for
                                // example 50 + 0 = 50; the arc branch sends it straight to
                                // GetElevationAt with no range test.
                                double alMstaV = (alDif + als.StartPoint.X);
                                double alRlElev = alv.GetElevationAt(alMstaV);
                                elst.Add(new TypedValue((int)LispDataType.Double, alMstaV));
                                elst.Add(new TypedValue((int)LispDataType.Double, alRlElev));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.Length));

                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;
                            }
                            else if (alhElement is AlignmentVerticalParabola)
                            {
                                AlignmentVerticalParabola alp = (AlignmentVerticalParabola)alhElement;
                                AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(alp);
                                double dLenV = alp.Length;
                                // The parabola uses the same grade arithmetic as the arc, computed
                                // before the sublist is opened so the end-X test below can choose
                                // what to write.
                                double dEGrdI = (pviCur.Location.Y - alp.StartPoint.Y) / (pviCur.Location.X - alp.StartPoint.X) * 100.0;
                                double dEGrdO = (alp.EndPoint.Y - pviCur.Location.Y) / (alp.EndPoint.X - pviCur.Location.X) * 100.0;
                                double alDif = -1.0 * dEGrdI / ((dEGrdO - dEGrdI) / dLenV);
                                double alMstaV = (alDif + alp.StartPoint.X);
                                double alMstaE = alp.EndPoint.X;
                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(i)));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(lastEl)));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(nextEl)));
                                elst.Add(new TypedValue((int)LispDataType.Int32, 3));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.StartPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.StartPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.GradeIn));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.GradeOut));
                                // The zero-grade point is written only when it lies before the end
                                // X; otherwise both items become nil. A NaN result, as when both
                                // grades are zero, fails the comparison and also gives nils.
                                if (alMstaV < alMstaE)
                                {
                                    double alRlElev = alv.GetElevationAt(alMstaV);
                                    elst.Add(new TypedValue((int)LispDataType.Double, alMstaV));
                                    elst.Add(new TypedValue((int)LispDataType.Double, alRlElev));
                                }
                                else
                                {
                                    // LispDataType.Nil items keep the sublist at fifteen positions
                                    // so callers can read items by position.
                                    elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                    elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                }
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, alp.Length));

                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;
                            }
                            else if (alhElement is AlignmentVerticalTangent)
                            {
                                AlignmentVerticalTangent als = (AlignmentVerticalTangent)alhElement;

                                elst.Add(new TypedValue((int)LispDataType.ListBegin));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(i)));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(lastEl)));
                                elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(nextEl)));
                                elst.Add(new TypedValue((int)LispDataType.Int32, 1));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.Y));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.X));
                                elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.Y));
                                // The tangent's slope is a plain ratio, not a percent like the
                                // curve grades; for example, from (0, 10) to (40, 12) it is 2 / 40
                                // = 0.05, and the X span of 40 goes last.
                                double dApDlX = als.EndPoint.X - als.StartPoint.X;
                                double dApDlY = als.EndPoint.Y - als.StartPoint.Y;
                                double dSlExX = dApDlY / dApDlX;
                                elst.Add(new TypedValue((int)LispDataType.Double, dSlExX));
                                // The same slope fills both grade positions, since a straight
                                // tangent enters and leaves at one grade.
                                elst.Add(new TypedValue((int)LispDataType.Double, dSlExX));
                                // Four nils stand in the zero-grade and PVI places that only
                                // curves fill.
                                elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                elst.Add(new TypedValue((int)LispDataType.Double, dApDlX));


                                elst.Add(new TypedValue((int)LispDataType.ListEnd));
                                elstCnt++;

                            }
                            // Shifting the ids here makes the current element the next one's
                            // previous element.
                            lastEl = i;
                            i = nextEl;
                        }

                        // The last element is read after the loop, as in smGetVAlignmentData, and
                        // written with the same fifteen-item layouts.
                        alhElement = alv.get_VAElement(i);
                        VAElementType elmType3 = alhElement.ElementType;

                        if (alhElement is AlignmentVerticalArc)
                        {
                            AlignmentVerticalArc als = (AlignmentVerticalArc)alhElement;
                            AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(als);
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(i)));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(lastEl)));
                            // The final element's next id is written as 0 rather than read from
                            // the element, which marks the end of the chain for the caller.
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(0)));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 2));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.GradeIn));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.GradeOut));
                            double dLenV = als.Length;
                            double dEGrdI = (pviCur.Location.Y - als.StartPoint.Y) / (pviCur.Location.X - als.StartPoint.X) * 100.0;
                            double dEGrdO = (als.EndPoint.Y - pviCur.Location.Y) / (als.EndPoint.X - pviCur.Location.X) * 100.0;
                            double alDif = -1.0 * dEGrdI / ((dEGrdO - dEGrdI) / dLenV);
                            double alMstaV = (alDif + als.StartPoint.X);
                            double alRlElev = alv.GetElevationAt(alMstaV);
                            elst.Add(new TypedValue((int)LispDataType.Double, alMstaV));
                            elst.Add(new TypedValue((int)LispDataType.Double, alRlElev));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.Length));

                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;
                        }
                        else if (alhElement is AlignmentVerticalParabola)
                        {
                            AlignmentVerticalParabola alp = (AlignmentVerticalParabola)alhElement;
                            AlignmentVerticalPVI pviCur = alv.GetPVIAtCurve(alp);
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(i)));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(lastEl)));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(0)));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 3));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.StartPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.StartPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.EndPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.GradeIn));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.GradeOut));
                            double dLenV = alp.Length;
                            double dEGrdI = (pviCur.Location.Y - alp.StartPoint.Y) / (pviCur.Location.X - alp.StartPoint.X) * 100.0;
                            double dEGrdO = (alp.EndPoint.Y - pviCur.Location.Y) / (alp.EndPoint.X - pviCur.Location.X) * 100.0;
                            double alDif = -1.0 * dEGrdI / ((dEGrdO - dEGrdI) / dLenV);
                            double alMstaV = (alDif + alp.StartPoint.X);
                            // This is the same end-X test as inside the loop, so a final parabola
                            // whose zero-grade point lies at or past its end gets two nils.
                            if (alMstaV < alp.EndPoint.X)
                            {
                                double alRlElev = alv.GetElevationAt(alMstaV);
                                elst.Add(new TypedValue((int)LispDataType.Double, alMstaV));
                                elst.Add(new TypedValue((int)LispDataType.Double, alRlElev));
                            }
                            else
                            {
                                elst.Add(new TypedValue((int)LispDataType.Nil, false));
                                elst.Add(new TypedValue((int)LispDataType.Nil, false));
                            }
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, pviCur.Location.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, alp.Length));

                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;
                        }
                        else if (alhElement is AlignmentVerticalTangent)
                        {
                            AlignmentVerticalTangent als = (AlignmentVerticalTangent)alhElement;
                            elst.Add(new TypedValue((int)LispDataType.ListBegin));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(i)));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(lastEl)));
                            elst.Add(new TypedValue((int)LispDataType.Double, SMMath.smUlongToDouble(0)));
                            elst.Add(new TypedValue((int)LispDataType.Int32, 1));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.StartPoint.Y));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.X));
                            elst.Add(new TypedValue((int)LispDataType.Double, als.EndPoint.Y));
                            double dApDlX = als.EndPoint.X - als.StartPoint.X;
                            double dApDlY = als.EndPoint.Y - als.StartPoint.Y;
                            double dSlExX = dApDlY / dApDlX;
                            elst.Add(new TypedValue((int)LispDataType.Double, dSlExX));
                            elst.Add(new TypedValue((int)LispDataType.Double, dSlExX));
                            elst.Add(new TypedValue((int)LispDataType.Nil, false));
                            elst.Add(new TypedValue((int)LispDataType.Nil, false));
                            elst.Add(new TypedValue((int)LispDataType.Nil, false));
                            elst.Add(new TypedValue((int)LispDataType.Nil, false));
                            elst.Add(new TypedValue((int)LispDataType.Double, dApDlX));

                            elst.Add(new TypedValue((int)LispDataType.ListEnd));
                            elstCnt++;

                        }

                        // Closes the outer list, so the result is one list holding a sublist per
                        // element.
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));

                    }

                    tr.Commit();

                    if (elstCnt == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return (elst);
                    }

                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return (null);
            }


        }

        /// <summary>
        /// Takes (handle station) for a vertical alignment and returns the elevation GetElevationAt
        /// gives at that station, or nil. The station must carry the Lisp real type code, so an
        /// integer such as 250 is rejected while 250.0 is accepted.
        /// </summary>
        [LispFunction("smGetVAlignmentElevation")]
        public double? smGetVAlignmentElevation(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (2 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            if (tvs[1].TypeCode != (int)LispDataType.Double)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
            // The station is converted before the try; the type check above has already ensured it
            // is a real.
            double evalDist = System.Convert.ToDouble(((TypedValue)lbfr.GetValue(1)).Value);
            // dElev is a not-found marker set outside the try and replaced only for a vertical
            // alignment; the marker check after the commit turns it into nil.
            double dElev = -9999.9999;

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);
                    List<string> insList = new List<string>();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);

                    // Only a vertical alignment is evaluated; a 3D or horizontal alignment handle
                    // leaves the marker in place.
                    if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);

                        dElev = alv.GetElevationAt(evalDist);

                    }

                    tr.Commit();
                    // An untouched marker returns nil; otherwise the elevation is returned as a
                    // Lisp real.
                    if (dElev == -9999.9999)
                    {
                        return null;
                    }
                    else
                    {
                        return (dElev);



                    }

                }
            }
            catch
            {
                // This catch is silent, so a station GetElevationAt rejects, or a bad handle,
                // returns nil with no message.
                return (null);
            }
        }

        /// <summary>
        /// Takes a vertical alignment handle and returns the pair (name ""), like
        /// smGet3dAlignmentName but reading the vertical alignment directly. It returns nil for any
        /// other object or for a null or empty name.
        /// </summary>
        [LispFunction("smGetVAlignmentName")]
        public ResultBuffer smGetVAlignmentName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    string val = null;
                    // The second text in the pair is always empty, which keeps the result the same
                    // shape as smGet3dAlignmentName's.
                    string inStr = "";
                    List<string> insList = new List<string>();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);
                        // Retrieve the alignment name property value.
                        val = alv.Name;
                    }

                    tr.Commit();
                    // A wrong-type handle leaves val null and an unnamed alignment leaves it
                    // empty; both return nil.
                    if (val == null || val == "")
                    {
                        return null;
                    }
                    else
                    {
                        ResultBuffer elst = new ResultBuffer();

                        // The name and the empty text go into one bracketed list of two strings.
                        elst.Add(new TypedValue((int)LispDataType.ListBegin));
                        elst.Add(new TypedValue((int)LispDataType.Text, val));
                        elst.Add(new TypedValue((int)LispDataType.Text, inStr));
                        elst.Add(new TypedValue((int)LispDataType.ListEnd));
                        return (elst);
                    }

                }
            }
            catch
            {
                return (null);
            }
        }

        /// <summary>
        /// Returns the handle text of the base horizontal alignment for either a vertical alignment
        /// or a 3D alignment; both branches read BaseHorizontalAlignment and end at the same kind
        /// of object.
        /// </summary>
        [LispFunction("smGetVAlignmentHAlignmentHandle")]
        public string smGetVAlignmentHAlignmentHandle(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    // The default Handle marks that neither branch ran, as in the other
                    // handle-returning methods.
                    Handle val = new Handle();

                    List<string> insList = new List<string>();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);
                        // The vertical alignment keeps its own BaseHorizontalAlignment id, so no
                        // 3D alignment is needed to reach the horizontal alignment.
                        ObjectId ahaId = alv.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(ahaId, OpenMode.ForRead);
                        val = alh.Handle;
                    }
                    else if (dbobj is Alignment3d)
                    {
                        Alignment3d al3d = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId ahaId = al3d.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(ahaId, OpenMode.ForRead);
                        val = alh.Handle;
                    }

                    tr.Commit();
                    // An untouched default Handle, from a horizontal alignment or any other
                    // object, returns nil.
                    if (val == new Handle())
                    {
                        return null;
                    }
                    else
                    {
                        try
                        {
                            return (val.ToString());
                        }
                        catch
                        {
                            return (null);
                        }
                    }

                }
            }
            catch
            {
                // This catch is silent, unlike smGetAlignmentHandle's, so failures here print
                // nothing.
                return (null);
            }
        }

        /// <summary>
        /// Finds the 3D alignment that uses a given vertical alignment by scanning every 3D
        /// alignment on its base horizontal alignment and comparing vertical alignment handles. If
        /// none matches, it returns the handle of the vertical alignment's base surface instead, so
        /// the text may name a TIN surface rather than a 3D alignment. Only a vertical alignment
        /// handle is handled; anything else returns nil.
        /// </summary>
        [LispFunction("smGetVAlignment3dAlignmentHandle")]
        public string smGetVAlignment3dAlignmentHandle(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    Handle val = new Handle();

                    List<string> insList = new List<string>();

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);

                        // The handle is saved before the loop because alv is reused as a scratch
                        // variable for each candidate's vertical alignment.
                        Handle alvHand = alv.Handle;

                        ObjectId ahaId = alv.BaseHorizontalAlignment;
                        AlignmentHorizontal alh = (AlignmentHorizontal)tr.GetObject(ahaId, OpenMode.ForRead);
                        uint a3dCnt = alh.Alignment3dCount;
                        uint vaCnt = alh.VerticalAlignmentCount;

                        // The loop does not stop at a match; if several 3D alignments share this
                        // vertical alignment, the last one in index order wins.
                        for (uint a3d = 0; a3d < a3dCnt; a3d++)
                        {
                            ObjectId a3did = alh.get_Alignment3d(a3d);
                            Alignment3d a3d3d = (Alignment3d)tr.GetObject(a3did, OpenMode.ForRead);
                            ObjectId a3dvaid = a3d3d.VerticalAlignment;
                            alv = (AlignmentVertical)tr.GetObject(a3dvaid, OpenMode.ForRead);
                            Handle a3dvaidHand = alv.Handle;
                            // Handles are compared rather than object references because each
                            // candidate's vertical alignment is opened afresh through its own id.
                            if (alvHand == a3dvaidHand)
                            {
                                val = a3d3d.Handle;
                            }
                        }

                        // A value still equal to the default Handle means no 3D alignment on the
                        // horizontal alignment matched.
                        if (val == new Handle())
                        {
                            // alv is reopened from the original id because the loop left it
                            // pointing at the last candidate's vertical alignment; reading
                            // BaseSurface from that object would give a different surface.
                            alv = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);
                            ObjectId srfId = alv.BaseSurface;
                            // The cast assumes the base surface is a TinSurfaceStatic; any other
                            // type throws, and the silent catch returns nil.
                            TinSurfaceStatic srf = (TinSurfaceStatic)tr.GetObject(srfId, OpenMode.ForRead);
                            val = srf.Handle;
                        }
                    }

                    tr.Commit();
                    // After both steps, a default Handle means there was no matching 3D alignment
                    // and no surface handle, or the object was not a vertical alignment.
                    if (val == new Handle())
                    {
                        return null;
                    }
                    else
                    {
                        try
                        {
                            return (val.ToString());
                        }
                        catch
                        {
                            return (null);
                        }
                    }

                }
            }
            catch
            {
                return (null);
            }
        }

        /// <summary>
        /// Returns the Type of a vertical alignment as the enum's member name, reading the vertical
        /// alignment directly or through a 3D alignment's VerticalAlignment id. Any other object
        /// returns nil.
        /// </summary>
        [LispFunction("smGetVA3AlignmentType")]
        public string smGetVA3AlignmentType(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            Array lbfr = resBuf.AsArray();
            if (lbfr.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            }

            if (1 < lbfr.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] tvs = resBuf.AsArray();
            if (tvs[0].TypeCode != (int)LispDataType.Text)
            {
                string bad = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + bad + " ");
                return (null);
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handle = System.Convert.ToString(((TypedValue)lbfr.GetValue(0)).Value);

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ln = System.Convert.ToInt64(handle, 16);
                    Handle hn = new Handle(ln);

                    string val = null;

                    ObjectId id = db.GetObjectId(false, hn, 0);
                    DBObject dbobj = tr.GetObject(id, OpenMode.ForRead);
                    // The 3D check comes first and the branches exclude each other, so a handle
                    // gives at most one type.
                    if (dbobj is Alignment3d)
                    {
                        Alignment3d al3D = (Alignment3d)tr.GetObject(id, OpenMode.ForRead);
                        ObjectId valId = al3D.VerticalAlignment;
                        AlignmentVertical alV = (AlignmentVertical)tr.GetObject(valId, OpenMode.ForRead);
                        var alvType = alV.Type;
                        // ToString on the enum value gives its member name, so callers compare
                        // text rather than numbers.
                        val = alvType.ToString();
                    }
                    else if (dbobj is AlignmentVertical)
                    {
                        AlignmentVertical alV = (AlignmentVertical)tr.GetObject(id, OpenMode.ForRead);
                        var alvType = alV.Type;
                        val = alvType.ToString();
                    }

                    tr.Commit();
                    // val stays null for a horizontal alignment or any other object, and that null
                    // becomes nil here.
                    if ((val == null) || (val == ""))
                    {
                        return null;
                    }
                    else
                    {
                        return (val);
                    }

                }
            }
            catch
            {
                // This catch is silent, so a bad handle or an unexpected object type returns nil
                // without a message.
                return (null);
            }
        }


    }
}
