// Stands in for Options, the drawing-layout program's DWG/DXF export options (the struct of its C API
// that the export dialog reads and fills in), holding only the members the dialog uses.
namespace layout.dwg
{
  public unsafe struct Options
  {
    public bool dxf;                    // true: DXF, false: DWG.
    public int version;                 // File version, as the index of the dialog's version list.
    public bool make_layers;
    public bool write_invisible_layers;
    public bool ignore_fills;
    public bool native_entities;
    public bool color_by_layer;
    public bool hybrid;
    public bool for_sketchup;
    public bool all_pages;
    public int start_page;
    public int end_page;
    public fixed char file_path[260];   // Zero-terminated path of the file to write.
  }
}
