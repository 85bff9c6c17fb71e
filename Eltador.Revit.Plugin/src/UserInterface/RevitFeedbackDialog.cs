using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RevitFeedbackDialog</c> opens a dialog with which users can send feedback.
/// </summary>
public class RevitFeedbackDialog : ICadFeedbackDialog
{
   public event EventHandler<AsyncEventArgs> OpenFeedbackDialogRequested;

   /// <summary>
   /// Opening the feedback dialog depends entirely on whoever handles OpenFeedbackDialogRequested.
   /// </summary>
   public async Task RequestOpenFeedbackDialogAsync()
   {
      await OpenFeedbackDialogRequested.InvokeAsync( this, new AsyncEventArgs() );
   }
}
