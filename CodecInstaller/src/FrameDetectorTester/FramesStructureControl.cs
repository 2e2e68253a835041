using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FrameDetectorTester
{
	/// <summary>
	/// Draws one cell of ItemSize per frame, row after row, key frames (true in Items) red, the selected one framed in blue; a
	/// click selects a frame, the scroll bar moves by rows. Items may grow from another thread,
	/// under a lock on Items that painting takes too: Update() shows what has been added so far.
	/// </summary>
	public class FramesStructureControl : UserControl
	{
		public List<bool> Items = new List<bool>();
		public Size ItemSize = new Size(10, 15);
		private VScrollBar scroll = new VScrollBar();
		private int selectedIndex = -1;

		public event EventHandler SelectedFrameChanged;
		public new event ScrollEventHandler Scroll;

		public FramesStructureControl()
		{
			this.DoubleBuffered = true;
			this.scroll.Dock = DockStyle.Right;
			this.scroll.Scroll += delegate(object sender, ScrollEventArgs e)
			{
				this.Invalidate();
				if (this.Scroll != null) this.Scroll(this, e);
			};
			this.Controls.Add(this.scroll);
		}

		public int SelectedIndex
		{
			get { return this.selectedIndex; }
			set
			{
				if (this.selectedIndex == value) return;
				this.selectedIndex = value;
				this.Invalidate();
				if (this.SelectedFrameChanged != null) this.SelectedFrameChanged(this, EventArgs.Empty);
			}
		}

		private int Columns { get { return Math.Max(1, (this.ClientSize.Width - this.scroll.Width) / this.ItemSize.Width); } }

		private int Rows { get { return Math.Max(1, this.ClientSize.Height / this.ItemSize.Height); } }

		public int FirstVisibleIndex { get { return this.scroll.Value * this.Columns; } }

		public int LastVisibleIndex { get { return Math.Max(this.FirstVisibleIndex, Math.Min(this.Items.Count, this.FirstVisibleIndex + this.Rows * this.Columns) - 1); } }

		/// <summary>
		/// Fits the scroll bar to the items added so far and repaints.
		/// </summary>
		public new void Update()
		{
			this.scroll.Maximum = Math.Max(0, (this.Items.Count - 1) / this.Columns);
			this.scroll.LargeChange = this.Rows;
			this.Invalidate();
			base.Update();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.Update();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int colonna = e.X / this.ItemSize.Width;
			int indice = this.FirstVisibleIndex + e.Y / this.ItemSize.Height * this.Columns + colonna;
			this.SelectedIndex = colonna < this.Columns && indice < this.Items.Count ? indice : -1;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int last = this.LastVisibleIndex;
			lock (this.Items)
			for (int i = this.FirstVisibleIndex; i <= last && i < this.Items.Count; i++)
			{
				int cella = i - this.FirstVisibleIndex;
				Rectangle r = new Rectangle(cella % this.Columns * this.ItemSize.Width, cella / this.Columns * this.ItemSize.Height, this.ItemSize.Width - 1, this.ItemSize.Height - 1);
				e.Graphics.FillRectangle(this.Items[i] ? Brushes.OrangeRed : Brushes.LightGray, r);
				e.Graphics.DrawRectangle(Pens.Gray, r);
				if (i == this.selectedIndex) e.Graphics.DrawRectangle(Pens.Blue, Rectangle.Inflate(r, -1, -1));
			}
		}
	}
}
