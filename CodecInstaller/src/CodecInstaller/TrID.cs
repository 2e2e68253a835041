using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;

namespace CodecInstaller{
    /// <summary>
    /// A class to call TrID.exe
    /// </summary>
    internal static class TrID{
        /// <summary>
        /// Asks TrID.exe to check a file's format
        /// </summary>
        /// <param name="file">The file to analyze.</param>
        /// <returns>List of all predicted file formats sorted according to their likeliness.</returns>
        /// <exception cref="ArgumentNullException">file is null.</exception>
        /// <exception cref="FileNotFoundException">Could not find file.</exception>
        /// <exception cref="TrIDNotFoundException">TrID.exe or TrIDDefs.TRD cannot be found.</exception>
        public static List<TrIDItem> AnalyzeFile(string file){
            if (file == null)
                throw new ArgumentNullException("file");

            if(!File.Exists(file))
                throw new FileNotFoundException("File not found",file);

            // Both the executable and its definitions file must sit next to the application,
            // otherwise TrIDNotFoundException is thrown.
            if(!File.Exists(Application.StartupPath + "\\TrID.exe") || !File.Exists(Application.StartupPath + "\\TrIDDefs.TRD"))
                throw new TrIDNotFoundException();

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Application.StartupPath + "\\TrID.exe";
            // The path is quoted so a file name containing spaces is passed as a single argument.
            psi.Arguments = '"' + file + '"' + " -r:10";
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.RedirectStandardOutput = true;
            // Redirecting standard output requires UseShellExecute to be false, or Process.Start
            // throws.
            psi.UseShellExecute = false;

            Process pro = Process.Start(psi);
            pro.WaitForExit();

            string output = pro.StandardOutput.ReadToEnd();
            pro.Close();
            List<TrIDItem> items = new List<TrIDItem>();
            using(StringReader read = new StringReader(output)){
                bool canParse = false;
                String line;

                //parsing output
                while((line = read.ReadLine()) != null){
                    if(!canParse){
                        // Lines up to and including the one starting with "Collecting" are header
                        // text, so parsing only begins after it.
                        if(line.StartsWith("Collecting"))
                            canParse = true;
                        continue;
                    }
                    if(line.Length == 0)
                        continue;
                    try{
                        // Any line that TrIDItem rejects with an ArgumentException is dropped, so
                        // unparseable lines never abort the analysis and can leave the list empty.
                        items.Add(new TrIDItem(line));
                    }catch(ArgumentException) { }
                }
            }
            return items;
        }
    }
}
