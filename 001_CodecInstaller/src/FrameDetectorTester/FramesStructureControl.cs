using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FrameDetectorTester
{
	/// <summary>
	/// Draws one cell per frame, key frames marked.
	/// </summary>
	public class FramesStructureControl : Control
	{
		public List<bool> Items = new List<bool>();
		public Size ItemSize;
		public int SelectedIndex;
		public BorderStyle BorderStyle;
		public int FirstVisibleIndex;
		public int LastVisibleIndex;
		public event EventHandler SelectedFrameChanged;
		public event ScrollEventHandler Scroll;
	}
}
