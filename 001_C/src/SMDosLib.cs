/*
 * Exposes file-system, clipboard and Windows dialog operations to AutoLISP. Each public static
 * method is registered under a Lisp name by its LispFunction attribute and receives the call's
 * arguments as a ResultBuffer. Every function checks the argument count and most check each
 * TypeCode in order. When a check fails, the function prints an AutoLISP-style "; error:" line on
 * the active editor and returns null, false or -1. List results are built flat by bracketing Text
 * and Int16 values with ListBegin, ListEnd and DottedPair markers. Functions taking a file pattern
 * split it with ParsePath, whose results land in two shared static fields that callers copy out at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using System.Windows.Forms;
using System.IO;

namespace VellaVo.ACADTools
{
    /// <summary>
    /// Holds only static members. The one piece of shared state is the pair of fields written by
    /// ParsePath, so every caller copies txtPath and txtFileSpec right after its own ParsePath
    /// call, before anything else can overwrite them.
    /// </summary>
    class SMDosLib
    {
        /// <summary>
        /// Opens a folder picker rooted at My Computer and returns the chosen folder path. Up to
        /// four arguments are read by position: the first must be a string but its text is not
        /// used, the second preselects a folder, and the third replaces the description. The mere
        /// presence of a fourth, of any type or value, turns on the New Folder button. For example
        /// (SMDOS_GETDIR "x" "C:\\Dwg" "Pick output") opens at C:\\Dwg with that prompt. Any count
        /// or type error prints a message and returns nil before the dialog appears.
        /// </summary>
        [LispFunction("SMDOS_GETDIR")]
        public static string SMDOS_GETDIR(ResultBuffer resBuf)
        {
            // Returns:    the Directory dialog selection.
            //             nil if the dialog is cancelled.

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The editor is used only to print argument errors; it belongs to the active document,
            // so messages appear on that document's command line.
            Editor acEd = acDoc.Editor;

            // Also holds the result; it is returned only after the user confirms with OK.
            string strPath = "";

            ResultBuffer saveRb = new ResultBuffer();

            // Defaults that hold when the matching optional argument is absent: the description
            // text below and no New Folder button.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Select a folder";
            folderBrowserDialog.ShowNewFolderButton = false;

            DialogResult result;
            // A null buffer is how a call with no arguments arrives; it skips all validation and
            // shows the dialog with the defaults.
            if ((resBuf == null))
            {
                // None of the optional arguments is given
                folderBrowserDialog.SelectedPath = strPath;
            }
            else
            {
                // The same buffer is read twice as an array: resArray serves the GetValue reads
                // and trT the TypeCode checks; both hold the same elements in the same order.
                Array resArray = resBuf.AsArray();
                int iLength = resArray.Length;

                // Counts above four are rejected before any type is checked, so (SMDOS_GETDIR 1 2
                // 3 4 5) reports too many arguments rather than a bad type.
                if (4 < iLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] trT = resBuf.AsArray();

                // *------ Checking type of arguments ------*
                //
                if ((1 == iLength) || (2 == iLength) || (3 == iLength) || (4 == iLength))
                {
                    // Runs for every count from 1 to 4. The offending value is formatted with the
                    // invariant culture, so a real 1.5 is printed as 1.5 regardless of the
                    // system's decimal separator.
                    if (trT[0].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                        return null;
                    }
                }
                // Each later block fires only when enough arguments were passed, so the checks
                // stack up. With three arguments the first, second and third are each checked and
                // applied in turn, and the first failing one ends the call.
                if ((2 == iLength) || (3 == iLength) || (4 == iLength))
                {
                    if (trT[1].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                        return null;
                    }

                    // No existence check is made here; whatever string is passed becomes the
                    // initial selection.
                    folderBrowserDialog.SelectedPath = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((3 == iLength) || (4 == iLength))
                {
                    if (trT[2].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                        return null;
                    }

                    // Replaces the default prompt set before the argument checks.
                    folderBrowserDialog.Description = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                // Only the count is tested: the fourth value itself is never read, so nil, 0 or a
                // string all enable the button.
                if (4 == iLength)
                {
                    folderBrowserDialog.ShowNewFolderButton = true;
                }
            }
            // Open at "My Computer"
            folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;

            // Blocks until the user closes the dialog; every property, including RootFolder, has
            // to be set before this call to affect what is shown.
            result = folderBrowserDialog.ShowDialog();

            // Any other result, such as Cancel or closing the window, falls through to the null
            // return, which Lisp sees as nil.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                strPath = folderBrowserDialog.SelectedPath;
                return strPath;
            }

            return null;
        }

        /// <summary>
        /// Lists the plain file names matching one path spec in a single directory, sorted, as a
        /// Lisp list of strings; subdirectories are not searched. The spec is split by ParsePath.
        /// "C:\\Dwg\\*.dwg" searches C:\\Dwg for *.dwg, "C:\\Dwg\\" lists every file there, and a
        /// bare "*.dwg" searches the default folder ParsePath picks. An empty match and a failure
        /// both return nil, so a Lisp caller cannot tell them apart.
        /// </summary>
        [LispFunction("SMDOS_DIR")]
        public static ResultBuffer SMDOS_DIR(ResultBuffer resBuf)
        {
            // Summary:    Reads the list of files from the path and file filter.
            // Arguments:  path_spec: the Full Path and File Spec.
            // Returns:    List of file names found;
            //             nil if none was found or an error occurs.

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only for the error lines printed during argument validation.
            Editor acEd = acDoc.Editor;

            // Collects the result list; it stays empty unless at least one file matches.
            ResultBuffer saveRb = new ResultBuffer();

            string strPath = "";
            string strFileSpec = "";

            string theDir = null;

            // Both a null buffer and an empty array mean no argument, so both paths print the same
            // too-few message.
            if ((resBuf == null))
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1)
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            // Exactly one argument is accepted; a second one, of any type, is an error.
            if (1 < resArray.Length)
            {
                // Too many arguments...
                acEd.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return null;
            }

            // Retrieves the path and file spec...
            strPath = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // At SMDOS, the parameter "filespec" may contain
            // the whole path along with the file spec... Then:
            //
            ParsePath(strPath);

            // Copied out immediately because txtPath and txtFileSpec are shared statics that the
            // next ParsePath call overwrites.
            theDir = txtPath;
            strFileSpec = txtFileSpec;

            // *------ Read the directory ------*
            //    
            try
            {
                // Get the list of files without quotes...
                string[] arrFilesFull = Directory.GetFiles(theDir, strFileSpec, System.IO.SearchOption.TopDirectoryOnly);

                // Iterate through list of files...
                if (arrFilesFull.Length != 0)
                {
                    // Sort in ascending order...
                    Array.Sort(arrFilesFull);

                    // Sorting the full paths also orders the names, since every entry shares the
                    // same directory prefix.
                    string strFile;
                    // aux variable
                    int iF, iFiles = arrFilesFull.Length;

                    // New list...
                    saveRb.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Builds the flat sequence ListBegin, one Text per file, ListEnd, which Lisp
                    // receives as a list such as ("a.dwg" "b.dwg").
                    for (iF = 0; iF < iFiles; iF++)
                    {
                        // Get the basename (with extension)...
                        strFile = arrFilesFull[iF];
                        // Strips the directory so only the name with extension is returned, e.g.
                        // C:\\Dwg\\a.dwg becomes a.dwg.
                        strFile = Path.GetFileName(strFile);

                        saveRb.Add(new TypedValue((int)LispDataType.Text, strFile));
                    }
                    // End list...                        
                    saveRb.Add(new TypedValue((int)LispDataType.ListEnd));

                    // Returns *saveRb*...
                    return saveRb;
                }
            }
            catch
            {
                // Any exception from the directory read, such as a missing folder, an invalid
                // pattern or denied access, returns nil without printing anything.
                return null;
            }

            // Returns bad...
            return null;
        }

        /// <summary>
        /// Returns the given folder followed by every folder beneath it at any depth, each with a
        /// trailing backslash, as one Lisp list of strings. For C:\\A holding B and B\\C the result
        /// is ("C:\\A\\" "C:\\A\\B\\" "C:\\A\\B\\C\\"). Only one string argument is accepted. A
        /// folder with no subfolders, a missing folder or any read error yields nil.
        /// </summary>
        [LispFunction("SMDOS_DIRTREE")]
        public static ResultBuffer SMDOS_DIRTREE(ResultBuffer resBuf)
        {

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only to print the argument errors below.
            Editor acEd = acDoc.Editor;

            // Stays empty unless at least one subfolder is found.
            ResultBuffer saveRb = new ResultBuffer();

            string strPath = "";

            // A call with no arguments arrives as a null buffer.
            if ((resBuf == null))
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            Array resArray = resBuf.AsArray();
            // An empty array is treated like a null buffer.
            if (resArray.Length < 1)
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            // A second argument, of any type, is rejected.
            if (1 < resArray.Length)
            {
                // Too many arguments...
                acEd.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            // Second view of the same arguments, used only for the TypeCode check.
            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                // The invalid value is echoed in the message using invariant-culture formatting.
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return null;
            }

            // Retrieves the path...
            strPath = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // *------ Read the directory ------*
            //    
            try
            {
                // Get the list of directories without quotes...
                string[] arrDirsFull = Directory.GetDirectories(strPath, "*", System.IO.SearchOption.AllDirectories);

                // Iterate through list of directories...
                if (arrDirsFull.Length != 0)
                {
                    // On AutoCAD and DOS, paths always ends with a separator...
                    if (!strPath.EndsWith("\\")) { strPath = strPath + "\\"; }

                    // New list...
                    saveRb.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Write path within list...
                    saveRb.Add(new TypedValue((int)LispDataType.Text, strPath));

                    // Sort in ascending order...
                    Array.Sort(arrDirsFull);

                    // The root path was added first, before sorting, so the sort only reorders the
                    // subfolders that follow it in the list.
                    string strDir;

                    // aux variable
                    int iD, iDirs = arrDirsFull.Length;
                    // Each entry is the full path returned by the recursive search, not a name
                    // relative to the root.
                    for (iD = 0; iD < iDirs; iD++)
                    {
                        // Adds new separator...
                        strDir = arrDirsFull[iD] + "\\";

                        // Every subfolder is emitted as Text with a backslash appended, matching
                        // the form given to the root entry.
                        saveRb.Add(new TypedValue((int)LispDataType.Text, strDir));
                    }
                    // End list...                        
                    saveRb.Add(new TypedValue((int)LispDataType.ListEnd));

                    // Returns *saveRb*...
                    return saveRb;
                }
            }
            catch
            {
                // Any exception from the recursive read, for instance a nested folder that cannot
                // be opened, abandons the whole listing and returns nil.
                return null;
            }

            // Returns bad...
            return null;
        }

        /// <summary>
        /// Queries or sets the read-only, hidden, system and archive attributes of every file
        /// matching a path spec in one directory. It returns one (name . code) pair per file,
        /// sorted by name. The code is a sum of 1 read-only, 2 hidden, 4 system and 8 archive, so
        /// (SMDOS_ATTRIB "C:\\Dwg\\*.dwg" 3) makes each match read-only and hidden. Without a
        /// second argument the current flags are read instead. With no arguments at all, the
        /// default folder from ParsePath and *.* are used.
        /// </summary>
        [LispFunction("SMDOS_ATTRIB")]
        public static ResultBuffer SMDOS_ATTRIB(ResultBuffer resBuf)
        {
            // Summary:    Reads the attributes of the file selected or the filemask given.
            //             It also performs a change of attribute.
            //             If the filemask contains wildcards, it returns the attributes for
            //             each one of the files found, if any.
            // Arguments:  path_spec: Path and File specification to be evaluated;
            //             attribute: Attribute code to be set, given in integer hexadecimal
            //                        form (0x0000, 0x0001, 0x0002, ...).
            //                        If this argument is missing, this function does not
            //                        try to change the attribute - it remains the same (Query mode).
            // Returns:    List of (file . attribute code) pairs, one for each file;
            //                        Nil if an error occurs (e.g. PATH_SPEC is invalid or
            //                        does not exists, in read/query mode; or PATH_SPEC
            //                        is invalid or file does not exists, in write mode).
            //

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only for the argument error messages.
            Editor acEd = acDoc.Editor;

            // Receives the pair list; it stays empty when nothing matches.
            ResultBuffer saveRb = new ResultBuffer();

            string strPath = "";
            string strFileSpec = "";

            Array resArray = null;
            TypedValue[] trT = null;

            // -1 serves both as the starting value in query mode and as the code reported for flag
            // combinations outside the table.
            int iAttrib = -1;
            // Set only when a valid second argument is present; this flag alone selects set mode
            // over query mode.
            bool blSet = false;
            // Stays 0 for the no-argument call, where neither argument block runs.
            int iLength = 0;

            // No arguments: ParsePath with an empty string yields the default folder and the
            // pattern *.*.
            if ((resBuf == null))
            {
                // None of the optional arguments is given
                // Default filemask...
                ParsePath("");
                strPath = txtPath;
                strFileSpec = txtFileSpec;
            }
            else
            {
                // Two views of the same arguments: resArray for values, trT for type codes.
                resArray = resBuf.AsArray();
                trT = resBuf.AsArray();

                // Number of arguments...
                iLength = resArray.Length;

                // *------ Checking number of arguments ------*
                //
                if (2 < iLength)
                {
                    // Only a path spec and an attribute code are accepted.
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                // *------ Checking type of arguments ------*
                //
                if ((1 == iLength) || (2 == iLength))
                {
                    // The path spec must be a string whether or not an attribute code follows.
                    if (trT[0].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                        return null;
                    }

                    // Path given...
                    strPath = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

                    // The parameter "path_spec" may contain
                    // the whole path along with the file spec... Then:
                    //
                    ParsePath(strPath);

                    // The shared ParsePath results are copied out straight away; from here on
                    // strPath holds the parsed directory, not the original argument.
                    strPath = txtPath;
                    strFileSpec = txtFileSpec;
                }

                // Attribute given...
                if (2 == iLength)
                {
                    // Only a Lisp integer passes; a real such as 3.0 arrives with a different type
                    // code and is rejected.
                    if (trT[1].TypeCode != (short)(LispDataType.Int16))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: fixnump: \"" + strArg1 + "\" ");
                        return null;
                    }

                    // The integer is round-tripped through its text and parsed as decimal. So 11
                    // stays 11, meaning archive, hidden and read-only (8 + 2 + 1).
                    string strArg1Val = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

                    // Convert string (decimal) to int...
                    iAttrib = System.Convert.ToInt16(strArg1Val);

                    // It says set new attribute!
                    blSet = true;

                    // *------ Checking value of attribute ------*

                    if ((iAttrib < -1) || (+15 < iAttrib))
                    {
                        // Values outside -1..15 are rejected before any file is touched. -1 passes
                        // and enables set mode, but no branch below matches it, so files keep
                        // their flags and each pair reports -1.
                        string strArg2 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

                        acEd.WriteMessage("\n; error: bad argument value: bit mode: \"" + strArg2 + "\" ");
                        return null;
                    }
                }
            }

            // *------ Read the files ------*
            //    
            try
            {
                // Get the list of files without quotes...
                string[] arrFilesFull = Directory.GetFiles(strPath, strFileSpec, System.IO.SearchOption.TopDirectoryOnly);

                // Iterate through list of files...
                if (arrFilesFull.Length != 0)
                {
                    // Sort in ascending order...
                    Array.Sort(arrFilesFull);

                    // Name part of the current file; it is what the returned pair shows.
                    string strFile;
                    string strFilePath;
                    // Path used for reading and writing the attributes, rebuilt from the parsed
                    // directory and the name.
                    string strTarget;

                    // aux variables
                    int iF, iFiles = arrFilesFull.Length;
                    // Holds the file's flags with NotContentIndexed stripped, so query mode
                    // compares only the remaining bits.
                    System.IO.FileAttributes fileAttrib;

                    // New list...
                    saveRb.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Files are handled one at a time in sorted order. In set mode an exception on
                    // one file ends the loop, and earlier files keep their changes.
                    for (iF = 0; iF < iFiles; iF++)
                    {
                        // Get the full path...
                        strFilePath = arrFilesFull[iF];

                        // Get the basename (with extension)...
                        strFile = Path.GetFileName(strFilePath);
                        // For directory C:\\Dwg and name a.dwg this gives C:\\Dwg\\a.dwg.
                        strTarget = strPath + "\\" + strFile;

                        // Ignores indexed attribute...
                        fileAttrib = System.IO.File.GetAttributes(strTarget);
                        // Clearing NotContentIndexed lets a file marked Archive plus
                        // NotContentIndexed still match the Archive-only entry and report 8
                        // instead of -1.
                        if ((fileAttrib & System.IO.FileAttributes.NotContentIndexed) == System.IO.FileAttributes.NotContentIndexed)
                        {
                            // RemoveAttribute returns the flags with the given bit masked out.
                            fileAttrib = RemoveAttribute(fileAttrib, System.IO.FileAttributes.NotContentIndexed);
                        }

                        // Set mode: each branch writes Normal first and then the exact combination
                        // for the code, so the file ends up with only the requested flags.
                        if (blSet == true)
                        {
                            // We have no choice but delete and them read...

                            // Make it normal!!!
                            if (0 == iAttrib)
                            {
                                // Code 0 clears every flag by setting Normal; no second call is
                                // made.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                fileAttrib = System.IO.FileAttributes.Normal;
                            }
                            // Read-Only
                            else if (0x0001 == iAttrib)
                            {
                                // Code 1 is the read-only bit alone.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly);
                            }
                            // Hidden
                            else if (0x0002 == iAttrib)
                            {
                                // Code 2 is the hidden bit alone.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Hidden);
                            }
                            // Read-Only And Hidden
                            else if (0x0003 == iAttrib)
                            {
                                // Code 3 = 1 + 2: read-only and hidden.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden);
                            }
                            // System
                            else if (0x0004 == iAttrib)
                            {
                                // Code 4 is the system bit alone.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.System);
                            }
                            // Read-Only And System
                            else if (0x0005 == iAttrib)
                            {
                                // Code 5 = 1 + 4: read-only and system.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System);
                            }
                            // Hidden And System
                            else if (0x0006 == iAttrib)
                            {
                                // Code 6 = 2 + 4: hidden and system.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System);
                            }
                            // Read-Only And Hidden And System
                            else if (0x0007 == iAttrib)
                            {
                                // Code 7 = 1 + 2 + 4: every bit except archive.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System);
                            }
                            // Archive
                            else if (0x0008 == iAttrib)
                            {
                                // Code 8 is the archive bit alone; codes 9 to 15 add the lower
                                // bits on top of it.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Archive);
                            }
                            // Read-Only And Archive
                            else if (0x0009 == iAttrib)
                            {
                                // Code 9 = 8 + 1.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);
                            }
                            // Hidden And Archive
                            else if (0x000A == iAttrib)
                            {
                                // Code 10 = 8 + 2.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Archive);
                            }
                            // Read-Only And Hidden And Archive
                            else if (0x000B == iAttrib)
                            {
                                // Code 11 = 8 + 2 + 1.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Archive);
                            }
                            // System And Archive
                            else if (0x000C == iAttrib)
                            {
                                // Code 12 = 8 + 4.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.System | System.IO.FileAttributes.Archive);
                            }
                            // Read-Only And System And Archive
                            else if (0x000D == iAttrib)
                            {
                                // Code 13 = 8 + 4 + 1.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Archive);
                            }
                            // Hidden And System And Archive
                            else if (0x000E == iAttrib)
                            {
                                // Code 14 = 8 + 4 + 2.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Archive);
                            }
                            // Read-Only And Hidden And System And Archive
                            else if (0x000F == iAttrib)
                            {
                                // Code 15 = 8 + 4 + 2 + 1, all four flags.
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.Normal);
                                System.IO.File.SetAttributes(strTarget, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Archive);
                            }
                        }
                        else
                        {
                            // Query mode: get the attribute code of the file...

                            // Normal
                            if (System.IO.FileAttributes.Normal == fileAttrib)
                                iAttrib = 0x0000;
                            // Read-Only
                            else if (System.IO.FileAttributes.ReadOnly == fileAttrib)
                                iAttrib = 0x0001;
                            // Hidden
                            else if (System.IO.FileAttributes.Hidden == fileAttrib)
                                iAttrib = 0x0002;
                            // Read-Only And Hidden
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden) == fileAttrib)
                                iAttrib = 0x0003;
                            // System
                            else if (System.IO.FileAttributes.System == fileAttrib)
                                iAttrib = 0x0004;
                            // Read-Only And System
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System) == fileAttrib)
                                iAttrib = 0x0005;
                            // Hidden And System
                            else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System) == fileAttrib)
                                iAttrib = 0x0006;
                            // Read-Only And Hidden And System
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System) == fileAttrib)
                                iAttrib = 0x0007;
                            // Archive
                            else if (System.IO.FileAttributes.Archive == fileAttrib)
                                iAttrib = 0x0008;
                            // Read-Only And Archive
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x0009;
                            // Hidden And Archive
                            else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x000A;
                            // Read-Only And Hidden And Archive
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x000B;
                            // System And Archive
                            else if ((System.IO.FileAttributes.System | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x000C;
                            // Read-Only And System And Archive
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x000D;
                            // Hidden And System And Archive
                            else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x000E;
                            // Read-Only And Hidden And System And Archive
                            else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Archive) == fileAttrib)
                                iAttrib = 0x000F;
                            // Unknown
                            else
                                iAttrib = -1;
                        }

                        // Record found...
                        saveRb.Add(new TypedValue((int)LispDataType.ListBegin));

                        // Each file adds ListBegin, its name, its code and DottedPair, which Lisp
                        // reads as one dotted pair such as ("a.dwg" . 3). In set mode the code
                        // shown is the requested one, not a fresh read of the file.
                        saveRb.Add(new TypedValue((int)LispDataType.Text, strFile));
                        // iAttrib is an int but is stored with the Int16 type code, which covers
                        // the -1..15 range it can hold.
                        saveRb.Add(new TypedValue((int)LispDataType.Int16, iAttrib));

                        // All correct!
                        saveRb.Add(new TypedValue((int)LispDataType.DottedPair));
                    }
                    // End list...                        
                    saveRb.Add(new TypedValue((int)LispDataType.ListEnd));

                    // Returns *saveRb*...
                    return saveRb;
                }
            }
            catch
            {
                // Any failure returns nil with no message, for example a missing folder or a
                // SetAttributes call the file system refuses. Changes already made to earlier
                // files are kept.
                return null;
            }

            // Returns bad...
            return null;
        }

        /// <summary>
        /// Clears the bits of attributesToRemove from attributes with a mask. For Archive (32) plus
        /// NotContentIndexed (8192), 8224 &amp; ~8192 leaves 32. Bits that are not set are
        /// unaffected, so removing an absent flag returns the input unchanged.
        /// </summary>
        static FileAttributes RemoveAttribute(
            FileAttributes attributes,
            FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// Directory part produced by the last ParsePath call; null when the split fails before it
        /// is assigned.
        /// </summary>
        private static string txtPath = "";
        /// <summary>
        /// Search pattern produced by the last ParsePath call; it falls back to *.* when the input
        /// has no file part.
        /// </summary>
        private static string txtFileSpec = "";

        // Splits the path given into its directory and file spec...
        //
        private static void ParsePath(string path)
        {
            // Variables useful to improve getting the PATH and FILE NAME...
            //
            txtPath = null;
            // Both outputs are reset first, so nothing from an earlier call survives into this
            // one.
            txtFileSpec = "";

            double acadVer;
            // The number returned here is compared with 20.1 below to choose where the default
            // folder comes from.
            acadVer = SMTools.AutoCADVersion();

            // Default folder, used whenever the input has no directory part.
            string desktopPath = "";
            // Reading the system variable can throw; any failure in this block falls back to the
            // Personal folder.
            try
            {
                // From 20.1 upward the default comes from the STARTINFOLDER system variable; below
                // that, the process's current directory is used.
                if (20.1 <= acadVer)
                {
                    // The cast expects the variable's value to be a string; if it is not, the cast
                    // throws and the catch below supplies the folder.
                    desktopPath = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("STARTINFOLDER");
                }
                else
                {
                    desktopPath = Environment.CurrentDirectory;
                }
            }
            catch
            {
                // Personal is the user's Documents folder.
                desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // File Name...
            //
            string base_name = "";

            // A throw from any Path call below lands in the catch, which still sets a pattern but
            // leaves txtPath null.
            try
            {
                // Empty input means the default folder and every file.
                if (path == "")
                {
                    txtPath = desktopPath;
                    txtFileSpec = "*.*";

                    // Returning here skips the Path calls entirely.
                    return;
                }

                // Root of the path...
                string rootpath = Path.GetPathRoot(path);
                // Directory part, without the last separator...
                string dirpath = Path.GetDirectoryName(path);
                // Only file, with extension...
                base_name = Path.GetFileName(path);

                // GetDirectoryName yields an empty string when the input has no directory, e.g.
                // "*.dwg", so that case uses the default folder. For "C:\\Dwg\\*.dwg" it yields
                // "C:\\Dwg" without a trailing separator.
                txtPath = ("" == dirpath) ? desktopPath : dirpath;

                // GetFileName is empty when the input ends in a separator, e.g. "C:\\Dwg\\", so
                // the pattern becomes *.*. Otherwise the last component, wildcards included,
                // becomes the pattern.
                if ("" == base_name) txtFileSpec = "*.*"; else txtFileSpec = base_name;
            }
            catch (System.Exception)
            {
                // base_name is still empty if the throw happened before it was assigned, which
                // gives *.*. txtPath stays null, so the directory calls that later receive it
                // throw and their callers return nil or false.
                if ("" == base_name) txtFileSpec = "*.*";
                else txtFileSpec = base_name;
            }
        }


        // -------------[ATTRIB-DIRECTORY]------------------

        [LispFunction("SMDOS_DIRATTRIB")]
        public static ResultBuffer SMDOS_DIRATTRIB(ResultBuffer resBuf)
        {
            // Summary:    Reads the attributes of the directory selected.
            //             It also performs a change of attribute.
            // Arguments:  path: Path selected;
            //             attribute: Attribute code to be set, given in integer hexadecimal
            //                        form (0x0000, 0x0001, 0x0002, ...).
            //                        If this argument is missing, this function does not
            //                        try to change the attribute - it remains the same (Query mode).
            // Returns:    List of (directory . attribute code) pairs;
            //                        Nil if an error occur (e.g. invalid path, access denied,
            //                        non-existing path, etc).
            //

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only to print the argument errors; results go back through the returned buffer.
            Editor acEd = acDoc.Editor;

            // Receives either the child list or the one-entry list for the folder itself.
            ResultBuffer saveRb = new ResultBuffer();

            string strPath = "";
            // Decides the mode. Empty means the folder named by strPath itself is handled;
            // otherwise it is a name pattern matched against the subfolders of strPath. A path
            // ending in a separator, such as "C:\\Data\\Proj\\", gives the first mode, while
            // "C:\\Data\\Proj*" gives the second, over C:\\Data.
            string strChildren = "";

            Array resArray = null;
            TypedValue[] trT = null;

            // -1 is the starting value in query mode and the code for flag sets outside the table.
            int iAttrib = -1;
            // True only when a valid attribute code is passed as the second argument.
            bool blSet = false;
            int iLength = 0;

            // No arguments: the default folder from ParsePath is handled itself, because
            // strChildren stays empty.
            if ((resBuf == null))
            {
                // None of the optional arguments is given
                // Default path...
                ParsePath("");
                // Only the folder is taken; the *.* pattern from ParsePath is not used here.
                strPath = txtPath;
            }
            else
            {
                // Two views of the same arguments: resArray for values, trT for type codes.
                resArray = resBuf.AsArray();
                trT = resBuf.AsArray();

                // Number of arguments...
                iLength = resArray.Length;

                // *------ Checking number of arguments ------*
                //
                if (2 < iLength)
                {
                    // Only a path and an attribute code are accepted.
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                // *------ Checking type of arguments ------*
                //
                if ((1 == iLength) || (2 == iLength))
                {
                    // The path must be a string even when an attribute code follows.
                    if (trT[0].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                        return null;
                    }

                    // Stores original path given...
                    strPath = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

                    // Parse the original path...
                    ParsePath(strPath);

                    // Get last character in path, i.e., the separator "\"...
                    string strLastChr = strPath.Substring(strPath.Length - 1);

                    // The path requested is the directory itself - 
                    if (strLastChr == "\\" || strLastChr == "/")
                    {
                        // Assigns an empty child...
                        strChildren = "";
                    }
                    else
                    {
                        // Parsed path...
                        strPath = txtPath;
                        // Without a trailing separator, the last component becomes the child
                        // pattern. "C:\\Data\\Proj" searches C:\\Data for a subfolder named
                        // exactly Proj, while "C:\\Data\\P*" takes every subfolder whose name
                        // starts with P.
                        strChildren = txtFileSpec;
                    }
                }

                // Attribute given...
                if (2 == iLength)
                {
                    // Only a Lisp integer passes this check.
                    if (trT[1].TypeCode != (short)(LispDataType.Int16))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: fixnump: \"" + strArg1 + "\" ");
                        return null;
                    }

                    // Round-trips the integer through its text and parses it as decimal, so 6
                    // means hidden plus system (2 + 4).
                    string strArg1Val = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

                    // Convert string (decimal) to int...
                    iAttrib = System.Convert.ToInt16(strArg1Val);

                    // It says set new attribute!
                    blSet = true;

                    // *------ Checking value of attribute ------*

                    if ((iAttrib < -1) || (+15 < iAttrib))
                    {
                        // Values outside -1..15 are refused before any folder is touched.
                        string strArg2 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

                        acEd.WriteMessage("\n; error: bad argument value: bit mode: \"" + strArg2 + "\" ");
                        return null;
                    }
                }
            }

            // *------ READ THE PATH REQUESTED AND ITS CHILDREN OFF ------*
            //

            // *---- 1) Its children ----*
            //    
            try
            {
                // Read the children?
                if ("" != strChildren)
                {
                    // Get the list of directory children without quotes...
                    string[] arrChildsFull = Directory.GetDirectories(strPath, strChildren);

                    // Iterate through list of children...
                    if (arrChildsFull.Length != 0)
                    {
                        // Sort in ascending order...
                        Array.Sort(arrChildsFull);

                        // Name of the child folder, taken from its path once the separator is
                        // added; it is what the returned pair shows.
                        string strFileChild;
                        string strFileParent;

                        // aux variables
                        int iC, iChilds = arrChildsFull.Length;
                        // Child flags with NotContentIndexed removed. The Directory bit stays, so
                        // query codes are matched against combinations that include it.
                        System.IO.FileAttributes childAttrib;

                        // New list...
                        saveRb.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Children are visited in sorted order. A failure on one ends the loop and
                        // the whole call returns nil, with earlier children already changed in set
                        // mode.
                        for (iC = 0; iC < iChilds; iC++)
                        {
                            // Path of child directory, with separator...
                            strFileChild = arrChildsFull[iC];
                            // The appended separator makes GetDirectoryName return the child
                            // itself: C:\\Data\\Proj\\ gives C:\\Data\\Proj, whose GetFileName is
                            // Proj.
                            strFileChild = strFileChild + "\\";
                            // Name of the child directory...
                            strFileParent = Path.GetFileName(Path.GetDirectoryName(strFileChild));

                            // Ignores indexed attribute...
                            childAttrib = System.IO.File.GetAttributes(strFileChild);
                            // Stripping NotContentIndexed lets a folder flagged Directory, Hidden
                            // and NotContentIndexed still map to code 2.
                            if ((childAttrib & System.IO.FileAttributes.NotContentIndexed) == System.IO.FileAttributes.NotContentIndexed)
                            {
                                childAttrib = RemoveAttribute(childAttrib, System.IO.FileAttributes.NotContentIndexed);
                            }

                            // Set mode: each branch first writes Directory plus Normal, then the
                            // requested combination.
                            if (blSet == true)
                            {
                                // We have no choice but delete and them read...

                                // Make it Directory, normal!!!
                                if (0 == iAttrib)
                                {
                                    // Code 0 leaves only the base directory state.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    childAttrib = System.IO.FileAttributes.Normal;
                                }
                                // Read-Only
                                else if (0x0001 == iAttrib)
                                {
                                    // Code 1: read-only.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Directory);
                                }
                                // Hidden
                                else if (0x0002 == iAttrib)
                                {
                                    // Code 2: hidden.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory);
                                }
                                // Read-Only And Hidden
                                else if (0x0003 == iAttrib)
                                {
                                    // Code 3 = 1 + 2: read-only and hidden.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory);
                                }
                                // System
                                else if (0x0004 == iAttrib)
                                {
                                    // Code 4: system.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                                }
                                // Read-Only And System
                                else if (0x0005 == iAttrib)
                                {
                                    // Code 5 = 1 + 4.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                                }
                                // Hidden And System
                                else if (0x0006 == iAttrib)
                                {
                                    // Code 6 = 2 + 4.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                                }
                                // Read-Only And Hidden And System
                                else if (0x0007 == iAttrib)
                                {
                                    // Code 7 = 1 + 2 + 4.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                                }
                                // Archive
                                else if (0x0008 == iAttrib)
                                {
                                    // Code 8: archive.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                                // Read-Only And Archive
                                else if (0x0009 == iAttrib)
                                {
                                    // Code 9: read-only plus archive.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);
                                }
                                // Hidden And Archive
                                else if (0x000A == iAttrib)
                                {
                                    // Code 10 = 8 + 2.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                                // Read-Only And Hidden And Archive
                                else if (0x000B == iAttrib)
                                {
                                    // Code 11 = 8 + 2 + 1.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                                // System And Archive
                                else if (0x000C == iAttrib)
                                {
                                    // Code 12 = 8 + 4.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                                // Read-Only And System And Archive
                                else if (0x000D == iAttrib)
                                {
                                    // Code 13 = 8 + 4 + 1.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                                // Hidden And System And Archive
                                else if (0x000E == iAttrib)
                                {
                                    // Code 14 = 8 + 4 + 2.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                                // Read-Only And Hidden And System And Archive
                                else if (0x000F == iAttrib)
                                {
                                    // Code 15: all four flags.
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                                    System.IO.File.SetAttributes(strFileChild, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                                }
                            }
                            else
                            {
                                // Query mode: get the attribute code of the child...

                                // Directory, normal
                                if (System.IO.FileAttributes.Directory == childAttrib)
                                    iAttrib = 0x0000;
                                // Read-Only
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0001;
                                // Hidden
                                else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0002;
                                // Read-Only And Hidden
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0003;
                                // System
                                else if ((System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0004;
                                // Read-Only And System
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0005;
                                // Hidden And System
                                else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0006;
                                // Read-Only And Hidden And System
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == childAttrib)
                                    iAttrib = 0x0007;
                                // Archive
                                else if ((System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x0008;
                                // Read-Only And Archive
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x0009;
                                // Hidden And Archive
                                else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x000A;
                                // Read-Only And Hidden And Archive
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x000B;
                                // System And Archive
                                else if ((System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x000C;
                                // Read-Only And System And Archive
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x000D;
                                // Hidden And System And Archive
                                else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x000E;
                                // Read-Only And Hidden And System And Archive
                                else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == childAttrib)
                                    iAttrib = 0x000F;
                                // Unknown
                                else
                                    iAttrib = -1;
                            }

                            // Writing the listing...
                            saveRb.Add(new TypedValue((int)LispDataType.ListBegin));

                            // Pair of child name and code, e.g. ("Proj" . 2) for a hidden folder;
                            // in set mode the code is the requested one.
                            saveRb.Add(new TypedValue((int)LispDataType.Text, strFileParent));
                            saveRb.Add(new TypedValue((int)LispDataType.Int16, iAttrib));

                            // End the pair of child and attribute...
                            saveRb.Add(new TypedValue((int)LispDataType.DottedPair));
                        }

                        // End of full list for this path requested...
                        saveRb.Add(new TypedValue((int)LispDataType.ListEnd));
                        // Returns the full list of pairs. When no subfolder matches the pattern,
                        // the statement after this block returns nil instead.
                        return saveRb;
                    }

                    // no children no more
                    return null;
                }
                else
                {
                    // Get the attribute of the path given...
                    // Ignores indexed attribute...
                    System.IO.FileAttributes directoryPathAttr = System.IO.File.GetAttributes(strPath);
                    // Same NotContentIndexed stripping as for children, so the folder itself is
                    // coded the same way.
                    if ((directoryPathAttr & System.IO.FileAttributes.NotContentIndexed) == System.IO.FileAttributes.NotContentIndexed)
                    {
                        directoryPathAttr = RemoveAttribute(directoryPathAttr, System.IO.FileAttributes.NotContentIndexed);
                    }

                    // Set mode on the folder itself, using the same two-step writes as for
                    // children.
                    if (blSet == true)
                    {
                        // We have no choice but delete and them read...

                        // Make it Directory, normal!!!
                        if (0 == iAttrib)
                        {
                            // Code 0: only the directory state remains.
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            directoryPathAttr = System.IO.FileAttributes.Normal;
                        }
                        // Read-Only
                        else if (0x0001 == iAttrib)
                        {
                            // Code 1: read-only.
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Directory);
                        }
                        // Hidden
                        else if (0x0002 == iAttrib)
                        {
                            // Code 2: hidden.
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory);
                        }
                        // Read-Only And Hidden
                        else if (0x0003 == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory);
                        }
                        // System
                        else if (0x0004 == iAttrib)
                        {
                            // Code 4: system.
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                        }
                        // Read-Only And System
                        else if (0x0005 == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                        }
                        // Hidden And System
                        else if (0x0006 == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                        }
                        // Read-Only And Hidden And System
                        else if (0x0007 == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory);
                        }
                        // Archive
                        else if (0x0008 == iAttrib)
                        {
                            // Code 8: archive.
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                        // Read-Only And Archive
                        else if (0x0009 == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);
                        }
                        // Hidden And Archive
                        else if (0x000A == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                        // Read-Only And Hidden And Archive
                        else if (0x000B == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                        // System And Archive
                        else if (0x000C == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                        // Read-Only And System And Archive
                        else if (0x000D == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                        // Hidden And System And Archive
                        else if (0x000E == iAttrib)
                        {
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                        // Read-Only And Hidden And System And Archive
                        else if (0x000F == iAttrib)
                        {
                            // Code 15: all four flags.
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Directory | System.IO.FileAttributes.Normal);
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive);
                        }
                    }
                    else
                    {
                        // Query mode: get the attribute code of the path...

                        // Directory, normal
                        if (System.IO.FileAttributes.Directory == directoryPathAttr)
                            iAttrib = 0x0000;
                        // Read-Only
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0001;
                        // Hidden
                        else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0002;
                        // Read-Only And Hidden
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0003;
                        // System
                        else if ((System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0004;
                        // Read-Only And System
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0005;
                        // Hidden And System
                        else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0006;
                        // Read-Only And Hidden And System
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory) == directoryPathAttr)
                            iAttrib = 0x0007;
                        // Archive
                        else if ((System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x0008;
                        // Read-Only And Archive
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x0009;
                        // Hidden And Archive
                        else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x000A;
                        // Read-Only And Hidden And Archive
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x000B;
                        // System And Archive
                        else if ((System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x000C;
                        // Read-Only And System And Archive
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x000D;
                        // Hidden And System And Archive
                        else if ((System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x000E;
                        // Read-Only And Hidden And System And Archive
                        else if ((System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory | System.IO.FileAttributes.Archive) == directoryPathAttr)
                            iAttrib = 0x000F;
                        // Unknown
                        else
                            iAttrib = -1;
                    }

                    // Name of the directory of the path...
                    string strDirPath = Path.GetFileName(Path.GetDirectoryName(strPath));

                    // Writing the listing...
                    saveRb.Add(new TypedValue((int)LispDataType.ListBegin));

                    // The single pair is wrapped in an outer list, giving (("Proj" . 2)), the same
                    // shape as the child listing with one element.
                    saveRb.Add(new TypedValue((int)LispDataType.ListBegin));

                    // For "C:\\Data\\Proj\\" the name is Proj: GetDirectoryName drops the trailing
                    // separator and GetFileName takes the last component.
                    saveRb.Add(new TypedValue((int)LispDataType.Text, strDirPath));
                    saveRb.Add(new TypedValue((int)LispDataType.Int16, iAttrib));

                    // All correct!
                    saveRb.Add(new TypedValue((int)LispDataType.DottedPair));
                    saveRb.Add(new TypedValue((int)LispDataType.ListEnd));

                    // Returns *saveRb*...
                    return saveRb;
                }
            }
            catch
            {
                // Any exception returns nil without a message, such as a missing folder, denied
                // access or a refused attribute write.
                return null;
            }
        }

        // -------------[SELECT FILES]------------------

        [LispFunction("SMDOS_OPENP")]
        public static bool SMDOS_OPENP(ResultBuffer resBuf)
        {
            // Summary:    Check if file is open and locked.
            // Arguments:  A full query path given as path_spec.
            // Returns:    True if file is open and locked;
            //             False if file is not open and lock.

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only for the two count messages.
            Editor acEd = acDoc.Editor;

            ResultBuffer saveRb = new ResultBuffer();

            Array resArray = null;
            TypedValue[] trT = null;

            int iLength = 0;

            // No argument at all prints a message and returns false, the same value as for a file
            // nobody holds open.
            if ((resBuf == null))
            {
                // None of the arguments is given
                acEd.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            resArray = resBuf.AsArray();
            trT = resBuf.AsArray();

            // Number of arguments...
            iLength = resArray.Length;

            // *------ Checking number of arguments ------*
            //
            if (2 < iLength)
            {
                // Up to two arguments pass the count check, but only the first is read, and its
                // type is not checked.
                acEd.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            // Try to open the file exclusively; the stream
            // is always closed afterwards...
            FileStream stream = null;
            // Opening for read with FileShare.None succeeds only if no other handle on the file is
            // open; a sharing conflict surfaces as an IOException.
            try
            {
                // A non-string argument becomes its invariant-culture text, e.g. 12 becomes "12",
                // and is looked up as a relative file name.
                string strFile = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

                FileInfo file = new FileInfo(strFile);
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (FileNotFoundException)
            {
                // A missing file counts as not locked.
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                // A missing folder also counts as not locked. These two handlers must stay above
                // the IOException one, since both exception types derive from IOException.
                return false;
            }
            catch (IOException)
            {
                //file is used by someone else
                return true;
            }
            finally
            {
                // Closes the stream only when the open succeeded, so the check itself does not
                // keep the file locked.
                if (stream != null)
                    stream.Close();
            }
            // Reached only after a successful exclusive open, meaning nobody else had the file
            // open. Exceptions that are not IOExceptions, such as denied access, are not caught
            // here and propagate to the caller.
            return false;
        }

        /// <summary>
        /// Shows a single-file Open dialog and returns the full path of the chosen file, or nil on
        /// cancel or an argument error. Up to three string arguments are read by position: dialog
        /// title, initial folder and filter. The filter uses label and pattern pairs such as
        /// "Drawings|*.dwg|All|*.*".
        /// </summary>
        [LispFunction("SMDOS_GETFILED")]
        public static string SMDOS_GETFILED(ResultBuffer resBuf)
        {
            // Returns:    the File dialog selection.
            //             nil if the dialog is cancelled.

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only to print the argument errors.
            Editor acEd = acDoc.Editor;

            // Holds the chosen file name; it is returned only after OK.
            string strPath = "";

            System.Windows.Forms.OpenFileDialog dialog = new OpenFileDialog();

            // Set the description string (Title)
            dialog.Title = "Select a file";
            // Lets the dialog add an extension when the user types a name without one.
            dialog.AddExtension = true;
            // The dialog does not accept a typed name whose folder does not exist.
            dialog.CheckPathExists = true;

            DialogResult result;
            // With no arguments the dialog keeps the default title and gets no initial folder.
            if ((resBuf == null))
            {
                // None of the optional arguments is given
                dialog.InitialDirectory = "";
            }
            else
            {
                // Positions: 0 title, 1 initial folder, 2 filter.
                Array resArray = resBuf.AsArray();
                int iLength = resArray.Length;

                // A fourth argument is an error.
                if (3 < iLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] trT = resBuf.AsArray();

                // *------ Checking type of arguments ------*
                //
                if ((1 == iLength) || (2 == iLength) || (3 == iLength))
                {
                    // Unlike the folder picker, this function uses the first string, as the dialog
                    // title.
                    if (trT[0].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                        return null;
                    }
                    dialog.Title = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((2 == iLength) || (3 == iLength))
                {
                    if (trT[1].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                        return null;
                    }

                    // Passed through without an existence check.
                    dialog.InitialDirectory = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (3 == iLength)
                {
                    if (trT[2].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                        return null;
                    }

                    // The Filter setter throws on a string that is not in label|pattern pairs;
                    // that exception is not caught in this method.
                    dialog.Filter = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // Modal; blocks until the user confirms or cancels.
            result = dialog.ShowDialog();

            // Only OK returns a path; every other result returns nil.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Initialize value...
                strPath = dialog.FileName;
                return strPath;
            }

            return null;
        }

        /// <summary>
        /// Multi-select version of the file dialog, taking the same three optional arguments:
        /// title, initial folder and filter. The selection comes back as one Lisp list. It holds
        /// the folder of the first sorted file with a trailing backslash, then every file name
        /// without its folder, e.g. ("C:\\Dwg\\" "a.dwg" "b.dwg").
        /// </summary>
        [LispFunction("SMDOS_GETFILEM")]
        public static ResultBuffer SMDOS_GETFILEM(ResultBuffer resBuf)
        {
            // Returns:    the File dialog multiple selection: the directory followed by the file names.
            //             nil if the dialog is cancelled.

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only to print the argument errors.
            Editor acEd = acDoc.Editor;

            // Holds the result list; it is returned as built after OK.
            ResultBuffer saveRb = new ResultBuffer();

            System.Windows.Forms.OpenFileDialog dialog = new OpenFileDialog();

            // Set the description string (Title)
            dialog.Title = "Select files";
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            // Lets the user pick several files; their full paths come back in FileNames.
            dialog.Multiselect = true;

            DialogResult result;
            // No arguments: default title, no initial folder, no filter.
            if ((resBuf == null))
            {
                // None of the optional arguments is given
                dialog.InitialDirectory = "";
            }
            else
            {
                Array resArray = resBuf.AsArray();
                int iLength = resArray.Length;

                // At most three arguments.
                if (3 < iLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] trT = resBuf.AsArray();

                // *------ Checking type of arguments ------*
                //
                if ((1 == iLength) || (2 == iLength) || (3 == iLength))
                {
                    if (trT[0].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                        return null;
                    }
                    // First argument replaces the title.
                    dialog.Title = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((2 == iLength) || (3 == iLength))
                {
                    if (trT[1].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                        return null;
                    }

                    // Second argument is passed through as the starting folder without an
                    // existence check.
                    dialog.InitialDirectory = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (3 == iLength)
                {
                    if (trT[2].TypeCode != (short)(LispDataType.Text))
                    {
                        string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                        return null;
                    }

                    // As in the single-file dialog, a malformed filter makes this setter throw,
                    // and nothing here catches it.
                    dialog.Filter = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // Modal; blocks until the user confirms or cancels.
            result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Initialize value...
                string[] arrFilesFull = dialog.FileNames;
                // Sorting the full paths decides which file comes first, and that file's folder is
                // the one reported at the head of the list.
                Array.Sort(arrFilesFull);

                // # of selected files...
                int iLength = arrFilesFull.Length;

                // Prepare lists...
                if (0 < iLength)
                {
                    string strFile;

                    // Opens the single list that carries the folder and then the names.
                    saveRb.Add(new TypedValue((int)LispDataType.ListBegin));

                    // get only the directory of the first file...
                    string strReadFileFull = arrFilesFull[0];
                    // GetDirectoryName drops the trailing separator, so one is added back:
                    // C:\\Dwg\\a.dwg gives C:\\Dwg\\.
                    string strTxtPath = Path.GetDirectoryName(strReadFileFull) + "\\";
                    saveRb.Add(new TypedValue((int)LispDataType.Text, strTxtPath));

                    // aux variable
                    for (int i = 0; i < iLength; i++)
                    {
                        // Get the basename (with extension)...
                        strFile = arrFilesFull[i];
                        // Only the name with extension is kept.
                        strFile = Path.GetFileName(strFile);
                        saveRb.Add(new TypedValue((int)LispDataType.Text, strFile));
                    }

                    // Closes the list; if OK came back with no names, the empty buffer is returned
                    // instead.
                    saveRb.Add(new TypedValue((int)LispDataType.ListEnd));
                }

                // Returns *saveRb*...
                return saveRb;
            }

            return null;
        }

        // -------------[MESSAGEBOX]------------------

        [LispFunction("SMDOS_MSGBOX")]
        public static int SMDOS_MSGBOX(ResultBuffer resBuf)
        {
            // Summary:    Performs a message box.
            // Arguments:  Strings of message and tile; sets of button and icon, and default button.
            // Returns:    The selected integer criteria.
            //

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Prints the argument errors; each failed check returns -1.
            Editor acEd = acDoc.Editor;

            ResultBuffer saveRb = new ResultBuffer();

            string strMessage = "";
            string strTitle = "";

            // Number of arguments...
            int iLength = 0;

            // Stays None when no box is shown, which maps to -1 at the end.
            System.Windows.Forms.DialogResult result = DialogResult.None;
            // Default overwritten below, because the button code is validated to 0..5 and every
            // value in that range assigns a layout.
            MessageBoxButtons msgButtons = MessageBoxButtons.YesNo;
            MessageBoxIcon msgIcon = MessageBoxIcon.None;
            // Used only when a fifth argument is supplied.
            MessageBoxDefaultButton msgDefBut = MessageBoxDefaultButton.Button1;

            // Message, title, button code and icon code are required, so no arguments is an error.
            if ((resBuf == null))
            {
                // None of the arguments is given
                acEd.WriteMessage("\n; error: too few arguments ");
                return -1;
            }

            Array resArray = resBuf.AsArray();
            iLength = resArray.Length;

            // *------ Checking number of arguments ------*
            //
            if (iLength < 4)
            {
                // Four arguments are the minimum: message, title, button code and icon code.
                acEd.WriteMessage("\n; error: too few arguments ");
                return -1;
            }
            if (5 < iLength)
            {
                // Only an optional fifth argument, the default button, may follow the required
                // four.
                acEd.WriteMessage("\n; error: too many arguments ");
                return -1;
            }

            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return -1;
            }
            // The message text shown in the box.
            strMessage = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

            if (trT[1].TypeCode != (short)(LispDataType.Text))
            {
                string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                return -1;
            }
            // The caption of the box.
            strTitle = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // The button code must be a Lisp integer. Valid codes select, in order, 0
            // Abort/Retry/Ignore, 1 OK, 2 OK/Cancel, 3 Retry/Cancel, 4 Yes/No and 5 Yes/No/Cancel.
            if (trT[2].TypeCode != (short)(LispDataType.Int16))
            {
                string strArg2 = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArg2 + " ");
                return -1;
            }
            // The integer is turned into text and parsed base 16. For 0..5 the value is unchanged,
            // but 10 would be read as 16 and rejected by the range check.
            string strArg2Val = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // Convert string (hexadecimal) to int...
            int iButton = System.Convert.ToInt16(strArg2Val, 16);

            // *------ Checking value of argument ------*

            if ((iButton < 0) || (+5 < iButton))
            {
                string strArg3 = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);

                acEd.WriteMessage("\n; error: bad argument value: button mode: \"" + strArg3 + "\" ");
                return -1;
            }

            // *------ Check the option ------*
            //
            if (iButton == 0x0000)
                msgButtons = MessageBoxButtons.AbortRetryIgnore;
            else if (iButton == 0x0001)
                msgButtons = MessageBoxButtons.OK;
            else if (iButton == 0x0002)
                msgButtons = MessageBoxButtons.OKCancel;
            else if (iButton == 0x0003)
                msgButtons = MessageBoxButtons.RetryCancel;
            else if (iButton == 0x0004)
                msgButtons = MessageBoxButtons.YesNo;
            else if (iButton == 0x0005)
                msgButtons = MessageBoxButtons.YesNoCancel;


            // Fourth arg...
            if (trT[3].TypeCode != (short)(LispDataType.Int16))
            {
                string strArg3 = System.Convert.ToString(((TypedValue)resArray.GetValue(3)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArg3 + " ");
                return -1;
            }

            // Icon codes map as 0 Information, 1 Exclamation, 2 Error, 3 Information, 4 Question
            // and 5 Stop. The value goes through the same base-16 parse as the button code.
            string strArg3Val = System.Convert.ToString(((TypedValue)resArray.GetValue(3)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // Convert string (hexadecimal) to int...
            int iIcon = System.Convert.ToInt16(strArg3Val, 16);

            // *------ Checking value of argument ------*

            if ((iIcon < 0) || (+5 < iIcon))
            {
                string strArg3 = System.Convert.ToString(((TypedValue)resArray.GetValue(3)).Value, System.Globalization.CultureInfo.InvariantCulture);

                acEd.WriteMessage("\n; error: bad argument value: icon mode: \"" + strArg3 + "\" ");
                return -1;
            }

            // *------ Check the option ------*
            //
            if (iIcon == 0x0000)
                msgIcon = MessageBoxIcon.Information;
            else if (iIcon == 0x0001)
                msgIcon = MessageBoxIcon.Exclamation;
            else if (iIcon == 0x0002)
                msgIcon = MessageBoxIcon.Error;
            else if (iIcon == 0x0003)
                msgIcon = MessageBoxIcon.Information;
            else if (iIcon == 0x0004)
                msgIcon = MessageBoxIcon.Question;
            else if (iIcon == 0x0005)
                msgIcon = MessageBoxIcon.Stop;

            // Fifth arg (default button)...
            //
            if ((5 == iLength) || (6 == iLength) || (7 == iLength))
            {
                // Runs only with a fifth argument, which must be a Lisp integer from 1 to 3 naming
                // the first, second or third button as the default.
                if (trT[4].TypeCode != (short)(LispDataType.Int16))
                {
                    string strArg4 = System.Convert.ToString(((TypedValue)resArray.GetValue(4)).Value, System.Globalization.CultureInfo.InvariantCulture);
                    acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArg4 + " ");
                    return -1;
                }

                // Same base-16 parse; 1..3 are read unchanged.
                string strArg4Val = System.Convert.ToString(((TypedValue)resArray.GetValue(4)).Value, System.Globalization.CultureInfo.InvariantCulture);

                // Convert string (hexadecimal) to int...
                int iDefBut = System.Convert.ToInt16(strArg4Val, 16);

                // *------ Checking value of argument ------*

                if ((iDefBut < 1) || (+3 < iDefBut))
                {
                    string strArg3 = System.Convert.ToString(((TypedValue)resArray.GetValue(4)).Value, System.Globalization.CultureInfo.InvariantCulture);

                    acEd.WriteMessage("\n; error: bad argument value: default button mode: \"" + strArg3 + "\" ");
                    return -1;
                }

                if (iDefBut == 0x0001)
                    msgDefBut = MessageBoxDefaultButton.Button1;
                else if (iDefBut == 0x0002)
                    msgDefBut = MessageBoxDefaultButton.Button2;
                else if (iDefBut == 0x0003)
                    msgDefBut = MessageBoxDefaultButton.Button3;

            }

            // Four arguments use the overload without a default button, so the first button is the
            // default; five pass msgDefBut.
            if (iLength == 4)
            {
                result = MessageBox.Show(strMessage, strTitle, msgButtons, msgIcon);
            }
            else if (iLength == 5)
            {
                result = MessageBox.Show(strMessage, strTitle, msgButtons, msgIcon, msgDefBut);
            }

            // Results map to their own codes, independent of the button codes above: Abort 0,
            // Cancel 1, Ignore 2, No 3, OK 4, Retry 5, Yes 6. Pressing No in a Yes/No box (button
            // code 4) therefore returns 3.
            if (result == DialogResult.Abort)
            {
                return 0x0000;
            }
            else if (result == DialogResult.Cancel)
            {
                return 0x0001;
            }
            else if (result == DialogResult.Ignore)
            {
                return 0x0002;
            }
            else if (result == DialogResult.No)
            {
                return 0x0003;
            }
            else if (result == DialogResult.OK)
            {
                return 0x0004;
            }
            else if (result == DialogResult.Retry)
            {
                return 0x0005;
            }
            else if (result == DialogResult.Yes)
            {
                return 0x0006;
            }

            // Reached only if the box returned a result outside those seven.
            return -1;
        }

        // -------------[COPY-DELETE]------------------

        [LispFunction("SMDOS_COPY")]
        public static bool SMDOS_COPY(ResultBuffer resBuf)
        {
            // Summary:    Copy one or more path/file selection to other path.
            // Arguments:  A list of file selection given as filepath_spec, and
            //             the new target path or the new target file (renaming).
            // Returns:    True if all files were copied and verified;
            //             False otherwise; It always returns False in case of error or operation not permitted.

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only to print the argument errors.
            Editor acEd = acDoc.Editor;

            // Result flag; it stays false on every early exit and becomes true only after all
            // files pass verification.
            bool blCopy = false;

            string strPath = "";
            string strFileSpec = "";

            // Source folder, copied out of the shared ParsePath field before the target is parsed.
            string theDir = null;

            string strTarget = "";
            // Stays null when the target names a folder; holds the new file name when it names a
            // file.
            string strRenamed = null;
            string strChr = "";

            if ((resBuf == null))
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return blCopy;
            }

            Array resArray = resBuf.AsArray();
            // Exactly two arguments: source spec and target.
            if (resArray.Length < 2)
            {
                // Too few arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return blCopy;
            }
            if (2 < resArray.Length)
            {
                // Too many arguments...
                acEd.WriteMessage("\n; error: too many arguments ");
                return blCopy;
            }

            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //

            // The source path and file...
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return blCopy;
            }

            // Store the originally given...
            strPath = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // At SMDOS, the parameter "filespec" may contain
            // the whole path along with the file spec... Then:
            //
            ParsePath(strPath);

            // These copies must happen before the second ParsePath call, which overwrites txtPath
            // and txtFileSpec with the target's parts.
            theDir = txtPath;
            strFileSpec = txtFileSpec;

            // The target path of the file(s)
            if (trT[1].TypeCode != (short)(LispDataType.Text))
            {
                // The target must also be a string.
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return blCopy;
            }

            // Retrieves the path and file spec...
            strTarget = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // Store the virgin given path...
            string strTargetNative = strTarget;

            // Splits the target the same way; these results are used only when the target does not
            // end in a separator.
            ParsePath(strTarget);
            // Get last character in path, i.e., "\"...
            strChr = strTarget.Substring(strTarget.Length - 1);

            // Target without a final separator - we are given a file name!
            if (strChr != "\\" && strChr != "/")
            {
                // No trailing separator: the last component is the new name and its parent is the
                // target folder. "D:\\B\\y.dwg" gives folder D:\\B and name y.dwg, while "D:\\B"
                // alone counts as a file named B inside D:\\.
                strRenamed = txtFileSpec;
                strTarget = txtPath;
            }
            else
            {
                // Trailing separator: the target is used as given, and each copy keeps its source
                // name.
                strTarget = strTargetNative;
            }

            // *------ Copying the file(s) ------*
            //
            try
            {
                // Get the list of files without quotes...
                string[] arrFilesFull = Directory.GetFiles(theDir, strFileSpec, System.IO.SearchOption.TopDirectoryOnly);

                // A rename needs exactly one source; with several matches and a file-name target,
                // nothing is copied and false is returned. For "C:\\A\\*.dwg" to "D:\\B\\" every
                // match is copied.
                if ((1 == arrFilesFull.Length) || ((1 < arrFilesFull.Length) && (strRenamed == null)))
                {
                    // Sort in ascending order...
                    Array.Sort(arrFilesFull);

                    int iCount = arrFilesFull.Length;
                    // A failed verification returns false at once, leaving the files already
                    // copied in place.
                    for (int i = 0; i < iCount; i++)
                    {
                        string strFull = "";
                        string strSimple = "";
                        string strSource = arrFilesFull[i];

                        // Get the basename (with extension) of the source...
                        string strSourceName = Path.GetFileName(strSource);

                        // Copying accordingly...
                        if (null == strRenamed)
                        {
                            // Folder target: the copy keeps the source name, e.g. a.dwg lands at
                            // D:\\B\\a.dwg.
                            strSimple = strSourceName;
                            strFull = strTarget + "\\" + strSimple;
                        }
                        else
                        {
                            // Rename target: the single source is written under the new name.
                            strSimple = strRenamed;
                            strFull = strTarget + "\\" + strSimple;
                        }

                        // Ensure existence of parent directory...
                        Directory.CreateDirectory(strTarget);

                        // Pick creation date for source & target...
                        DateTime sourceCreated = File.GetCreationTime(strSource);
                        // Both times are read before the copy so they can be put back on the new
                        // file afterwards.
                        DateTime sourceModified = File.GetLastWriteTime(strSource);

                        // Copy file including renaming...
                        File.Copy(strSource, strFull, true);

                        // Copies the source's creation and last-write times onto the target, so
                        // the two-second check below compares against the source's own time.
                        File.SetCreationTime(strFull, sourceCreated);
                        File.SetLastWriteTime(strFull, sourceModified);

                        // Looks the copy up by its exact name in the target folder; anything other
                        // than one hit fails the call.
                        string[] arrFilesTarget = Directory.GetFiles(strTarget, strSimple, System.IO.SearchOption.TopDirectoryOnly);

                        if (!(1 == arrFilesTarget.Length))
                            return false;

                        // Check for success...
                        DirectoryInfo dirSource = new DirectoryInfo(theDir + "\\");
                        // Re-reads the source through DirectoryInfo to get its length and write
                        // time.
                        FileInfo[] filSourceInfo = dirSource.GetFiles(strSourceName, System.IO.SearchOption.TopDirectoryOnly);

                        // The source was listed moments earlier. If it has gone since, this index
                        // throws, the catch below runs and false is returned.
                        FileInfo srcFileInfo = filSourceInfo[0];

                        DirectoryInfo dirTarget = new DirectoryInfo(strTarget + "\\");
                        FileInfo[] filTargetInfo = dirTarget.GetFiles(strSimple, System.IO.SearchOption.TopDirectoryOnly);

                        FileInfo tarFileInfo = filTargetInfo[0];

                        // Verification: the copy exists, has the same byte length and has a write
                        // time within two seconds of the source's.
                        if (tarFileInfo.Exists && (srcFileInfo.Length == tarFileInfo.Length) && (Math.Abs((srcFileInfo.LastWriteTime - tarFileInfo.LastWriteTime).TotalSeconds) <= 2))
                        {
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Set only after every file in the loop has passed.
                    blCopy = true;
                    return blCopy;
                }

                // No matching source, or several sources with a rename target.
                return blCopy;
            }
            catch
            {
                // Any exception returns false without a message, such as a missing source folder,
                // denied access, a failed copy or a failed time write.
                return blCopy;
            }
        }

        [LispFunction("SMDOS_DELETE")]
        public static bool SMDOS_DELETE(ResultBuffer resBuf)
        {
            // Summary:    Delete one or more path/file selection.
            // Arguments:  A list of file selection given as filepath_spec.
            // Returns:    True if the last file selected was deleted;
            //             False otherwise; It always returns False in case of error or operation not permitted.

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Used only to print the argument errors.
            Editor acEd = acDoc.Editor;

            // Overwritten after every file, so the final value describes only the last file
            // processed. With three matches where only the second fails, the call still returns
            // true.
            bool blDelete = false;

            string strPath = "";
            string strFileSpec = "";

            string theDir = null;

            if ((resBuf == null))
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return blDelete;
            }

            Array resArray = resBuf.AsArray();
            // An empty array is treated like a null buffer.
            if (resArray.Length < 1)
            {
                // No arguments...
                acEd.WriteMessage("\n; error: too few arguments ");
                return blDelete;
            }
            // Only one path spec is accepted.
            if (1 < resArray.Length)
            {
                // Too many arguments...
                acEd.WriteMessage("\n; error: too many arguments ");
                return blDelete;
            }

            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return blDelete;
            }

            // Retrieves the path and file spec...
            strPath = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // At SMDOS, the parameter "filespec" may contain
            // the whole path along with the file spec... Then:
            //
            ParsePath(strPath);

            // Copied out of the shared fields right after ParsePath.
            theDir = txtPath;
            strFileSpec = txtFileSpec;

            // *------ Deleting the file(s) ------*
            //
            try
            {
                // Get the list of files without quotes...
                string[] arrFilesFull = Directory.GetFiles(theDir, strFileSpec, System.IO.SearchOption.TopDirectoryOnly);

                // True whenever at least one file matches.
                if ((1 == arrFilesFull.Length) || (1 < arrFilesFull.Length))
                {
                    // Sort in ascending order...
                    Array.Sort(arrFilesFull);

                    int iCount = arrFilesFull.Length;
                    // Files are deleted in sorted order, each with its own try, so one failure
                    // does not stop the rest.
                    for (int i = 0; i < iCount; i++)
                    {
                        string strPathRead = arrFilesFull[i];

                        try
                        {
                            // File.Delete refuses read-only files; that lands in the catch and
                            // marks this file as failed.
                            File.Delete(strPathRead);

                            blDelete = true;
                        }
                        catch
                        {
                            blDelete = false;
                        }
                    }
                    return blDelete;
                }

                // No file matched the spec, so false is returned.
                return blDelete;
            }
            catch
            {
                // Failures reading the folder or the pattern return false.
                return blDelete;
            }
        }

        // -------------[CLIPBOARD]------------------

        [LispFunction("SMDOS_CLIPBOARD")]
        public static string SMDOS_CLIPBOARD(ResultBuffer resBuf)
        {
            // Called with no argument it reads the clipboard text; with one string it replaces the
            // clipboard contents and returns that string.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Prints only the argument errors of the set form.
            Editor acEd = acDoc.Editor;

            string strRead = "";

            // Get form: a missing argument list means read.
            if ((resBuf == null))
            {
                // GET...
                try { strRead = System.Windows.Forms.Clipboard.GetText(); } catch { return null; }

                // Clipboard text equal to DOS_CLIPBOARD is returned as an empty string instead of
                // itself.
                if (strRead == "DOS_CLIPBOARD") return "";

                // When the clipboard holds no text, GetText returns an empty string, which is
                // passed through.
                return strRead;
            }

            Array resArray = resBuf.AsArray();
            // More than one argument is refused.
            if (1 < resArray.Length)
            {
                // Too many arguments...
                acEd.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return null;
            }

            // SET...
            try
            {
                // If Clear succeeds and SetText then fails, the clipboard is left empty and nil is
                // returned.
                System.Windows.Forms.Clipboard.Clear();
                // The value is converted with the invariant culture, though the type check above
                // already requires a string.
                string strWrite = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

                // Clipboard failures, such as the clipboard being held by another program, reach
                // the catch and return nil.
                System.Windows.Forms.Clipboard.SetText(strWrite);
                // Returns the written text, so a Lisp caller can test the result for non-nil.
                return strWrite;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Like SMDOS_MSGBOX, but the buttons carry caller-supplied captions. The argument count is
        /// a count of buffer elements, and a Lisp list occupies its items plus a ListBegin and a
        /// ListEnd. ("Msg" "Title" ("Save" "Skip") 4) is Text, Text, ListBegin, Text, Text,
        /// ListEnd, Int16: seven elements. One caption plus an icon is the six-element minimum.
        /// Three captions plus icon and default button is the nine-element maximum.
        /// </summary>
        [LispFunction("SMDOS_MSGBOXEX")]
        public static int SMDOS_MSGBOXEX(ResultBuffer resBuf)
        {
            // Summary:    Performs a message box with custom button texts.
            // Arguments:  Strings of message and tile; list of button texts, icon, and default button.
            // Returns:    The selected integer criteria.
            //

            // Access the application and document and editor objects for the current document
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Prints the argument errors; each failed check returns -1.
            Editor acEd = acDoc.Editor;

            ResultBuffer saveRb = new ResultBuffer();

            string strMessage = "";
            string strTitle = "";

            // Number of arguments...
            int iLength = 0;

            // Set when a default-button element is present; it selects the Show overload that
            // takes one.
            bool blExButtons = false;
            // Stays None if no box is shown, which ends as -1.
            DialogResult result = DialogResult.None;
            // Replaced below according to the number of captions.
            MessageBoxButtons msgButtons = MessageBoxButtons.YesNo;
            MessageBoxIcon msgIcon = MessageBoxIcon.None;
            MessageBoxDefaultButton msgDefBut = MessageBoxDefaultButton.Button1;

            if ((resBuf == null))
            {
                // None of the arguments is given
                acEd.WriteMessage("\n; error: too few arguments ");
                return -1;
            }

            Array resArray = resBuf.AsArray();
            iLength = resArray.Length;

            // *------ Checking number of arguments ------*
            //
            if (iLength < 6)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return -1;
            }
            if (9 < iLength)
            {
                // Nine elements cover three captions with both trailing integers; anything longer
                // is an error.
                acEd.WriteMessage("\n; error: too many arguments ");
                return -1;
            }

            TypedValue[] trT = resBuf.AsArray();

            // *------ Checking type of arguments ------*
            //
            if (trT[0].TypeCode != (short)(LispDataType.Text))
            {
                string strArg0 = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg0 + " ");
                return -1;
            }
            // The message text shown in the box.
            strMessage = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value, System.Globalization.CultureInfo.InvariantCulture);

            if (trT[1].TypeCode != (short)(LispDataType.Text))
            {
                string strArg1 = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArg1 + " ");
                return -1;
            }
            // The caption of the box.
            strTitle = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // ########## CHECKING THE BUTTONS ##########
            if (trT[2].TypeCode != (short)(LispDataType.ListBegin))
            {
                // The third element must open a list; anything else at that position is echoed as
                // a listp error.
                string strArg2 = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: listp " + strArg2 + " ");
                return -1;
            }

            // Verifying now the amount buttons arguments
            int iCount = 0, j = 3;
            // Placeholder captions for unused slots; only the first iCount entries are ever
            // assigned to buttons.
            string[] saArg = new string[] { "1", "2", "3" };
            // Walks the list's Text elements from position 3 up to the first non-Text element,
            // counting captions; entries past the third are counted but not stored.
            while (trT[j].TypeCode == (short)(LispDataType.Text))
            {
                string strArg = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);

                // Saving the message
                if (iCount < saArg.Length) saArg[iCount] = strArg;

                // Increase loop...
                iCount++;
                j++;
            }

            // More than three captions are refused because the three-button layout is the largest
            // one used.
            if (3 < iCount)
            {
                acEd.WriteMessage("\n; error: too many buttons defined: max = 3 ");
                return -1;
            }

            // Now we must have a (ListEnd)
            if (trT[j].TypeCode != (short)(LispDataType.ListEnd))
            {
                string strArg = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: listp " + strArg + " ");
                return -1;
            }

            // Steps past ListEnd so j now indexes the icon code; with two captions j becomes 6.
            j++;

            // One caption: an OK box whose single button shows it; a click returns 4.
            if (1 == iCount)
            {
                // OK only
                MessageBoxManager.OK = saArg[0];

                msgButtons = MessageBoxButtons.OK;
            }
            else if (2 == iCount)
            {
                // (YES) and (NO)
                MessageBoxManager.Yes = saArg[0];
                // Two captions relabel Yes and No; the first button returns 6 and the second
                // returns 3.
                MessageBoxManager.No = saArg[1];

                msgButtons = MessageBoxButtons.YesNo;
            }
            else if (3 == iCount)
            {
                // (YES), (NO) and (CANCEL)
                MessageBoxManager.Yes = saArg[0];
                MessageBoxManager.No = saArg[1];
                // Three captions: the third relabels Cancel, which returns 1.
                MessageBoxManager.Cancel = saArg[2];

                msgButtons = MessageBoxButtons.YesNoCancel;
            }

            // Icon arg...
            if (trT[j].TypeCode != (short)(LispDataType.Int16))
            {
                // The icon code must be a Lisp integer at position j.
                string strArg = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);
                acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArg + " ");
                return -1;
            }

            // Parsed base 16 like the other codes; the same 0..5 icon table as SMDOS_MSGBOX
            // applies.
            string strArgVal = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);

            // Convert string (hexadecimal) to int...
            int iIcon = System.Convert.ToInt16(strArgVal, 16);

            // *------ Checking value of argument ------*

            if ((iIcon < 0) || (+5 < iIcon))
            {
                string strArg3 = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);

                acEd.WriteMessage("\n; error: bad argument value: icon mode: \"" + strArg3 + "\" ");
                return -1;
            }

            // *------ Check the option ------*
            //
            if (iIcon == 0x0000)
                msgIcon = MessageBoxIcon.Information;
            else if (iIcon == 0x0001)
                msgIcon = MessageBoxIcon.Exclamation;
            else if (iIcon == 0x0002)
                msgIcon = MessageBoxIcon.Error;
            else if (iIcon == 0x0003)
                msgIcon = MessageBoxIcon.Information;
            else if (iIcon == 0x0004)
                msgIcon = MessageBoxIcon.Question;
            else if (iIcon == 0x0005)
                msgIcon = MessageBoxIcon.Stop;

            // Moves past the icon. A default-button code is present only if exactly one element
            // remains; with two captions, j is 7 and the count is 8.
            j++;
            
            // Default button arg, if given...
            //
            if ((iLength == j + 1))
            {
                if (trT[j].TypeCode != (short)(LispDataType.Int16))
                {
                    string strArg = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);
                    acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArg + " ");
                    return -1;
                }

                // Parsed base 16; 1..3 pick the first, second or third button.
                string strArgVal6 = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);

                // Convert string (hexadecimal) to int...
                int iDefBut = System.Convert.ToInt16(strArgVal6, 16);

                // *------ Checking value of argument ------*

                if ((iDefBut < 1) || (+3 < iDefBut))
                {
                    string strArg = System.Convert.ToString(((TypedValue)resArray.GetValue(j)).Value, System.Globalization.CultureInfo.InvariantCulture);

                    acEd.WriteMessage("\n; error: bad argument value: default button mode: \"" + strArg + "\" ");
                    return -1;
                }

                if (iDefBut == 0x0001)
                    msgDefBut = MessageBoxDefaultButton.Button1;
                else if (iDefBut == 0x0002)
                    msgDefBut = MessageBoxDefaultButton.Button2;
                else if (iDefBut == 0x0003)
                    msgDefBut = MessageBoxDefaultButton.Button3;

                // Marks that msgDefBut is to be passed to Show.
                blExButtons = true;

            }

            // The captions are stored on MessageBoxManager before Register is called, and Show
            // runs between Register and Unregister.
            MessageBoxManager.Register();
            if (!blExButtons)
            {
                result = MessageBox.Show(strMessage, strTitle, msgButtons, msgIcon);
            }
            else
            {
                result = MessageBox.Show(strMessage, strTitle, msgButtons, msgIcon, msgDefBut);
            }
            // Called once the box has closed, before the result is mapped.
            MessageBoxManager.Unregister();

            // Same result table as SMDOS_MSGBOX: Abort 0, Cancel 1, Ignore 2, No 3, OK 4, Retry 5,
            // Yes 6.
            if (result == DialogResult.Abort)
            {
                return 0x0000;
            }
            else if (result == DialogResult.Cancel)
            {
                return 0x0001;
            }
            else if (result == DialogResult.Ignore)
            {
                return 0x0002;
            }
            else if (result == DialogResult.No)
            {
                return 0x0003;
            }
            else if (result == DialogResult.OK)
            {
                return 0x0004;
            }
            else if (result == DialogResult.Retry)
            {
                return 0x0005;
            }
            else if (result == DialogResult.Yes)
            {
                return 0x0006;
            }

            // Any other result gives -1.
            return -1;
        }

    }
}
