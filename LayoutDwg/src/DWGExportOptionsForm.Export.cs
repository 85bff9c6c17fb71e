using System;
using System.IO;
using System.Windows.Forms;

namespace layout.dwg
{
  public partial class DWGExportOptionsForm
  {
    // File versions offered in versionCMB, newest first; Options.version is an index into this list.
    protected static readonly string[] versions_ =
    {
      "AutoCAD 2018", "AutoCAD 2013", "AutoCAD 2010", "AutoCAD 2007",
      "AutoCAD 2004", "AutoCAD 2000", "AutoCAD Release 14"
    };

    protected unsafe bool ChooseFile (Control owner)
    {
      using (SaveFileDialog dialog = new SaveFileDialog())
      {
        dialog.Filter = "DWG Files (*.dwg)|*.dwg|DXF Files (*.dxf)|*.dxf";
        dialog.FilterIndex = dwg_options_->dxf ? 2 : 1;
        dialog.FileName = new string(dwg_options_->file_path);
        if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
        {
          return false;
        }
        file_path = dialog.FileName;
        // The extension of the chosen file picks the format the dialog opens with.
        dwg_options_->dxf = string.Equals(Path.GetExtension(file_path), ".dxf",
                                          StringComparison.OrdinalIgnoreCase);
        return true;
      }
    }

    protected unsafe void InitFromOptions (bool reset_page_range)
    {
      Options* options = dwg_options_;

      dxfRB.Checked = options->dxf;
      dwgRB.Checked = !options->dxf;
      if (versionCMB.Items.Count == 0)
      {
        versionCMB.Items.AddRange(versions_);
      }
      versionCMB.SelectedIndex = options->version;

      makeLayersCB.Checked = options->make_layers;
      writeInvisibleLayersCB.Checked = options->write_invisible_layers;
      ignoreFillsCB.Checked = options->ignore_fills;
      exportAsNativeEntitiesCB.Checked = options->native_entities;
      colorByLayer.Checked = options->color_by_layer;
      exportAsHybridCB.Checked = options->hybrid;
      exportForSketchup.Checked = options->for_sketchup;

      // The To box takes the page count first, so the start is checked against it; the radio
      // buttons come last because editing either box selects the range button.
      pageRangeUI.MaxEndPage = doc_ref_->page_count;
      if (reset_page_range)
      {
        pageRangeUI.StartPage = 1;
        pageRangeUI.EndPage = doc_ref_->page_count;
        pageRangeUI.RangeIsAll = true;
      }
      else
      {
        pageRangeUI.StartPage = options->start_page;
        pageRangeUI.EndPage = options->end_page;
        pageRangeUI.RangeIsAll = options->all_pages;
      }
    }

    private unsafe void exportBtn_Click (object sender, EventArgs e)
    {
      Options* options = dwg_options_;

      options->dxf = dxfRB.Checked;
      options->version = versionCMB.SelectedIndex;
      options->make_layers = makeLayersCB.Checked;
      options->write_invisible_layers = writeInvisibleLayersCB.Checked;
      options->ignore_fills = ignoreFillsCB.Checked;
      options->native_entities = exportAsNativeEntitiesCB.Checked;
      options->color_by_layer = colorByLayer.Checked;
      options->hybrid = exportAsHybridCB.Checked;
      options->for_sketchup = exportForSketchup.Checked;
      options->all_pages = pageRangeUI.RangeIsAll;
      options->start_page = pageRangeUI.StartPage;
      options->end_page = pageRangeUI.EndPage;

      // The path is stored zero-terminated, cut to the buffer's size.
      int length = Math.Min(file_path.Length, 259);
      for (int i = 0; i < length; ++i)
      {
        options->file_path[i] = file_path[i];
      }
      options->file_path[length] = '\0';

      DialogResult = System.Windows.Forms.DialogResult.OK;
    }

    private void formatRB_CheckedChanged (object sender, EventArgs e)
    {
      // Both buttons report a change; the one that became checked gives the chosen file its
      // extension. The designer checks dwgRB before any file is chosen.
      if (!((RadioButton)sender).Checked || (file_path == null))
      {
        return;
      }
      file_path = Path.ChangeExtension(file_path, dxfRB.Checked ? ".dxf" : ".dwg");
    }
  }
}
