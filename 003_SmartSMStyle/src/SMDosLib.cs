/*
 * Exposes LISP-callable functions, each marked with LispFunction, that show message boxes and file
 * or folder pickers, list files and directory trees, read or set file and folder attributes, test
 * whether a file is held open, copy and delete files, and get or set clipboard text. Each function
 * takes its arguments as one flat ResultBuffer, checks their count and type codes, and on a
 * mismatch writes a "; error:" line to the active document's editor and returns its failure value
 * (-1, nil or false). List results are built from ListBegin, ListEnd and DottedPair markers that
 * LISP reads as lists and dotted pairs. The file functions split a filespec with ParsePath, which
 * leaves its result in two shared static fields that each caller copies out at once, before the
 * next ParsePath call replaces them. Most file functions wrap their file-system work in a
 * catch-all that turns any exception into the failure value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using System.Collections.Generic;
using Microsoft.Win32;
//
namespace VellaVo.ACADTools {
    /// <summary>
    /// Stateless holder for the LISP entry points except for the two ParsePath result fields, which
    /// every ParsePath call overwrites.
    /// </summary>
    class SMDosLib {
        /// <summary>
        /// Directory part left by the latest ParsePath call: the directory of the input, or the
        /// current directory when the input had none; it stays null if splitting threw before a
        /// directory was set.
        /// </summary>
        private static string txtPath = "";
        /// <summary>
        /// File pattern left by the latest ParsePath call: the last path segment as given,
        /// wildcards included, or "*.*" when the input had no file part.
        /// </summary>
        private static string txtFileSpec = "";

        //
        // --- MSGBOXEX ---
        //
        //   (MSGBOXEX <message> <title> (<message>...) <icon mode> [<default button mode>])
        //   
        //     icon mode :
        //       0 ... Information
        //       1 ... Warning
        //       2 ... Fatal error
        //       3 ... Information
        //       4 ... Question
        //       5 ... Fatal error (same as 2)
        //     default button mode :
        //       1 ... default Button 1          (default)
        //       2 ... default Button 2
        //       3 ... default Button 3
        //     returns :
        //       0 ... Abort     1 ... Cancel    2 ... Ignore    3 ... No
        //       4 ... OK        5 ... Retry     6 ... Yes
        //       -1                              : Failure
        //
        [LispFunction("SMDOS_MSGBOXEX")]
        public static int SMDOS_MSGBOXEX(ResultBuffer resBuf) {
            // Every argument error below is reported through this editor and ends the call with -1
            // before any dialog is shown.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();
            String msg = "";
            String title = "";
            int numArgs = 0;
            // Set only when a valid trailing default-button value is present; it decides which
            // MessageBox.Show overload runs.
            bool useDefaultButton = false;
            DialogResult msgbResponse = DialogResult.None;
            // Starts as YesNo, and stays so when the caption list holds no strings, because then
            // none of the buttonCount branches below assigns a button set.
            MessageBoxButtons buttonsMessageBox = MessageBoxButtons.YesNo;
            MessageBoxIcon iconMessageBox = MessageBoxIcon.None;
            MessageBoxDefaultButton defaultButtonMessageBox = MessageBoxDefaultButton.Button1;

            if (null == resBuf) {
                ed.WriteMessage("\n; error: too few arguments ");
                return -1;
            }

            // The buffer is flat: the caption list adds its ListBegin and ListEnd markers plus one
            // element per caption, so ("Msg" "Title" ("A" "B") 0) is 7 elements. Six is the fewest
            // accepted and nine the most, which is two strings, two markers, three captions, the
            // icon and a default-button value.
            Array resArray = resBuf.AsArray();
            numArgs = resArray.Length;
            if (numArgs < 6) {
                ed.WriteMessage("\n; error: too few arguments ");
                return -1;
            }

            if (numArgs > 9) {
                ed.WriteMessage("\n; error: too many arguments ");
                return -1;
            }

            // arguments and resArray come from the same buffer and hold the same elements in the
            // same order; type codes are tested on arguments while values are read through
            // resArray, so an index names the same element in both.
            TypedValue[] arguments = resBuf.AsArray();

            // The message must be a string; a number or symbol here is echoed in the error text
            // and rejected.
            if (arguments[0].TypeCode != (short)LispDataType.Text) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return -1;
            }
            msg = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);

            if (arguments[1].TypeCode != (short)LispDataType.Text) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return -1;
            }
            title = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);

            // Element 2 must be the ListBegin marker that opens the caption list; a bare string in
            // this position fails as not a list.
            if (arguments[2].TypeCode != (short)LispDataType.ListBegin) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                ed.WriteMessage("\n; error: bad argument type: listp " + dumpText + " ");
                return -1;
            }

            // The walk starts at index 3, just inside the list, and stops at the first non-text
            // element, leaving i on it. buttonText keeps only the first three captions, while
            // buttonCount counts all of them so a fourth caption is caught below; the preset "1",
            // "2", "3" entries are overwritten per caption given.
            int buttonCount = 0;
            int i = 3;
            string[] buttonText ={ "1", "2", "3" };
            while (arguments[i].TypeCode == (short)LispDataType.Text) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(i)).Value);
                if (buttonCount < buttonText.Length)
                    buttonText[buttonCount] = dumpText;
                buttonCount++;
                i++;
            }

            // Four captions still fit the nine-element limit (two strings, two markers, four
            // captions, the icon), so this separate cap is needed to reject them.
            if (3 < buttonCount) {
                ed.WriteMessage("\n; error: too many buttons defined: max = 3 ");
                return -1;
            }

            // The element after the last caption must close the list; a number or other non-text
            // value inside the list fails here.
            if (arguments[i].TypeCode != (short)LispDataType.ListEnd) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(i)).Value);
                ed.WriteMessage("\n; error: bad argument type: listp " + dumpText + " ");
                return -1;
            }

            // Steps past ListEnd so i points at the icon-mode element.
            i++;

            // The caption count picks the button set: one caption labels OK, two label Yes and No,
            // three label Yes, No and Cancel. The return code therefore follows button position,
            // not caption text: the first caption returns 4 when alone and 6 otherwise, the second
            // 3, the third 1. The captions are stored on MessageBoxManager before Register is
            // called below.
            if (1 == buttonCount) {
                MessageBoxManager.OK = buttonText[0];
                buttonsMessageBox = MessageBoxButtons.OK;
            } else if (2 == buttonCount) {
                MessageBoxManager.Yes = buttonText[0];
                MessageBoxManager.No = buttonText[1];
                buttonsMessageBox = MessageBoxButtons.YesNo;
            } else if (3 == buttonCount) {
                MessageBoxManager.Yes = buttonText[0];
                MessageBoxManager.No = buttonText[1];
                MessageBoxManager.Cancel = buttonText[2];
                buttonsMessageBox = MessageBoxButtons.YesNoCancel;
            }

            // The icon mode must be a LISP integer; a real or string is echoed and rejected.
            if (arguments[i].TypeCode != (short)LispDataType.Int16) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(i)).Value);
                ed.WriteMessage("\n; error: bad argument type: fixnump " + dumpText + " ");
                return -1;
            }

            string iconModeString = Convert.ToString(((TypedValue)resArray.GetValue(i)).Value);
            // The text of the integer is parsed in base 16; for the accepted single digits 0 to 5
            // this equals the decimal value, so "4" gives 4.
            short iconMode = Convert.ToInt16(iconModeString, 16);

            if (iconMode < 0 || iconMode > 5) {
                ed.WriteMessage("\n; error: bad argument value: icon mode: \"" + iconModeString + "\" ");
                return -1;
            }

            // Six codes map onto four icons: 0 and 3 both give Information, 2 and 5 both give
            // Error, 1 gives Warning and 4 gives Question.
            if (iconMode == 0)
                iconMessageBox = MessageBoxIcon.Information;
            else if (iconMode == 1)
                iconMessageBox = MessageBoxIcon.Warning;
            else if (iconMode == 2)
                iconMessageBox = MessageBoxIcon.Error;
            else if (iconMode == 3)
                iconMessageBox = MessageBoxIcon.Information;
            else if (iconMode == 4)
                iconMessageBox = MessageBoxIcon.Question;
            else if (iconMode == 5)
                iconMessageBox = MessageBoxIcon.Error;

            // After the icon, a default-button element is read only when it is the very last one,
            // that is when numArgs equals i + 1. Trace for ("Save?" "Confirm" ("Keep" "Drop"
            // "Back") 4 2): nine elements, ListEnd at 6, icon at 7, i becomes 8, and 9 == 8 + 1,
            // so the value 2 is read.
            i++;
            if (numArgs == i + 1) {
                if (arguments[i].TypeCode != (short)LispDataType.Int16) {
                    string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(i)).Value);
                    ed.WriteMessage("\n; error: bad argument type: fixnump " + dumpText + " ");
                    return -1;
                }
                string defaultButtonModeString = Convert.ToString(((TypedValue)resArray.GetValue(i)).Value);
                // Parsed in base 16 like the icon mode; accepted values 1 to 3 read the same in
                // either base.
                short defaultButtonMode = Convert.ToInt16(defaultButtonModeString, 16);
                if (defaultButtonMode < 1 || defaultButtonMode > 3) {
                    ed.WriteMessage("\n; error: bad argument value: default button mode: \"" + defaultButtonModeString + "\" ");
                    return -1;
                }
                // Modes 1, 2 and 3 select Button1, Button2 and Button3, counted from the left of
                // the box.
                if (defaultButtonMode == 1)
                    defaultButtonMessageBox = MessageBoxDefaultButton.Button1;
                else if (defaultButtonMode == 2)
                    defaultButtonMessageBox = MessageBoxDefaultButton.Button2;
                else if (defaultButtonMode == 3)
                    defaultButtonMessageBox = MessageBoxDefaultButton.Button3;

                useDefaultButton = true;
            }

            // MessageBoxManager is registered after the captions are stored and unregistered as
            // soon as Show returns; Show blocks until the user closes the box, so the registration
            // spans this single dialog.
            MessageBoxManager.Register();
            if (!useDefaultButton) {
                msgbResponse = MessageBox.Show(msg, title, buttonsMessageBox, iconMessageBox);
            } else {
                msgbResponse = MessageBox.Show(msg, title, buttonsMessageBox, iconMessageBox, defaultButtonMessageBox);
            }

            MessageBoxManager.Unregister();

            // DialogResult is folded into fixed codes 0 to 6, in alphabetical order of the result
            // names; any other result, such as None, yields -1. With the trace above, pressing
            // "Drop" returns 3.
            if (msgbResponse == DialogResult.Abort) {
                return 0;
            } else if (msgbResponse == DialogResult.Cancel) {
                return 1;
            } else if (msgbResponse == DialogResult.Ignore) {
                return 2;
            } else if (msgbResponse == DialogResult.No) {
                return 3;
            } else if (msgbResponse == DialogResult.OK) {
                return 4;
            } else if (msgbResponse == DialogResult.Retry) {
                return 5;
            } else if (msgbResponse == DialogResult.Yes) {
                return 6;
            } else {
                return -1;
            }
        }

        //
        // --- MSGBOX ---
        //
        //   (SMDOS_MSGBOX <message> <title> <button mode> <icon mode> [<default button mode>])
        //
        //     button mode :
        //       0 ... Abort Retry Ignore
        //       1 ... OK
        //       2 ... OK Cancel
        //       3 ... Retry Cancel
        //       4 ... Yes No
        //       5 ... Yes No Cancel
        //     icon mode :
        //       0 ... Information
        //       1 ... Warning
        //       2 ... Fatal error
        //       3 ... Information
        //       4 ... Question
        //       5 ... Fatal error (same as 2)
        //     default button mode :
        //       1 ... default Button 1          (default)
        //       2 ... default Button 2
        //       3 ... default Button 3
        //     returns :
        //       0 ... Abort     1 ... Cancel    2 ... Ignore    3 ... No
        //       4 ... OK        5 ... Retry     6 ... Yes
        //       -1                              : Failure
        //
        [LispFunction("SMDOS_MSGBOX")]
        public static int SMDOS_MSGBOX(ResultBuffer resBuf) {
            // Unlike SMDOS_MSGBOXEX, the buttons come from a fixed mode number, so the buffer
            // holds four or five plain elements with no list markers and no custom captions are
            // set.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();
            String msg = "";
            String title = "";
            int numArgs = 0;
            DialogResult msgbResponse = DialogResult.None;
            MessageBoxButtons buttonsMessageBox = MessageBoxButtons.YesNo;
            MessageBoxIcon iconMessageBox = MessageBoxIcon.None;
            MessageBoxDefaultButton defaultButtonMessageBox = MessageBoxDefaultButton.Button1;

            if (null == resBuf) {
                ed.WriteMessage("\n; error: too few arguments ");
                return -1;
            }

            Array resArray = resBuf.AsArray();
            numArgs = resArray.Length;
            // Message, title, button mode and icon mode are required; a default-button mode is the
            // only optional fifth element.
            if (numArgs < 4) {
                ed.WriteMessage("\n; error: too few arguments ");
                return -1;
            }

            if (numArgs > 5) {
                ed.WriteMessage("\n; error: too many arguments ");
                return -1;
            }

            TypedValue[] arguments = resBuf.AsArray();

            if (arguments[0].TypeCode != (short)LispDataType.Text) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return -1;
            }
            msg = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);

            if (arguments[1].TypeCode != (short)LispDataType.Text) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return -1;
            }
            title = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);

            // Button mode must be a LISP integer; its text is echoed on mismatch.
            if (arguments[2].TypeCode != (short)LispDataType.Int16) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                ed.WriteMessage("\n; error: bad argument type: fixnump " + dumpText + " ");
                return -1;
            }

            string buttonModeString = Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
            // Parsed in base 16; for the accepted digits 0 to 5 the result equals the decimal
            // value.
            short buttonMode = Convert.ToInt16(buttonModeString, 16);

            if (buttonMode < 0 || buttonMode > 5) {
                ed.WriteMessage("\n; error: bad argument value: button mode: \"" + buttonModeString + "\" ");
                return -1;
            }

            // Example: mode 5 gives Yes, No and Cancel, which can return 6, 3 or 1; mode 0 gives
            // Abort, Retry and Ignore, returning 0, 5 or 2.
            if (buttonMode == 0)
                buttonsMessageBox = MessageBoxButtons.AbortRetryIgnore;
            else if (buttonMode == 1)
                buttonsMessageBox = MessageBoxButtons.OK;
            else if (buttonMode == 2)
                buttonsMessageBox = MessageBoxButtons.OKCancel;
            else if (buttonMode == 3)
                buttonsMessageBox = MessageBoxButtons.RetryCancel;
            else if (buttonMode == 4)
                buttonsMessageBox = MessageBoxButtons.YesNo;
            else if (buttonMode == 5)
                buttonsMessageBox = MessageBoxButtons.YesNoCancel;

            // Icon mode uses the same type check, base-16 parse and 0 to 5 range as the button
            // mode.
            if (arguments[3].TypeCode != (short)LispDataType.Int16) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(3)).Value);
                ed.WriteMessage("\n; error: bad argument type: fixnump " + dumpText + " ");
                return -1;
            }

            string iconModeString = Convert.ToString(((TypedValue)resArray.GetValue(3)).Value);
            short iconMode = Convert.ToInt16(iconModeString, 16);

            if (iconMode < 0 || iconMode > 5) {
                ed.WriteMessage("\n; error: bad argument value: icon mode: \"" + iconModeString + "\" ");
                return -1;
            }

            // Codes 0 and 3 both give Information and 2 and 5 both give Error, as in
            // SMDOS_MSGBOXEX.
            if (iconMode == 0)
                iconMessageBox = MessageBoxIcon.Information;
            else if (iconMode == 1)
                iconMessageBox = MessageBoxIcon.Warning;
            else if (iconMode == 2)
                iconMessageBox = MessageBoxIcon.Error;
            else if (iconMode == 3)
                iconMessageBox = MessageBoxIcon.Information;
            else if (iconMode == 4)
                iconMessageBox = MessageBoxIcon.Question;
            else if (iconMode == 5)
                iconMessageBox = MessageBoxIcon.Error;

            // The fifth element is checked only when present; it must be an integer from 1 to 3.
            if (numArgs == 5) {
                if (arguments[4].TypeCode != (short)LispDataType.Int16) {
                    string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(4)).Value);
                    ed.WriteMessage("\n; error: bad argument type: fixnump " + dumpText + " ");
                    return -1;
                }
                string defaultButtonModeString = Convert.ToString(((TypedValue)resArray.GetValue(4)).Value);
                short defaultButtonMode = Convert.ToInt16(defaultButtonModeString, 16);
                if (defaultButtonMode < 1 || defaultButtonMode > 3) {
                    ed.WriteMessage("\n; error: bad argument value: default button mode: \"" + defaultButtonModeString + "\" ");
                    return -1;
                }
                if (defaultButtonMode == 1)
                    defaultButtonMessageBox = MessageBoxDefaultButton.Button1;
                else if (defaultButtonMode == 2)
                    defaultButtonMessageBox = MessageBoxDefaultButton.Button2;
                else if (defaultButtonMode == 3)
                    defaultButtonMessageBox = MessageBoxDefaultButton.Button3;
            }

            // numArgs is 4 or 5 here; without the fifth argument the overload without a default
            // button runs, so Windows makes the first button the default.
            if (numArgs == 4) {
                msgbResponse = MessageBox.Show(msg, title, buttonsMessageBox, iconMessageBox);
            } else if (numArgs == 5) {
                msgbResponse = MessageBox.Show(msg, title, buttonsMessageBox, iconMessageBox, defaultButtonMessageBox);
            }

            // Same code table as SMDOS_MSGBOXEX; e.g. Retry in mode 3 returns 5 and Cancel returns
            // 1.
            if (msgbResponse == DialogResult.Abort) {
                return 0;
            } else if (msgbResponse == DialogResult.Cancel) {
                return 1;
            } else if (msgbResponse == DialogResult.Ignore) {
                return 2;
            } else if (msgbResponse == DialogResult.No) {
                return 3;
            } else if (msgbResponse == DialogResult.OK) {
                return 4;
            } else if (msgbResponse == DialogResult.Retry) {
                return 5;
            } else if (msgbResponse == DialogResult.Yes) {
                return 6;
            } else {
                return -1;
            }
        }

        //
        // --- GETDIR ---
        //
        //   (SMDOS_GETDIR)
        //   (SMDOS_GETDIR <string>)
        //   (SMDOS_GETDIR <string> <initial directory>)
        //   (SMDOS_GETDIR <string> <initial directory> <description>)
        //   (SMDOS_GETDIR <string> <initial directory> <description> <new folder button mode>)
        //   
        //     first argument            : must be a string, its value is not used
        //     initial directory         : default is ""
        //     description               : default is "Select a folder"
        //     new folder button mode    : any value, the new folder button is shown
        //   returns :
        //     <string>                  : selected directory
        //     nil                       : when cancel
        //
        [LispFunction("SMDOS_GETDIR")]
        public static String SMDOS_GETDIR(ResultBuffer resBuf) {
            // Returns the chosen folder as a string, or null, which LISP receives as nil, on
            // cancel or argument error.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            String initDirectory = "";
            ResultBuffer lispResbuf = new ResultBuffer();

            // Defaults used when an argument is left out: a fixed description and no new-folder
            // button.
            FolderBrowserDialog dl = new FolderBrowserDialog();
            dl.Description = "Select a folder";
            dl.ShowNewFolderButton = false;

            DialogResult dlr;

            // With no arguments the dialog opens with an empty SelectedPath.
            if (resBuf == null) {
                dl.SelectedPath = initDirectory;
            } else {
                Array resArray = resBuf.AsArray();
                int numArgs = resArray.Length;

                // Up to four arguments are accepted; each present position is checked in order,
                // and the first bad one ends the call with nil.
                if (numArgs > 4) {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] arguments = resBuf.AsArray();
                // The first argument is only type-checked; its value never reaches the dialog.
                if (numArgs == 1 || numArgs == 2 || numArgs == 3 || numArgs == 4) {
                    if (arguments[0].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                }
                if (numArgs == 2 || numArgs == 3 || numArgs == 4) {
                    if (arguments[1].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    // A second string becomes the folder preselected when the dialog opens.
                    dl.SelectedPath = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                }
                if (numArgs == 3 || numArgs == 4) {
                    if (arguments[2].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    // A third string replaces the default description text shown in the dialog.
                    dl.Description = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                }
                // The fourth argument is not type-checked; its presence alone turns the new-folder
                // button on.
                if (numArgs == 4) {
                    dl.ShowNewFolderButton = true;
                }
            }
            // RootFolder is set after SelectedPath; MyComputer as the root puts the drives at the
            // top level of the browse tree.
            dl.RootFolder = System.Environment.SpecialFolder.MyComputer;

            dlr = dl.ShowDialog();

            // Only OK returns a path; Cancel or closing the dialog gives nil.
            if (dlr == DialogResult.OK) {
                initDirectory = dl.SelectedPath;
                return initDirectory;
            } else {
                return null;
            }
        }

        //
        // --- DIR ---
        //
        //   (SMDOS_DIR <filespec>)
        //
        //     filespec : e.g. "./*.*"      then search current directory
        //                e.g. "E:/*.*"     then search root of drive E:
        //                e.g. "H:/00BricsCAD/0123AAA/General/QQQ/*.*"
        //                e.g. "E:/folder/" for all files of the folder
        //                e.g. ""           for current directory
        //     returns :
        //             : filenames in directory
        //             : null when no matching file
        //
        [LispFunction("SMDOS_DIR")]
        public static ResultBuffer SMDOS_DIR(ResultBuffer resBuf) {
            // Returns a LISP list of bare file names in one directory matching a pattern, or nil.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();
            String fileSpecInp = "";

            // Exactly one argument is required; none, or more than one, is reported and gives nil.
            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            if (resArray.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] arguments = resBuf.AsArray();

            // The filespec must be a string; its value is echoed on mismatch.
            if (arguments[0].TypeCode != (short)LispDataType.Text) {
                string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return null;
            }

            fileSpecInp = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);

            // Examples of the split: "E:\data\*.dwg" gives directory E:\data and pattern "*.dwg";
            // "E:\data\" gives E:\data and "*.*"; "plan.dwg" gives the current directory and
            // "plan.dwg"; "" gives the current directory and "*.*".
            ParsePath(fileSpecInp);

            // The shared fields are copied into locals at once, since any later ParsePath call
            // replaces them.
            String path = txtPath;             // separate path and filespec
            fileSpecInp = txtFileSpec;         // separate path and filespec


            int numFilesFound = 0;

            try {
                // Only the top directory is searched, with Directory.GetFiles wildcard rules, so
                // "*.*" also matches names without a dot.
                String[] files = Directory.GetFiles(path, fileSpecInp, System.IO.SearchOption.TopDirectoryOnly);

                numFilesFound = files.Length;

                if (numFilesFound > 0) {
                    // Sorted by full path before the directory part is stripped; all entries share
                    // one directory, so this orders them by name.
                    Array.Sort(files);
                    int nn = files.Length;
                    // ListBegin and ListEnd around the Text entries make LISP receive one list of
                    // strings, e.g. ("a.dwg" "b.dwg").
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));

                    for (int ii = 0; ii < nn; ii++) {
                        String filename = (String)files.GetValue(ii);

                        // Only the name and extension are kept; the caller already knows the
                        // directory it asked for.
                        filename = Path.GetFileName(filename);
                        lispResbuf.Add(new TypedValue((int)(LispDataType.Text), filename));
                    }
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListEnd));
                    return lispResbuf;
                } else {
                    // No match gives nil; a missing or invalid directory throws and the catch also
                    // gives nil, so both cases return the same result.
                    return null;
                }
            } catch { return null; }
        }

        //
        // --- DIRTREE ---
        //   List a directory and all its subdirectories, each ending with a backslash
        //   (SMDOS_DIRTREE <directory>)
        //   returns null when there is no subdirectory
        [LispFunction("SMDOS_DIRTREE")]
        public static ResultBuffer SMDOS_DIRTREE(ResultBuffer resBuf) {
            // Returns a flat list of the given directory followed by every directory below it at
            // any depth, each ending in a backslash.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();
            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            // Exactly one string argument is required; anything else is reported and returns nil.
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (resArray.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] arguments = resBuf.AsArray();
            if (arguments[0].TypeCode != (short)LispDataType.Text) {
                string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return null;
            }
            String path = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            try {
                // AllDirectories walks the whole tree below path; a folder that cannot be read
                // throws, and the catch then returns nil for the whole call.
                String[] directories = Directory.GetDirectories(path, "*", System.IO.SearchOption.AllDirectories);
                // A directory without subfolders gives nil rather than a list holding only itself.
                if (directories.Length > 0) {
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                    // The start directory is listed first and gets a backslash only when it lacks
                    // one, so "C:\proj" becomes "C:\proj\"; a path ending in "/" is kept as given.
                    if (!path.EndsWith("\\")) {
                        path = path + "\\";
                    }
                    lispResbuf.Add(new TypedValue((int)(LispDataType.Text), path));
                    // Subfolders follow, sorted as full paths and each given a trailing backslash,
                    // e.g. ("C:\proj\" "C:\proj\a\" "C:\proj\a\b\" "C:\proj\c\").
                    Array.Sort(directories);
                    int NBF = directories.Length;
                    for (int i = 0; i < NBF; i++) {
                        String file = ((String)directories.GetValue(i)) + "\\";
                        lispResbuf.Add(new TypedValue((int)(LispDataType.Text), file));
                    }
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListEnd));
                    return lispResbuf;
                } else {
                    return null;
                }
            } catch { return null; }
        }
        //
        // --- DIRATTRIB ---
        //   (SMDOS_DIRATTRIB)
        //   (SMDOS_DIRATTRIB <dirspec>)
        //   (SMDOS_DIRATTRIB <dirspec> <option>)
        //
        //     dirspec  : e.g. "E:/*"        then all subdirectories of root of drive E:
        //                e.g. "E:/folder/"  then the directory itself
        //                e.g. ""            all subdirectories of current directory
        //                (no argument)      the current directory itself
        //
        //     option : 0=normal, 1=readOnly, 2=hidden, 3=readOnly+hidden
        //              4=system, 5=readOnly+system, 6=hidden+system, 7=readOnly+hidden+system
        //              8=archive, 9=readOnly+archive, 10=hidden+archive, 11=readOnly+hidden+archive
        //              12=system+archive, 13=readOnly+system+archive, 14=hidden+system+archive
        //              15=readOnly+hidden+system+archive
        //     (default = nil) then return current option
        //     returns :
        //             : list of (<directory name> . <option>)
        //               <option> -1 : attributes not listed above
        //              null: no matching directory, argument mismatch
        [LispFunction("SMDOS_DIRATTRIB")]
        public static ResultBuffer SMDOS_DIRATTRIB(ResultBuffer resBuf) {
            // Reads or sets folder attributes and reports them as (name . code) pairs, where the
            // code adds 1 for ReadOnly, 2 for Hidden, 4 for System and 8 for Archive.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();
            String filespec = "";
            String fileSpecInp = "";
            Array resArray = null;
            TypedValue[] arguments = null;
            // Holds the code to report: computed per folder in read mode, or the caller's
            // requested value in write mode.
            int option = -1;
            // True only when an option argument was given, which switches every folder handled
            // from reading to writing.
            bool setOption = false;
            int numArgs = 0;

            // No argument: the current directory itself is inspected, and the backslash added here
            // lets the name extraction at the end return that folder's own name.
            if (resBuf == null) {
                ParsePath("");
                filespec = txtPath + "\\";    // the directory itself
            } else {
                resArray = resBuf.AsArray();
                arguments = resBuf.AsArray();
                numArgs = resArray.Length;

                // Zero to two arguments are accepted; more is reported and returns nil.
                if (numArgs > 2) {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                if (numArgs == 1 || numArgs == 2) {
                    if (arguments[0].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    filespec = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                    ParsePath(filespec);
                    // A spec ending in a separator names one directory: the raw text is kept and
                    // the pattern cleared. Anything else is split into a parent and a name pattern
                    // for listing matching subfolders. So "E:\data\" inspects E:\data itself,
                    // "E:\data\*" lists its subfolders, and "" lists every subfolder of the
                    // current directory through the "*.*" pattern.
                    if (filespec.EndsWith("\\") || filespec.EndsWith("/")) {
                        fileSpecInp = "";
                    } else {
                        filespec = txtPath;          // separate path and filespec
                        fileSpecInp = txtFileSpec;   // separate path and filespec
                    }
                }

                if (numArgs == 2) {
                    if (arguments[1].TypeCode != (short)LispDataType.Int16) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: fixnump: \"" + dumpText + "\" ");
                        return null;
                    }
                    string optionText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                    // Unlike the message box functions, the option text is parsed as decimal, so
                    // "15" gives 15.
                    option = System.Convert.ToInt16(optionText);
                    setOption = true;
                    // -1 is accepted: with setOption true no setter branch matches it, so nothing
                    // is changed and each entry reports -1.
                    if (option < -1 || option > 15) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument value: bit mode: \"" + dumpText + "\" ");
                        return null;
                    }
                }
            }

            try {
                // A non-empty pattern selects the listing branch; an empty one skips it and falls
                // through to the single-directory code after this block.
                if ("" != fileSpecInp) {
                    // Only direct subfolders of filespec whose names match the pattern are
                    // returned.
                    String[] directories = Directory.GetDirectories(filespec, fileSpecInp);
                    if (directories.Length > 0) {
                        Array.Sort(directories);
                        int nn = directories.Length;
                        lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));

                        for (int ii = 0; ii < nn; ii++) {
                            // The trailing backslash serves the name extraction below; the
                            // folder's attributes are read through the same path.
                            String dirFullPath = directories[ii] + "\\";
                            FileAttributes fileAttributes = File.GetAttributes(dirFullPath);

                            // NotContentIndexed is dropped before matching so a folder excluded
                            // from indexing still fits one of the sixteen codes; e.g.
                            // Directory|Archive|NotContentIndexed (16+32+8192) becomes 48 and
                            // reports 8.
                            if ((fileAttributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed) {
                                fileAttributes = RemoveAttribute(fileAttributes, FileAttributes.NotContentIndexed);
                            }

                            // Read mode: the remaining attributes must equal Directory plus one of
                            // the sixteen combinations exactly; e.g. Directory|Hidden|Archive
                            // (16+2+32) reports 10. Any other flag left over, such as Compressed
                            // or ReparsePoint, reports -1.
                            if (!setOption) {
                                if (FileAttributes.Directory == fileAttributes) {
                                    option = 0;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.Directory) == fileAttributes) {
                                    option = 1;
                                } else if ((FileAttributes.Hidden | FileAttributes.Directory) == fileAttributes) {
                                    option = 2;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory) == fileAttributes) {
                                    option = 3;
                                } else if ((FileAttributes.System | FileAttributes.Directory) == fileAttributes) {
                                    option = 4;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory) == fileAttributes) {
                                    option = 5;
                                } else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == fileAttributes) {
                                    option = 6;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == fileAttributes) {
                                    option = 7;
                                } else if ((FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 8;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 9;
                                } else if ((FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 10;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 11;
                                } else if ((FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 12;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 13;
                                } else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 14;
                                } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fileAttributes) {
                                    option = 15;
                                } else {
                                    option = -1;
                                }
                            } else {
                                // Write mode: each option first resets the folder to
                                // Directory|Normal and then sets its combination, so flags not
                                // named by the option end up cleared. The reported code is the
                                // requested option, not a fresh read of the folder.
                                if (option == 0) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    fileAttributes = FileAttributes.Normal;
                                } else if (1 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.Directory);
                                } else if (2 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.Hidden | FileAttributes.Directory);
                                } else if (3 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory);
                                } else if (4 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.System | FileAttributes.Directory);
                                } else if (5 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory);
                                } else if (6 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                                } else if (7 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                                } else if (8 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Archive);
                                } else if (9 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.Archive);
                                } else if (10 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                                } else if (11 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                                } else if (12 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                } else if (13 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                } else if (14 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                } else if (15 == option) {
                                    File.SetAttributes(dirFullPath, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(dirFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                            }

                            // dirFullPath ends in a backslash, so GetDirectoryName strips only
                            // that separator and GetFileName then yields the folder's own name:
                            // "E:\data\sub\" gives "sub".
                            String dirname = Path.GetFileName(Path.GetDirectoryName(dirFullPath));
                            // ListBegin, name, code and the DottedPair marker form one pair per
                            // folder, e.g. ("sub" . 10), all inside the outer list.
                            lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                            lispResbuf.Add(new TypedValue((int)LispDataType.Text, dirname));
                            lispResbuf.Add(new TypedValue((int)LispDataType.Int16, option));
                            lispResbuf.Add(new TypedValue((int)LispDataType.DottedPair));
                        }
                        lispResbuf.Add(new TypedValue((int)LispDataType.ListEnd));
                        return lispResbuf;
                    } else {
                        // No subfolder matching the pattern gives nil.
                        return null;
                    }
                }

                // Single-directory branch: filespec is the raw spec or the current directory plus
                // a backslash; a missing folder makes GetAttributes throw, and the catch returns
                // nil.
                FileAttributes dirAttributes = File.GetAttributes(filespec);

                // The same NotContentIndexed stripping as in the listing branch, so both branches
                // classify a folder alike.
                if ((dirAttributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed) {
                    dirAttributes = RemoveAttribute(dirAttributes, FileAttributes.NotContentIndexed);
                }

                // Same exact-match table as the listing branch; e.g. Directory alone reports 0 and
                // Directory|ReadOnly|System (16+1+4) reports 5.
                if (!setOption) {
                    if (FileAttributes.Directory == dirAttributes) {
                        option = 0;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.Directory) == dirAttributes) {
                        option = 1;
                    } else if ((FileAttributes.Hidden | FileAttributes.Directory) == dirAttributes) {
                        option = 2;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory) == dirAttributes) {
                        option = 3;
                    } else if ((FileAttributes.System | FileAttributes.Directory) == dirAttributes) {
                        option = 4;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory) == dirAttributes) {
                        option = 5;
                    } else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == dirAttributes) {
                        option = 6;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == dirAttributes) {
                        option = 7;
                    } else if ((FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 8;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 9;
                    } else if ((FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 10;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 11;
                    } else if ((FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 12;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 13;
                    } else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 14;
                    } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == dirAttributes) {
                        option = 15;
                    } else {
                        option = -1;
                    }
                } else {
                    // Same reset-then-set sequence as the listing branch, applied to the single
                    // directory.
                    if (option == 0) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        dirAttributes = FileAttributes.Normal;
                    } else if (1 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.Directory);
                    } else if (2 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.Hidden | FileAttributes.Directory);
                    } else if (3 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory);
                    } else if (4 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.System | FileAttributes.Directory);
                    } else if (5 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory);
                    } else if (6 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                    } else if (7 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                    } else if (8 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Archive);
                    } else if (9 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.Archive);
                    } else if (10 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                    } else if (11 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                    } else if (12 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                    } else if (13 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                    } else if (14 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                    } else if (15 == option) {
                        File.SetAttributes(filespec, FileAttributes.Directory | FileAttributes.Normal);
                        File.SetAttributes(filespec, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                    }
                }

                // For "E:\data\" this gives "data". Specs without a trailing separator never reach
                // here, since ParsePath always yields a non-empty pattern for them and they take
                // the listing branch.
                String specDirname = Path.GetFileName(Path.GetDirectoryName(filespec));
                // The single pair is wrapped in an outer list, (("data" . 0)), matching the shape
                // of the listing branch so callers can walk both results alike.
                lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                lispResbuf.Add(new TypedValue((int)LispDataType.Text, specDirname));
                lispResbuf.Add(new TypedValue((int)LispDataType.Int16, option));
                lispResbuf.Add(new TypedValue((int)LispDataType.DottedPair));
                lispResbuf.Add(new TypedValue((int)LispDataType.ListEnd));
                return lispResbuf;
            } catch { return null; }
        }

        /// <summary>
        /// Clears the given flag bits and keeps all others; e.g. ReadOnly|Archive|NotContentIndexed
        /// (1+32+8192) with NotContentIndexed removed gives 33. A flag that is not set leaves the
        /// value unchanged.
        /// </summary>
        static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove) {
            return attributes & ~attributesToRemove;
        }

        // Splits a filespec into directory (txtPath) and file pattern (txtFileSpec)
        private static void ParsePath(string path) {
            // Both fields are reset first, so a throw from GetDirectoryName leaves txtPath null;
            // the callers then hand null to the directory APIs, which throw inside their
            // catch-all, and the failure value is returned.
            txtPath = null;
            txtFileSpec = "";
            string currentDirectory = "";
            // The current directory is the base for inputs without a directory; if reading it
            // throws, the user's Personal (Documents) folder is used instead.
            try {
                currentDirectory = System.Environment.CurrentDirectory;
            } catch {
                currentDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            string fileName = "";
            try {
                // An empty input means every file of the base directory.
                if ("" == path) {
                    txtPath = currentDirectory;
                    txtFileSpec = "*.*";
                } else {
                    // GetDirectoryName returns an empty string when the input has no directory
                    // part, e.g. "plan.dwg", and that empty result is replaced by the base
                    // directory.
                    txtPath = Path.GetDirectoryName(path);
                    if ("" == txtPath) txtPath = currentDirectory;
                    // An empty file name means the input ended in a separator, so "E:\data\" lists
                    // every file in E:\data.
                    fileName = Path.GetFileName(path);
                    if ("" == fileName)
                        txtFileSpec = "*.*";
                    else
                        txtFileSpec = fileName;
                }
            } catch (System.Exception) {
                // fileName is still empty whenever this runs, because both calls that can throw
                // come before it is assigned, so the pattern always becomes "*.*" here.
                if ("" == fileName)
                    txtFileSpec = "*.*";
                else
                    txtFileSpec = fileName;
            }
        }
        /*
                  Value  Description
                   0     Normal
                   1     Read Only                                   NTFS
                   2     Hidden                                      NTFS
                   3     Read Only, Hidden                           NTFS
                   4     System
                   5     Read Only, System
                   6     Hidden, System                              NTFS
                   7     Read Only, Hidden, System                   NTFS

                   8     Archive
                   9     Read Only, Archive                          NTFS
                   10    Hidden, Archive                             NTFS
                   11    Read Only, Hidden, Archive                  NTFS
                   12    System, Archive                             NTFS
                   13    Read Only, System, Archive                  NTFS
                   14    Hidden, System, Archive                     NTFS
                   15    Read Only, Hidden, System, Archive          NTFS
         */

        //
        // --- ATTRIB ---
        //   (SMDOS_ATTRIB)
        //   (SMDOS_ATTRIB <filespec>)
        //   (SMDOS_ATTRIB <filespec> <option>)
        //
        //     filespec : e.g. "./*.*"   then search current directory
        //                e.g. "E:/*.*"  then search root of drive E:
        //                e.g. "H:/00BricsCAD/0123AAA/General/QQQ/*.*"
        //                e.g. ""        for current directory
        //                (no argument)  for current directory
        //
        //     option : 0=normal, 1=readOnly, 2=hidden, 3=readOnly+hidden
        //              4=system, 5=readOnly+system, 6=hidden+system, 7=readOnly+hidden+system
        //              8=archive, 9=readOnly+archive, 10=hidden+archive, 11=readOnly+hidden+archive
        //              12=system+archive, 13=readOnly+system+archive, 14=hidden+system+archive
        //              15=readOnly+hidden+system+archive
        //     (default = nil) then return current option of each file
        //     returns :
        //             : list of (<filename> . <option>)
        //               <option> -1 : attributes not listed above
        //              null: no matching file, argument mismatch
        [LispFunction("SMDOS_ATTRIB")]
        public static ResultBuffer SMDOS_ATTRIB(ResultBuffer resBuf) {
            // Reads or sets file attributes for the files matching a filespec and reports them as
            // (name . code) pairs using the same 0 to 15 codes as SMDOS_DIRATTRIB, without the
            // Directory flag.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();

            // Remains null until a spec is parsed; each branch below that reaches the listing sets
            // it from txtPath.
            String filespec = null;
            String fileSpecInp = "*.*";

            Array resArray = null;
            TypedValue[] arguments = null;

            int option = -1;
            bool setOption = false;
            int numArgs = 0;

            // No argument: every file of the current directory, since ParsePath("") yields that
            // directory and "*.*".
            if (resBuf == null)
            {
                ParsePath("");
                filespec = txtPath;
                fileSpecInp = txtFileSpec;
            }
            else
            {
                resArray = resBuf.AsArray();
                arguments = resBuf.AsArray();
                numArgs = resArray.Length;

                // Zero to two arguments are accepted; more is reported and returns nil.
                if (numArgs > 2)
                {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                if (numArgs == 1 || numArgs == 2)
                {
                    if (arguments[0].TypeCode != (short)LispDataType.Text)
                    {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }

                    fileSpecInp = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                    // The raw spec is split and copied out at once; e.g. "C:\work\*.dwg" yields
                    // directory C:\work and pattern "*.dwg".
                    ParsePath(fileSpecInp);
                    filespec = txtPath;
                    fileSpecInp = txtFileSpec;
                }

                if (numArgs == 2)
                {
                    if (arguments[1].TypeCode != (short)LispDataType.Int16)
                    {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: fixnump: \"" + dumpText + "\" ");
                        return null;
                    }
                    string optionText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                    // The option is parsed as decimal; -1 passes the range check, matches no
                    // setter branch, so files are left as they are and each reports -1.
                    option = System.Convert.ToInt16(optionText);
                    setOption = true;
                    if (option < -1 || option > 15)
                    {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument value: bit mode: \"" + dumpText + "\" ");
                        return null;
                    }
                }
            }

            try {
                // Only the top directory is searched; the files are sorted by full path, which
                // orders them by name within that one directory.
                String[] files = Directory.GetFiles(filespec, fileSpecInp, System.IO.SearchOption.TopDirectoryOnly);

                if (files.Length > 0) {

                    Array.Sort(files);
                    int nn = files.Length;
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));

                    for (int ii = 0; ii < nn; ii++) {
                        String filename = (String)files.GetValue(ii);
                        filename = Path.GetFileName(filename);
                        // The full path is rebuilt from the split directory and the bare name,
                        // e.g. C:\work and a.dwg give C:\work\a.dwg. NotContentIndexed is then
                        // removed so a file excluded from indexing still matches one of the
                        // sixteen codes.
                        String filenameFullPath = filespec + "\\" + filename;
                        FileAttributes fileAttributes = File.GetAttributes(filenameFullPath);

                        // set option
                        if ((fileAttributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed) {
                            fileAttributes = RemoveAttribute(fileAttributes, FileAttributes.NotContentIndexed);
                        }

                        // Read mode matches the remaining attributes exactly: Normal (128) reports
                        // 0, Archive alone reports 8, ReadOnly|Archive (1+32) reports 9. Any other
                        // leftover flag, such as Temporary or Compressed, reports -1.
                        if (!setOption) {
                            if (FileAttributes.Normal == fileAttributes) {
                                option = 0;
                            } else if (FileAttributes.ReadOnly == fileAttributes) {
                                option = 1;
                            } else if (FileAttributes.Hidden == fileAttributes) {
                                option = 2;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden) == fileAttributes) {
                                option = 3;
                            } else if (FileAttributes.System == fileAttributes) {
                                option = 4;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.System) == fileAttributes) {
                                option = 5;
                            } else if ((FileAttributes.Hidden | FileAttributes.System) == fileAttributes) {
                                option = 6;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System) == fileAttributes) {
                                option = 7;
                            } else if (FileAttributes.Archive == fileAttributes) {
                                option = 8;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.Archive) == fileAttributes) {
                                option = 9;
                            } else if ((FileAttributes.Hidden | FileAttributes.Archive) == fileAttributes) {
                                option = 10;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive) == fileAttributes) {
                                option = 11;
                            } else if ((FileAttributes.System | FileAttributes.Archive) == fileAttributes) {
                                option = 12;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive) == fileAttributes) {
                                option = 13;
                            } else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive) == fileAttributes) {
                                option = 14;
                            } else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive) == fileAttributes) {
                                option = 15;
                            } else {
                                option = -1;
                            }
                        } else {
                            // Write mode: setting Normal first clears every flag, since Normal is
                            // valid only on its own; the second call then sets exactly the
                            // requested bits, so option 5 leaves ReadOnly|System. The reported
                            // code is the option given.
                            if (option == 0) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                fileAttributes = FileAttributes.Normal;
                            } else if (1 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly);
                                fileAttributes = FileAttributes.ReadOnly;
                            } else if (2 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.Hidden);
                                fileAttributes = FileAttributes.Hidden;
                            } else if (3 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.Hidden;
                            } else if (4 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.System);
                                fileAttributes = FileAttributes.System;
                            } else if (5 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.System);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.System;
                            } else if (6 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.Hidden | FileAttributes.System);
                                fileAttributes = FileAttributes.Hidden | FileAttributes.System;
                            } else if (7 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System;
                            } else if (8 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.Archive);
                                fileAttributes = FileAttributes.Archive;
                            } else if (9 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.Archive);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.Archive;
                            } else if (10 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.Hidden | FileAttributes.Archive);
                                fileAttributes = FileAttributes.Hidden | FileAttributes.Archive;
                            } else if (11 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive;
                            } else if (12 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.System | FileAttributes.Archive);
                                fileAttributes = FileAttributes.System | FileAttributes.Archive;
                            } else if (13 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive;
                            } else if (14 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                                fileAttributes = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive;
                            } else if (15 == option) {
                                File.SetAttributes(filenameFullPath, FileAttributes.Normal);
                                File.SetAttributes(filenameFullPath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                                fileAttributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive;
                            }
                        }

                        // One dotted pair per file, e.g. ("a.dwg" . 9), inside the outer list.
                        lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                        lispResbuf.Add(new TypedValue((int)LispDataType.Text, filename));
                        lispResbuf.Add(new TypedValue((int)LispDataType.Int16, option));
                        lispResbuf.Add(new TypedValue((int)LispDataType.DottedPair));
                    }
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListEnd));
                    return lispResbuf;
                } else {
                    // No match gives nil; a missing directory or a failing attribute call throws
                    // and also ends in nil through the catch.
                    return null;
                }
            } catch { return null; }
        }

        //
        // --- OPENP ---
        //
        //   (SMDOS_OPENP <filename>)
        //   
        //     filename
        //       must include path
        //       "./filename"
        //
        //     result: T=opened(the file is in use.), nil=unopened
        //       
        [LispFunction("SMDOS_OPENP")]
        public static bool SMDOS_OPENP(ResultBuffer resBuf) {
            // Returns T when the file cannot be opened exclusively for reading, and nil when it
            // opens, is missing, or its folder is missing.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();

            Array resArray = null;
            TypedValue[] arguments = null;
            int numArgs = 0;

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            } else {
                resArray = resBuf.AsArray();
                arguments = resBuf.AsArray();
                numArgs = resArray.Length;

                // Up to two arguments pass this check; only the first is used, and it is not
                // type-checked but converted to text as is.
                if (numArgs > 2) {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return false;
                }
            }

            FileStream fs = null;
            try {
                // A relative name such as "./plan.dwg" resolves against the process's current
                // directory.
                string filename = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                FileInfo file = new FileInfo(filename);
                // Opening with FileShare.None fails while any other handle is open on the file,
                // which is how "in use" is detected.
                fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            } catch (FileNotFoundException) {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException and
                // are caught first, so a missing file or folder gives nil instead of T.
                return false;
            } catch (DirectoryNotFoundException) {
                return false;
            } catch (IOException) {
                // Any other IOException, such as a sharing violation from another process holding
                // the file, gives T.
                return true;
            } finally {
                // The stream is closed on every path, so a successful probe releases the file
                // before nil is returned.
                if (fs != null) fs.Close();
            }
            // Reached only when the exclusive open succeeded, meaning no one else had the file
            // open.
            return false;
        }
        //
        // --- GETFILED ---
        //
        //   (SMDOS_GETFILED)
        //   (SMDOS_GETFILED [<Dialog boxTitle>])
        //   (SMDOS_GETFILED [<Dialog boxTitle>] [<initial directory>])
        //   (SMDOS_GETFILED [<Dialog boxTitle>] [<initial directory>] [<filespec pattern>])
        //
        //   returns :
        //     <string>       : full path of the selected file
        //     nil            : no file selected
        [LispFunction("SMDOS_GETFILED")]
        public static String SMDOS_GETFILED(ResultBuffer resBuf) {
            // Shows a single-file open dialog and returns the chosen file's full path, or nil.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            String filename = "";
            System.Windows.Forms.OpenFileDialog dl = new System.Windows.Forms.OpenFileDialog();
            // Defaults for missing arguments: a fixed title; AddExtension and CheckPathExists stay
            // on in every call.
            dl.Title = "Select a file";
            dl.AddExtension = true;
            dl.CheckPathExists = true;
            DialogResult dlr;
            // With no arguments InitialDirectory is empty, leaving the start folder to the dialog.
            if (resBuf == null) {
                dl.InitialDirectory = "";
            } else {
                Array resArray = resBuf.AsArray();
                int numArgs = resArray.Length;
                if (numArgs > 3) {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] arguments = resBuf.AsArray();
                if (numArgs == 1 || numArgs == 2 || numArgs == 3) {
                    // Arguments are positional; each present one must be a string, and the first
                    // bad one ends the call with nil.
                    if (arguments[0].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    dl.Title = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                }
                if (numArgs == 2 || numArgs == 3) {
                    if (arguments[1].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    // The second string sets the folder the dialog opens in.
                    dl.InitialDirectory = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                }
                if (numArgs == 3) {
                    if (arguments[2].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    // The filter follows the OpenFileDialog format of description|pattern pairs,
                    // e.g. "Drawings (*.dwg)|*.dwg".
                    dl.Filter = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                }
            };
            // Only OK returns a path; Cancel or closing gives nil.
            dlr = dl.ShowDialog();
            if (dlr == System.Windows.Forms.DialogResult.OK) {
                filename = dl.FileName;
                return filename;
            } else {
                return null;
            }
        }
        //
        // --- GETFILEM ---
        //
        //   (SMDOS_GETFILEM)
        //   (SMDOS_GETFILEM [<Dialog boxTitle>])
        //   (SMDOS_GETFILEM [<Dialog boxTitle>] [<initial directory>])
        //   (SMDOS_GETFILEM [<Dialog boxTitle>] [<initial directory>] [<filespec pattern>])
        //
        //     filespec_pattern
        //           "Source Code Files(*.CS,*.DCL)|*.CS;*.DCL" File type filter
        //     caption  explorer title
        //     initial  initial directory
        //
        //   returns :
        //     list of filename: directory part is begining, file parts continue.
        //     nil             : no file selected
        [LispFunction("SMDOS_GETFILEM")]
        public static ResultBuffer SMDOS_GETFILEM(ResultBuffer resBuf) {
            // Shows a multi-select open dialog and returns the folder once, followed by the bare
            // names of the chosen files.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer lispResbuf = new ResultBuffer();

            System.Windows.Forms.OpenFileDialog dl = new System.Windows.Forms.OpenFileDialog();
            dl.Title = "Select files";
            dl.AddExtension = true;
            dl.CheckPathExists = true;
            // Multiselect lets one dialog return several names; the arguments are handled exactly
            // as in SMDOS_GETFILED.
            dl.Multiselect = true;

            DialogResult dlr;
            if (resBuf == null) {
                dl.InitialDirectory = "";
            } else {
                Array resArray = resBuf.AsArray();
                int numArgs = resArray.Length;
                if (numArgs > 3) {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] arguments = resBuf.AsArray();
                if (numArgs == 1 || numArgs == 2 || numArgs == 3) {
                    if (arguments[0].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    dl.Title = System.Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                }
                if (numArgs == 2 || numArgs == 3) {
                    if (arguments[1].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    dl.InitialDirectory = System.Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                }
                if (numArgs == 3) {
                    if (arguments[2].TypeCode != (short)LispDataType.Text) {
                        string dumpText = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                        ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                        return null;
                    }
                    dl.Filter = System.Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                }
            }
            ;
            dlr = dl.ShowDialog();
            if (dlr == System.Windows.Forms.DialogResult.OK) {
                String[] files = dl.FileNames;
                // The names are sorted by full path; the dialog selects within one folder, so this
                // orders them by name.
                Array.Sort(files);
                int nn = files.Length;
                if (nn > 0) {
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                    String firstFile = (String)files.GetValue(0);
                    // The directory of the first file stands for all of them and is sent once with
                    // a trailing backslash, so picking C:\src\b.cs and C:\src\a.dcl returns
                    // ("C:\src\" "a.dcl" "b.cs").
                    String dirName = Path.GetDirectoryName(firstFile) + "\\";
                    lispResbuf.Add(new TypedValue((int)(LispDataType.Text), dirName));
                    // Every entry after the directory is a bare name; the caller joins it to the
                    // directory to rebuild the full path.
                    for (int ii = 0; ii < nn; ii++) {
                        String filename = (String)files.GetValue(ii);
                        filename = Path.GetFileName(filename);
                        lispResbuf.Add(new TypedValue((int)(LispDataType.Text), filename));
                    }
                    lispResbuf.Add(new TypedValue((int)LispDataType.ListEnd));
                }
                return lispResbuf;
            } else {
                return null;
            }
        }

        //
        // --- COPY ---|SMDOS_COPYLIB
        //
        //   (SMDOS_COPY <from-filespec> <to-filespec>)
        //
        //     from-filespec : "./*.*"
        //     to-filespec   : "./"
        [LispFunction("SMDOS_COPY")]
        public static bool SMDOS_COPY(ResultBuffer resBuf) {
            // Copies the files matching a source spec into a target folder or onto a target name,
            // keeps their timestamps and checks each copy; returns T only when every file passed.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            bool bResult = false;
            String fromPath = "";
            String fromFileSpec = null;
            String toPath = "";
            String toFileSpec = "";
            String dumpText;
            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return bResult;
            }
            Array resArray = resBuf.AsArray();

            // Exactly two string arguments are required: source spec, then target.
            if (resArray.Length < 2) {
                ed.WriteMessage("\n; error: too few arguments ");
                return bResult;
            }

            if (resArray.Length > 2) {
                ed.WriteMessage("\n; error: too many arguments ");
                return bResult;
            }
            TypedValue[] arguments = resBuf.AsArray();
            if (arguments[0].TypeCode != (short)LispDataType.Text) {
                dumpText = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return bResult;
            }
            fromPath = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            // The source split is copied out before the target is parsed, because that second
            // ParsePath call replaces the shared fields.
            ParsePath(fromPath);
            fromPath     = txtPath;     // separate path and filespec
            fromFileSpec = txtFileSpec; // separate path and filespec

            if(arguments[1].TypeCode != (short)LispDataType.Text) {
                dumpText = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return bResult;
            }
            toPath = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
            // ParsePath runs on the target in every case, but its result is used only when the
            // target does not end in a separator.
            ParsePath(toPath);                  // separate path and filespec
            // A trailing separator marks a folder: "D:\bak\" is kept raw with an empty toFileSpec,
            // so copies keep their own names; "D:\bak\b.dwg" splits into folder D:\bak and new
            // name b.dwg.
            String slash = toPath.Length > 0 ? toPath.Substring(toPath.Length - 1) : "";
            if (slash == "\\" || slash == "/") {
                toFileSpec = "";
            } else {
                toPath = txtPath;               // separate path and filespec
                toFileSpec = txtFileSpec;       // separate path and filespec
            }
            
            try {
                String[] files = Directory.GetFiles(fromPath, fromFileSpec, System.IO.SearchOption.TopDirectoryOnly);
                // Copying starts with a single source match, or with several when the target is a
                // folder. Several matches onto one named target, or no match at all, return false
                // without copying; e.g. ("C:\src\*.dwg" "D:\bak\") with three matches copies all
                // three.
                if (files.Length == 1 || (files.Length > 1 && toFileSpec == "")) {
                    Array.Sort(files);
                    int NBF = files.Length;

                    for (int i = 0; i < NBF; i++) {
                        String fullPathTarget = "", filenameTarget = "";
                        String filenameSource = (String)files.GetValue(i);
                        String sourceName = Path.GetFileName(filenameSource);
                        // An empty toFileSpec keeps the source name; otherwise the one matched
                        // file is copied under the given target name.
                        if ("" == toFileSpec) {
                            filenameTarget = sourceName;
                            fullPathTarget = toPath + @"\" + filenameTarget;
                        } else {
                            filenameTarget = toFileSpec;
                            fullPathTarget = toPath + @"\" + filenameTarget;
                        }
                        // The target folder is created when missing; an existing folder is left as
                        // it is.
                        Directory.CreateDirectory(@toPath);
                        // Timestamps are read before the copy and written back after it, so the
                        // copy carries the source's creation and last-write times; File.Copy with
                        // true overwrites an existing target.
                        DateTime sourceCreated = File.GetCreationTime((String)files.GetValue(i));
                        DateTime sourceModified = File.GetLastWriteTime((String)files.GetValue(i));
                        File.Copy((String)files.GetValue(i), fullPathTarget, true);
                        File.SetCreationTime(fullPathTarget, sourceCreated);
                        File.SetLastWriteTime(fullPathTarget, sourceModified);

                        // Verification: the target name must match exactly one file in the target
                        // folder, otherwise false is returned at once, leaving earlier copies in
                        // place.
                        String[] targetFiles = Directory.GetFiles( toPath , filenameTarget,  System.IO.SearchOption.TopDirectoryOnly);
                        if(targetFiles.Length != 1){
                            return false;
                        }

                        // Source and copy are looked up again as FileInfo by name; each search
                        // finds the file just handled, so index 0 holds it.
                        DirectoryInfo sourceDir = new DirectoryInfo(fromPath + @"\");
                        FileInfo[] sourceInfos = sourceDir.GetFiles(sourceName, System.IO.SearchOption.TopDirectoryOnly);
                        FileInfo sourceInfo = sourceInfos[0];

                        DirectoryInfo targetDir = new DirectoryInfo(toPath + @"\");
                        FileInfo[] targetInfos = targetDir.GetFiles(filenameTarget, System.IO.SearchOption.TopDirectoryOnly);
                        FileInfo targetInfo = targetInfos[0];

                        if (targetInfo.Exists) {
                            // Sizes must be equal and write times may differ by at most 2 seconds,
                            // so coarser timestamp storage on the target file system does not fail
                            // the check; a mismatch returns false and keeps files already copied.
                            if (sourceInfo.Length != targetInfo.Length || Math.Abs((sourceInfo.LastWriteTime - targetInfo.LastWriteTime).TotalSeconds) > 2) {
                                return false;
                            }
                        } else {
                            return false;
                        }
                    }
                    // Reached only after every file passed; any exception in the loop, such as a
                    // locked target, ends in false through the catch.
                    bResult = true;
                    return bResult;
                } else {
                    return bResult;
                }
            } catch { return bResult; }
        }

        //
        // --- DELETE ---|SMDOS_DELETELIB
        //
        //   (SMDOS_DELETE <from-filespec>)
        //
        //     from-filespec : "./*.*"
        [LispFunction("SMDOS_DELETE")]
        public static bool SMDOS_DELETE(ResultBuffer resBuf) {
            // Deletes every file matching the spec and returns T or nil according to the outcome
            // of the last deletion.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            bool bResult = false;

            String fromPath = "";
            String fromFileSpec = null;

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return bResult;
            }

            // Exactly one string argument is required; anything else returns false.
            Array resArray = resBuf.AsArray();

            if (resArray.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return bResult;
            }

            if (resArray.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return bResult;
            }

            TypedValue[] arguments = resBuf.AsArray();
            if (arguments[0].TypeCode != (short)LispDataType.Text) {
                string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                return bResult;
            }
            fromPath = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            // "C:\tmp\*.bak" yields directory C:\tmp and pattern "*.bak"; only files directly in
            // that directory are matched.
            ParsePath(fromPath);
            fromPath     = txtPath;         // separate path and filespec
            fromFileSpec = txtFileSpec;     // separate path and filespec

            try {
                String[] files = Directory.GetFiles(fromPath, fromFileSpec, System.IO.SearchOption.TopDirectoryOnly);

                // At least one match is needed; no match returns false without touching anything.
                if (files.Length == 1 || files.Length > 1) {

                    Array.Sort(files);

                    int NBF = files.Length;

                    for (int i = 0; i < NBF; i++) {
                        String filenameSource = (String)files.GetValue(i);
                        // Each file is tried on its own so one failure does not stop the rest, but
                        // bResult is overwritten per file: with three files where the first fails
                        // and the last succeeds, the call returns true.
                        try {
                            File.Delete(filenameSource);
                            bResult = true;
                        } catch {
                            bResult = false;
                        }
                    }
                    return bResult;
                } else {
                    return bResult;
                }
            } catch { return bResult; }
        }

        //************
        //    Clipboard
        //************

        //
        // --- CLIPBOARD ---
        //
        //   (SMDOS_CLIPBOARD)
        //   (SMDOS_CLIPBOARD <text>)
        //
        //     text : "string"
        //         0 arg then get, 1 arg then set
        //
        //     returns :
        //             : "string"
        //     null    : argument mismatch or clipboard failure
        [LispFunction("SMDOS_CLIPBOARD")]
        public static String SMDOS_CLIPBOARD(ResultBuffer resBuf) {
            // Gets the clipboard text with no argument and replaces it with one string argument;
            // clipboard failures return nil.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            String clipboardText = "";
            if (null == resBuf) {
                // Get mode: a failing clipboard read gives nil, and content without text gives an
                // empty string from GetText.
                try { clipboardText = System.Windows.Forms.Clipboard.GetText(); } catch { return null; }
                // A clipboard holding exactly the text DOS_CLIPBOARD is reported as an empty
                // string.
                if (clipboardText == "DOS_CLIPBOARD")
                    return "";
                else
                    return clipboardText;
            } else {
                Array resArray = resBuf.AsArray();

                // More than one argument is rejected; a single argument must be a string.
                if (resArray.Length > 1) {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }

                TypedValue[] arguments = resBuf.AsArray();
                if (arguments[0].TypeCode != (short)LispDataType.Text) {
                    string dumpText = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                    ed.WriteMessage("\n; error: bad argument type: stringp " + dumpText + " ");
                    return null;
                }
                try {
                    // Clear runs before SetText, so if SetText then throws, for example on an
                    // empty string, the clipboard is left empty and nil is returned.
                    System.Windows.Forms.Clipboard.Clear();
                    string textLisp = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                    System.Windows.Forms.Clipboard.SetText(textLisp);
                    // On success the stored text is echoed back to LISP, so a caller can chain on
                    // the value it set.
                    return textLisp;
                } catch { return null; }
            }
        }


    }
}
