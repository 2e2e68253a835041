using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// The analysis panel of an AVI file.
	/// </summary>
	public class AnalizzaVideo : UserControl, IAnalysisPanel
	{
		public AnalizzaVideo(MainForm mf) { }

		public bool AnalizzaAvi(string file, string ext) { return false; }

		public string CreateReport() { return null; }
	}
}
