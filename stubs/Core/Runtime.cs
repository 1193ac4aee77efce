// Stand-in of the CAD program's runtime attributes (AutoCAD's Autodesk.AutoCAD.Runtime, BricsCAD's Teigha.Runtime),
// written from what the plug-ins use: the host program reads these attributes when it loads a plug-in.
using System;

#if BRICSCAD
namespace Teigha.Runtime
#else
namespace Autodesk.AutoCAD.Runtime
#endif
{
    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, Session = 0x200000 }

    /// <summary>Marks a method that AutoLISP calls by its global name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public LispFunctionAttribute(string globalName, string localizedNameId) : this(globalName) { }
        public string GlobalName { get; }
    }

    /// <summary>Marks a method that runs as a typed command.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(globalName) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(globalName) { GroupName = groupName; }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
            : this(groupName, globalName, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags,
            Type contextMenuExtensionType, string helpFileName, string helpTopic) : this(groupName, globalName, flags) { }
        public string GlobalName { get; }
        public string GroupName { get; }
    }
}
