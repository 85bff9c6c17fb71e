/*
 * Lets the user choose All pages or a From–To page range. MinStartPage and MaxEndPage keep the
 * bounds in fields and also write them into the From and To boxes. StartPage and EndPage parse
 * those boxes and fall back to the bounds when the text is not a number. The Validating handlers
 * reject entries outside the bounds or with From after To, reset the box and keep focus there,
 * while any text change or successful validation selects the Range button.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace layout.dwg
{
  public partial class PageRangeUI: UserControl
  {
    public PageRangeUI ()
    {
      try
      {
        InitializeComponent();
        // Writing the bounds also fills both boxes with 1; when that changes their text, the
        // TextChanged handlers select the Range button.
        MinStartPage = 1;
        MaxEndPage = 1;
      }
      catch
      {
        Dispose(true);
        throw;
      }
    }

    [Description("The minimum starting page for the range.")]
    [Category("Range Info")]
    public int MinStartPage
    {
      get { return min_start_page_; }
      set 
      {
        // There is no check against MaxEndPage, and the From box is overwritten with the new
        // bound.
        min_start_page_ = value;
        pageRangeStartEdit.Text = Convert.ToString(value);
      } 
    }

    [Description("The maximum ending page for the range.")]
    [Category("Range Info")]
    public int MaxEndPage
    {
      get { return max_end_page_; }
      set 
      {
        max_end_page_ = value;
        pageRangeEndEdit.Text = Convert.ToString(value);
      }
    }

    [Description("Returns true if the All radio button is selected.")]
    [Category("Range Info")]
    public bool RangeIsAll
    {
      get
      {
        return allPagesRB.Checked;
      }
      set
      {
        allPagesRB.Checked = value;
        pageRangeRB.Checked = !value;
      }
    }

    [Description("The starting page number shown in the From box.")]
    [Category("Range Info")]
    public int StartPage
    {
      get
      {
        int start_page = 0;
        try
        {
          // Text that is empty, non-numeric or out of int range throws and yields MinStartPage; a
          // number below MinStartPage, such as 0, is returned as is.
          start_page = Convert.ToInt32(pageRangeStartEdit.Text);
        }
        catch
        {
          start_page = MinStartPage;
        }
        return start_page;
      }
      set
      {
        // The upper bound is the To box's current value; with MinStartPage 1 and To showing 10,
        // setting 12 writes 1.
        if ((value >= MinStartPage) && (value <= EndPage))
        {
          pageRangeStartEdit.Text = Convert.ToString(value);
        }
        else
        {
          pageRangeStartEdit.Text = Convert.ToString(MinStartPage);
        }
      }
    }

    [Description("The ending page number shown in the To box.")]
    [Category("Range Info")]
    public int EndPage
    {
      get
      {
        int end_page = 0;
        try
        {
          end_page = Convert.ToInt32(pageRangeEndEdit.Text);
        }
        catch
        {
          end_page = MaxEndPage;
        }
        return end_page;
      }
      set
      {
        // With StartPage 3 and MaxEndPage 10, setting 2 fails the lower check and writes 10.
        if ((value >= StartPage) && (value <= MaxEndPage))
        {
          pageRangeEndEdit.Text = Convert.ToString(value);
        }
        else
        {
          pageRangeEndEdit.Text = Convert.ToString(MaxEndPage);
        }
      }
    }

    [Description("The \"All\" Radio Button")]
    [Category("Range Controls")]
    public RadioButton AllPagesRadioButton
    {
      get { return allPagesRB; }
    }

    [Description("The \"Range\" Radio Button")]
    [Category("Range Controls")]
    public RadioButton PageRangeRadioButton
    {
      get { return pageRangeRB; }
    }

    [Description("The \"Range End\" Edit Control")]
    [Category("Range Controls")]
    public TextBox RangeEndEdit
    {
      get { return pageRangeEndEdit; }
    }

    [Description("The \"Range Start\" Edit Control")]
    [Category("Range Controls")]
    public TextBox RangeStartEdit
    {
      get { return pageRangeStartEdit; }
    }

    [Description("The \"Range To:\" Label")]
    [Category("Range Controls")]
    public Label RangeToLabel
    {
      get { return pageRangeToLbl; }
    }

    private void pageRangeStartEdit_Validating(object sender,
                                               System.ComponentModel.CancelEventArgs e)
    {
      // Check that From page is within range.
      try
      {
        int start_page = Convert.ToInt32(pageRangeStartEdit.Text);
        int end_page = EndPage;

        if ((start_page >= MinStartPage) && (end_page >= start_page))
        {
          return; // valid 
        }
      }
      catch
      {
        // bad conversion.
      }

      // Cancelling holds focus in the box; for example, with MinStartPage 1 and To showing 5,
      // typing 7 resets From to 1.
      e.Cancel = true;
      pageRangeStartEdit.Text = Convert.ToString(MinStartPage);
    }
    private void pageRangeEndEdit_Validating(object sender,
                                             System.ComponentModel.CancelEventArgs e)
    {
      // This is read before the To box is parsed, and an unparseable From box counts as
      // MinStartPage.
      int start_page = StartPage;
      int end_page = 0;

      // Check that To page is within range.
      try
      {
        end_page = Convert.ToInt32(pageRangeEndEdit.Text);

        if ((end_page <= MaxEndPage) && (end_page >= start_page))
        {
          return; // valid      
        }
      }
      catch
      {
        // bad conversion.
      }

      e.Cancel = true;
      // With MaxEndPage 10 and From showing 3, typing 11 or 2 resets To to 10.
      pageRangeEndEdit.Text = Convert.ToString(MaxEndPage);
    }

    private void pageRangeStartEdit_Validated(object sender, EventArgs e)
    {
      pageRangeRB.Checked = true;
    }

    private void pageRangeEndEdit_Validated(object sender, EventArgs e)
    {
      pageRangeRB.Checked = true;
    }

    private void pageRangeStartEdit_TextChanged(object sender, EventArgs e)
    {
      // This fires for programmatic text changes too, such as the resets in the Validating
      // handlers.
      pageRangeRB.Checked = true;
    }

    private void pageRangeEndEdit_TextChanged(object sender, EventArgs e)
    {
      pageRangeRB.Checked = true;
    }

    int min_start_page_;         // minimum starting page.
    int max_end_page_;           // maximum ending page.
  }
}
