using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;

namespace CodecInstaller
{
    /// <summary>
    /// A COM filter identified by its CLSID. Path and description come from the constructor or are
    /// read lazily from the registry and cached.
    /// </summary>
    public class Codec
    {
#region variables

		public bool IsInstalled = false;
		public bool IsRecognized = false;
		public string Compagnia = null;
		public string Versione = null;
        public Guid GUID;
        public String FourCC;

        private string _percorso;
        private string _descrizione;

        #endregion

        #region costruttori

        /// <summary>
        /// Costruttore che accetta Descrizione e percorso
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="per"></param>
        public Codec(String desc, String per)
        {
            _percorso = per;
            _descrizione = desc;
        }

        /// <summary>
        /// Il GUID sarà Guid.Empty
        /// </summary>
        public Codec()
        {

        }

        /// <summary>
        /// L'oggetto Codec ha tutte le informazioni presenti nel registro;
        /// </summary>
        /// <param name="guid"></param>
        public Codec(Guid guid)
        {
            GUID = guid;
        }
        #endregion

        #region proprietà

        /// <summary>
        /// Percorso del file
        /// </summary>
        public string Percorso
		{
            // A non-null value is cached; lookups that fail return null without caching, so each
            // get retries the registry.
            get
            {
                //restituisce il valore impostato nel constructor
                if (_percorso != null)
                    return _percorso;

                //altrimenti va a leggere il percorso dal registro
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\CLSID\{" + GUID + @"}", false))
                {
                    if (key == null) return null;

                    using (RegistryKey subkey = key.OpenSubKey("InprocServer32", false))
                    {
                        if (subkey == null) return null;
                        // GetValue(null) reads the key's default value.
                        string path = subkey.GetValue(null) as string;

                        if (path == null) return null;

                        try
                        {
                            // A bare "x.dll" becomes "<system folder>\x.dll". The result is
                            // lowercased, so comparisons against it must be lowercase too.
                            _percorso = (Path.IsPathRooted(path) ? path : (Environment.GetFolderPath(
                            Environment.SpecialFolder.System) + '\\') + path).ToLowerInvariant();
                        }
                        catch (ArgumentException) { return null; }
                    }
                }

                return _percorso;
            }
            set
            {
                _percorso = value;
            }
        }
        /// <summary>
        /// Descrizione del codec
        /// </summary>
        public string Descrizione {
            get
            {
                // A null description is stored back as null, so the registry is read again on
                // every get until a value is found.
                if (_descrizione != null)
                    //restituisce il valore impostato nel constructor
                    return (_descrizione);

                //altrimenti va a leggere la descrizione dal registro
                using (RegistryKey c = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + GUID + @"}"))
                    return (_descrizione = (c == null ? null : c.GetValue(null) as string));
            }
            set
            {
                _descrizione = value;
            }
        }

        /// <summary>
        /// Restituisce Descrizione e Versione
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null part concatenates as empty, so a missing version still leaves the trailing
            // space.
            return Descrizione + " " + Versione;
        }

		/// <summary>
		/// Null when the GUID is empty, the instance key is missing, there is neither Merit nor a
		/// FilterData of at least 8 bytes, or registry access is denied.
		/// </summary>
		public uint? Merit {
            //
            // Merit è un attributo del Codec che determina la prioritià nell'avvio dei codec nei grafi di directshow
            // valori comuni per Merit sono 0x00090005, 0x00000005, 0x00600010, 0x080001f
            //
            get
            {
                if (this.GUID == Guid.Empty) return null;

                // reads merit from the registry for legacy (non-WDM) filters                                   
                try
                {
                    using (RegistryKey c = Registry.ClassesRoot.OpenSubKey(@"CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{" + this.GUID.ToString() + @"}"))
                    {
                        if (c == null) return null;

                        object s = c.GetValue("Merit");
                        // A REG_DWORD comes back as int; the cast through int keeps all 32 bits,
                        // so -1 reads as 0xFFFFFFFF.
                        if (s != null) return s is int ? (uint)(int)s : uint.Parse(s.ToString());
                        else
                        {
                            byte[] b = c.GetValue("FilterData") as byte[];
                            if (b == null || b.Length < 8) return null;

                            // Bytes 4-7 are little-endian: 10 00 60 00 gives 0x00600010. If b[7]
                            // >= 0x80 the int wraps negative in an unchecked context, and the uint
                            // cast restores the same bits.
                            int n = b[4] + (b[5] * 0x100) + (b[6] * 0x10000) + (b[7] * 0x1000000);
                            return (uint)n;
                        }
                    }
                }
                catch (System.Security.SecurityException)
                {
                    return null;
                }
            }
            // Does nothing when the GUID is empty or the key is missing. An existing Merit value
            // is overwritten; otherwise bytes 4-7 of FilterData are patched.
            set
            {
                
                if (this.GUID == Guid.Empty) return;

                // Tries to set the merit in the registry for legacy ( non-WDM ) filters
                try
                {
                    using (RegistryKey c = Registry.ClassesRoot.OpenSubKey(@"CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{" + this.GUID.ToString() + @"}", true))
                    {
                        if (c == null) return;


                        object s = c.GetValue("Merit");

                        // Older Legacy Filters use a "Merit" type REG_DWORD in registry
                        if (s != null)
                            c.SetValue("Merit", value, RegistryValueKind.DWord);

                        // Legacy filters that are DirectShow v2 or later store a FilterData type "REG_BINARY" that needs to be partially changed
                        else
                        {
							// Leggi il campo FilterData
							byte[] b = (byte[]) c.GetValue("FilterData");
							// validazione
							if (b.Length < 8) return;

							// Assigning null throws InvalidOperationException here.
							uint u = value.Value;

							// Da inteso a little endian
							string hex = u.ToString("x8");
							// Reverses the hex digits pairwise to get little-endian order:
							// 0x12345678 becomes 78 56 34 12, the order the getter reads back.
							byte[] newStuff = new byte[]{
								byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber),
								byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber),
								byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber),
								byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber)
							};

							// sostiene ciò che viene inserito nel campo FilterData
							newStuff.CopyTo(b, 4);

							// e salvalo nuovamente nel registro
							c.SetValue("FilterData", b, RegistryValueKind.Binary);
                        }
                    }
                }
                catch (System.Security.SecurityException) { }
            }
        }

        /// <summary>
        /// The getter turns every failure into null, including a FilterData that is not binary.
        /// </summary>
        internal byte[] FilterData
        {
            get
            {
                if (this.GUID == Guid.Empty) return null;

                // legge il FilterData dal registro
                try
                {
                    using (RegistryKey c = Registry.ClassesRoot.OpenSubKey(@"CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{" + this.GUID.ToString() + @"}"))
                    {
                        if (c == null) return null;

                        return (byte[])c.GetValue("FilterData");
                    }
                }
                catch{
                    return null;
                }
            }
            set
            {
                if (this.GUID == Guid.Empty) throw (new InvalidOperationException("guid is null"));

                // variabili per miglior readond
                RegistryKey rootKey = Registry.ClassesRoot;
                string regPath = @"CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{" + this.GUID.ToString() + @"}";

                DoStuff d = delegate()
                {
                    RegistryKey rootSubKey = null;
                    try
                    {
                        //Crea la chiave se non esiste oppure restituisce una exception
                        if (rootKey == Registry.CurrentUser)
                        {
                            rootSubKey = rootKey.CreateSubKey(regPath);
                        }
                        else
                        {
                            // Under ClassesRoot the instance key is never created; a missing key
                            // throws.
                            rootSubKey = rootKey.OpenSubKey(regPath, true);
                            if (rootSubKey == null)
                                throw new InvalidOperationException("registry key do not exist");
                        }

                        // A byte[] is stored as REG_BINARY.
                        rootSubKey.SetValue("FilterData", value);
                    }
                    finally
                    {
                        // Closes the key even when SetValue throws.
                        if (rootSubKey != null)
                            rootSubKey.Close();
                    }
                };

                try
                {
                    d();
                }
                catch
                {
                    //tutto il resto se ne va a quel paese
                    throw;
                }
            }
        }
        /// <summary>
        /// Delegato utilizzato per rendere il codice più pulito nella proprietà FilterData
        /// </summary>
        internal delegate void DoStuff();
        #endregion
    }
}
