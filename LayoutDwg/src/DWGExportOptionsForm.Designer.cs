using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using layout.dwg;

namespace layout.dwg
{
    partial class DWGExportOptionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DWGExportOptionsForm));
            this.pageRangeUIPanel = new System.Windows.Forms.Panel();
            this.pageLinePanel = new System.Windows.Forms.Panel();
            this.pageGroupLbl = new System.Windows.Forms.Label();
            this.makeLayersCB = new System.Windows.Forms.CheckBox();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.exportBtn = new System.Windows.Forms.Button();
            this.layersGroupLbl = new System.Windows.Forms.Label();
            this.layersLinePanel = new System.Windows.Forms.Panel();
            this.writeInvisibleLayersCB = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.ignoreFillsCB = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.versionCMB = new System.Windows.Forms.ComboBox();
            this.formatControlPanel = new System.Windows.Forms.Panel();
            this.dxfRB = new System.Windows.Forms.RadioButton();
            this.dwgRB = new System.Windows.Forms.RadioButton();
            this.exportAsNativeEntitiesCB = new System.Windows.Forms.CheckBox();
            this.colorByLayer = new System.Windows.Forms.CheckBox();
            this.exportAsHybridCB = new System.Windows.Forms.CheckBox();
            this.exportForSketchup = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.formatControlPanel.SuspendLayout();
            this.SuspendLayout();

            //
            // pageRangeUIPanel
            //
            resources.ApplyResources(this.pageRangeUIPanel, "pageRangeUIPanel");
            this.pageRangeUIPanel.Name = "pageRangeUIPanel";

            //
            // pageLinePanel
            //
            resources.ApplyResources(this.pageLinePanel, "pageLinePanel");
            this.pageLinePanel.BackColor = System.Drawing.Color.Black;
            this.pageLinePanel.Name = "pageLinePanel";

            //
            // pageGroupLbl
            //
            resources.ApplyResources(this.pageGroupLbl, "pageGroupLbl");
            this.pageGroupLbl.Name = "pageGroupLbl";

            //
            // makeLayersCB
            //
            resources.ApplyResources(this.makeLayersCB, "makeLayersCB");
            this.makeLayersCB.Name = "makeLayersCB";
            this.makeLayersCB.UseVisualStyleBackColor = true;

            //
            // cancelBtn
            //
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;

            //
            // exportBtn   
            //
            resources.ApplyResources(this.exportBtn, "exportBtn");
            this.exportBtn.Name = "exportBtn";
            this.exportBtn.UseVisualStyleBackColor = true;
            this.exportBtn.Click += new System.EventHandler(this.exportBtn_Click);

            //
            // layersGroupLbl
            //
            resources.ApplyResources(this.layersGroupLbl, "layersGroupLbl");
            this.layersGroupLbl.Name = "layersGroupLbl";

            //
            // layersLinePanel
            //
            resources.ApplyResources(this.layersLinePanel, "layersLinePanel");
            this.layersLinePanel.BackColor = System.Drawing.Color.Black;
            this.layersLinePanel.Name = "layersLinePanel";

            //
            // writeInvisibleLayersCB
            //
            resources.ApplyResources(this.writeInvisibleLayersCB, "writeInvisibleLayersCB");
            this.writeInvisibleLayersCB.Name = "writeInvisibleLayersCB";
            this.writeInvisibleLayersCB.UseVisualStyleBackColor = true;

            //
            // panel1
            //
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Name = "panel1";


            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";

            //
            // panel2
            //
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.Color.Black;
            this.panel2.Name = "panel2";

            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";

            //
            // ignoreFillsCB
            //
            resources.ApplyResources(this.ignoreFillsCB, "ignoreFillsCB");
            this.ignoreFillsCB.Checked = true;
            this.ignoreFillsCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ignoreFillsCB.Name = "ignoreFillsCB";
            this.ignoreFillsCB.UseVisualStyleBackColor = true;


            //
            // versionCMB
            //
            this.versionCMB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.versionCMB.FormattingEnabled = true;
            resources.ApplyResources(this.versionCMB, "versionCMB");
            this.versionCMB.Name = "versionCMB";
            this.toolTip1.SetToolTip(this.versionCMB, resources.GetString("versionCMB.ToolTip"));

            //
            // formatControlPanel
            //
            resources.ApplyResources(this.formatControlPanel, "formatControlPanel");
            this.formatControlPanel.Controls.Add(this.dxfRB);
            this.formatControlPanel.Controls.Add(this.dwgRB);
            this.formatControlPanel.Controls.Add(this.versionCMB);
            this.formatControlPanel.Name = "formatControlPanel";


            //
            // dxfRB
            //
            resources.ApplyResources(this.dxfRB, "dxfRB");
            this.dxfRB.Name = "dxfRB";
            this.dxfRB.UseVisualStyleBackColor = true;
            this.dxfRB.CheckedChanged += new System.EventHandler(this.formatRB_CheckedChanged);

            //
            // dwgRB
            //
            resources.ApplyResources(this.dwgRB, "dwgRB");
            this.dwgRB.Checked = true;
            this.dwgRB.Name = "dwgRB";
            this.dwgRB.TabStop = true;
            this.dwgRB.UseVisualStyleBackColor = true;
            this.dwgRB.CheckedChanged += new System.EventHandler(this.formatRB_CheckedChanged);

            //
            // exportAsNativeEntitiesCB
            //
            resources.ApplyResources(this.exportAsNativeEntitiesCB, "exportAsNativeEntitiesCB");
            this.exportAsNativeEntitiesCB.Checked = true;
            this.exportAsNativeEntitiesCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.exportAsNativeEntitiesCB.Name = "exportAsNativeEntitiesCB";
            this.exportAsNativeEntitiesCB.UseVisualStyleBackColor = true;

            //
            // colorByLayer
            //
            resources.ApplyResources(this.colorByLayer, "colorByLayer");
            this.colorByLayer.Name = "colorByLayer";
            this.colorByLayer.UseVisualStyleBackColor = true;

            //
            // exportAsHybridCB
            //
            resources.ApplyResources(this.exportAsHybridCB, "exportAsHybridCB");
            this.exportAsHybridCB.Checked = true;
            this.exportAsHybridCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.exportAsHybridCB.Name = "exportAsHybridCB";
            this.exportAsHybridCB.UseVisualStyleBackColor = true;

            //
            // exportForSketchup
            //
            resources.ApplyResources(this.exportForSketchup, "exportForSketchup");
            this.exportForSketchup.Name = "exportForSketchup";
            this.exportForSketchup.UseVisualStyleBackColor = true;

            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label3.Name = "label3";

            //
            // DWGExportOptionsForm
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.exportForSketchup);
            this.Controls.Add(this.exportAsHybridCB);
            this.Controls.Add(this.colorByLayer);
            this.Controls.Add(this.exportAsNativeEntitiesCB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.layersGroupLbl);
            this.Controls.Add(this.pageGroupLbl);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.formatControlPanel);
            this.Controls.Add(this.ignoreFillsCB);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.writeInvisibleLayersCB);
            this.Controls.Add(this.layersLinePanel);
            this.Controls.Add(this.makeLayersCB);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.exportBtn);
            this.Controls.Add(this.pageLinePanel);
            this.Controls.Add(this.pageRangeUIPanel);
            this.Name = "DWGExportOptionsForm";
            this.formatControlPanel.ResumeLayout(false);
            this.formatControlPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        protected PageRangeUI pageRangeUI;
        protected string file_path;
        private System.Windows.Forms.Panel pageRangeUIPanel;
        private System.Windows.Forms.Panel pageLinePanel;
        private System.Windows.Forms.Label pageGroupLbl;
        private System.Windows.Forms.CheckBox makeLayersCB;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Button exportBtn;
        private System.Windows.Forms.Label layersGroupLbl;
        private System.Windows.Forms.Panel layersLinePanel;
        private System.Windows.Forms.CheckBox writeInvisibleLayersCB;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox ignoreFillsCB;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel formatControlPanel;
        private System.Windows.Forms.RadioButton dxfRB;
        private System.Windows.Forms.RadioButton dwgRB;
        private System.Windows.Forms.ComboBox versionCMB;
        private System.Windows.Forms.CheckBox exportAsNativeEntitiesCB;
        private System.Windows.Forms.CheckBox colorByLayer;
        private System.Windows.Forms.CheckBox exportAsHybridCB;
        private System.Windows.Forms.CheckBox exportForSketchup;
        private System.Windows.Forms.Label label3;
    }
}
