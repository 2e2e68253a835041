/*
 * Holds one translation language's code, native name, English name and credits, fixed at
 * construction and exposed as read-only properties, so instances can be listed as "native
 * (English)" and sorted by native name.
 */
using System;

namespace CodecInstaller
{
    public class LinguaTraduzione : IComparable<LinguaTraduzione>
    {
        private string languageCode;
        private string languageName;
        private string languageNameEn;
        private string credits;

        public LinguaTraduzione(string languageCode, string languageName, string languageNameEn, string credits)
        {
            this.languageCode = languageCode;
            this.languageName = languageName;
            this.languageNameEn = languageNameEn;
            this.credits = credits;
        }

        public string LanguageCode
        {
            get { return languageCode; }
        }

        public string LanguageName
        {
            get { return languageName; }
        }

        public string LanguageNameEn
        {
            get { return languageNameEn; }
        }


        public string Credits
        {
            get { return credits; }
        }

        public override string ToString()
        {
            // For example, a native name of Italiano and an English name of Italian display as
            // "Italiano (Italian)".
            return String.Format("{0} ({1})", languageName, languageNameEn);
        }

        public int CompareTo(LinguaTraduzione other) {
            // Orders by native name using the current culture's string comparison. A null other,
            // or a null native name on this instance, throws NullReferenceException.
            return this.languageName.CompareTo(other.languageName);
        }
    }
}
