/*
 * Shows a form with three labels whose text, position and size all come from the form's resource
 * file through ComponentResourceManager, with no logic beyond construction and disposal.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace BrinoNor
{
	public class LangSettings : Form
	{
		private IContainer components;
		private Label languageName_Translated;
		private Label translatorSettings;
		private Label languageName_English;

		public LangSettings()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LangSettings));
			this.languageName_Translated = new System.Windows.Forms.Label();
			this.translatorSettings = new System.Windows.Forms.Label();
			this.languageName_English = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// languageName_Translated
			// 
			resources.ApplyResources(this.languageName_Translated, "languageName_Translated");
			this.languageName_Translated.Name = "languageName_Translated";
			// 
			// translatorSettings
			// 
			resources.ApplyResources(this.translatorSettings, "translatorSettings");
			this.translatorSettings.Name = "translatorSettings";
			// 
			// languageName_English
			// 
			resources.ApplyResources(this.languageName_English, "languageName_English");
			this.languageName_English.Name = "languageName_English";
			// 
			// LangSettings
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.languageName_English);
			this.Controls.Add(this.translatorSettings);
			this.Controls.Add(this.languageName_Translated);
			this.Name = "LangSettings";
			this.ResumeLayout(false);

		}
	}
}
