/*
 * A two-column list panel. Add appends a key and value row, and CreateReport turns each row back
 * into an indented "key: value" line for the analysis report.
 */
using System.Text;
using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// The analysis panel that lists a file's properties and tags, one row per key and value.
	/// </summary>
	public class PropertiesList : UserControl, IAnalysisPanel
	{
		private ListView lista;

		public PropertiesList()
		{
			this.lista = new ListView();
			this.lista.View = View.Details;
			this.lista.FullRowSelect = true;
			this.lista.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lista.Columns.Add("Property", 180);
			this.lista.Columns.Add("Value", 350);
			this.lista.Dock = DockStyle.Fill;
			this.Controls.Add(this.lista);
			this.Size = new System.Drawing.Size(554, 220);
		}

		public void Add(string key, string value)
		{
			this.lista.Items.Add(new ListViewItem(new string[] { key, value }));
		}

		public string CreateReport()
		{
			StringBuilder report = new StringBuilder();
			foreach (ListViewItem item in this.lista.Items)
			{
				// item.Text is the first column and SubItems[1] the second; the list is private
				// and Add gives every row both columns.
				report.AppendFormat(" {0}: {1}\r\n", item.Text, item.SubItems[1].Text);
			}
			return report.ToString();
		}
	}
}
