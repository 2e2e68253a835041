/*
 * Presents two ways to take one DirectShow filter, passed in as a Codec, out of use: lowering its
 * merit, or unregistering its file with regsvr32 and deleting it. The constructor enables each
 * option only when the codec carries the data it needs: Merit for the first, Percorso for the
 * second. When VistaSecurity reports that elevation is required, both actions are handed to an
 * elevated instance as command-line arguments; otherwise they run in this process. Before
 * unregistering, a full detection fills the DetectionEngine so the user can be warned about other
 * filters stored in the same file. Each successful path closes the dialog with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using BrinoNor.Algoritms;
using System.Text;

namespace CodecInstaller
{
    public class Form_RemoveFilter : Form
    {
        #region Designer Form
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_RemoveFilter));
            this.btnChangePriority = new System.Windows.Forms.Button();
            this.btnUnregister = new System.Windows.Forms.Button();
            this.lblWarning = new System.Windows.Forms.Label();
            this.lbl2Options = new System.Windows.Forms.Label();
            this.lblChangePriorityExplanation = new System.Windows.Forms.Label();
            this.lblUnregisterExplanation = new System.Windows.Forms.Label();
            this.lblChangePriorityDisabled = new System.Windows.Forms.Label();
            this.lblUnregisterDisabled = new System.Windows.Forms.Label();
            this.picWarning = new System.Windows.Forms.PictureBox();
            this.grpChangePriority = new System.Windows.Forms.GroupBox();
            this.grpUnregister = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
            this.grpChangePriority.SuspendLayout();
            this.grpUnregister.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnChangePriority
            // 
            resources.ApplyResources(this.btnChangePriority, "btnChangePriority");
            this.btnChangePriority.Name = "btnChangePriority";
            this.btnChangePriority.UseVisualStyleBackColor = true;
            this.btnChangePriority.Click += new System.EventHandler(this.btnChangePriority_Click);
            // 
            // btnUnregister
            // 
            resources.ApplyResources(this.btnUnregister, "btnUnregister");
            this.btnUnregister.Name = "btnUnregister";
            this.btnUnregister.UseVisualStyleBackColor = true;
            this.btnUnregister.Click += new System.EventHandler(this.btnUnregister_Click);
            // 
            // lblWarning
            // 
            resources.ApplyResources(this.lblWarning, "lblWarning");
            this.lblWarning.Name = "lblWarning";
            // 
            // lbl2Options
            // 
            resources.ApplyResources(this.lbl2Options, "lbl2Options");
            this.lbl2Options.Name = "lbl2Options";
            // 
            // lblChangePriorityExplanation
            // 
            resources.ApplyResources(this.lblChangePriorityExplanation, "lblChangePriorityExplanation");
            this.lblChangePriorityExplanation.Name = "lblChangePriorityExplanation";
            // 
            // lblUnregisterExplanation
            // 
            resources.ApplyResources(this.lblUnregisterExplanation, "lblUnregisterExplanation");
            this.lblUnregisterExplanation.Name = "lblUnregisterExplanation";
            // 
            // lblChangePriorityDisabled
            // 
            this.lblChangePriorityDisabled.ForeColor = System.Drawing.SystemColors.GrayText;
            resources.ApplyResources(this.lblChangePriorityDisabled, "lblChangePriorityDisabled");
            this.lblChangePriorityDisabled.Name = "lblChangePriorityDisabled";
            // 
            // lblUnregisterDisabled
            // 
            this.lblUnregisterDisabled.ForeColor = System.Drawing.SystemColors.GrayText;
            resources.ApplyResources(this.lblUnregisterDisabled, "lblUnregisterDisabled");
            this.lblUnregisterDisabled.Name = "lblUnregisterDisabled";
            // 
            // picWarning
            // 
            resources.ApplyResources(this.picWarning, "picWarning");
            this.picWarning.Name = "picWarning";
            this.picWarning.TabStop = false;
            // 
            // grpChangePriority
            // 
            this.grpChangePriority.Controls.Add(this.lblChangePriorityExplanation);
            this.grpChangePriority.Controls.Add(this.btnChangePriority);
            this.grpChangePriority.Controls.Add(this.lblChangePriorityDisabled);
            resources.ApplyResources(this.grpChangePriority, "grpChangePriority");
            this.grpChangePriority.Name = "grpChangePriority";
            this.grpChangePriority.TabStop = false;
            // 
            // grpUnregister
            // 
            this.grpUnregister.Controls.Add(this.lblUnregisterExplanation);
            this.grpUnregister.Controls.Add(this.btnUnregister);
            this.grpUnregister.Controls.Add(this.lblUnregisterDisabled);
            resources.ApplyResources(this.grpUnregister, "grpUnregister");
            this.grpUnregister.Name = "grpUnregister";
            this.grpUnregister.TabStop = false;
            // 
            // Form_RemoveFilter
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picWarning);
            this.Controls.Add(this.lbl2Options);
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.grpChangePriority);
            this.Controls.Add(this.grpUnregister);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_RemoveFilter";
            this.Load += new System.EventHandler(this.Form_RemoveFilter_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_RemoveFilter_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
            this.grpChangePriority.ResumeLayout(false);
            this.grpUnregister.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btnChangePriority;
        private System.Windows.Forms.Button btnUnregister;
        private System.Windows.Forms.Label lblWarning;
        private System.Windows.Forms.Label lbl2Options;
        private System.Windows.Forms.Label lblChangePriorityExplanation;
        private System.Windows.Forms.Label lblUnregisterExplanation;
        private System.Windows.Forms.Label lblChangePriorityDisabled;
        private System.Windows.Forms.Label lblUnregisterDisabled;
        private System.Windows.Forms.PictureBox picWarning;
        private System.Windows.Forms.GroupBox grpChangePriority;
        private System.Windows.Forms.GroupBox grpUnregister;

        #endregion

        /// <summary>
        /// Two codecs are equal when their Descrizione strings are equal, and the hash is the
        /// description's hash, so equal descriptions always hash alike. It is handed to
        /// List.RemoveDuplicates when the warning list is built.
        /// </summary>
        private class CodecDescriptionComparer : IEqualityComparer<Codec>
        {
            #region IEqualityComparer<Codec> Membri di

            public bool Equals(Codec x, Codec y)
            {
                return x.Descrizione == y.Descrizione;
            }

            public int GetHashCode(Codec obj)
            {
                return obj.Descrizione.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Filled only by detectAllCodecsAsynch. Its four lists (V, A, O, G) are then scanned in
        /// btnUnregister_Click for codecs that share the file path.
        /// </summary>
        DetectionEngine de = new DetectionEngine();

        /// <summary>
        /// A null Merit disables btnChangePriority and shows the grey lblChangePriorityDisabled
        /// label. A null Percorso does the same for btnUnregister and lblUnregisterDisabled. The
        /// title becomes the designer text plus " - " and the description.
        /// </summary>
        public Form_RemoveFilter(Codec filter)
        {
            this.InitializeComponent();
            this.Icon = MainForm.MainIcon;

            this.filter = filter;
            this.Text = this.Text + " - " + filter.Descrizione;

            this.btnChangePriority.Enabled = (filter.Merit != null);
            this.lblChangePriorityDisabled.Visible = !this.btnChangePriority.Enabled;

            this.btnUnregister.Enabled = (filter.Percorso != null);
            this.lblUnregisterDisabled.Visible = !this.btnUnregister.Enabled;
        }

        // —————

        private Codec filter;
        
        /// <summary>
        /// Passed by ref to MainForm.EnsureCodecsAreDetected together with the detection method. It
        /// is set to true only as the last step of detectAllCodecsAsynch.
        /// </summary>
        private bool codecRilevati;
        private void Form_RemoveFilter_Load(object sender, EventArgs e)
        {
            // fill picture boxes
            try
            {
                // Any failure while converting the system icon is ignored, and the dialog still
                // works without the picture.
                picWarning.Image = SystemIcons.Warning.ToBitmap();
            }
            catch
            {
            }

            // add UAC shields
            BrinoNor.Utils.VistaSecurity.AddShieldToButtonIfRequired(this.btnChangePriority);
            BrinoNor.Utils.VistaSecurity.AddShieldToButtonIfRequired(this.btnUnregister);
        }

        private void btnChangePriority_Click(object sender, EventArgs e)
        {
            // The translated "removePriority" text takes the filter description as {0}. Only a Yes
            // answer goes on.
            string demand = string.Format(MainForm.Trans.GetString("removePriority"), filter.Descrizione);

            if (MessageBox.Show(demand, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                bool successOperation;

                try
                {
                    // When elevation is needed, CreateBackup fills a temp file with the filter data at
                    // the lowered merit, and its quoted path goes to the elevated instance with
                    // /saveFilter. Success is whatever StartElevated reports.
                    if (BrinoNor.Utils.VistaSecurity.IsElevationRequired())
                    {
                        // Elevation required to save backup
                        string tmp = Path.GetTempFileName();
                        FilterDescription lowered = new FilterDescription(filter);
                        // the merit is bytes 4-7 of FilterData, little endian, as Codec.Merit writes it
                        BitConverter.GetBytes(0x200000).CopyTo(lowered.filterData, 4);
                        Form_Merit.CreateBackup(tmp, lowered);
                        string arguments = string.Format("/saveFilter \"{0}\"", tmp);
                        successOperation = BrinoNor.Utils.VistaSecurity.StartElevated(arguments);
                    }
                    else
                    {
                        // Without elevation, the new merit goes straight through the Codec.Merit
                        // setter on the live codec object.
                        filter.Merit = 0x200000;
                        successOperation = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is reported with the translated "errore" prefix. The dialog
                    // stays open.
                    successOperation = false;
                    System.Windows.Forms.MessageBox.Show(MainForm.Trans.GetString("errore") + ": " + ex.Message, Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The confirmation and the OK close happen only on success, so a failure leaves
                // the user in the dialog to try the other option.
                if (successOperation)
                {
                    System.Windows.Forms.MessageBox.Show(MainForm.Trans.GetString("changeMeritSuccess"), System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// First a guard, then detection of every codec, then a check for other filters in the same
        /// file, then a confirmation, then the unregistration, done directly or through an elevated
        /// instance.
        /// </summary>
        private void btnUnregister_Click(object sender, EventArgs e)
        {
            // If filter references no file stop
            if (filter.Percorso == null)
            {
                // The text of the disabled-option label doubles as the error message.
                System.Windows.Forms.MessageBox.Show(lblUnregisterDisabled.Text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Detect all codecs if not done yet
            MainForm.EnsureCodecsAreDetected(new MethodInvoker(detectAllCodecsAsynch), ref codecRilevati, this);

            // Check if the filter is referenced by other codecs
            string pathToBeRemoved = filter.Percorso.ToUpperInvariant();
            // Collects every other codec whose file path matches the path being removed.
            List<Codec> filtersFound = new List<Codec>();

            // A codec matches when its GUID differs from this filter's GUID and its path is equal
            // after ToUpperInvariant. For example, "c:\codecs\x.ax" matches "C:\CODECS\X.AX". The
            // filter itself is excluded by GUID.
            Action<Codec> checkCodecReferences = delegate(Codec c)
            {
                if (
                    c.GUID != filter.GUID &&
                    c.Percorso != null &&
                    c.Percorso.ToUpperInvariant() == pathToBeRemoved)
                {
                    filtersFound.Add(c);
                }
            };

            // A list that is still null, for example because its detection category threw, is
            // skipped.
            if (de.CodecInstallatiDirectShowV != null) de.CodecInstallatiDirectShowV.ForEach(checkCodecReferences);
            if (de.CodecInstallatiDirectShowA != null) de.CodecInstallatiDirectShowA.ForEach(checkCodecReferences);
            if (de.CodecInstallatiDirectShowO != null) de.CodecInstallatiDirectShowO.ForEach(checkCodecReferences);
            if (de.CodecInstallatiDirectShowG != null) de.CodecInstallatiDirectShowG.ForEach(checkCodecReferences);

            // Ask demand
            string demand;

            if (filtersFound.Count > 0)
            {
                // The list is sorted by description and passed with the description comparer to
                // RemoveDuplicates before the names are joined.
                filtersFound.Sort(delegate(Codec a, Codec b) { return string.Compare(a.Descrizione, b.Descrizione); });
                BrinoNor.Algoritms.List.RemoveDuplicates(filtersFound, new CodecDescriptionComparer());
                StringBuilder names = new StringBuilder();
                foreach (Codec c in filtersFound)
                {
                    // Each name is quoted and followed by ", ", so the names A and B build "'A',
                    // 'B', ".
                    names.Append('\'').Append(c.Descrizione).Append("', ");
                }
                // The list is non-empty in this branch, so the trailing ", " always exists to
                // strip, leaving "'A', 'B'".
                names.Remove(names.Length - 2, 2);
                // "removeUnregister1" receives the description as {0} and the joined names as {1}.
                // "removeUnregister2" below receives only the description.
                demand = string.Format(MainForm.Trans.GetString("removeUnregister1"), filter.Descrizione, names.ToString());
            }
            else
            {
                demand = string.Format(MainForm.Trans.GetString("removeUnregister2"), filter.Descrizione);
            }

            // Only an explicit No stops here.
            if (MessageBox.Show(this, demand, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                return;
            }

            // Unregister it
            if (BrinoNor.Utils.VistaSecurity.IsElevationRequired())
            {
                // Double quotes are removed from the path before it is wrapped in quotes as one
                // argument. The result of StartElevated is not checked, and the dialog closes with
                // OK either way.
                string arguments = string.Format("/unregisterFilter \"{0}\"", filter.Percorso.Replace("\"", ""));
                BrinoNor.Utils.VistaSecurity.StartElevated(arguments);
            }
            else
            {
                // Regsvr32Unregister shows its own error message. On false, the dialog stays open.
                bool successUnregister = Regsvr32Unregister(filter.Percorso);
                if (!successUnregister) return;
            }            

            // Close form
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Unregisters a COM component using RegSvr32 machinery.
        /// </summary>
        internal static bool Regsvr32Unregister(string dllToUnregister)
        {
            // /u unregisters and /s suppresses regsvr32's own message boxes. A null path becomes
            // an empty quoted argument, and any quotes inside the path are removed.
            string regsvr32Path = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\regsvr32.exe";
            string regsvr32Args = "/u /s \"" + (dllToUnregister ?? "").Replace("\"", "") + '\"';
            try
            {
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(regsvr32Path, regsvr32Args))
                {
                    p.WaitForExit();
                    // Exit code 0 is the only success. Codes 1 to 5 and any unlisted code (through
                    // default) throw, and the catch below turns them into a message box and a
                    // false result.
                    switch (p.ExitCode)
                    {
                        default: throw new ApplicationException("Unrecognized RegSvr32 exit code: " + p.ExitCode);
                        case 0:
                            break;
                        case 1:
                            throw new ApplicationException("Bad arguments to RegSvr32");
                        case 2:
                            throw new ApplicationException(string.Format("OLE initilization failed for {0}", dllToUnregister));
                        case 3:
                            throw new ApplicationException(string.Format("Failed to load the module {0}, you may need to check for problems with dependencies.", dllToUnregister));
                        case 4:
                            throw new ApplicationException(string.Format("Can't find DllUnregisterServer entry point in the file {0}.", dllToUnregister));
                        case 5:
                            throw new ApplicationException(string.Format("The assembly {0} was loaded, but the call to DllRegisterServer failed.", dllToUnregister));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            // Try deleting the dll
            try
            {
                // The delete runs only after a successful unregistration. If it fails, for example
                // because the file is in use, the method returns false even though regsvr32
                // already succeeded.
                System.IO.File.Delete(dllToUnregister);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The engine's MinimumFilterMerit is set to 0 first. Each of the four categories 'v', 'a',
        /// 'o' and 'g' runs in its own try, so one failure does not skip the others, and only the
        /// last exception is kept for the bug report.
        /// </summary>
        private void detectAllCodecsAsynch()
        {
            de.MinimumFilterMerit = 0;
            Exception exception = null;
            try
            {
                de.codecInstallatiDaDirectShow('v');
            }
            catch (Exception x)
            {
                exception = x;
            }
            try
            {
                de.codecInstallatiDaDirectShow('a');
            }
            catch (Exception x)
            {
                exception = x;
            }
            try
            {
                de.codecInstallatiDaDirectShow('o');
            }
            catch (Exception x)
            {
                exception = x;
            }
            try
            {
                de.codecInstallatiDaDirectShow('g');
            }
            catch (Exception x)
            {
                exception = x;
            }
            // The collect, then wait for finalizers, then collect again also frees objects
            // released by finalizers during the first pass.
            gc();
            if (exception != null)
            {
                // BeginInvoke posts the bug report to the form's thread, so this works when
                // detection runs on another thread.
                this.BeginInvoke((MethodInvoker)delegate { MainForm.SendBugReport(exception, this); });
            }
            // The flag is set even when a category failed.
            this.codecRilevati = true;
        }

        #region Memory management

        private static void gc()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        #endregion

        private void Form_RemoveFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so Escape reaches this handler even when a
            // button has focus.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }
    }
}
