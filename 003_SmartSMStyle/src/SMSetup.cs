/*
 * Reports the assemblies loaded in the current application domain to both LISP and C# callers. One
 * overload builds a LISP list of (module-name version) pairs. The other returns upper-cased module
 * file names, which the Civil 3D checks scan for AECCUIMGD.DLL and smListAssemblies returns to
 * LISP as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Runtime;

using BrxObjectId = Teigha.DatabaseServices.ObjectId;
using BrxApp = Bricscad.ApplicationServices.Application;
using System.Reflection;

namespace VellaVo.ACADTools
{
    public class SMSetup
    {
        /// <summary>
        /// Returns one nested list per assembly, holding the manifest module file name and the
        /// version text; a full name without "Version=" yields an empty version string.
        /// </summary>
        [LispFunction("smGetAssemblies")]
        public static ResultBuffer GetLoadedAssemblies(ResultBuffer rb)
        {
            var list = AppDomain.CurrentDomain.GetAssemblies();

            var resbuff = new ResultBuffer();

            foreach (Assembly assemb in list)
            {
                var name = assemb.ManifestModule.Name;
                var version = assemb.FullName;
                if (version.Contains("Version="))
                {
                    version = version.Substring(version.IndexOf("Version=") + "Version=".Length);
                    version = version.Remove(version.IndexOf(','));
                }
                else
                    version = "";

                // ListBegin and ListEnd wrap each pair, so LISP reads the flat buffer as a list of
                // two-element lists.
                resbuff.Add(new TypedValue((int)(LispDataType.ListBegin)));
                resbuff.Add(new TypedValue((int)(LispDataType.Text), name));
                resbuff.Add(new TypedValue((int)(LispDataType.Text), version));
                resbuff.Add(new TypedValue((int)(LispDataType.ListEnd)));
            }

            return resbuff;
        }

        public static List<string> GetLoadedAssemblies()
        {
            var list = AppDomain.CurrentDomain.GetAssemblies();

            var ret = new List<string>();

            foreach (Assembly assemb in list)
            {
                var name = assemb.ManifestModule.Name;
                var version = assemb.FullName;
                if (version.Contains("Version="))
                {
                    version = version.Substring(version.IndexOf("Version=") + "Version=".Length);
                    version = version.Remove(version.IndexOf(','));
                }
                else
                    version = "";

                // Names are upper-cased so callers can compare them with upper-case file names.
                ret.Add(name.ToUpper());
            }

            return ret;
        }

        public static bool IsCivil3D()
        {
            bool ic3d = false;

            var list = GetLoadedAssemblies();
            foreach (var al in list)
            {
                // Once any name matches, the flag stays true.
                if (al.ToUpper() == "AECCUIMGD.DLL")
                {
                    ic3d = true;
                }
            }

            return ic3d;
        }

        [LispFunction("smIsCivil3d")]
        public bool smIsCivil3d(ResultBuffer resBuf)
        {
            bool ic3d = false;

            var list = GetLoadedAssemblies();
            foreach (var al in list)
            {
                if (al.ToUpper() == "AECCUIMGD.DLL")
                {
                    ic3d = true;
                }
            }

            return ic3d;
        }

        [LispFunction("smListAssemblies")]
        public ResultBuffer smListAssemblies(ResultBuffer resBuf)
        {
            var ret = GetLoadedAssemblies();
            // Each name becomes one text item, so LISP gets a flat list of strings.
            return new ResultBuffer(ret.Select(f => new TypedValue((int)LispDataType.Text, f)).ToArray());
        }
    }
}
