// Stand-in for Revit's API assembly, which only the Revit host ships and no registry serves.
// The dialog imports this namespace but uses none of its types, so it is declared here and holds nothing.
namespace Autodesk.Revit.DB
{
}
