/*
 * Shows the frame structure of a video file as a strip of key and non-key flags in
 * FramesStructureControl, previews the selected frame with a FrameGrabber and saves it as an
 * image. The constructor opens the grabber and reads the frame rate. On Shown, treatAs picks the
 * detector: AVI and DivX are scanned synchronously, while MPEG variants are scanned by a delegate
 * run with BeginInvoke, which appends flags through frameDetected and finishes in detectionEnd. A
 * frame rate of 0 turns off time labels and previews. Indices go through correctFrameIndex before
 * each grabber call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace CodecInstaller
{
    public class FramesViewerForm : Form
    {
        #region Form Designer generated code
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FramesViewerForm));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.framesCtrl = new FrameDetectorTester.FramesStructureControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnExtract = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblFramesWindow = new System.Windows.Forms.Label();
            this.lblFramesCurrent = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.framesCtrl);
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.pictureBox1);
            // 
            // framesCtrl
            // 
            resources.ApplyResources(this.framesCtrl, "framesCtrl");
            this.framesCtrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.framesCtrl.ItemSize = new System.Drawing.Size(10, 15);
            this.framesCtrl.Name = "framesCtrl";
            this.framesCtrl.SelectedIndex = -1;
            this.framesCtrl.SelectedFrameChanged += new System.EventHandler(this.framesCtrl_SelectedFrameChanged);
            this.framesCtrl.Scroll += new System.Windows.Forms.ScrollEventHandler(this.framesCtrl_Scroll);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.btnExtract);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Name = "panel1";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // btnExtract
            // 
            resources.ApplyResources(this.btnExtract, "btnExtract");
            this.btnExtract.Name = "btnExtract";
            this.btnExtract.UseVisualStyleBackColor = true;
            this.btnExtract.Click += new System.EventHandler(this.btnExtract_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblFramesWindow
            // 
            resources.ApplyResources(this.lblFramesWindow, "lblFramesWindow");
            this.lblFramesWindow.Name = "lblFramesWindow";
            // 
            // lblFramesCurrent
            // 
            resources.ApplyResources(this.lblFramesCurrent, "lblFramesCurrent");
            this.lblFramesCurrent.Name = "lblFramesCurrent";
            // 
            // FramesViewerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.lblFramesCurrent);
            this.Controls.Add(this.lblFramesWindow);
            this.Name = "FramesViewerForm";
            this.Shown += new System.EventHandler(this.FramesViewerForm_Shown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private FrameDetectorTester.FramesStructureControl framesCtrl;
        private System.Windows.Forms.Label lblFramesWindow;
        private System.Windows.Forms.Label lblFramesCurrent;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnExtract;
        private System.Windows.Forms.ProgressBar progressBar1;
        #endregion

        // ————————————————————————————————————————

        double frameRate;
        /// <summary>
        /// The path given to the grabber and to the key-frame detectors.
        /// </summary>
        string file;
        /// <summary>
        /// An extension-like key, matched upper-cased in FramesViewerForm_Shown. A null value
        /// becomes "".
        /// </summary>
        string treatAs;
        /// <summary>
        /// Null when construction of the grabber failed. Preview and extraction then stay disabled.
        /// </summary>
        User.DirectShow.FrameGrabber fg;
        /// <summary>
        /// Written by the detection thread and read in detectionEnd after detection finishes.
        /// </summary>
        bool detectionFailed;
        /// <summary>
        /// The designer text of lblFramesWindow, used as a format string with placeholders {0} to
        /// {3}.
        /// </summary>
        string lblFramesWindowTextFormat;

        public FramesViewerForm(string file, string treatAs)
        {
            this.InitializeComponent();
            this.Icon = BrinoNor.SharedStuff.MainIcon;

            // This must run before updateLblWindow, which overwrites the label text with the
            // formatted result.
            this.lblFramesWindowTextFormat = this.lblFramesWindow.Text;
            this.file = file;
            this.treatAs = treatAs ?? "";

            try
            {
                // If this throws, frameRate keeps its default 0, which later suppresses previews
                // and the range label.
                this.fg = new User.DirectShow.FrameGrabber(file);
                this.frameRate = this.fg.FrameRate;
            }
            catch (Exception ex)
            {
                this.fg = null;
                this.btnExtract.Enabled = false;
                MessageBox.Show("An error occurred while trying to initialize the frame grabber:\r\n" + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            this.updateLblWindow();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnExtract_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                // FilterIndex is 1-based in this order, and the switch below relies on it: 1 JPEG,
                // 2 PNG, 3 BMP, 4 GIF, 5 TIFF.
                dlg.Filter =
                    "JPG JPEG images|*.jpg;*.jpeg" +
                    "|PNG Portable Network Graphics|*.png" +
                    "|BMP Windows Bitmap|*.bmp" +
                    "|GIF Graphics Interchange Format|*.gif" +
                    "|TIF Tagged Image File|*.tif;*.tiff";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    System.Drawing.Bitmap img;
                    try
                    {
                        // The same index correction as the preview is applied, so the saved image
                        // matches what is shown.
                        img = fg.GetImage(correctFrameIndex(this.framesCtrl.SelectedIndex));
                    }
                    catch
                    {
                        MessageBox.Show("Extraction failed");
                        return;
                    }

                    switch (dlg.FilterIndex)
                    {
                        case 1:
                            img.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                            break;
                        case 2:
                            img.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Png);
                            break;
                        case 3:
                            img.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;
                        case 4:
                            img.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Gif);
                            break;
                        case 5:
                            img.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Tiff);
                            break;
                        default:
                            break;
                    }
                    img.Dispose();
                }
            }
        }

        /// <summary>
        /// Any index above 0 moves forward by one unless frameRate is a whole multiple of both 5
        /// and 4. At 25 fps, (int)(25/4)*4 = 24 &lt; 25, so index 10 becomes 11. At 20 or 40 fps
        /// both checks fail and the index stays. Index 0 never moves.
        /// </summary>
        private int correctFrameIndex(int frameIndex)
        {
            if (frameIndex > 0)
            {
                if ((int)(frameRate / 5) * 5 < frameRate || (int)(frameRate / 4) * 4 < frameRate)
                {
                    frameIndex++;
                }
            }

            return frameIndex;
        }

        private void framesCtrl_SelectedFrameChanged(object sender, EventArgs e)
        {
            int index = this.framesCtrl.SelectedIndex;
            // -1 means no selection: the label, the preview and extraction are cleared.
            if (index == -1)
            {
                this.lblFramesCurrent.Text = "";
                this.pictureBox1.Image = null;
                this.btnExtract.Enabled = false;
                return;
            }

            // With a rate of 0 this returns early, leaving the previous preview and the previous
            // extraction state.
            if (this.frameRate == 0) return;    // handle div-per-0 exception
            // At 25 fps, index 50 gives 2 seconds, shown as "50 0:0:2.0". The parts are not
            // zero-padded.
            TimeSpan ts = TimeSpan.FromSeconds(index / this.frameRate);
            this.lblFramesCurrent.Text = string.Format("{0} {1}:{2}:{3}.{4}", index, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
            // The label is right-aligned to the split container's right edge after its text
            // changes.
            this.lblFramesCurrent.Left = this.splitContainer1.Right - this.lblFramesCurrent.Width;

            // The preview panel is collapsed while MPEG detection runs, so no images are grabbed
            // during detection.
            if (this.fg != null && !this.splitContainer1.Panel2Collapsed)
            {
                // The video format of some type of files has different frame index for Key Frames
                index = correctFrameIndex(index);

                try
                {
                    // Only ArgumentException is handled. On it, btnExtract keeps its previous
                    // state. The previous preview is disposed once replaced.
                    Image previous = this.pictureBox1.Image;
                    this.pictureBox1.Image = fg.GetImage(index);
                    if (previous != null) previous.Dispose();
                }
                catch (ArgumentException)
                {
                    MessageBox.Show("Extraction failed");
                    return;
                }

                this.btnExtract.Enabled = true;                
            }
            else
            {
                this.btnExtract.Enabled = false;                
            }
        }

        private void FramesViewerForm_Shown(object sender, EventArgs e)
        {
            if (this.frameRate == 0)
            {
                MessageBox.Show("The detected framerate is 0fps: frames preview won't be available.");
            }

            // Upper-casing lets ".avi" and ".AVI" hit the same case.
            switch (this.treatAs.ToUpperInvariant())
            {
                case ".AVI":
                case ".DIVX":
                    // Null signals failure. Otherwise each bool becomes one item in the strip.
                    bool[] keyframes = AviFrameDetector.DetectKeyFrames(file);

                    if (keyframes == null)
                    {
                        MessageBox.Show("An error occurred while trying to detect key frames");
                    }
                    else
                    {
                        framesCtrl.Items.AddRange(keyframes);
                        framesCtrl.Update();
                        updateLblWindow();
                    }
                    return;

                case ".MPG/MPEG":
                case ".MPEG/MPG":
                case ".MPEG":
                case ".MPG":
                case ".MPE":
                case ".MPV2":
                    // Asynch MPEG detection
                    this.progressBar1.Visible = true;
                    if (this.fg != null)
                    {
                        progressBar1.Maximum = this.fg.FrameCount;
                    }
                    else
                    {
                        // Without a grabber, the frame count is unknown, so the bar gets the
                        // largest possible maximum.
                        progressBar1.Maximum = int.MaxValue;
                    }
                    splitContainer1.Panel2Collapsed = true;

                    // detectionFailed becomes true when the MPEG detector returns null. Frames
                    // already reported stay in the strip.
                    MethodInvoker updateMethod = delegate { this.detectionFailed = MpegFrameDetector.DetectKeyFrames(file, new FrameDetected(this.frameDetected)) == null; };
                    // The delegate runs away from the UI thread, and detectionEnd is its
                    // completion callback.
                    updateMethod.BeginInvoke(detectionEnd, null);
                    break;

                default:
                    MessageBox.Show("Unknown media type");
                    break;
            }
        }

        /// <summary>
        /// Called from the detection thread for each frame found. Items is appended there under its
        /// lock, which the control's painting takes too, and only the repaint is marshalled to the
        /// UI thread.
        /// </summary>
        private void frameDetected(bool isKey)
        {
            lock (this.framesCtrl.Items) this.framesCtrl.Items.Add(isKey);

            // Every 20th item triggers a synchronous repaint, and the checks skip it once the form
            // is closing or has no handle.
            if (this.framesCtrl.Items.Count % 20 == 0 && this.IsHandleCreated && !this.IsDisposed && !this.Disposing)
            {
                try
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        this.framesCtrl.Update();
                        // The bar advances by 20 per batch and is capped at Maximum. With Maximum
                        // 250, the 13th batch would reach 260 and is clamped to 250.
                        this.progressBar1.Value = Math.Min(this.progressBar1.Value + 20, this.progressBar1.Maximum);
                    });
                }
                catch (InvalidOperationException)
                {
                    // this should never happen, except when the handle 
                    // of the control cannot be created
                }
            }
        }

        /// <summary>
        /// Runs on the detection thread after the last frame. It draws the final partial batch
        /// (fewer than 20 items), refreshes the visible-range label, hides the progress bar, shows
        /// the preview panel again and tells when the detection failed part way.
        /// </summary>
        private void detectionEnd(IAsyncResult asyncresult)
        {
            // Invoking on a disposed form would fail, so the final update is skipped when the
            // window is gone.
            if (this.IsHandleCreated && !this.IsDisposed && !this.Disposing)
            {
                try
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        this.framesCtrl.Update();
                        this.updateLblWindow();
                        this.progressBar1.Visible = false;
                        this.splitContainer1.Panel2Collapsed = false;
                        if (this.detectionFailed) MessageBox.Show("An error occurred while trying to detect key frames");
                    });
                }
                catch (InvalidOperationException)
                {
                    // this should never happen, except when the handle 
                    // of the control cannot be created
                }
            }
        }

        private void framesCtrl_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling changes the visible range, so the label is refreshed.
            updateLblWindow();
        }

        private void updateLblWindow()
        {
            // With a rate of 0 the label keeps its previous text.
            if (this.frameRate == 0) return;    // handle div-per-0 exception

            // At 25 fps with items 0 to 99 visible, the times are TimeSpans of 0 and 3.96 seconds,
            // passed as {2} and {3}.
            this.lblFramesWindow.Text = string.Format(
                this.lblFramesWindowTextFormat,
                framesCtrl.FirstVisibleIndex, framesCtrl.LastVisibleIndex,
                TimeSpan.FromSeconds(framesCtrl.FirstVisibleIndex / this.frameRate), TimeSpan.FromSeconds(framesCtrl.LastVisibleIndex / this.frameRate)
            );
        }

        private void framesCtrl_SizeChanged(object sender, EventArgs e)
        {
            this.updateLblWindow();
        }
    }
}
