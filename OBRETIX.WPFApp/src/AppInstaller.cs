/*
 * Custom setup actions. Install writes the culture chosen during setup into the DefaultCulture app
 * setting of the Velnotix.dll configuration in the target folder. Commit opens video.reg through
 * the shell, waits for it to finish, and then launches Velnotix.exe from the same folder. Both
 * swallow any exception, so a failure in these steps never fails the installation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace OBRETIX.WPFApp
{
    [RunInstaller(true)]
    public partial class AppInstaller : Installer
    {
        public AppInstaller()
        {
            InitializeComponent();
        }

        // Override the 'Install' method.
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            try
            {
                // targetdir must end with a separator because the program name is appended
                // directly: "C:\App\" gives "C:\App\Velnotix.dll", whose Velnotix.dll.config the
                // app reads.
                string targetDir = Context.Parameters["targetdir"];
                // A missing culture parameter or DefaultCulture key throws before Save, so the
                // config stays unchanged and the error is swallowed.
                string culture = Context.Parameters["culture"];

                //Set default culture
                Configuration config = ConfigurationManager.OpenExeConfiguration(string.Format("{0}Velnotix.dll", targetDir));

                config.AppSettings.Settings["DefaultCulture"].Value = culture.Trim();
                config.Save();
            }
            catch
            {
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            try
            {
                // The processes started below inherit this folder as their working directory.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                Process regeditProcess = new Process() { StartInfo = new ProcessStartInfo() { FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\video.reg", UseShellExecute = true } };

                regeditProcess.Start();

                // Waiting keeps the application from starting until the .reg file's shell handler
                // has exited.
                regeditProcess.WaitForExit();

                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Velnotix.exe");
            }
            catch 
            { 
            }

        }
    }
}
