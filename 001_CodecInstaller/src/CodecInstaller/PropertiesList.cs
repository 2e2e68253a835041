using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// The analysis panel that lists a file's properties and tags.
	/// </summary>
	public class PropertiesList : UserControl, IAnalysisPanel
	{
		public void Add(string key, string value) { }

		public string CreateReport() { return null; }
	}
}
