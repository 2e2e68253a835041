using ObvoLor.controls;

namespace CodecInstaller {
	partial class Analizza {
		/// <summary>
		/// Variabile di progettazione necessaria.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Pulire le risorse in uso.
		/// </summary>
		/// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Codice generato da Progettazione Windows Form

		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Analizza));
			this.label10 = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.listPossibilities = new System.Windows.Forms.ListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.btnExport = new System.Windows.Forms.Button();
			this.bntClose = new System.Windows.Forms.Button();
			this.btnFrames = new System.Windows.Forms.Button();
			this.btnRiff = new System.Windows.Forms.Button();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.btnRender = new System.Windows.Forms.Button();
			this.txtFilePath = new ObvoLor.controls.JAutoCompleteTextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.SuspendLayout();
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.BackColor = System.Drawing.Color.Transparent;
			this.label10.Name = "label10";
			// 
			// btnBrowse
			// 
			resources.ApplyResources(this.btnBrowse, "btnBrowse");
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// listPossibilities
			// 
			resources.ApplyResources(this.listPossibilities, "listPossibilities");
			this.listPossibilities.FormattingEnabled = true;
			this.listPossibilities.Name = "listPossibilities";
			this.listPossibilities.SelectedIndexChanged += new System.EventHandler(this.listPossibilities_SelectedIndexChanged);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// btnExport
			// 
			resources.ApplyResources(this.btnExport, "btnExport");
			this.btnExport.Name = "btnExport";
			this.btnExport.UseVisualStyleBackColor = true;
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// bntClose
			// 
			resources.ApplyResources(this.bntClose, "bntClose");
			this.bntClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bntClose.Name = "bntClose";
			this.bntClose.UseVisualStyleBackColor = true;
			this.bntClose.Click += new System.EventHandler(this.bntClose_Click);
			// 
			// btnFrames
			// 
			resources.ApplyResources(this.btnFrames, "btnFrames");
			this.btnFrames.Name = "btnFrames";
			this.btnFrames.UseVisualStyleBackColor = true;
			this.btnFrames.Click += new System.EventHandler(this.btnFrames_Click);
			// 
			// btnRiff
			// 
			resources.ApplyResources(this.btnRiff, "btnRiff");
			this.btnRiff.Name = "btnRiff";
			this.btnRiff.UseVisualStyleBackColor = true;
			this.btnRiff.Click += new System.EventHandler(this.btnRiff_Click);
			// 
			// flowLayoutPanel2
			// 
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// btnRender
			// 
			resources.ApplyResources(this.btnRender, "btnRender");
			this.btnRender.Name = "btnRender";
			this.btnRender.Click += new System.EventHandler(this.btnRender_Click);
			// 
			// txtFilePath
			// 
			this.txtFilePath.AllowDrop = true;
			resources.ApplyResources(this.txtFilePath, "txtFilePath");
			this.txtFilePath.Append = true;
			this.txtFilePath.Cartelle = false;
			this.txtFilePath.File = true;
			this.txtFilePath.Name = "txtFilePath";
			this.txtFilePath.TextChanged += new System.EventHandler(this.txtFilePath_TextChanged);
			this.txtFilePath.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtFilePath_DragDrop);
			this.txtFilePath.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtFilePath_DragEnter);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// Analizza
			// 
			this.AllowDrop = true;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.bntClose;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.flowLayoutPanel2);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.btnRender);
			this.Controls.Add(this.btnRiff);
			this.Controls.Add(this.btnFrames);
			this.Controls.Add(this.bntClose);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.listPossibilities);
			this.Controls.Add(this.txtFilePath);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.label1);
			this.Name = "Analizza";
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.Analizza_Shown);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtFilePath_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtFilePath_DragEnter);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Analizza_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private ObvoLor.controls.JAutoCompleteTextBox txtFilePath;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.ListBox listPossibilities;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.Button bntClose;
		private System.Windows.Forms.Button btnFrames;
		private System.Windows.Forms.Button btnRiff;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button btnRender;
		private System.Windows.Forms.GroupBox groupBox1;

	}
}
