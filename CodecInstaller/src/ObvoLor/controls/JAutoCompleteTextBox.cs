/*
 * Adds the shell's SHAutoComplete path suggestions to a Windows Forms text box. Three bool fields
 * choose the flags. The constructor applies them once with their defaults, and ImpostaPropietà
 * applies them again from the current values. The properties only store values, so a change takes
 * effect only when ImpostaPropietà runs afterwards.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace ObvoLor.controls
{
	public class JAutoCompleteTextBox : System.Windows.Forms.TextBox
	{
		/// <summary>
		/// Native shell call that attaches autocomplete to the edit control behind the given window
		/// handle, using the combined flag bits.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("shlwapi.dll")]
		public static extern int SHAutoComplete(IntPtr hwndEdit,
			uint dwFlags);

		/// <summary>
		/// These bit values are passed straight to SHAutoComplete, and Flags lets them be OR-ed
		/// together.
		/// </summary>
		[System.Flags]
		public enum AutoCompleteFlags : uint 
		{ 
			Default              = 0x00000000, 
			FileSystem           = 0x00000001, 
			UrlAll               = 0x00000006, 
			UrlHistory           = 0x00000002, 
			UrlMRU               = 0x00000004, 
			UseTab               = 0x00000008, 
			FileSys_Only         = 0x00000010, 
			FileSys_Dirs         = 0x00000020, 
			AutoSuggest_Force_On = 0x10000000, 
			AutoSuggest_Force_Off   = 0x20000000, 
			AutoAppend_Force_On = 0x40000000, 
			AutoAppend_Force_Off= 0x80000000, 
	}

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// By default directories are suggested and auto-append is on, while files are left off.
		/// </summary>
		private bool cartelle=true;
		private bool file=false;  
		private bool append=true;

		public JAutoCompleteTextBox()
		{
			InitializeComponent();
			
			// Reading this.Handle below creates the native window if it does not exist yet.
			JAutoCompleteTextBox.AutoCompleteFlags f = JAutoCompleteTextBox.AutoCompleteFlags.Default ;
			f |= JAutoCompleteTextBox.AutoCompleteFlags.AutoSuggest_Force_On;
			f |= (file==true?JAutoCompleteTextBox.AutoCompleteFlags.FileSys_Only:0);
			f |= (cartelle==true?JAutoCompleteTextBox.AutoCompleteFlags.FileSys_Dirs:0);
			// With the defaults the result is 0x10000000 | 0x20 | 0x40000000 = 0x50000020, and
			// append set to false uses 0x80000000 instead.
			f |= (append==true?JAutoCompleteTextBox.AutoCompleteFlags.AutoAppend_Force_On:JAutoCompleteTextBox.AutoCompleteFlags.AutoAppend_Force_Off);
			SHAutoComplete(this.Handle, (uint)f);
		}

		/// <summary>
		/// Builds the flags the same way as the constructor, but from the current Cartelle, File
		/// and Append values.
		/// </summary>
		public void ImpostaPropietà()
		{			
			JAutoCompleteTextBox.AutoCompleteFlags f = JAutoCompleteTextBox.AutoCompleteFlags.Default ;
			f |= JAutoCompleteTextBox.AutoCompleteFlags.AutoSuggest_Force_On;
			f |= (file==true?JAutoCompleteTextBox.AutoCompleteFlags.FileSys_Only:0);
			f |= (cartelle==true?JAutoCompleteTextBox.AutoCompleteFlags.FileSys_Dirs:0);
			f |= (append==true?JAutoCompleteTextBox.AutoCompleteFlags.AutoAppend_Force_On:JAutoCompleteTextBox.AutoCompleteFlags.AutoAppend_Force_Off);
			SHAutoComplete(this.Handle, (uint)f);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);
		}

		public bool Cartelle
		{
			get { return cartelle; }
			set { cartelle = value; }
		}

		public bool File
		{
			get { return file; }
			set { file = value; }
		}

		public bool Append
		{
			get { return append; }
			set { append = value; }
		}

	}
}
