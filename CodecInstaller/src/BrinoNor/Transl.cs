/*
 * Picks the installer's interface language and looks up translated strings. The constructor starts
 * on English, then reads the saved language setting. An empty setting falls back to the system
 * culture's two-letter code, and any code outside the twelve listed becomes English and is saved
 * back. The chosen code sets the thread's UI culture and selects the matching resource set.
 * Lookups try that set first and English second.
 */
using System.Globalization;
using System.Resources;
using System.Threading;

namespace BrinoNor
{
    public class Transl
    {
        /// <summary>
        /// Codice ISO 639-1 della lingua corrente
        /// </summary>
        internal string LinguaCorrente { get; set; }

        /// <summary>
        /// trans holds the current-language resources, while transEn stays on English so lookups
        /// can fall back to it.
        /// </summary>
        ResourceManager trans, transEn;

        public Transl()
        {
            // Both fields start on English, so lookups have a resource set before inizializza
            // replaces trans.
            trans = transEn = new ResourceManager("CodecInstaller.language-en", typeof(CodecInstaller.MainForm).Assembly);
            LinguaCorrente = "en";
            inizializza();
        }

        void inizializza()
        {
            string linguaSalvata, lingua;
            try
            {
                linguaSalvata = CodecInstaller.Properties.Settings.Default.Language;
                switch (lingua = linguaSalvata)
                {
                    case "ca":
                    case "en":
                    case "es":
                    case "de":
                    case "fr":
                    case "hu":
                    case "it":
                    case "pl":
                    case "pt":
                    case "ru":
                    case "sv":
                    case "tr":
                        break;
                    // An empty setting means no choice was saved; for example a system culture of
                    // "de-AT" gives "de", while "ja" gives "en".
                    case "":
                        lingua = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                        switch (lingua)
                        {
                            case "ca":
                            case "en":
                            case "es":
                            case "de":
                            case "fr":
                            case "hu":
                            case "it":
                            case "pl":
                            case "pt":
                            case "ru":
                            case "sv":
                            case "tr":
                                break;
                            default:
                                lingua = "en";
                                break;
                        }
                        break;
                    default:
                        lingua = "en";
                        break;
                }
                // Saves only when the code changed; for example a saved "xx" is stored as "en". A
                // failed save is ignored, so the chosen language still applies.
                if (lingua != linguaSalvata)
                {
                    // Azzera la selezione sbagliata e aggiorna la configurazione
                    try
                    {
                        CodecInstaller.Properties.Settings.Default.Language = lingua;
                        CodecInstaller.Properties.Settings.Default.Save();
                    }
                    catch { }
                }
                LinguaCorrente = lingua;
            }
            catch
            {
                // Any failure while reading the settings falls back to English.
                LinguaCorrente = "en";
            }
            // Repeats the supported-code check so LinguaCorrente is a listed code on every path
            // before it builds the culture and resource name.
            switch(LinguaCorrente)
            {
                case "ca":
                case "en":
                case "es":
                case "de":
                case "fr":
                case "hu":
                case "it":
                case "pl":
                case "pt":
                case "ru":
                case "sv":
                case "tr":
                    break;
                default:
                    LinguaCorrente = "en";
                    break;
            }
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(LinguaCorrente);
            // The resource base name comes from the code, so "it" gives
            // "CodecInstaller.language-it".
            trans = new ResourceManager("CodecInstaller.language-" + LinguaCorrente, typeof(CodecInstaller.MainForm).Assembly);
        }

        /// <summary>
        /// Restituisce l'ambiente di traduzione App, in base alla localizzazione corrente
        /// </summary>
        public ResourceManager Trans
        {
            get { return trans; }
        }

        /// <summary>
        /// Restituisce il valore della variabile passata come parametro per la lingua corrente oppure in inglese se non ancora tradotta
        /// </summary>
        /// <param name="risorsa">La chiave cercata nel file di risorsa delle traduzioni</param>
        /// <returns>Il valore come stringa o null</returns>
        public string Stringa(string risorsa)
        {
            try
            {
                // A null from the current set, such as a missing key, triggers the English lookup;
                // any exception returns null.
                return Trans.GetString(risorsa) ?? transEn.GetString(risorsa);
            }
            catch { return null; }
        }
    }
}
