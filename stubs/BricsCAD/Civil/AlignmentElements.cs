// Part of the BricsCAD stand-in's Bricscad.Civil alignments (AlignmentHorizontal, AlignmentVertical), written from
// what 005's SMAlignment calls, never from the maker's API: their chains of elements (ids 1, 2, ... along the
// alignment, the last one's next is 0) and the rows of their drawing-file lists (elements=..., pvis=...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Civil
{
    internal static class AlignmentElements
    {
        /// <summary>The element with the id, made by make with the next one's id (0 after the last); throws when no
        /// element has the id.</summary>
        public static TElement Get<T, TElement>(List<T> elements, ulong id, string what, Func<T, ulong, TElement> make)
        {
            if (id < 1 || id > (ulong)elements.Count) throw new ArgumentOutOfRangeException(nameof(id), "no " + what + " " + id);
            return make(elements[(int)id - 1], id == (ulong)elements.Count ? 0 : id + 1);
        }

        /// <summary>The rows of a drawing-file list of lists, such as (("line" 10) ...), with symbols as their names.</summary>
        public static List<List<object>> Rows(DwgFiler f, string key) =>
            f.List(key).Select(e => ((IEnumerable<object>)e).Select(v => v is LispSymbol s ? s.Name : v).ToList()).ToList();
    }
}
