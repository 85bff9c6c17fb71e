using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.RenderingSync;

namespace Eltador.Revit.Plugin.UserInterface;

public partial class RibbonLogic
{
   /// <summary>
   /// Lists the 3D views of the open project documents in the view combo box. Revit's combo box cannot drop
   /// members, so only views not listed yet are added (a member is named by the view's unique id).
   /// </summary>
   private void UpdateViewComboBoxList()
   {
      var listed = new HashSet<string>( _ribbonUi.ViewComboBox.GetItems().Select( member => member.Name ) );
      foreach( var document in _application.Application.Documents.Cast<Autodesk.Revit.DB.Document>().Where( d => !d.IsLinked && !d.IsFamilyDocument ) )
      {
         foreach( var view in document.GetAll3DViews() )
         {
            if( listed.Add( view.UniqueId ) )
            {
               _ribbonUi.ViewComboBox.AddItem( new ComboBoxMemberData( view.UniqueId, RibbonTextFormatter.CleanUpRibbonText( view.Name ) ) );
            }
         }
      }
   }
}
