// Stand-in of BricsCAD's selection by filter (Bricscad.EditorInput), written from what the plug-ins call
// (004_Civil TinSurface, 005_SandBox SMTinSurface): Editor.SelectAll keeps the model-space entities whose DXF name
// matches each of the filter's group-0 values (names separated by commas, any case).
using System;
using System.Linq;
using Teigha.DatabaseServices;

namespace Bricscad.EditorInput
{
    public enum PromptStatus { None = 5000, Error = -5001, Cancel = -5002, OK = 5100 }

    public class SelectionFilter
    {
        internal readonly TypedValue[] Values;
        public SelectionFilter(TypedValue[] value) { Values = value; }
    }

    public class SelectionSet
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public partial class Editor
    {
        /// <summary>The model-space entities that pass the filter; Status Error and no set when there are none.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            if (filter.Values.Any(v => v.TypeCode != (short)DxfCode.Start))
                throw new NotSupportedException("the stand-in filters on group 0 (DXF name) only");
            ObjectId[] ids = Document.Database.ModelSpace.Cast<ObjectId>().Where(id => filter.Values.All(v =>
                Convert.ToString(v.Value).Split(',').Any(n => string.Equals(n.Trim(), id.Target.DxfName, StringComparison.OrdinalIgnoreCase)))).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null)
                                   : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }
    }
}
