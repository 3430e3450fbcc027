namespace JalbeVex.FormulaSpy.FormulaTools.UserControls
{
    partial class UcFormulaMap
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelFormula = new System.Windows.Forms.Panel();
            this.richTextBoxFormula = new System.Windows.Forms.RichTextBox();
            this.ucWorksheetMapContainer1 = new JalbeVex.CommonForExcelAddins.Forms.Controls.UcWorksheetMapContainer();
            this.panelFormula.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelFormula
            // 
            this.panelFormula.BackColor = System.Drawing.SystemColors.Control;
            this.panelFormula.Controls.Add(this.richTextBoxFormula);
            this.panelFormula.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFormula.Location = new System.Drawing.Point(0, 0);
            this.panelFormula.Name = "panelFormula";
            this.panelFormula.Padding = new System.Windows.Forms.Padding(5);
            this.panelFormula.Size = new System.Drawing.Size(731, 40);
            this.panelFormula.TabIndex = 12;
            // 
            // richTextBoxFormula
            // 
            this.richTextBoxFormula.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxFormula.Location = new System.Drawing.Point(5, 5);
            this.richTextBoxFormula.Name = "richTextBoxFormula";
            this.richTextBoxFormula.Size = new System.Drawing.Size(721, 30);
            this.richTextBoxFormula.TabIndex = 4;
            this.richTextBoxFormula.Text = "";
            // 
            // ucWorksheetMapContainer1
            // 
            this.ucWorksheetMapContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucWorksheetMapContainer1.Location = new System.Drawing.Point(0, 40);
            this.ucWorksheetMapContainer1.Name = "ucWorksheetMapContainer1";
            this.ucWorksheetMapContainer1.Size = new System.Drawing.Size(731, 283);
            this.ucWorksheetMapContainer1.TabIndex = 13;
            // 
            // UcFormulaMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ucWorksheetMapContainer1);
            this.Controls.Add(this.panelFormula);
            this.Name = "UcFormulaMap";
            this.Size = new System.Drawing.Size(731, 323);
            this.panelFormula.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panelFormula;
        private System.Windows.Forms.RichTextBox richTextBoxFormula;
        private JalbeVex.CommonForExcelAddins.Forms.Controls.UcWorksheetMapContainer ucWorksheetMapContainer1;
    }
}
