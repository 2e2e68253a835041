namespace BrinoNor
{
	/// <summary>
	/// Rappresenta una coppia chiave-valore da inserire dentro una <see cref="BrinoNor.Sezione"/>
	/// </summary>
	public class Entry {
		private string valore;
		private string nome;

		/// <summary>
		/// Costruttore della classe <see cref="BrinoNor.Entry"/>
		/// </summary>
		/// <param name="nome">La chiave</param>
		/// <param name="valore">Il valore</param>
		public Entry(string nome, string valore) {
			// Nome and valore are stored as given and never changed afterwards; Sezione.AddEntry
			// keys the entry on Nome, so a null key there makes Hashtable throw.
			this.nome = nome;
			this.valore = valore;
		}

		/// <summary>
		/// Restituisce il valore dell'entry
		/// </summary>
		public string Valore {
			get { return valore; }
		}

		/// <summary>
		/// Restituisce la chiave dell'entry
		/// </summary>
		public string Nome {
			get { return nome; }
		}
	}
}
