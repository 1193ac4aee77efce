using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;


namespace VellaVo.ACADTools
{
	public class SMSetup
	{
		/// <summary>
		/// This LISPFunction returns all .NET assemblies loaded in the 
		/// current AppDomain.
		/// </summary>
		[LispFunction("smGetAssemblies")]
		public static ResultBuffer GetLoadedAssemblies(ResultBuffer rb)
		{
			//Get the assemblies in the current Application Domain
			System.Reflection.Assembly[] assemblies =
			  System.AppDomain.CurrentDomain.GetAssemblies();

			ResultBuffer rtn = new ResultBuffer();

			//Iterate through the Assemblies and return a list of the
			//Assembly info to the LISP caller.
			foreach (System.Reflection.Assembly assembly in assemblies)
			{
				string asmName = assembly.ManifestModule.Name;
				string asmVersion = assembly.FullName;

				//Try to get the version.
				//Note: this may not always be possible, but try anyway
				if (asmVersion.Contains("Version="))
				{
					asmVersion
					  = asmVersion.Substring(
						asmVersion.IndexOf("Version=")
							+ "Version=".Length);
					asmVersion = asmVersion.Remove(
						asmVersion.IndexOf(','));
				}
				else
				{
					asmVersion = "";
				}

				//For each iteration we add 4 results onto the result buffer
				//This is important! If we add anything other than 4, the
				//result string on the LISP side will be out of sync
				//and we could be looking at data that doesn't match up
				//with where it's supposed to be.
				rtn.Add(new TypedValue((int)(LispDataType.ListBegin)));
				rtn.Add(new TypedValue((int)(LispDataType.Text), asmName));
				rtn.Add(new TypedValue((int)(LispDataType.Text), asmVersion));
				// ListBegin, two values and DottedPair close each entry as a (name . version) pair
				// on the LISP side.
				rtn.Add(new TypedValue((int)(LispDataType.DottedPair)));
			}

			return rtn;
		}
		public static List<string> GetLoadedAssemblies()
		{
			//Get the assemblies in the current Application Domain
			System.Reflection.Assembly[] assemblies =
			  System.AppDomain.CurrentDomain.GetAssemblies();

			List<string> rtn = new List<string>();

			//Iterate through the Assemblies and return a list of the
			//Assembly names to the caller.
			foreach (System.Reflection.Assembly assembly in assemblies)
			{
				string asmName = assembly.ManifestModule.Name;
				string asmVersion = assembly.FullName;

				//Try to get the version.
				//Note: this may not always be possible, but try anyway
				if (asmVersion.Contains("Version="))
				{
					asmVersion
					  = asmVersion.Substring(
						asmVersion.IndexOf("Version=")
							+ "Version=".Length);
					asmVersion = asmVersion.Remove(
						asmVersion.IndexOf(','));
				}
				else
				{
					asmVersion = "";
				}

				// Names are upper-cased, so callers can compare them in one case.
				rtn.Add(asmName.ToUpper());
			}

			return rtn;
		}

		public static bool IsCivil3D()
		{
			bool isCivil3d = false;
			List<string> files = GetLoadedAssemblies();
			foreach (string file in files)
			{
				// The loop does not stop at a match, so duplicate entries give the same result.
				if (file.ToUpper() == "AECCUIMGD.DLL")
				{
					isCivil3d = true;
				}
			}
			return isCivil3d;
		}

		[LispFunction("smIsCivil3d")]
		public bool smIsCivil3d(ResultBuffer resBuf)
		{
			bool isCivil3d = false;
			List<string> files = GetLoadedAssemblies();
			foreach (string file in files)
			{
				if (file.ToUpper() == "AECCUIMGD.DLL")
				{
					isCivil3d = true;
				}
			}
			return isCivil3d;
		}


		[LispFunction("smListAssemblies")]
		public ResultBuffer smListAssemblies(ResultBuffer resBuf)
		{
			List<string> files = GetLoadedAssemblies();
			return new ResultBuffer(files.Select(f => new TypedValue((int)LispDataType.Text, f)).ToArray());
		}


		[LispFunction("smSetSurveyWorkingFolder")]
		public bool smSetSurveyWorkingFolder(ResultBuffer resBuf)
		{
			//this function doesn't actually set the workingFolder, it just writes the passed value to the specified DWG.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
			ResultBuffer resData = new ResultBuffer();
			string dwgName = "";

			// check to see if no arguments were passed
			if (resBuf == null)
			{
				ed.WriteMessage("\n error: too few arguments ");
				return false;
			}
			Array argsArray = resBuf.AsArray();
			// Exactly two text arguments are required: the drawing path, then the folder to store.
			if (argsArray.Length < 2)   // we have less arguments than excpected
			{
				ed.WriteMessage("\n error: too few arguments ");
				return false;
			}
			if (2 < argsArray.Length)   // we have more arguments than excpected
			{
				ed.WriteMessage("\n error: too many arguments ");
				return false;
			}
			TypedValue[] dataArray = resBuf.AsArray();
			for (int i = 0; i < 2; i++)
			{
				if (dataArray[i].TypeCode != (int)LispDataType.Text) //is it a string?
				{
					string typeError = Convert.ToString(((TypedValue)argsArray.GetValue(i)).Value); //get the bad value
					ed.WriteMessage("\n; error: bad argument type: stringp " + typeError + " ");
					return false;
				}
			}
			// Records the stage reached, so the catch can report reading (0), writing the record
			// (1) or saving (2).
			int progStep = 0;
			try
			{
				dwgName = Convert.ToString(((TypedValue)argsArray.GetValue(0)).Value); //Set the drawing we are to modify.
				string surveyWorkingFolder = Convert.ToString(((TypedValue)argsArray.GetValue(1)).Value); //Set the folder to write to the drawing.
				progStep = 0;
				Database db = new Database(false, true);
                using (db)
                {
                    // NoShare keeps other processes from opening the file while it is being
                    // changed.
                    db.ReadDwgFile(dwgName, FileOpenMode.OpenForReadAndWriteNoShare, true, ""); //read the drawing file
                    using (Transaction t = db.TransactionManager.StartTransaction())
					{
						progStep = 1;
						string key = "SurveyWorkingFolder";
						DBDictionary nod = (DBDictionary)t.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
						DBDictionary plDict;
						// GetAt throws when the key is absent, so the catch creates the
						// dictionary. The named objects dictionary was opened for read and must be
						// upgraded before SetAt.
						try
						{
							plDict = (DBDictionary)t.GetObject(nod.GetAt(SMTools.dictioaryKeyName), OpenMode.ForWrite);
						}
						catch
						{
							nod.UpgradeOpen();
							plDict = new DBDictionary();
							nod.SetAt(SMTools.dictioaryKeyName, plDict);
							t.AddNewlyCreatedDBObject(plDict, true);
						}
						Xrecord xRec;
						// An existing record keeps its place but its data is replaced by a single
						// text value. A missing one is created.
						try
						{
							xRec = (Xrecord)t.GetObject(plDict.GetAt(key), OpenMode.ForWrite);
							xRec.Data = new ResultBuffer(new TypedValue((int)(DxfCode.Text), surveyWorkingFolder));
						}
						catch
						{
							xRec = new Xrecord();
							xRec.Data = new ResultBuffer(new TypedValue((int)(DxfCode.Text), surveyWorkingFolder));
							plDict.SetAt(key, xRec);
							t.AddNewlyCreatedDBObject(xRec, true);
						}

						// Commit must come before saving, since disposing an uncommitted
						// transaction discards the changes.
						t.Commit();
					}
					progStep = 2;
					// CloseInput(true) loads everything and releases the source file, so SaveAs
					// can overwrite the same path.
					db.CloseInput(true); //close the database
					db.SaveAs(dwgName, DwgVersion.Current); //save the dwg
				}
			}
			catch (System.Exception ex)
			{
				string message = ex.Message;
				switch (progStep)
				{
					case 0:
						ed.WriteMessage("\nError: Unable to read drawing file <" + dwgName + ">. ");
						break;
					case 1:
						ed.WriteMessage("\nError: Unable to write the Survey Working Folder to drawing <" + dwgName + ">. ");
						break;
					case 2:
						ed.WriteMessage("\nError: Unable to save drawing <" + dwgName + ">. ");
						break;
					default:
						ed.WriteMessage("\nError: Writing Survey Working Folder to drawing <" + dwgName + ">. ");
						break;
				}
				return false;
			}
			return true;
        }
		public static double AutoCADVersion()
		{
			Version acadVer = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version;
			// Worked example: version 24.2 gives 24 + 2/10.0 = 24.2.
			double AutoCADVersion = acadVer.Major + (acadVer.Minor / 10.0);
			return AutoCADVersion;
		}

	}
}
