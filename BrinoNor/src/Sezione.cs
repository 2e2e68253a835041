using System;
using System.Collections;

namespace BrinoNor
{
	/// <summary>
	/// Rappresenta una sezione all'interno di un file .ini.
	/// </summary>
	/// <remarks>
	/// Le sezioni nel file .ini sono espresse attraverso il suo nome racchiuso da parentesi quadre:
	/// <code>
	/// [NomeSezione]
	/// </code>
	/// </remarks>
	public class Sezione {

		/// <summary>
		/// A section keeps its name and a table of entries keyed by name, so each key appears at
		/// most once.
		/// </summary>
		private string name;
		private Hashtable entries;

		/// <summary>
		/// Costruttore della classe <see cref="BrinoNor.Sezione"/>. 
		/// </summary>
		/// <param name="name">Il nome della Sezione</param>
		public Sezione(string name) {
			this.name = name;
			entries = new Hashtable();
		}

		/// <summary>
		/// Restituisce il nome della sezione
		/// </summary>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Restituisce una <see cref="BrinoNor.Entry"/> a partire dalla sua chiave, in caso di successo.
		/// </summary>
		/// <param name="entryName">Il nome della chiave dell'entry che si vuole ottenere</param>
		/// <returns>La <see cref="BrinoNor.Entry"/> relativa al nome della chiave</returns>
		/// <remarks>Se la chiave specificata non esiste, viene restituito <code>null</code></remarks>
		public Entry GetEntry(string entryName) {
			// A missing key gives null rather than throwing; Ini.GetValue turns this into its null
			// or default result.
			return entries[entryName] as Entry;
		}

		/// <summary>
		/// Inserisce una entry all'interno dell'entry di una sezione. 
		/// </summary>
		/// <param name="entry">La entry che verrà aggiunta alla collezione di entries contenute dalla sezione</param>
		public void AddEntry(Entry entry) {
			// Adding a key that already exists replaces the old entry, which is how SetValue
			// updates a value and how a repeated key in the file keeps only its last value.
			entries[entry.Nome] = entry;
		}

		/// <summary>
		/// Rimuove una entry con la relativa chiave dalla collezione delle entry della sezione.
		/// </summary>
		/// <param name="entry">La chiave della entry da rimuovere</param>
		public void RemoveEntry(string entry) {
			// Removing a key that does not exist does nothing, as Hashtable.Remove ignores missing
			// keys.
			entries.Remove(entry);
		}


		/// <summary>
		///  Restituisce <code>true</code> se la sezione corrente contiene una entry con la chiave <code>entry</code>, 
		///  <code>false</code> altrimenti.
		/// </summary>
		/// <param name="entry">La chiave dell'entry che verrà cercata dentro la sezione</param>
		/// <returns><code>true</code> se la sezione corrente contiene una entry con la chiave <code>entry</code>, <code>false</code> altrimenti.</returns>
		public bool ContainsEntry(string entry) {
			// Keys are compared by exact string, so case and surrounding spaces matter.
			return entries.Contains(entry);

		}

		/// <summary>
		/// Restituisce <code>true</code> se la sezione corrente contiene l'entry <code>entry</code>, <code>false</code> altrimenti.
		/// </summary>
		/// <param name="entry">La entry che verrà cercata dentro la sezione</param>
		/// <returns><code>true</code> se la sezione corrente contiene l'entry <code>entry</code>, <code>false</code> altrimenti</returns>
		public bool ContainsEntry(Entry entry) {
			// True only when the key exists and the stored value equals the given one by string
			// comparison.
			return ((entries.Contains(entry.Nome)) && 	(((Entry) entries[entry.Nome]).Valore == entry.Valore));
		}

		/// <summary>
		/// Restituisce l'enumerator delle entries contenute nella sezione corrente.
		/// </summary>
		/// <returns>L'enumerator delle entries contenute nella sezione corrente.</returns>
		public IDictionaryEnumerator GetEntriesEnumerator() {
			// The enumerator follows Hashtable order, not insertion order, and yields
			// DictionaryEntry items whose Value is the Entry.
			return entries.GetEnumerator();
		}
	}
}
