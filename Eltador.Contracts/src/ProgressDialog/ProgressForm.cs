/*
 * Small borderless-tool window that holds a single progress bar and stays centered and above other
 * windows while it is shown.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using ResourceStrings;

namespace ProgressDialog
{
	internal class ProgressForm : Form
	{
		private Container components = (Container)null;
		public ProgressBar progressBar1;

		public ProgressForm() => this.InitializeComponent();

		/// <summary>
		/// Only managed components are released, and only when disposing is true; the base class
		/// then frees the window handle.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(ProgressForm));
			this.progressBar1 = new ProgressBar();
			this.SuspendLayout();
			this.progressBar1.Dock = DockStyle.Fill;
			this.progressBar1.Location = new Point(0, 0);
			this.progressBar1.Name = StringLookup.GetString(15074);
			this.progressBar1.Size = new Size(123, 10);
			this.progressBar1.TabIndex = 0;
			this.progressBar1.Value = 65;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(123, 10);
			this.Controls.Add((Control)this.progressBar1);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Icon = (Icon)resources.GetObject(StringLookup.GetString(15102));
			this.Name = StringLookup.GetString(15126);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = StringLookup.GetString(15152);
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
