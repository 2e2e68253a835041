/*
 * Starts the program and acts as its main window. Main checks for full trust and then runApp reads
 * the command line: "/saveFilter" restores filter data from a backup file and deletes that file,
 * "/unregisterFilter" unregisters a filter and sets the exit code, and any other first argument is
 * taken as a video path for the form. Once shown, the form starts codec detection on a pool
 * thread, which fills formLista and sets codecRilevati. The install and analysis buttons wait on
 * that flag through EnsureCodecsAreDetected. Exceptions that escape on the UI thread, on other
 * threads or out of runApp all end in Application_ThreadException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CodecInstaller.Properties;
using ObvoLor.forms;
using BrinoNor;
using BrinoNor.Utils;
using SplitFile;

namespace CodecInstaller
{
	public class MainForm : Form
	{
		/// <summary>
		/// One shared instance for the whole process; linkLabel1_Click reads its tooltip text
		/// through Trans.
		/// </summary>
		private static readonly Translations translations = new Translations();
		public static Translations Trans { get { return translations; } }
		public static readonly System.Drawing.Icon MainIcon = Properties.Resources.MainIcon;

		/// <summary>
		/// Set by Load only when the path given on the command line exists, so that Shown then
		/// opens the analysis window for it.
		/// </summary>
		private bool apriFormAnalizzaOnShown;
		internal form_lista formLista;
		/// <summary>
		/// Null when there is no usable video; EseguiVideo ignores null or blank values, so the
		/// play handler can pass it on unchecked.
		/// </summary>
		private string fileVideo;
		private form_installa formInstalla;
		private Button btnCodecinstallati;
		private Button btnAnalizzavideo;
		private Button btnDescrizioneVideo;
		private Button btnEseguiVideo;
		private ToolTip toolTip1;
		private Button btnConfigura;
		private Button btnInstalla;
		/// <summary>
		/// Built on the first paint from the client rectangle at that moment, and then reused for
		/// every later paint.
		/// </summary>
		private System.Drawing.Drawing2D.LinearGradientBrush grbr;
		private Label linkLabel1;
		private IContainer components;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem configuraToolStripMenuItem;
		private ToolStripMenuItem controllaNuoveVersioniToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem esciToolStripMenuItem;
		private ToolStripMenuItem toolStripMenuItem2;
		private ToolStripMenuItem istruzioniToolStripMenuItem;
		private ToolStripMenuItem infoToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem3;
		/// <summary>
		/// Written by the detection delegate on a pool thread and polled by EnsureCodecsAreDetected
		/// on the UI thread through its ref parameter.
		/// </summary>
		private bool codecRilevati;
		/// <summary>
		/// Cleared before a restart and after About has been shown, so that FormClosing skips the
		/// credits window.
		/// </summary>
		private bool mostraCreditsAChiusura = true;

		public MainForm()
		{
			// The list form lives as long as this form and is owned by it; the codec button only
			// calls Show on this single instance, and the detection delegate fills it.
			this.formLista = new form_lista();
			this.formLista.Owner = this;
			this.formLista.CreateControl();

			InitializeComponent();
			this.Icon = MainIcon;
			// Runs after InitializeComponent, so these embedded images replace any image the
			// resource file applied.
			this.btnCodecinstallati.Image = RisorseEmbedded.OttieniBitmapEmbedded("CodecInstaller.images.lente.png");
			this.btnAnalizzavideo.Image = RisorseEmbedded.OttieniBitmapEmbedded("CodecInstaller.images.analizza.png");
			this.btnDescrizioneVideo.Image = RisorseEmbedded.OttieniBitmapEmbedded("CodecInstaller.images.info.png");
			this.btnEseguiVideo.Image = RisorseEmbedded.OttieniBitmapEmbedded("CodecInstaller.images.play.png");
			this.btnConfigura.Image = RisorseEmbedded.OttieniBitmapEmbedded("CodecInstaller.images.configure.png");
			this.btnInstalla.Image = RisorseEmbedded.OttieniBitmapEmbedded("CodecInstaller.images.install.png");
		}

		/// <summary>
		/// The path is only stored here; Load decides whether it exists and whether the buttons
		/// that use it are enabled.
		/// </summary>
		public MainForm(string fileVideo)
			: this()
		{
			this.fileVideo = fileVideo;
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnInstalla = new System.Windows.Forms.Button();
			this.btnConfigura = new System.Windows.Forms.Button();
			this.btnAnalizzavideo = new System.Windows.Forms.Button();
			this.btnCodecinstallati = new System.Windows.Forms.Button();
			this.btnEseguiVideo = new System.Windows.Forms.Button();
			this.btnDescrizioneVideo = new System.Windows.Forms.Button();
			this.linkLabel1 = new System.Windows.Forms.Label();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.configuraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.controllaNuoveVersioniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.esciToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.istruzioniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
			this.infoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 300;
			this.toolTip1.AutoPopDelay = 3000;
			this.toolTip1.InitialDelay = 300;
			this.toolTip1.ReshowDelay = 60;
			// 
			// btnInstalla
			// 
			resources.ApplyResources(this.btnInstalla, "btnInstalla");
			this.btnInstalla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnInstalla.Name = "btnInstalla";
			this.toolTip1.SetToolTip(this.btnInstalla, resources.GetString("btnInstalla.ToolTip"));
			this.btnInstalla.Click += new System.EventHandler(this.btnInstalla_Click);
			// 
			// btnConfigura
			// 
			resources.ApplyResources(this.btnConfigura, "btnConfigura");
			this.btnConfigura.Name = "btnConfigura";
			this.toolTip1.SetToolTip(this.btnConfigura, resources.GetString("btnConfigura.ToolTip"));
			this.btnConfigura.Click += new System.EventHandler(this.btnConfigura_Click);
			// 
			// btnAnalizzavideo
			// 
			resources.ApplyResources(this.btnAnalizzavideo, "btnAnalizzavideo");
			this.btnAnalizzavideo.Name = "btnAnalizzavideo";
			this.toolTip1.SetToolTip(this.btnAnalizzavideo, resources.GetString("btnAnalizzavideo.ToolTip"));
			this.btnAnalizzavideo.Click += new System.EventHandler(this.btnAnalizza_Click);
			// 
			// btnCodecinstallati
			// 
			resources.ApplyResources(this.btnCodecinstallati, "btnCodecinstallati");
			this.btnCodecinstallati.Name = "btnCodecinstallati";
			this.toolTip1.SetToolTip(this.btnCodecinstallati, resources.GetString("btnCodecinstallati.ToolTip"));
			this.btnCodecinstallati.Click += new System.EventHandler(this.btnCodecInstallati_Click);
			// 
			// btnEseguiVideo
			// 
			resources.ApplyResources(this.btnEseguiVideo, "btnEseguiVideo");
			this.btnEseguiVideo.Name = "btnEseguiVideo";
			this.toolTip1.SetToolTip(this.btnEseguiVideo, resources.GetString("btnEseguiVideo.ToolTip"));
			this.btnEseguiVideo.Click += new System.EventHandler(this.btnEseguiVideo_Click);
			// 
			// btnDescrizioneVideo
			// 
			resources.ApplyResources(this.btnDescrizioneVideo, "btnDescrizioneVideo");
			this.btnDescrizioneVideo.Name = "btnDescrizioneVideo";
			this.toolTip1.SetToolTip(this.btnDescrizioneVideo, resources.GetString("btnDescrizioneVideo.ToolTip"));
			this.btnDescrizioneVideo.Click += new System.EventHandler(this.btnDescrizioneVideo_Click);
			// 
			// linkLabel1
			// 
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
			this.linkLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Click += new System.EventHandler(this.linkLabel1_Click);
			// 
			// menuStrip1
			// 
			resources.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
			this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2);
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolStripMenuItem2});
			this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			this.menuStrip1.Name = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configuraToolStripMenuItem,
            this.controllaNuoveVersioniToolStripMenuItem,
            this.toolStripMenuItem1,
            this.esciToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
			// 
			// configuraToolStripMenuItem
			// 
			this.configuraToolStripMenuItem.Name = "configuraToolStripMenuItem";
			resources.ApplyResources(this.configuraToolStripMenuItem, "configuraToolStripMenuItem");
			this.configuraToolStripMenuItem.Click += new System.EventHandler(this.btnConfigura_Click);
			// 
			// controllaNuoveVersioniToolStripMenuItem
			// 
			this.controllaNuoveVersioniToolStripMenuItem.Name = "controllaNuoveVersioniToolStripMenuItem";
			resources.ApplyResources(this.controllaNuoveVersioniToolStripMenuItem, "controllaNuoveVersioniToolStripMenuItem");
			this.controllaNuoveVersioniToolStripMenuItem.Click += new System.EventHandler(this.menuNuoveVersioni_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			// 
			// esciToolStripMenuItem
			// 
			this.esciToolStripMenuItem.Name = "esciToolStripMenuItem";
			resources.ApplyResources(this.esciToolStripMenuItem, "esciToolStripMenuItem");
			this.esciToolStripMenuItem.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.istruzioniToolStripMenuItem,
            this.toolStripMenuItem3,
            this.infoToolStripMenuItem});
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
			// 
			// istruzioniToolStripMenuItem
			// 
			this.istruzioniToolStripMenuItem.Name = "istruzioniToolStripMenuItem";
			resources.ApplyResources(this.istruzioniToolStripMenuItem, "istruzioniToolStripMenuItem");
			this.istruzioniToolStripMenuItem.Click += new System.EventHandler(this.menuGuide_Click);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
			// 
			// infoToolStripMenuItem
			// 
			this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
			resources.ApplyResources(this.infoToolStripMenuItem, "infoToolStripMenuItem");
			this.infoToolStripMenuItem.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.btnInstalla);
			this.Controls.Add(this.btnConfigura);
			this.Controls.Add(this.btnAnalizzavideo);
			this.Controls.Add(this.btnCodecinstallati);
			this.Controls.Add(this.btnEseguiVideo);
			this.Controls.Add(this.btnDescrizioneVideo);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Windows Forms and the COM-based dialogs need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Global exception handlers are hooked only when the trust check passes; otherwise a
			// warning is shown and runApp still runs, without those handlers.
			if(checkSecurity())
			{
				enableErrorReport();
			}
			else
			{
				MessageBox.Show(
					"This application requires FullTrust to run. Try copying it to your local computer, and running it again.",
					Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			try
			{
				runApp(args);
			}
			catch(Exception ex)
			{
				// Exceptions that escape runApp go to the same dialog as UI-thread exceptions,
				// with a null sender.
				Application_ThreadException(null, new ThreadExceptionEventArgs(ex));
			}
		}

		static void runApp(string[] args)
		{
			bool xpOrEarlier = Environment.OSVersion.Version <= new Version(6, 0, 0, 0);
			using(new EnableThemingInScope(xpOrEarlier))
			{
				if(!xpOrEarlier)
					Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				MainForm frm = null;
				if(args.Length > 0)
				{
					switch(args[0])
					{
						case "/saveFilter":
							if(args.Length < 2)
							{
								MessageBox.Show("parameters missing");
								return;
							}
							// The backup file is deleted in the finally block whether the restore
							// works or not, and errors from that deletion are ignored.
							string fileBackup = args[1];
							try
							{
								// A null result writes nothing and still leaves the exit code at
								// its default.
								FilterDescription desc = Form_Merit.LoadBackup(fileBackup);
								if(desc != null)
								{
									Codec codec = new Codec(desc.filterGuid);
									codec.FilterData = desc.filterData;
								}
							}
							catch(Exception ex)
							{
								MessageBox.Show(ex.Message,
									Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
								// Besides the message, a security failure on Vista or later also
								// opens a help page in the browser.
								if(ex is SecurityException && VistaSecurity.IsVistaOrHigher())
									Internet.OpenUrl("http://www.codec-help.example/english/codecinstaller_vista.php#registry");
								// A nonzero exit code tells the process that launched this mode
								// that the restore failed.
								Environment.ExitCode = -1;
							}
							finally
							{
								try { File.Delete(fileBackup); }
								catch { }
							}
							return;

						// "/unregisterFilter <path>" exits with code -1 when the path is missing or
						// Regsvr32Unregister returns false.
						case "/unregisterFilter":
							if(args.Length < 2)
							{
								MessageBox.Show("parameters missing");
								Environment.ExitCode = -1;
								return;
							}
							string regAssembly = args[1];
							if(!Form_RemoveFilter.Regsvr32Unregister(regAssembly))
								Environment.ExitCode = -1;
							return;

						default:
							// File.Exists returns false for a bad path instead of throwing, so the
							// throw routes that case into the same catch and message as any other
							// error.
							string file = args[0];
							try
							{
								if(!File.Exists(file))
									throw new FileNotFoundException("File not found", file);
							}
							catch
							{
								MessageBox.Show("Invalid argument or file not found:\r\n" + file);
								return;
							}
							frm = new MainForm(file);
							break;
					}
				}
				if(frm == null)
					frm = new MainForm();

				frm.CreateControl();
				Application.Run(frm);
			}
		}

		static bool checkSecurity()
		{
			try
			{
				// Demanding an unrestricted permission set succeeds only under full trust; any
				// SecurityException makes the check return false.
				PermissionSet permissionSet = new PermissionSet(PermissionState.Unrestricted);
				permissionSet.Demand();
				return true;
			}
			catch(SecurityException)
			{
				return false;
			}
		}

		static void enableErrorReport()
		{
			// Add the event handler for handling non-UI thread exceptions to the event.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			// Add the event handler for handling UI thread exceptions to the event.
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
		}

		private void btnConfigura_Click(object sender, EventArgs e)
		{
			// The restart happens only when the dialog returns OK and asks for it, and the credits
			// window is suppressed first so that closing for the restart does not show it.
			using(configurazione confForm = new configurazione())
			{
				if(confForm.ShowDialog() == DialogResult.OK && confForm.restartRequired)
				{
					mostraCreditsAChiusura = false;
					Application.Restart();
				}
			}
		}

		private void btnDescrizioneVideo_Click(object sender, EventArgs e)
		{
			// Each click opens a new, non-modal Film window for the current path.
			Film frm = new Film(fileVideo);
			frm.Owner = this;
			frm.Show();
		}

		private void btnEseguiVideo_Click(object sender, EventArgs e)
		{
			EseguiVideo(fileVideo);
		}

		static internal void EseguiVideo(string fileVideo)
		{
			if(fileVideo == null || fileVideo.Trim() == "")
				return;
			try
			{
				// A relative path is resolved against the startup folder, e.g. "clip.avi" becomes
				// StartupPath + "\clip.avi"; Process.Start then opens it with the program
				// associated with its file type, and a Win32Exception from that is shown as a
				// message.
				if(!Path.IsPathRooted(fileVideo))
					fileVideo = Application.StartupPath + "\\" + fileVideo;
				Process.Start(fileVideo);
			}
			catch(System.ComponentModel.Win32Exception win32Exc)
			{
					MessageBox.Show(win32Exc.Message);
			}
		}

		private void btnCodecInstallati_Click(object sender, EventArgs e)
		{
			this.formLista.Show();
		}

		private void btnAnalizza_Click(object sender, EventArgs e)
		{
			ApriFormAnalizza(fileVideo);
		}

		private void btnInstalla_Click(object sender, EventArgs e)
		{
			// The install window opens only when detection has finished; closing the wait dialog
			// returns false and cancels it.
			if(EnsureCodecsAreDetected(null, ref this.codecRilevati, this))
				ApriFormInstalla();
		}

		public void ApriFormAnalizza(string file)
		{
			if(EnsureCodecsAreDetected(null, ref this.codecRilevati, this))
			{
				Analizza frm = new Analizza(this, file);
				frm.Owner = this;
				frm.Show();
			}
		}

		public form_installa ApriFormInstalla()
		{
			// One install window is reused until the user closes and disposes it, and then a new
			// one is created.
			if(formInstalla == null || formInstalla.IsDisposed)
			{
				formInstalla = new form_installa(this);
				formInstalla.Owner = this;
			}
			formInstalla.Show();
			formInstalla.BringToFront();
			return formInstalla;
		}

		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)
			{
				this.Close();
			}
		}

		private void MainForm_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if(grbr == null)
				{
					// Angle 90 gives a top-to-bottom fade from Control to ControlLightLight at
					// alpha 150; any painting error is swallowed.
					grbr = new LinearGradientBrush(this.ClientRectangle, SystemColors.Control, Color.FromArgb(150, SystemColors.ControlLightLight), 90);
				}
				e.Graphics.FillRectangle(grbr, ClientRectangle);
			}
			catch { }
		}

		private void MainForm_Shown(object sender, EventArgs e)
		{
			// Detection starts only when formLista has no video drivers loaded yet.
			if(this.formLista.DriverV == null || this.formLista.DriverV.Count == 0)
			{
				// Runs on the thread pool through BeginInvoke; each step has its own try so that
				// one failure does not skip the rest, and only the last exception caught is kept
				// for the report.
				MethodInvoker detect = delegate {
					Exception ex = null;
					try { this.formLista.caricaCodecDatabase(); }
					catch(Exception exc) { ex = exc; }
					try { this.formLista.rilevazioneCompleta('v'); }
					catch(Exception exc) { ex = exc; }
					try { this.formLista.rilevazioneCompleta('a'); }
					catch(Exception exc) { ex = exc; }
					try { this.formLista.rilevazioneCompleta('o'); }
					catch(Exception exc) { ex = exc; }
					try { this.formLista.rilevazioneCompleta('g'); }
					catch(Exception exc) { ex = exc; }

					gc();

					// The bug report dialog has to run on the UI thread, so it is posted through
					// this form's BeginInvoke.
					if(ex != null)
						this.BeginInvoke((MethodInvoker)delegate { SendBugReport(ex, this); });

					// Set even when some steps failed, so that waiting loops always end.
					codecRilevati = true;
					this.BeginInvoke((MethodInvoker)this.formLista.EnableUpdateButton);
				};
				detect.BeginInvoke(null, null);
			}

			try
			{
				// Counts launches. Load runs before Shown, so the donation check there sees the
				// value before this increment.
				Settings.Default.Opened = Settings.Default.Opened + 1;
				Settings.Default.Save();
			}
			catch { }

			if(Internet.GetIsNetworkAvailable(false))
			{
				try
				{
					// updateEvery is in days: with 7, the check runs once more than 7 ×
					// 864,000,000,000 = 6,048,000,000,000 ticks have passed since the last one.
					int maxFreq = Settings.Default.updateEvery;
					long lastCheck = SharedStuff.LastVersionCheckTicks;
					if(maxFreq * TimeSpan.TicksPerDay < DateTime.Now.Ticks - lastCheck)
					{
						VersionChecker vc = new VersionChecker("codecinstaller");
						// A background thread, so a slow check does not keep the process alive
						// after the form closes.
						Thread th = new Thread(new ThreadStart(vc.DoCheckSilent));
						th.Priority = ThreadPriority.BelowNormal;
						th.Name = "checkVersion";
						th.IsBackground = true;
						th.Start();
					}
				}
				catch { }
			}

			// Runs after detection has been started above, so the wait dialog in ApriFormAnalizza
			// only covers what remains.
			if(apriFormAnalizzaOnShown)
				ApriFormAnalizza(fileVideo);
		}

		/// <summary>
		/// The second collection reclaims objects whose finalizers ran during
		/// WaitForPendingFinalizers.
		/// </summary>
		static void gc()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		public static void SendBugReport(Exception exception, Form owner)
		{
			using(Form_Bug frm = new Form_Bug(exception))
			{
				frm.Owner = owner;
				frm.ShowDialog();
				frm.Owner = null;
			}
		}

		/// <summary>
		/// Returns true at once if codecRilevati is already set. Otherwise it disables the owner,
		/// shows a PleaseWait window and pumps messages every 20 ms until the flag is set (returns
		/// true) or the user closes the wait window (returns false).
		/// </summary>
		public static bool EnsureCodecsAreDetected(MethodInvoker detectionCode, ref bool codecRilevati, Form ownerForm)
		{
			if(codecRilevati)
				return true;
			if(detectionCode != null)
				detectionCode.BeginInvoke(null, null);
			bool keepWaiting = true;
			PleaseWait wait = new PleaseWait();
			wait.Owner = ownerForm;
			wait.Show();
			ownerForm.Enabled = false;
			// Only a close by the user should end the wait, and it does so by clearing
			// keepWaiting.
			FormClosedEventHandler handler = delegate { keepWaiting = false; };
			wait.FormClosed += handler;
			while(!codecRilevati && keepWaiting)
			{
				Application.DoEvents();
				// Blocks for about 20 ms, because joining the current thread can only time out.
				Thread.CurrentThread.Join(20);
			}
			wait.Owner = null;
			// The handler is removed before the code closes the window itself, so that this close
			// does not clear keepWaiting and turn a finished detection into a false result.
			wait.FormClosed -= handler;
			wait.Close();
			wait.Dispose();

			ownerForm.Enabled = true;
			ownerForm.BringToFront();
			return keepWaiting;
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// With no command-line video, each line of codecList.txt that starts with "+" replaces
			// fileVideo, so the last such line decides it; e.g. "+C:\v\a.avi" gives "C:\v\a.avi".
			if(this.fileVideo == null && File.Exists(Application.StartupPath + "\\codecList.txt"))
			{
				try
				{
					using(FileStream stream = File.OpenRead(Application.StartupPath + "\\codecList.txt"))
					using(StreamReader reader = new StreamReader(stream))
					{
						try
						{
							while(true)
							{
								string line = reader.ReadLine();
								if(line == null)
									break;
								if(line.StartsWith("+"))
								{
									this.fileVideo = line.Remove(0, 1);
									if(!File.Exists(this.fileVideo))
									{
										this.fileVideo = null;
									}
									else
									{
										this.btnEseguiVideo.Enabled = this.btnDescrizioneVideo.Enabled = true;
										this.linkLabel1.Visible = false;
									}
								}
							}
						}
						catch { }
					}
				}
				catch(IOException ex)
				{
					MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else if(File.Exists(this.fileVideo))
			{
				this.btnEseguiVideo.Enabled = this.btnDescrizioneVideo.Enabled = true;
				this.linkLabel1.Visible = false;
				this.apriFormAnalizzaOnShown = true;
			}
			else
			{
				this.fileVideo = null;
			}
			bool donareSi;
			// The donation dialog appears only when the launch count is exactly 5 or 10; an error
			// reading the settings counts as no.
			try { donareSi = Settings.Default.Opened == 5 || Settings.Default.Opened == 10; }
			catch { donareSi = false; }

			if(donareSi)
			{
				using(Form_Donationware frm = new Form_Donationware())
				{
					frm.ShowDialog();
				}
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(this.mostraCreditsAChiusura)
				using(Credits frm = new Credits())
				{
					frm.ChiudiAutomaticamente = true;
					try
					{
						// The credits time is 1 after the first launch, 3 before it, and 2 if the
						// settings cannot be read.
						frm.tempomax = Settings.Default.Opened > 1 ? 1 : 3;
					}
					catch { frm.tempomax = 2; }
					frm.ShowDialog();
				}
		}

		private void menuClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void menuNuoveVersioni_Click(object sender, EventArgs e)
		{
			VersionChecker vc = new VersionChecker("codecinstaller");
			vc.DoCheck(false);
		}

		private void menuGuide_Click(object sender, EventArgs e)
		{
			Internet.OpenUrl(Application.StartupPath + "\\codecinstaller_faq.html");
		}

		private void menuAbout_Click(object sender, EventArgs e)
		{
			using(Credits frm = new Credits())
			{
				frm.ChiudiAutomaticamente = false;
				frm.ShowDialog();
			}
			// After the user has seen About, the credits window is not shown again on close.
			this.mostraCreditsAChiusura = false;
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			// Out-of-memory skips the exception dialog and ends the process; any other exception
			// shows Form_Exception, and an Abort answer from it also ends the process.
			if(e.Exception is OutOfMemoryException)
			{
				MessageBox.Show(
					"Your system is getting out of memory.\r\n"
					+ Application.ProductName + " will now be closed.",
					Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				killApplication();
				return;
			}

			Form_Exception ferr = new Form_Exception(e.Exception, "codecinstaller");
			if(ferr.ShowDialog() == DialogResult.Abort)
				killApplication();
		}

		/// <summary>
		/// Tries a normal close first and kills the process if that fails; the finally block kills
		/// it in any case, and if getting or killing the process throws, ExitThread ends the
		/// message loop instead.
		/// </summary>
		static void killApplication()
		{
			try
			{
				Process cprocess = Process.GetCurrentProcess();
				try
				{
					try
					{
						if(!cprocess.CloseMainWindow())
							cprocess.Kill();
					}
					catch { }
				}
				finally
				{
					cprocess.Kill();
				}
			}
			catch
			{
				Application.ExitThread();
			}
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Non-Exception objects thrown from other languages are ignored.
			if(e.ExceptionObject is Exception)
				Application_ThreadException(sender, new ThreadExceptionEventArgs(e.ExceptionObject as Exception));
		}

		private void linkLabel1_Click(object sender, EventArgs e)
		{
			// The tooltip text is set only on the first click, so from then on hovering over the
			// label shows it.
			toolTip1.SetToolTip(linkLabel1, Trans.GetString("mainformDisa"));
		}

		private void MainForm_Resize(object sender, EventArgs e)
		{
			// Minimizing forces a full garbage collection to release memory while the window is
			// hidden.
			if(WindowState == FormWindowState.Minimized)
				gc();
		}
	}
}
