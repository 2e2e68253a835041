using System.IO;
using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Shows a RIFF file's chunk tree: one node per chunk, lists nested.
	/// </summary>
	public class RiffViewerForm : Form
	{
		private TreeView tree;

		public RiffViewerForm(string file)
		{
			this.InitializeComponent();
			this.Icon = MainForm.MainIcon;
			this.Text = "RIFF - " + Path.GetFileName(file);
			try
			{
				using (FileStream stream = File.OpenRead(file))
				{
					// at most 100 chunks of each list are read: the rest of a long movi list is skipped
					this.tree.Nodes.Add(creaNodo(new RiffFile(stream, 100)));
				}
			}
			catch (InvalidFormatException)
			{
				this.tree.Nodes.Add("Not a RIFF file");
			}
			this.tree.ExpandAll();
		}

		private void InitializeComponent()
		{
			this.tree = new TreeView();
			this.SuspendLayout();
			this.tree.Dock = DockStyle.Fill;
			this.tree.Name = "tree";
			this.ClientSize = new System.Drawing.Size(360, 420);
			this.Controls.Add(this.tree);
			this.Name = "RiffViewerForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		private static TreeNode creaNodo(RiffChunk chunk)
		{
			TreeNode nodo = new TreeNode(chunk.ToString());
			RiffList lista = chunk as RiffList;
			if (lista != null)
			{
				foreach (RiffChunk figlio in lista.Chunks)
				{
					nodo.Nodes.Add(creaNodo(figlio));
				}
			}
			return nodo;
		}
	}
}
