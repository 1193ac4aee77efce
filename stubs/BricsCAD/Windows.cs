// Stand-in of BricsCAD's Bricscad.Windows namespace: part 003 names it in a using directive only, and calls nothing
// in it, so it holds no member; this type only makes the namespace exist.
namespace Bricscad.Windows
{
    internal static class NamespaceOnly { }
}
