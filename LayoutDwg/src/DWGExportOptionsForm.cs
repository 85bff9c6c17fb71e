/*
 * Shows a modal DWG export options dialog. The constructor builds the designer controls and swaps
 * a placeholder panel for a PageRangeUI. RunWithOptions stores the options pointer and calls
 * ChooseFile; only if that returns true does it call InitFromOptions and ShowDialog, returning
 * true only for an OK result.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace layout.dwg
{
  public partial class DWGExportOptionsForm: Form
  {
    public unsafe DWGExportOptionsForm (LODocumentRef* doc_ref)
    {
      doc_ref_ = doc_ref;

      try
      {
        InitializeComponent();
        InitializePageRangeUI();
      }
      catch
      {
        // Releases any controls already created before rethrowing, since the caller never receives
        // the half-built form.
        Dispose(true);
        throw;
      }
    }

    public unsafe bool RunWithOptions (Options * options,
                                       bool reset_page_range)
    {
      bool run_it = false;
      // Control.FromHandle returns null when the main window handle belongs to no managed control.
      Control app_window = Control.FromHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
      dwg_options_ = options;

      if (run_it = ChooseFile(app_window))
      {
        InitFromOptions(reset_page_range);
        run_it = ShowDialog(app_window) == System.Windows.Forms.DialogResult.OK;
      }

      return run_it;
    }

    protected void InitializePageRangeUI ()
    {
      // Create and inserts a new "PageRangeUI" control.

      PageRangeUI page_range_ui = new PageRangeUI();
      pageRangeUI = page_range_ui;
      this.Controls.Add(pageRangeUI);
      this.Controls.Remove(pageRangeUIPanel);

      pageRangeUI.TabIndex = 5;
      pageRangeUI.Location = pageRangeUIPanel.Location;
      pageRangeUI.Size = pageRangeUIPanel.Size;

      pageRangeUI.StartPage = 1;
      pageRangeUI.EndPage = 1;
      pageRangeUI.MinStartPage = 1;
      pageRangeUI.MaxEndPage = 1;
      // This is set last because the page setters above change the box text, whose TextChanged
      // handlers select the Range button, so this line restores All.
      pageRangeUI.RangeIsAll = true;
    }

    protected override bool ProcessDialogKey (Keys keyData)
    {
      if ((Control.ModifierKeys == Keys.None) && (keyData == Keys.Escape))
      {
          // Closing a modal form this way leaves its DialogResult as Cancel, so RunWithOptions
          // returns false.
          Close();
          return true;
      }
      return base.ProcessDialogKey(keyData);
    }

    protected unsafe LODocumentRef* doc_ref_; // The document
    protected unsafe Options * dwg_options_;  // Pointer to DWG Options.
  }
}
