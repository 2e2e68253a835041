using System.Drawing;
using System.IO;
using System.Reflection;

namespace BrinoNor
{
	/// <summary>
	/// Reads the resources embedded in this assembly.
	/// </summary>
	internal static class RisorseEmbedded
	{
		/// <summary>
		/// Restituisce la Bitmap della risorsa embedded con il nome dato, o null se non esiste
		/// </summary>
		public static Bitmap OttieniBitmapEmbedded(string nome)
		{
			using(Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(nome))
				return stream == null ? null : new Bitmap(stream);
		}
	}
}
