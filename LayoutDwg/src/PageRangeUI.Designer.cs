using System;
using System.Drawing;
using System.Windows.Forms;

namespace layout.dwg
{
    partial class PageRangeUI : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (components != null)
                        components.Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageRangeUI));
          this.pageRangeCtrlPanel = new System.Windows.Forms.Panel();
          this.pageRangeEndEdit = new System.Windows.Forms.TextBox();
          this.pageRangeStartEdit = new System.Windows.Forms.TextBox();
          this.pageRangeToLbl = new System.Windows.Forms.Label();
          this.pageRangeRB = new System.Windows.Forms.RadioButton();
          this.allPagesRB = new System.Windows.Forms.RadioButton();
          this.pageRangeCtrlPanel.SuspendLayout();
          this.SuspendLayout();
          // 
          // pageRangeCtrlPanel
          // 
          this.pageRangeCtrlPanel.Controls.Add(this.pageRangeEndEdit);
          this.pageRangeCtrlPanel.Controls.Add(this.pageRangeStartEdit);
          this.pageRangeCtrlPanel.Controls.Add(this.pageRangeToLbl);
          this.pageRangeCtrlPanel.Controls.Add(this.pageRangeRB);
          this.pageRangeCtrlPanel.Controls.Add(this.allPagesRB);
          resources.ApplyResources(this.pageRangeCtrlPanel, "pageRangeCtrlPanel");
          this.pageRangeCtrlPanel.Name = "pageRangeCtrlPanel";
          // 
          // pageRangeEndEdit
          // 
          resources.ApplyResources(this.pageRangeEndEdit, "pageRangeEndEdit");
          this.pageRangeEndEdit.Name = "pageRangeEndEdit";
          this.pageRangeEndEdit.TextChanged += new System.EventHandler(this.pageRangeEndEdit_TextChanged);
          this.pageRangeEndEdit.Validating += new System.ComponentModel.CancelEventHandler(this.pageRangeEndEdit_Validating);
          this.pageRangeEndEdit.Validated += new System.EventHandler(this.pageRangeEndEdit_Validated);
          // 
          // pageRangeStartEdit
          // 
          resources.ApplyResources(this.pageRangeStartEdit, "pageRangeStartEdit");
          this.pageRangeStartEdit.Name = "pageRangeStartEdit";
          this.pageRangeStartEdit.TextChanged += new System.EventHandler(this.pageRangeStartEdit_TextChanged);
          this.pageRangeStartEdit.Validating += new System.ComponentModel.CancelEventHandler(this.pageRangeStartEdit_Validating);
          this.pageRangeStartEdit.Validated += new System.EventHandler(this.pageRangeStartEdit_Validated);
          // 
          // pageRangeToLbl
          // 
          resources.ApplyResources(this.pageRangeToLbl, "pageRangeToLbl");
          this.pageRangeToLbl.Name = "pageRangeToLbl";
          // 
          // pageRangeRB
          // 
          resources.ApplyResources(this.pageRangeRB, "pageRangeRB");
          this.pageRangeRB.Name = "pageRangeRB";
          // 
          // allPagesRB
          // 
          this.allPagesRB.Checked = true;
          resources.ApplyResources(this.allPagesRB, "allPagesRB");
          this.allPagesRB.Name = "allPagesRB";
          this.allPagesRB.TabStop = true;
          // 
          // PageRangeUI
          // 
          resources.ApplyResources(this, "$this");
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Controls.Add(this.pageRangeCtrlPanel);
          this.Name = "PageRangeUI";
          this.pageRangeCtrlPanel.ResumeLayout(false);
          this.pageRangeCtrlPanel.PerformLayout();
          this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pageRangeCtrlPanel;
        private System.Windows.Forms.TextBox pageRangeEndEdit;
        private System.Windows.Forms.TextBox pageRangeStartEdit;
        private System.Windows.Forms.Label pageRangeToLbl;
        private System.Windows.Forms.RadioButton pageRangeRB;
        private System.Windows.Forms.RadioButton allPagesRB;
    }
}
