/*
 * Queries and sets whether a category is shown in a given view; the instance in use is stored in
 * ExportContext.Views.
 */
#region Namespaces
using Autodesk.Revit.DB;
using RevitExport;
using static RevitExport.ExportContext;

#endregion

namespace RevitExport
{
    public interface IViewCategoryVisibility
    {
        bool IsCategoryVisible(View view, Category category);
        void SetCategoryVisible(View view, Category category, bool visible);
    }
}
