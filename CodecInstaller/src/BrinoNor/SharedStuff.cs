/*
 * Gives static shortcuts to the main form's translations and icon, and read-write access to stored
 * user settings, where each setter assigns the setting and saves at once.
 */
namespace BrinoNor
{
  internal static class SharedStuff
  {
    public const string AppName = "CodecInstaller";

    /// <summary>
    /// Each read goes to MainForm's static members, so it returns whatever they hold at that
    /// moment.
    /// </summary>
    public static Translations Translations { get { return CodecInstaller.MainForm.Trans; } }
    public static System.Drawing.Icon MainIcon { get { return CodecInstaller.MainForm.MainIcon; } }

    /// <summary>
    /// Any exception from assigning or saving is swallowed, so the caller never learns that a value
    /// failed to persist.
    /// </summary>
    public static string AppId { get { return CodecInstaller.Properties.Settings.Default.AppId; } set { try { CodecInstaller.Properties.Settings.Default.AppId = value; CodecInstaller.Properties.Settings.Default.Save(); } catch { } } }
    public static string Language { get { return CodecInstaller.Properties.Settings.Default.Language; } set { try { CodecInstaller.Properties.Settings.Default.Language = value; CodecInstaller.Properties.Settings.Default.Save(); } catch { } } }

    /// <summary>
    /// Backed by the updateMinusLastcheck setting and holds a tick count.
    /// </summary>
    public static long LastVersionCheckTicks { get { return CodecInstaller.Properties.Settings.Default.updateMinusLastcheck; } set { try { CodecInstaller.Properties.Settings.Default.updateMinusLastcheck = value; CodecInstaller.Properties.Settings.Default.Save(); } catch { } } }
    public static int UpdateEvery { get { return CodecInstaller.Properties.Settings.Default.updateEvery; } set { try { CodecInstaller.Properties.Settings.Default.updateEvery = value; CodecInstaller.Properties.Settings.Default.Save(); } catch { } } }
  }
}
