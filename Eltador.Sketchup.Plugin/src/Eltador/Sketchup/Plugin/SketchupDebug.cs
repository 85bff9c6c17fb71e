/*
 * Formats an export id for debugging as its plain ToString text, ignoring the document.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin
{
  public class SketchupDebug : ICadDebug
  {
    public string FormatExportId(
      ICadDocument document, ExportId id)
    {
      return id.ToString();
    }
  }
}
