/*
 * Shows the replace-existing-material dialog modally with a localized message naming the material,
 * and returns whether the user confirmed, passing out whether both materials should be kept.
 */
using System;
using System.Windows;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;

namespace Eltador.Gui.Materials
{
    public class ReplaceExistingMaterialWindowFactory : WindowFactoryBase<ReplaceExistingMaterialWindow>
    {
        public bool ShowDialog(string materialName, out bool keepExistingMaterial)
        {
            // Passes no owner window.
            return ShowDialog(materialName, null, out keepExistingMaterial);
        }

        public bool ShowDialog(string materialName, Window owner, out bool keepExistingMaterial)
        {
            var window = Create(w =>
            {
                w.DataContext = String.Format(MaterialEditor.ReplaceExistingMaterial_Body, materialName);
                w.Owner = owner;
                w.AlignToOwner(20, 20);
            }, null);

            var dialogResult = window.ShowDialog();
            // Confirming covers both Replace and Keep both; cancelling, or a null result, yields
            // false with keepExistingMaterial also false.
            if (dialogResult ?? false)
            {
                keepExistingMaterial = window.KeepExistingMaterial;
                return true;
            }

            keepExistingMaterial = false;
            return false;
        }
    }
}
