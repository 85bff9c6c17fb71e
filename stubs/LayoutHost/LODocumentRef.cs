// Stands in for LODocumentRef, the drawing-layout program's reference to an open document (its C API),
// holding only what the DWG/DXF export dialog reads from it.
namespace layout.dwg
{
  public struct LODocumentRef
  {
    public int page_count; // Number of pages in the document.
  }
}
