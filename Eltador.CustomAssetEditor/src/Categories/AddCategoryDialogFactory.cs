/*
 * Shows modal category dialogs, each built by the inherited Create helper, which applies the given
 * setup to a new AddCategoryDialog. Adding works on a new Category with a fresh Guid and a
 * suggested name, and hands it back only when ShowDialog returns true. Editing works on a copy
 * holding the name and icon, and writes them back to the caller's category only on confirm, so a
 * cancelled dialog leaves the original untouched.
 */
using System.Collections.Generic;
using Eltador.Gui.WindowManagement;
using System.Linq;
using System.Windows;

namespace Eltador.CustomAssetEditor.Categories
{
    public class AddCategoryDialogFactory : WindowFactoryBase<AddCategoryDialog>
    {
        public bool TryAddCategoryDialog(Window owner, IEnumerable<string> allCategoryNames, out Category newCategory)
        {
            var categoryToCreate = new Category {
                Id = System.Guid.NewGuid(),
                Name = Eltador.ContentTooling.Localization.CustomAssetEditor.Category_SuggestedName
            };

            var window = Create(window => {
                window.Owner = owner;
                window.DataContext = categoryToCreate;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            });

            window.InitializeCategoryNames(allCategoryNames);

            var dialogResult = window.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null count as cancel and give
            // back a null category.
            if (dialogResult == true)
            {
                newCategory = categoryToCreate;
                return true;
            }
            else
            {
                newCategory = null;
                return false;
            }
        }

        public void EditCategoryDialog(Window owner, IEnumerable<string> allCategoryNames, Category category)
        {
            // The copy gets no Id; only Name and Icon are copied back afterwards, so the original
            // keeps its Id.
            var editCategory = new Category {
                Name = category.Name,
                Icon = category.Icon
            };

            var window = Create(window => {
                window.Owner = owner;
                window.Title = Eltador.ContentTooling.Localization.CustomAssetEditor.Category_EditDialog_Title; 
                window.ConfirmButtonContent = Eltador.ContentTooling.Localization.Common.Confirm_Button_Text; 
                window.DataContext = editCategory;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            });

            // The edited category's current name is left out of the names passed to the dialog; if
            // another category shares that name, it is dropped as well.
            window.InitializeCategoryNames(allCategoryNames.Where(n => n != category.Name).ToArray());

            var dialogResult = window.ShowDialog();

            if (dialogResult == true) 
            {
                category.Name = editCategory.Name;
                category.Icon = editCategory.Icon;
            }
        }
    }
}
