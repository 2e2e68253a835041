using System;
using System.Collections;
using System.IO;
using System.Text;

namespace BrinoNor
{
	/// <summary>
	/// La classe Ini offre meccanismi per leggere e scrivere file di configurazione di tipo .ini.
	/// </summary>
	public class Ini {
		private string filename;
		private Hashtable sections;
		private bool writePending;
		private bool writeImmediately = true;
		private string newLine = System.Environment.NewLine;

		/// <summary>
		/// Costruttore della classe <see cref="BrinoNor.Ini"/>
		/// </summary>
		/// <param name="file">Il percorso del file ini su disco da leggere o scrivere</param>
		public Ini(string file) {
			filename = file;
			// OpenOrCreate means a missing file is created empty rather than raising an error, so
			// a new Ini always starts with no sections.
			FileStream fw = new FileStream(file, FileMode.OpenOrCreate,FileAccess.Read, FileShare.Read);
			StreamReader sr = new StreamReader(fw);
			sections = new Hashtable();
			string line;
			Sezione currentSection = null; 
			while ((line = sr.ReadLine()) != null) {
				// Lines starting with "#" and blank lines are skipped here; Write copies them back
				// from disk, so they are never held in memory.
				if ((!line.StartsWith("#")) && (line.Trim().Length != 0)) {
					if ((line.StartsWith("[")) && (line.EndsWith("]"))) {
						// It's a new section. 
						string name = line.Substring(1, line.Length - 2);
						currentSection = new Sezione(name);
						// A repeated section header replaces the earlier Sezione, so only the
						// entries after the last header with that name are kept.
						sections[name] = currentSection;
					} else {
						int pos = line.IndexOf("=");
						// Key=value lines before any section header are dropped; key and value
						// keep their spaces, so "a = 1" gives key "a " and value " 1".
						if ((pos != -1) && (currentSection != null)) {
							string key = line.Substring(0, pos);
							// Only the first "=" splits the line, so "k=a=b" yields value "a=b".
							string val = line.Remove(0, pos +1);
							currentSection.AddEntry(new Entry(key, val));
						}
					}
				}
			}
			sr.Close();
			fw.Close();
		}

		/// <summary>
		/// Restituisce il valore della coppia (sezione,entry)
		/// </summary>
		/// <param name="section">Il nome della sezione a cui appartiene l'entry</param>
		/// <param name="entry">Il nome dell'entry relativa alla sezione</param>
		/// <returns>Il valore della coppia (sezione,entry). Se non esiste alcuna sezione o alcuna entry,
		/// viene restituito <code>null</code>.</returns>
		public string GetValue(string section, string entry) {
			Sezione currSection = sections[section] as Sezione;
			if (currSection == null) {
				return null;
			}
			Entry currentEntry = currSection.GetEntry(entry);
			if (currentEntry == null) {
				return null;
			} else {
				return currentEntry.Valore;
			}
		}

		/// <summary>
		/// Restituisce il valore della coppia (sezione,entry) o un valore predefinito se non esiste.
		/// </summary>
		/// <param name="section">Il nome della sezione a cui appartiene l'entry.</param>
		/// <param name="entry">Il nome dell'entry relativa alla sezione.</param>
		/// <param name="defaultValue">Il valore predefinito restituito nel caso in cui la coppia
		/// (sezione,entry) non sia esistente nel file.</param>
		/// <returns>Il valore della coppia (sezione,entry) se esistente, altrimenti <code>defaultValue</code>.</returns>
		public string GetValue(string section, string entry, string defaultValue) {
			string retVal = GetValue(section, entry);
			if (retVal != null) return retVal;
			return defaultValue;
		}

		/// <summary>
		/// Imposta il valore della coppia (sezione,entry).
		/// </summary>
		/// <param name="section">Il nome della sezione a cui appartiene l'entry</param>
		/// <param name="entry">Il nome dell'entry relativa alla sezione.</param>
		/// <param name="value">Il valore dell'entry da scrivere.</param>
		public void SetValue(string section, string entry, string value) {
			// The section is created on demand, so setting a value also adds a missing section to
			// the file.
			Sezione currSection = sections[section] as Sezione;
			if (currSection == null) {
				currSection = new Sezione(section);
			}
			currSection.AddEntry(new Entry(entry, value));
			sections[section] = currSection;
			// writeImmediately starts true and nothing shown changes it, so every change rewrites
			// the whole file at once.
			if (writeImmediately) 	Write();
			else 					writePending = true;
		}

		/// <summary>
		/// Rimuove una entry a partire dal nome della sua sezione di appartenenza e dalla chiave dell'entry
		/// stessa.
		/// </summary>
		/// <param name="section">Il nome della sezione a cui appartiene l'entry.</param>
		/// <param name="entry">Il nome dell'entry relativa alla sezione.</param>
		public void RemoveEntry(string section, string entry) {
			Sezione currSection = sections[section] as Sezione;
			if (currSection == null) {
				return;
			}
			currSection.RemoveEntry(entry);
			if (writeImmediately) 	Write();
			else 					writePending = true;

		}

		/// <summary>
		/// Rimuove una intera sezione.
		/// </summary>
		/// <param name="section">Il nome della sezione.</param>
		public void RemoveSection(string section) {
			sections.Remove(section);
			if (writeImmediately) 	Write();
			else 					writePending = true;
		}

		/// <summary>
		/// Scrive su disco tutto quello che è stato letto e modificato precedentemente.
		/// </summary>
		public void Write() {
			// Write rereads the current file instead of rebuilding it from memory, so comment
			// lines and the existing order of sections and keys are kept.
			FileStream fw = new FileStream(filename, FileMode.OpenOrCreate,FileAccess.Read, FileShare.Read);
			StreamReader sr = new StreamReader(fw);
			StringBuilder sb = new StringBuilder( (int) fw.Length);
			
			
			ArrayList entriesScritte = null;
			ArrayList sezioniScritte = new ArrayList();

			string line;
			Sezione currentSection = null; 

			while ((line = sr.ReadLine()) != null) {
				// Comments and blank lines, which the constructor skips, are copied as they are;
				// every other line is handled once, as a header or a key.
				if ((line.StartsWith("#")) || (line.Trim().Length == 0)) {
					sb.Append(line);
					sb.Append(newLine);
				} else if ((line.StartsWith("[")) && (line.EndsWith("]"))) {
					// It's a new section. 
					scriviEntriesRimaste(currentSection, entriesScritte, sb);
					entriesScritte = new ArrayList();
					string name = line.Substring(1, line.Length - 2);
					if (sections.Contains(name)) {
						currentSection = (Sezione) sections[name];
						// Headers of sections removed in memory are left out, and currentSection
						// becomes null so their key lines are dropped as well.
						scriviSezione(name, sb);
						sezioniScritte.Add(name);
					} else {
						currentSection = null;
					}
				} else {
					if (currentSection != null) {
						int pos = line.IndexOf("=");
						if (pos != -1) {
							string chiave = line.Substring(0, pos);
							// Keys removed in memory are not written back, and existing ones are
							// written with their current value.
							if (currentSection.ContainsEntry(chiave)) {
								scriviEntry(currentSection.GetEntry(chiave), sb);
								entriesScritte.Add(chiave);
							}
						}
					}
				}
			}
			// The last section on disk gets its new keys here, since no further header triggers
			// the flush.
			scriviEntriesRimaste(currentSection, entriesScritte, sb);
			// Sections never seen on disk go at the end in Hashtable order, which is not the order
			// they were added.
			foreach (Sezione sezioneCorr in sections.Values) {
				if (!sezioniScritte.Contains(sezioneCorr.Name)) {
					scriviSezione(sezioneCorr.Name, sb);
					IDictionaryEnumerator entries;
					entries = sezioneCorr.GetEntriesEnumerator();
					while (entries.MoveNext()) {
						Entry entryCorr = (Entry) entries.Value;
						scriviEntry(entryCorr, sb);
					}
				}
			}
			
			sr.Close();
			fw.Close();
			// The file is truncated only after it has been fully read and closed, since reading
			// and writing the same file at once would lose content.
			fw = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
			using (StreamWriter sww = new StreamWriter(fw)) {
				sww.Write(sb);
				sww.Close();
				fw.Close();
			}
		}

		/// <summary>
		/// Scrive tutte le entry di una sezione che non sono state sovrascritte precedentemente.
		/// </summary>
		/// <param name="sezioneCorrente">La sezione corrente</param>
		/// <param name="entriesScritte">La lista delle entry gia' sovrascritte</param>
		/// <param name="sb">Lo stream in cui scrivere le entry</param>
		private void scriviEntriesRimaste(Sezione sezioneCorrente, ArrayList entriesScritte, StringBuilder sb) {
			// entriesScritte is null until the first header is read, so keys before any header
			// trigger nothing.
			if ((sezioneCorrente != null) && (entriesScritte != null)) {
				IDictionaryEnumerator entries = sezioneCorrente.GetEntriesEnumerator();
				while (entries.MoveNext()) {
					Entry entryCorr = (Entry) entries.Value;
					if (!entriesScritte.Contains(entryCorr.Nome)) 	scriviEntry(entryCorr, sb);
				}
			}
		}

		/// <summary>
		/// Scrive il nome di una sezione in un file .ini.
		/// </summary>
		/// <param name="sezione">Il nome della sezione.</param>
		/// <param name="sb">Lo stream di scrittura.</param>
		private void scriviSezione(string sezione, StringBuilder sb) {
			sb.Append("[");
			sb.Append(sezione);
			sb.Append("]");
			sb.Append(newLine);

		}


		/// <summary>
		/// Scrive una entry in un file .ini.
		/// </summary>
		/// <param name="entry">La entry da scrivere.</param>
		/// <param name="sb">Lo stream di scrittura.</param>
		private void scriviEntry(Entry entry, StringBuilder sb) {
			sb.Append(entry.Nome);
			sb.Append("=");
			sb.Append(entry.Valore);
			sb.Append(newLine);
		}
	}
}
