using System.Windows.Forms;
using layout.dwg;
using Xunit;

namespace LayoutDwg.Tests
{
  /// <summary>
  /// Unsafe because the form takes pointers to native structs; the test's locals must outlive every
  /// form that holds them.
  /// </summary>
  public unsafe class DWGExportOptionsFormTests
  {
    // Stands where RunWithOptions stands once a file is chosen: options and path set, then the form's own steps.
    class ChosenFileForm : DWGExportOptionsForm
    {
      /// <summary>
      /// The form writes export results through these pointers, so options can be checked after the
      /// form is disposed.
      /// </summary>
      public ChosenFileForm (LODocumentRef* doc, Options* options, string path) : base(doc)
      {
        dwg_options_ = options;
        file_path = path;
      }
      public void Init (bool reset_page_range) => InitFromOptions(reset_page_range);
      public PageRangeUI Range => pageRangeUI;
      /// <summary>
      /// Find searches nested controls; indexing [0] throws if no control has the name.
      /// </summary>
      public T Get<T> (string name) where T : Control => (T)Controls.Find(name, true)[0];
    }

    [Fact]
    public void ExportWritesBackWhatTheFormShowsAndTheUserChanged ()
    {
      LODocumentRef doc = new LODocumentRef { page_count = 10 };
      Options options = new Options { dxf = true, version = 2, make_layers = true, color_by_layer = true,
                                      start_page = 3, end_page = 7 };
      using (ChosenFileForm form = new ChosenFileForm(&doc, &options, "/tmp/plan.dxf"))
      {
        // False keeps the options' own page range of 3 to 7 instead of resetting it.
        form.Init(false);
        form.Show();
        Assert.True(form.Get<RadioButton>("dxfRB").Checked);
        Assert.Equal(2, form.Get<ComboBox>("versionCMB").SelectedIndex);
        Assert.False(form.Get<CheckBox>("ignoreFillsCB").Checked);
        Assert.False(form.Range.RangeIsAll);
        Assert.Equal(10, form.Range.MaxEndPage);

        // Switching to DWG also changes the chosen file's extension on export, from .dxf to .dwg.
        form.Get<RadioButton>("dwgRB").Checked = true;
        form.Get<CheckBox>("exportForSketchup").Checked = true;
        form.Get<Button>("exportBtn").PerformClick();

        Assert.Equal(DialogResult.OK, form.DialogResult);
      }
      Assert.Equal("/tmp/plan.dwg", new string(options.file_path));
      Assert.False(options.dxf);
      Assert.Equal(2, options.version);
      Assert.True(options.make_layers && options.color_by_layer && options.for_sketchup);
      Assert.False(options.ignore_fills || options.hybrid || options.all_pages);
      // The range the user left alone is written back unchanged.
      Assert.Equal((3, 7), (options.start_page, options.end_page));
    }

    [Fact]
    public void ResetPageRangeSelectsAllPagesOfTheDocument ()
    {
      LODocumentRef doc = new LODocumentRef { page_count = 6 };
      Options options = new Options { start_page = 2, end_page = 4 };
      using (ChosenFileForm form = new ChosenFileForm(&doc, &options, "/tmp/plan.dwg"))
      {
        // A reset ignores the stored 2 to 4 and selects pages 1 to page_count, here 6.
        form.Init(true);
        Assert.True(form.Range.RangeIsAll);
        Assert.Equal((1, 6), (form.Range.StartPage, form.Range.EndPage));
      }
    }

    [Fact]
    public void PageRangeFallsBackToItsBounds ()
    {
      using (PageRangeUI range = new PageRangeUI { MaxEndPage = 10 })
      {
        range.StartPage = 3;
        // An end below the start falls back to MaxEndPage, 10.
        range.EndPage = 2;          // below the start: the To box shows the max
        Assert.Equal(10, range.EndPage);
        range.EndPage = 5;
        // A start past the end of 5 falls back to 1; 1 to 5 of 10 is not all pages.
        range.StartPage = 7;        // past the end: the From box shows the min
        Assert.Equal(1, range.StartPage);
        Assert.False(range.RangeIsAll);

        // Non-numeric text reads back as the minimum page, 1.
        range.RangeStartEdit.Text = "abc";
        Assert.Equal(1, range.StartPage);
      }
    }
  }
}
