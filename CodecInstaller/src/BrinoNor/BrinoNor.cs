/*
 * Checks a web service for a newer release of the application and decides which language's string
 * resources the UI uses. VersionChecker sends the application name and current version as query
 * parameters, reads a line-based reply, and shows dialogs built from Translations strings.
 * DoCheckBackground runs the silent variant on a below-normal background thread, and only when the
 * last successful check stored in SharedStuff is more than 14 days old. Translations picks a
 * culture whose language folder exists beside the executable, falls back to English resources for
 * missing strings, and writes the chosen language back to SharedStuff.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using BrinoNor.Utils;  // Internet

namespace BrinoNor
{
    /// <summary>
    /// Holds the application name that each check sends to the server.
    /// </summary>
    internal class VersionChecker
    {
        private String application;

        public VersionChecker(String application)
        {
            this.application = application;
        }

        public void DoCheckSilent()
        {
            DoCheck(true);
        }

        /// <summary>
        /// The reply's first line is "OK" or an error line. On success, the next two lines hold the
        /// newest version and an optional download URL. silent only suppresses the "up to date"
        /// message and exception messages; server-reported errors and update offers are shown
        /// either way.
        /// </summary>
        public void DoCheck(bool silent)
        {
            String myVersion = Application.ProductVersion;
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    using (StringReader r = new StringReader(webClient.DownloadString(CodecInstaller.Properties.Settings.Default.versionCheckerUrl + "?app=" + Uri.EscapeDataString(this.application) + "&version=" + Uri.EscapeDataString(myVersion))))
                    {
                        string s = r.ReadLine();
                        // An empty reply leaves s null, so the StartsWith call below throws and
                        // the catch block handles it.
                        if (s != "OK")
                        {
                            string msg;
                            // A line such as "ERROR: quota" yields msg "quota"; any other line
                            // gives a null msg, which String.Format renders as an empty
                            // placeholder.
                            if (s.StartsWith("ERROR: ", StringComparison.OrdinalIgnoreCase))
                                msg = s.Substring("ERROR: ".Length);
                            else
                                msg = null;
                            MessageBox.Show(String.Format(SharedStuff.Translations.GetString("updateError"), msg) + "\r\n" + SharedStuff.Translations.GetString("updateError2"), SharedStuff.Translations.GetString("updateCap"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            string newVersion = r.ReadLine();
                            string url = r.ReadLine();
                            // For example, server "2.1" against local "2.0.3" compares greater, so
                            // the offer is shown. A missing or malformed version line throws into
                            // the catch block, which skips the timestamp update.
                            if (new Version(newVersion).CompareTo(new Version(myVersion)) > 0)
                            {
                                string msg = SharedStuff.Translations.GetString("updateNewVersionCap") + "\r\n" + String.Format(SharedStuff.Translations.GetString("updateNewVersion"), myVersion, newVersion);
                                if (DialogResult.Yes == MessageBox.Show(msg, SharedStuff.Translations.GetString("updateCap"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                                {
                                    Internet.OpenUrl(SharedStuff.Translations.GetString("websiteInfo"));
                                    // The info page is always opened first; the optional third
                                    // line is opened only when present and starting with "http".
                                    if (url != null && url.StartsWith("http"))
                                    {
                                        // Add a little delay between the opening of two URLs
                                        System.Threading.Thread.CurrentThread.Join(1000);  
                                        Internet.OpenUrl(url);
                                    }
                                }
                                else
                                    MessageBox.Show(SharedStuff.Translations.GetString("updateError2"), SharedStuff.Translations.GetString("updateCap"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                if (!silent)
                                    MessageBox.Show(SharedStuff.Translations.GetString("updateNewest"), SharedStuff.Translations.GetString("updateCap"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            // Recorded only after a well-formed "OK" reply, whatever the user
                            // answered. Server errors and exceptions leave the old value, so the
                            // next background check runs again.
                            SharedStuff.LastVersionCheckTicks = DateTime.Now.Ticks;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // In silent mode, network and parse failures are swallowed without any
                    // message.
                    if (!silent)
                        MessageBox.Show(String.Format(SharedStuff.Translations.GetString("updateError"), ex.Message) + "\r\n" + SharedStuff.Translations.GetString("updateError2"), SharedStuff.Translations.GetString("updateCap"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// For example, with the last check 15 days ago the tick difference exceeds 14 *
        /// TicksPerDay and a thread starts; at 10 days nothing happens. IsBackground lets the
        /// process exit without waiting for the request, and the catch keeps any failure here from
        /// reaching the caller.
        /// </summary>
        public static void DoCheckBackground(String application)
        {
            try
            {
                const int updateDays = 14;
                long lastTicks = SharedStuff.LastVersionCheckTicks;
                if (TimeSpan.TicksPerDay * updateDays < DateTime.Now.Ticks - lastTicks)
                {
                    VersionChecker myChecker = new VersionChecker(application);
                    Thread thread = new Thread(new ThreadStart(myChecker.DoCheckSilent));
                    thread.Priority = ThreadPriority.BelowNormal;
                    thread.Name = "checkVersion";
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch
            {
                // Do not bother the users.
            }
        }
    }

    /// <summary>
    /// Each instance resolves its language once in the constructor; GetString then reads from that
    /// resource manager, with English as backup.
    /// </summary>
    public class Translations
    {
        // Localized resource manager:
        private ResourceManager trans;
        // Backup resource manager (falls back on English resources if the requested string is unavailable):
        private ResourceManager transEn;

        private static readonly Assembly resourcesAssembly = Assembly.GetAssembly(typeof(SharedStuff));
        private static readonly string productName = "CodecInstaller";

        private String currentLanguage;

        // Constructors:
        public Translations()
            : this(null)
        { }

        /// <summary>
        /// transEn and trans are both set to English before initialize runs, so both are non-null
        /// whichever English path the resolution takes.
        /// </summary>
        public Translations(String languageName)
        {
            // English by default:
            transEn = new ResourceManager(productName + ".language-" + "en", resourcesAssembly);
            trans = transEn;
            currentLanguage = "en";
            this.initialize(languageName);
        }

        /// <summary>
        /// Initializes Multi-language Environment
        /// </summary>
        private void initialize(string languageName)
        {
            // Resolution order: the explicit argument, then the stored SharedStuff.Language, then
            // the current culture's name such as "de-AT".
            if (languageName == null)
            {
                languageName = SharedStuff.Language;
                if (languageName == null)
                {
                    CultureInfo ci = CultureInfo.CurrentCulture;
                    languageName = ci.Name;
                }
            }

            // set the main resource manager:
            if (languageName == "en")
            {
                trans = transEn;
                // CurrentUICulture changes only on the calling thread. This branch does not write
                // SharedStuff.Language.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            }
            else
            {
                CultureInfo ci;
                try
                {
                    // exact match
                    ci = new CultureInfo(languageName);
                }
                catch (ArgumentException)
                {
                    // probably an unknown language, fall back on neutral culture
                    ci = CultureInfo.InvariantCulture;
                }
                // Walks up the parent chain until a folder named after the culture exists under
                // the startup directory. For example, "de-AT" with no folder but with a "de"
                // folder ends at "de". The walk stops at LCID 0x7f, which the next check treats as
                // no language pack found.
                while (!Directory.Exists(Path.Combine(Application.StartupPath, ci.Name)) && ci.LCID != 0x7f)
                {
                    // no language pack found => use parent culture
                    ci = ci.Parent;
                }
                if (ci.LCID == 0x7f)
                {
                    // no language pack found => use English
                    currentLanguage = "en";
                    trans = transEn;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                }
                else
                {
                    currentLanguage = ci.Name;
                    // The resource base name has the form productName.language-culture, e.g.
                    // CodecInstaller.language-de.
                    trans = new ResourceManager(productName + ".language-" + currentLanguage, resourcesAssembly);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                }
                // Later parameterless constructions start from this stored name instead of the
                // current culture.
                SharedStuff.Language = currentLanguage;

            }
        }

        /// <summary>
        /// Returns a translated version of the given string.
        /// </summary>
        /// <param name="resource">The resource's name.</param>
        /// <returns>The translated version of the requested resource.
        /// Returns "[TRANSLATION ERROR]" if the given resource could not be found.</returns>
        public string GetString(string resource)
        {
            try
            {
                // The ?? operator falls back to the English manager when the localized one has no
                // entry. Any exception from either lookup returns null instead of the error
                // marker.
                string result = trans.GetString(resource) ?? transEn.GetString(resource);
                if (result == null)
                    result = "[TRANSLATION ERROR]";
                return result;
            }
            catch
            {
                return null;
            }
        }

        public string CurrentLanguage
        {
            get { return currentLanguage; }
        }
    }
}
