// Stand-in of the CAD program's colour namespace (AutoCAD's Autodesk.AutoCAD.Colors, BricsCAD's Teigha.Colors): the
// plug-ins name it in using directives only; it holds the colour methods of an entity's colour.
#if BRICSCAD
namespace Teigha.Colors
#else
namespace Autodesk.AutoCAD.Colors
#endif
{
    public enum ColorMethod { ByLayer, ByBlock, ByAci }
}
