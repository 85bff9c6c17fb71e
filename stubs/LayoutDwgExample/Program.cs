// Stands in for the drawing-layout program's side of the DWG/DXF export: with a document of 12 pages
// and its export options, it opens the export dialog through RunWithOptions (file choice first, then
// the options form; the user clicks Export or Cancel) and prints the options chosen.
using System;
using System.Windows.Forms;
using layout.dwg;

namespace LayoutDwgExample
{
  internal static class Program
  {
    [STAThread]
    private static unsafe int Main ()
    {
      LODocumentRef doc = new LODocumentRef { page_count = 12 };
      Options options = new Options
      {
        version = 0, make_layers = true, ignore_fills = true, native_entities = true, hybrid = true,
        all_pages = true, start_page = 1, end_page = 12
      };

      Application.EnableVisualStyles();
      using (DWGExportOptionsForm form = new DWGExportOptionsForm(&doc))
      {
        if (!form.RunWithOptions(&options, true))
        {
          Console.WriteLine("Export cancelled.");
          return 1;
        }
      }

      Console.WriteLine("file: " + new string(options.file_path));
      Console.WriteLine("format: " + (options.dxf ? "DXF" : "DWG") + ", version index " + options.version);
      Console.WriteLine("pages: " + (options.all_pages ? "all" : options.start_page + " to " + options.end_page));
      Console.WriteLine("make layers " + options.make_layers + ", write invisible layers " + options.write_invisible_layers
                        + ", ignore fills " + options.ignore_fills + ", native entities " + options.native_entities
                        + ", color by layer " + options.color_by_layer + ", hybrid " + options.hybrid
                        + ", for SketchUp " + options.for_sketchup);
      return 0;
    }
  }
}
