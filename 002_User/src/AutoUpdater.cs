using System;
using System.Diagnostics;
using System.IO;

namespace User
{
    /// <summary>
    /// Class to launch the auto update process.
    /// </summary>
    public class AutoUpdater
    {
        private string updaterPath;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoUpdater()
        {
            // The updater is looked for next to the executable, not in the current working
            // directory.
            updaterPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "updater.exe");
        }

        /// <summary>
        /// Launch the update process.
        /// </summary>
        public void CheckForUpdates()
        {
            if (!SeeIfAvailable(updaterPath))
            {
                return;
            }
            // Process.Start only launches the updater with "/checknow" and does not wait for it.
            // Close releases this process's handle to the child and leaves the updater running.
            Process p = Process.Start(updaterPath, "/checknow");
            p.Close();
        }

        /// <summary>
        /// Verify the update process is available.
        /// </summary>
        /// <param name="updaterPath">path to the updater application</param>
        /// <returns>true = updater available</returns>
        private bool SeeIfAvailable(string updaterPath)
        {
            if (!File.Exists(updaterPath))
            {
                Console.WriteLine("Updater feature is not available.");
                return false;
            }
            return true;
        }
    }
}
