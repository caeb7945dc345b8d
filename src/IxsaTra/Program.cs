/*
 * Creates an app folder in the working directory, synchronises it with the app folder of a GitHub
 * repository through Manifest, and then starts the application from that folder. When any changes
 * were counted, it prints the number and waits for Enter before continuing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NiloxUniversalLib.GitHub;
using NiloxUniversalLib.Download;
using NiloxUniversalLib.FIleManipulation;
using NiloxUniversalLib.Logging;
using IxsaTra.Properties;

namespace IxsaTra
{
    static class Program
    {
        /// <summary>
        /// Der Haupteintrittspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (!Directory.Exists(Directory.GetCurrentDirectory() + "/app/"))
            {
                Directory.CreateDirectory(Directory.GetCurrentDirectory() + "/app/");
            }

            List<string> ignore = new List<string>();
            ignore.Add(".galmeno");
            // The trailing slash matters, because Manifest appends file names directly to this
            // path.
            var manifest = new Manifest(Directory.GetCurrentDirectory() + "/app/", "example-user", "GalmenoAPP", "app");
            int u = manifest.Check(ignore.ToArray());
            if (u > 0)
            {
                Console.WriteLine("Made " + u + " changes");
                Console.ReadLine();
            }

            Console.WriteLine("DONE");

            // Runs only after Check returns, so the application starts from the updated files.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Directory.GetCurrentDirectory() + "/app/Galmeno2.exe", "-app-IxsaTra"));
        }
    }
}
