using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace VellaVo.ACADTools
{
    /// <summary>
    /// Stores and retrieves settings in named objects section of the dwg
    /// </summary>
    public class SMTools
    {
        /// <summary>
        /// Class represents a custom text style, has name, font_name, height, width_factor, and oblique angle
        /// </summary>
        private class SMTextStyle
        {
            /// <summary>
            /// Description and GetDwgName are never written to the drawing. Only the five values
            /// used by SetDwg round-trip.
            /// </summary>
            public string Description;
            public string GetDwgName;
            public string Name;
            public string Font;
            public double Height;
            public double WidthFactor;
            public double ObliqueAngle;
            public bool Annotative;

            public SMTextStyle(string cName, string cFont, double cHeight, double cWidthFactor, double cObliqueAngle)
            {
                this.Description = "Text Style";
                this.GetDwgName = "StyleTemp";
                this.Name = cName;
                this.Font = cFont;
                this.Height = cHeight;
                this.WidthFactor = cWidthFactor;
                this.ObliqueAngle = cObliqueAngle;
                this.Annotative = false;
            }

            public SMTextStyle()
            {
                this.Description = "Text Style";
                this.GetDwgName = "StyleTemp";
                this.Name = "L100";
                this.Font = "MONOPLEX";
                this.Height = 0.1;
                this.WidthFactor = 1;
                this.ObliqueAngle = 0;
                this.Annotative = false;
            }

            public SMTextStyle(string cName, string cFont, double cHeight, double cWidthFactor, double cObliqueAngle, bool cAnnotative)
            {
                this.Description = "Text Style";
                this.GetDwgName = "StyleTemp";
                this.Name = cName;
                this.Font = cFont;
                this.Height = cHeight;
                this.WidthFactor = cWidthFactor;
                this.ObliqueAngle = cObliqueAngle;
                this.Annotative = cAnnotative;
            }

            public SMTextStyle(string cName, string cFont, double cHeight, double cWidthFactor, double cObliqueAngle, string cDescription, string cGetDwgName)
            {
                this.Description = cDescription;
                this.GetDwgName = cGetDwgName;
                this.Name = cName;
                this.Font = cFont;
                this.Height = cHeight;
                this.WidthFactor = cWidthFactor;
                this.ObliqueAngle = cObliqueAngle;
                this.Annotative = false;
            }
        }

        public static double AutoCADVersion()
        {
            Version v = Application.Version;
            // Major plus a tenth of Minor, for example 24 and 1 give 24.1.
            double ver = v.Major + v.Minor / 10.0;
            return ver;
        }

        public static string dictioaryKeyName
        {
            // All settings are stored in the named objects dictionary under this key. Renaming it
            // hides values already saved in existing drawings.
            get { return "RAC_DWG_Values"; }
        }

        // just a simple conversion from degrees to radians
        // required by AutoCAD API
        private static double DTR(double angle)
        {
            // For example, 30 degrees gives about 0.5236 radians.
            return (angle * System.Math.PI / 180.0);
        }

        /// <summary>
        /// Stores a SMTextStyle in the drawing
        /// </summary>
        /// <param name="key">The unique key to store the style under</param>
        /// <param name="val">The SMTextStyle to store</param>
        private static void SetDwg(string key, SMTextStyle val)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                DBDictionary myDic;
                try
                {
                    // GetAt throws when the key is absent, and the catch uses that to create the
                    // settings dictionary. The named objects dictionary is opened for read, so it
                    // must be upgraded before SetAt.
                    myDic = (DBDictionary)tr.GetObject(nod.GetAt(dictioaryKeyName), OpenMode.ForWrite);
                }
                catch
                {
                    nod.UpgradeOpen();
                    myDic = new DBDictionary();
                    nod.SetAt(dictioaryKeyName, myDic);
                    tr.AddNewlyCreatedDBObject(myDic, true);
                }

                Xrecord xRec;
                try
                {
                    // Any failure here, such as a missing key or an entry that is not an Xrecord,
                    // falls to the catch. The catch adds a new Xrecord under the same key.
                    xRec = (Xrecord)tr.GetObject(myDic.GetAt(key), OpenMode.ForWrite);
                    ResultBuffer resBuf = new ResultBuffer();
                    // Only these five fields are persisted. Annotative, Description and GetDwgName
                    // are not, so a style read back gets the parameterless constructor's values
                    // for them.
                    resBuf.Add(new TypedValue((int)DxfCode.Text, val.Name));
                    resBuf.Add(new TypedValue((int)DxfCode.Text, val.Font));
                    resBuf.Add(new TypedValue((int)DxfCode.Real, val.Height));
                    resBuf.Add(new TypedValue((int)DxfCode.Real, val.WidthFactor));
                    resBuf.Add(new TypedValue((int)DxfCode.Real, val.ObliqueAngle));
             
                    xRec.Data = resBuf;

                }
                catch
                {
                    xRec = new Xrecord();
                    ResultBuffer resBuf = new ResultBuffer();
                    resBuf.Add(new TypedValue((int)DxfCode.Text, val.Name));
                    resBuf.Add(new TypedValue((int)DxfCode.Text, val.Font));
                    resBuf.Add(new TypedValue((int)DxfCode.Real, val.Height));
                    resBuf.Add(new TypedValue((int)DxfCode.Real, val.WidthFactor));
                    resBuf.Add(new TypedValue((int)DxfCode.Real, val.ObliqueAngle));
                    

                    xRec.Data = resBuf;

                    // SetAt must precede AddNewlyCreatedDBObject so that the new record has an
                    // owner when the transaction takes it over.
                    myDic.SetAt(key, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }
                tr.Commit();
            }


        }


        /// <summary>
        /// returns a  SMTextStyle stored in the dwg, if not found it will return val
        /// </summary>
        /// <param name="key">the unique key for the text style</param>
        /// <param name="val">the default return </param>
        /// <returns>The style requested if you cant get it you get back to val</returns>
        private static SMTextStyle GetDwg(string key, SMTextStyle val)
        {

            SMTextStyle returnVal = new SMTextStyle();
            SMTextStyle styleVal = new SMTextStyle();
            
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary myDic = (DBDictionary)tr.GetObject(nod.GetAt(dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(myDic.GetAt(key), OpenMode.ForRead);

                    // Values are read by position in the order SetDwg writes them: Name, Font,
                    // Height, WidthFactor, ObliqueAngle. Reordering either side breaks every
                    // stored style.
                    TypedValue[] rbMem = xRec.Data.AsArray();

                    styleVal.Name = (string)rbMem[0].Value;
                    styleVal.Font = (string)rbMem[1].Value;
                    // Unboxing needs the exact stored type, so a value of the wrong type or a
                    // record with fewer than five values throws. In that case the caller's default
                    // is returned.
                    styleVal.Height = (double)rbMem[2].Value;
                    styleVal.WidthFactor = (double)rbMem[3].Value;
                    styleVal.ObliqueAngle = (double)rbMem[4].Value;

                    returnVal = styleVal;
                }
                catch
                {
                    // The default is returned as the same instance, not a copy. Later changes to
                    // the result also change the caller's object.
                    returnVal = val;
                }
                finally
                {
                    // The transaction only reads, and committing ends it without an abort.
                    tr.Commit();
                }
            }
                 
            return returnVal;
        }


        /// <summary>
        /// returns a sting stored in the dwg, if not found it will return val
        /// </summary>
        /// <param name="key">the unique key for the string</param>
        /// <param name="val">the default string if key cant be found </param>
        /// <returns>the stored value or the default val</returns>
        private static string GetDwg(string key, string val)
        {

            string returnVal = val;

            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary myDic = (DBDictionary)tr.GetObject(nod.GetAt(dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(myDic.GetAt(key), OpenMode.ForRead);

                    TypedValue[] rbMem = xRec.Data.AsArray();

                    // If the first stored value is not a string, the cast throws and the default
                    // is kept.
                    returnVal = (string)rbMem[0].Value;
                }
                catch
                {
                }

                tr.Commit();
            }

            return returnVal;
        }

        /// <summary>
        /// returns a integer stored in the dwg, if not found it will return val
        /// </summary>
        /// <param name="key">the unique key for the integer</param>
        /// <param name="val">the default integer if key cant be found </param>
        /// <returns>the stored value or the default val</returns>
        private static int GetDwg(string key, int val)
        {

            int returnVal = val;

            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary myDic = (DBDictionary)tr.GetObject(nod.GetAt(dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(myDic.GetAt(key), OpenMode.ForRead);

                    TypedValue[] rbMem = xRec.Data.AsArray();

                    // Only a value stored as Int32 unboxes here. Anything else, including a Real,
                    // leaves the default in place.
                    returnVal = (int)rbMem[0].Value;
                }
                catch
                {
                }

                tr.Commit();
            }

            return returnVal;
        }

        /// <summary>
        /// returns a float stored in the dwg, if not found it will return val
        /// </summary>
        /// <param name="key">the unique key for the float</param>
        /// <param name="val">the default float if key cant be found </param>
        /// <returns>the stored value or the default val</returns>
        private static double GetDwg(string key, double val)
        {

            double returnVal = val;

            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary myDic = (DBDictionary)tr.GetObject(nod.GetAt(dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(myDic.GetAt(key), OpenMode.ForRead);

                    TypedValue[] rbMem = xRec.Data.AsArray();

                    // Only a value stored as Real unboxes here. An Int32 value throws, and the
                    // default is kept.
                    returnVal = (double)rbMem[0].Value;
                }
                catch
                {
                }

                tr.Commit();
            }

            return returnVal;
        }

        /// <summary>
        /// Stores an int in the drawing
        /// </summary>
        /// <param name="key">The unique key to store the int under</param>
        /// <param name="val">The int to store</param>
        private static void SetDwg(string key, int val)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                DBDictionary myDic;
                try
                {
                    myDic = (DBDictionary)tr.GetObject(nod.GetAt(dictioaryKeyName), OpenMode.ForWrite);
                }
                catch
                {
                    nod.UpgradeOpen();
                    myDic = new DBDictionary();
                    nod.SetAt(dictioaryKeyName, myDic);
                    tr.AddNewlyCreatedDBObject(myDic, true);
                }




                Xrecord xRec;
                try
                {
                    xRec = (Xrecord)tr.GetObject(myDic.GetAt(key), OpenMode.ForWrite);
                    // The record is replaced by a single Int32 value, which GetDwg(string, int)
                    // reads at position 0.
                    xRec.Data = new ResultBuffer(new TypedValue[1] { new TypedValue((int)DxfCode.Int32, val) });
                }
                catch
                {
                    xRec = new Xrecord();
                    xRec.Data = new ResultBuffer(new TypedValue[1] { new TypedValue((int)DxfCode.Int32, val) });

                    myDic.SetAt(key, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }
                tr.Commit();
            }


        }

        /// <summary>
        /// test for annotative or non-annotative style in drawing (0 or not)
        /// </summary>
        /// <param name="styleName">name of style</param>
        /// <returns>
        /// true:  not annotative
        /// false: annotative
        /// </returns>
        static bool styleAn(string styleName)
        {
            // The result is true only when the style exists and its state is
            // AnnotativeStates.False. A missing style, NotApplicable or any exception gives false,
            // which callers read as annotative.
            bool answer = false;
            ObjectId styleOID = new ObjectId();
            
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    TextStyleTable ts = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                    if (ts.Has(styleName))
                    {
                        styleOID = ts[styleName];
                        TextStyleTableRecord tsr = (TextStyleTableRecord)tr.GetObject(styleOID, OpenMode.ForWrite);
                        // 0 = not annotative
                        AnnotativeStates annoStates = tsr.Annotative;
                        if (annoStates == AnnotativeStates.False)
                            answer = true;
                    }
                    else
                    {
                        answer = false;
                    }


                }
                catch
                {
                }
                finally
                {
                    tr.Commit();
                }
            }

            return answer;
        }

        /// <summary>
        /// sets up a standard text style for a style like: sidewalk, driveway, parking, street main, 
        /// street side, lot regular, street lot, lot shadow(footprint), large letter, medium letter, standard letter
        /// 
        /// AutoCAD lisp function signature:
        /// 
        /// (SMStyle "styleName")
        ///     styleName: one of "StyleSmall", "StyleMedium", "StyleLarge", "ProfileSmall"
        ///     "ProfileMedium", "ProfileLarge", "StyleFilled", "StyleShadow", "StyleDashed"
        ///     "StyleDimension", "StreatMain", "StreetSide", "LotRegular", "LotShadow"
        /// 
        /// </summary>
        /// <param name="resbuf">AutoCAD lisp resbuf</param>
        /// <returns>AutoCAD lisp resbuf</returns>
        [LispFunction("SMStyle")]
        public static object SMStyle(ResultBuffer resbuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer results = new ResultBuffer();
            object returnVal = null;

            // Called from lisp with no arguments, resbuf is null. Errors return null, which lisp
            // sees as nil.
            if (resbuf == null)
            {
                ed.WriteMessage("\n; error too few arguments: style name ");
                return null;
            }

            Array arr = resbuf.AsArray();
            if (arr.Length > 1)
            {
                ed.WriteMessage("\n; error too many arguments: style name ");
                return returnVal;
            }

            // get the value of the first argument
            TypedValue[] rb = resbuf.AsArray();

            // make sure that it's a string
            int typer = rb[0].TypeCode;

            if (typer != (int)LispDataType.Text)
            {
                ed.WriteMessage("\nInvalid argument. argument is not a string. ");
                return returnVal;
            }

            string styleName = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);


            // These 3 vars will hold the Object ID and the Database and Transaction for working with  the drawing being created.
            ObjectId tsOID;
            Database dwgDB = HostApplicationServices.WorkingDatabase;
            string styleNameForPS = "";

            // 40 is the default horizontal scale when the drawing stores none. It multiplies only
            // non-annotative heights.
            double horizScale = GetDwg("HorizScale", 40.0);

            // setup text styles
            SMTextStyle val = new SMTextStyle();
            switch (styleName)
            {
                case "StyleSmall":
                    val.Name = "L100";
                    val.Font = "MONOPLEX";
                    val.Height = 0.1;
                    break;
                case "StyleMedium":
                    val.Name = "L150";
                    val.Font = "MONOPLEX";
                    val.Height = 0.15;
                    break;
                case "StyleLarge":
                    val.Name = "L200";
                    val.Font = "MONOPLEX";
                    val.Height = 0.2;
                    break;
                // The Profile entries share style names with the Style entries, so they update the
                // same text style record. Their stored settings are still kept under separate
                // keys.
                case "ProfileSmall":
                    val.Name = "L100";
                    val.Font = "MONOPLEX";
                    val.Height = 0.1;
                    break;
                case "ProfileMedium":
                    val.Name = "L150";
                    val.Font = "MONOPLEX";
                    val.Height = 0.15;
                    break;
                case "ProfileLarge":
                    val.Name = "L200";
                    val.Font = "MONOPLEX";
                    val.Height = 0.2;
                    break;
                case "StyleFilled":
                    val.Name = "F400";
                    val.Font = "FIL1";
                    val.Height = 0.4;
                    break;
                case "StyleShadow":
                    val.Name = "SD200";
                    val.Font = "SHADOW";
                    val.Height = 0.2;
                    break;
                case "StyleDashed":
                    val.Name = "D200";
                    val.Font = "DASHED";
                    val.Height = 0.2;
                    break;
                case "StyleDimension":
                    val.Name = "D100";
                    val.Font = "MONOPLEX";
                    val.Height = 0.1;
                    break;
                // The case label must match the lisp argument character for character. Unmatched
                // names fall to the default L100 settings.
                case "StreatMain":
                    val.Name = "L200";
                    val.Font = "MONOPLEX";
                    val.Height = 0.2;
                    break;
                case "StreetSide":
                    val.Name = "L150";
                    val.Font = "MONOPLEX";
                    val.Height = 0.15;
                    break;
                case "LotRegular":
                    val.Name = "L200";
                    val.Font = "MONOPLEX";
                    val.Height = 0.2;
                    break;
                case "LotShadow":
                    val.Name = "SD200";
                    val.Font = "MONOPLEX";
                    val.Height = 0.2;
                    break;
                default:
                    val.Name = "L100";
                    val.Font = "MONOPLEX";
                    val.Height = 0.1;
                    break;
            }

            // get any changes to the values from the dwg
            SMTextStyle rVal = GetDwg(styleName, val);

            bool isAnnotative = false;
            // Any stored value other than 1 is normalised to 0 and written back. The key therefore
            // exists in the drawing after every call.
            int sAnnotative = GetDwg("AnnotativeStyles", 0);
            if (sAnnotative == 1)
            {
                SetDwg("AnnotativeStyles", 1);
                isAnnotative = true;
            }
            else
            {
                SetDwg("AnnotativeStyles", 0);
                isAnnotative = false;
            }
            string name = rVal.Name;
            string font = rVal.Font;
            double height = rVal.Height;
            double widthFactor = rVal.WidthFactor;
            double obliqueAngle = rVal.ObliqueAngle;

            // if text height is zero reset it to default
            if (height <= 0)
            {
                switch (styleName)
                {
                    case "StyleSmall":
                        height = 0.1;
                        break;
                    case "StyleMedium":
                        height = 0.15;
                        break;
                    case "StyleLarge":
                        height = 0.2;
                        break;
                    case "ProfileSmall":
                        height = 0.1;
                        break;
                    case "ProfileMedium":
                        height = 0.15;
                        break;
                    case "ProfileLarge":
                        height = 0.2;
                        break;
                    case "StyleFilled":
                        height = 0.4;
                        break;
                    case "StyleShadow":
                        height = 0.2;
                        break;
                    case "StyleDashed":
                        height = 0.2;
                        break;
                    case "StyleDimension":
                        height = 0.1;
                        break;
                    case "StreatMain":
                        height = 0.2;
                        break;
                    case "StreetSide":
                        height = 0.15;
                        break;
                    case "LotRegular":
                        height = 0.2;
                        break;
                    case "LotShadow":
                        height = 0.2;
                        break;
                    default:
                        height = 0.1;
                        break;
                }

                rVal.Height = height;
                SetDwg(styleName, rVal);

            }

            // widthFactor limited to 0.4 - 5
            if ((widthFactor < 0.4) || (widthFactor > 5.0))
            {
                widthFactor = 1;
                rVal.WidthFactor = widthFactor;
                SetDwg(styleName, rVal);
            }

            // obliqueAngle limited to -85 deg through 85 deg
            // again these styles should be left at 0 fro no italic
            if ((obliqueAngle < -85.0f) || (obliqueAngle > 85.0f))
            {
                obliqueAngle = 0.0f;
                rVal.ObliqueAngle = obliqueAngle;
                SetDwg(styleName, rVal);
            }
        
            // 0 next to CVPORT means modelspace is active (1, 1,2, 3 ...means some sort of viewport is active)
            int tilemode = (short)Application.GetSystemVariable("TILEMODE");
            // Integer system variables come back boxed as short, so both values are unboxed as
            // short before widening to int.
            int cvPort = (short)Application.GetSystemVariable("CVPORT");

            // add an extra text style 
            bool isNotAnnotative = styleAn(name);
            // The "-PS" copy is made only in a layout with paper space itself current (CVPORT 1),
            // and when the named style is annotative or not yet in the drawing. styleAn reads the
            // style as it is before this call updates it.
            if ((tilemode == 0) && (1 == cvPort) && (!isNotAnnotative))
            {
                styleNameForPS = name + "-PS";
            }

            

            // heightForPS must be taken before height is scaled below. In feet it keeps the
            // plotted height, for example 0.1, while the model height becomes 0.1 * 40 = 4.0.
            double heightForPS = height;
            string unit_type = GetDwg("UnitType", "Feet");
            if (unit_type == "Feet")
            {
                heightForPS = height;
                if (isAnnotative == false)
                    height *= horizScale;  // only applies to non-annotative
            }
            else
            {
                // Any UnitType other than exactly "Feet" takes this path and treats heights as
                // inches converted to metres. For example, 0.1 gives 0.00254 in paper space and
                // 0.1 * 40 * 0.0254 = 0.1016 for non-annotative model text.
                heightForPS = height * 0.0254;
                if (isAnnotative == false)
                    height = height * horizScale * 0.0254;
                else
                    height *= 0.0254;
            }

            // get our current text style for later on
            SMTextStyle tStyle = GetDwg("StyleSmall", new SMTextStyle());
            // The parameterless style supplies the fallback, so oldStyleName is "L100" when
            // StyleSmall has no stored settings.
            string oldStyleName = tStyle.Name;

            double cHeight = height;

            // cHeight is 0 only when StyleDimension resolves to the same style name that is stored
            // for StyleSmall (default L100). A TextSize of 0 leaves the shared style at variable
            // height, so a dimension call does not force its fixed height onto text that uses the
            // same style.
            if (styleName == "StyleDimension")
            {
                // prevent "StyleDimension" from changing a shared style through the code above
                if (oldStyleName == name)
                    cHeight = 0.0;
                else
                    cHeight = height;
            }
            else
            {
                cHeight = height;
            }
        
            // open database/drawing
            using (Transaction tr = dwgDB.TransactionManager.StartTransaction())
            {
                try
                {
                    // open the text style table for read
                    TextStyleTable tt = (TextStyleTable)tr.GetObject(dwgDB.TextStyleTableId, OpenMode.ForRead);

                    // if the style exists in this drawing set things up for write
                    // else create a new one
                    if (tt.Has(name))
                    {
                        // get the style we want
                        tsOID = tt[name];

                        // we get in write mode
                        TextStyleTableRecord tstr = (TextStyleTableRecord)tr.GetObject(tsOID, OpenMode.ForWrite);

                        // upgrade the table read version to write version
                        tt.UpgradeOpen();

                        tstr.FileName = font;
                        tstr.TextSize = cHeight;
                        if (isAnnotative == true)
                            tstr.Annotative = AnnotativeStates.True;
                        else
                            tstr.Annotative = AnnotativeStates.False;

                        tstr.ObliquingAngle = DTR(obliqueAngle);
                        tstr.XScale = widthFactor;


                        // Setting Textstyle makes this style current. When the "-PS" style is made
                        // below, it replaces this one as current.
                        dwgDB.Textstyle = tsOID;
                    }
                    else
                    {
                        // we start out in read mode, we write later
                        tt.UpgradeOpen();
                        TextStyleTableRecord tstr = new TextStyleTableRecord();
                        tstr.Name = name;
                        tstr.FileName = font;
                        tstr.TextSize = cHeight;
                        if (isAnnotative == true)
                            tstr.Annotative = AnnotativeStates.True;
                        else
                            tstr.Annotative = AnnotativeStates.False;
                        tstr.ObliquingAngle = DTR(obliqueAngle);
                        tstr.XScale = widthFactor;
                        // The record must be added to the table before AddNewlyCreatedDBObject,
                        // and ObjectId is valid only after the add.
                        tt.Add(tstr);

                        // add the record to the Transaction (always do this)
                        tr.TransactionManager.AddNewlyCreatedDBObject(tstr, true);
                        tsOID = tstr.ObjectId;
                        dwgDB.Textstyle = tsOID;
                    }

            
                    if (styleNameForPS != "")
                    {

                        // if the style exists in this drawing set things up for write
                        // else create a new one
                        if (tt.Has(styleNameForPS))
                        {
                            // get the style we want
                            tsOID = tt[styleNameForPS];
                            TextStyleTableRecord tstr = (TextStyleTableRecord)tr.GetObject(tsOID, OpenMode.ForWrite);

                            // upgrade the table read version to write version
                            tt.UpgradeOpen();

                            tstr.FileName = font;
                            tstr.TextSize = heightForPS;
                            if (isAnnotative == true)
                                tstr.Annotative = AnnotativeStates.True;
                            else
                                tstr.Annotative = AnnotativeStates.False;
    
                            tstr.ObliquingAngle = DTR(obliqueAngle);
                            tstr.XScale = widthFactor;

                        

                            dwgDB.Textstyle = tsOID;
                        }
                        else
                        {
                            // we start out in read mode, we write later
                            tt.UpgradeOpen();
                            TextStyleTableRecord tstr = new TextStyleTableRecord();
                            tstr.Name = styleNameForPS;
                            tstr.FileName = font;
                            tstr.TextSize = heightForPS;
                            if (isAnnotative == true)
                                tstr.Annotative = AnnotativeStates.True;
                            else
                                tstr.Annotative = AnnotativeStates.False;
            
                            tstr.ObliquingAngle = DTR(obliqueAngle);
                            tstr.XScale = widthFactor;
                            tt.Add(tstr);

                            // add the record to the Transaction (always do this)
                            tr.TransactionManager.AddNewlyCreatedDBObject(tstr, true);
                            tsOID = tstr.ObjectId;
                            dwgDB.Textstyle = tsOID;

                        }
                    }
                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                    string errorMsg = ex.Message;
                    ed.WriteMessage("\n; error: " + errorMsg + " ");
                    // Returning nil here disposes the transaction without commit, which rolls back
                    // the text style changes. Settings already saved by SetDwg were committed in
                    // their own transactions and stay.
                    return returnVal;
                }
            }

            // The base style name is returned even when a "-PS" style was made current.
            returnVal = name;
            return returnVal;

 

        }
    }
}
