// Stand-in of AutoCAD, for the Civil 3D stand-in (stubs/Civil3D, AeccUiMgd.dll): its surfaces and styles are objects
// of the same drawing, so it reaches the core's database internals (objects, model space, Load/Save) as the core does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AeccUiMgd")]
