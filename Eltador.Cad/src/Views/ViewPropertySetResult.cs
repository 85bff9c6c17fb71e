/*
 * Outcome of setting one view property through ICadView.SetAsync.
 */
namespace Eltador.Cad.Views;

public enum ViewPropertySetResult
{
    Succeeded,
    Failed,
    Ignored
}
