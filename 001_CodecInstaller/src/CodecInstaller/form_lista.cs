using System.Collections.Generic;
using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// The installed-codecs window.
	/// </summary>
	public class form_lista : Form
	{
		internal List<Codec> DriverV;
		internal List<Codec> CodecDatabase;

		public void caricaCodecDatabase() { }

		public void rilevazioneCompleta(char tipo) { }

		public void EnableUpdateButton() { }
	}
}
