/*
 * Starts the application by first carrying user settings over from an earlier version when
 * flagged, then turning the stored two-letter language code into a full culture for the UI thread
 * and the string resources, and finally hooking the handler for unhandled dispatcher exceptions.
 * The startup catch and that handler behave the same way: they pick a fatal-error title and
 * message (English by default, Portuguese or Spanish when selected), try to delete a folder under
 * local application data, and show the message.
 */
using System;
using System.IO;
using System.Windows;
using OBRETIX.WPFApp.Properties;
using OBRETIX.WPFApp.Util;
using SResources = OBRETIX.WPFApp.Strings.Strings;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Application
        /// <summary>
        /// Any exception from the culture or handler setup ends in the outer catch, so startup
        /// shows the fatal message instead of throwing; settings-upgrade errors are swallowed on
        /// their own so they never reach it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                #region Settings Upgrade
                try
                {
                    // Upgrade pulls values from the previous version's settings, and clearing the
                    // flag before Save keeps this from running again until the flag is set once
                    // more.
                    if (Settings.Default.NewVersionSetting)
                    {
                        Settings.Default.Upgrade();
                        Settings.Default.NewVersionSetting = false;

                        // The language is overwritten after the upgrade, so a language chosen
                        // under the earlier version is not carried over.
                        Settings.Default.LanguageSetting = StaticAppKeys.DefaultCulture;
                        Settings.Default.Save();
                    }
                }
                catch
                {
                }
                #endregion

                #region Culture
                // Any code not matched below, for example "fr" or null, leaves en-GB in place;
                // "it" is mapped here even though the error texts have no Italian version.
                string culture = "en-GB";
                try
                {
                    switch (Settings.Default.LanguageSetting)
                    {
                        case "en":
                            culture = "en-GB";
                            break;
                        case "pt":
                            culture = "pt-PT";
                            break;
                        case "es":
                            culture = "es-ES";
                            break;
                        case "it":
                            culture = "it-IT";
                            break;
                    }
                }
                catch{ }

                // Both cultures are set so formatting and resource lookup agree on this thread,
                // and SResources.Culture makes the generated strings class use the chosen culture
                // directly.
                System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo(culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;  
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                SResources.Culture = cultureInfo;
                #endregion

                // Registered last, so exceptions thrown earlier in startup go to the local catch
                // rather than this handler.
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            }
            catch
            {
                string title = "Fatal Error";
                string msg = "An unexpected error caused Evvotro to stop working. The error details were automatically sent to our support team. We are sorry for the inconvenience. Please restart the application.";

                try
                {
                    switch (Settings.Default.LanguageSetting)
                    {
                        case "pt":
                            title = "Erro Fatal";
                            msg = "O Evvotro deixou de funcionar devido a um erro inesperado. Os detalhes do erro foram enviados automaticamente para a nossa equipa de suporte.Pedimos desculpa por quaisquer inconvenientes. Por favor, reinicie a aplicação.";
                            break;
                        case "es":
                            title = "Error Fatal";
                            msg = "El Evvotro ha dejado de funcionar debido a un error inesperado. Los detalles del error fueron enviados automáticamente a nuestro equipo de soporte. Pedimos disculpas por cualquier inconveniente. Por favor, reinicie la aplicación.";
                            break;
                    }
                }
                catch { }

                try
                {
                    // The delete is recursive; a missing folder or a locked file throws, and that
                    // is ignored so the message is still shown.
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AldaTro", true);
                }
                catch { }

                MessageBox.Show(msg, title);
            }
        }

        /// <summary>
        /// e.Handled is left false, so once the message box closes WPF still treats the exception
        /// as unhandled.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string title = "Fatal Error";
            string msg = "An unexpected error caused Evvotro to stop working. The error details were automatically sent to our support team. We are sorry for the inconvenience. Please restart the application.";

            try
            {
                switch (Settings.Default.LanguageSetting)
                {
                    case "pt":
                        title = "Erro Fatal";
                        msg = "O Evvotro deixou de funcionar devido a um erro inesperado. Os detalhes do erro foram enviados automaticamente para a nossa equipa de suporte.Pedimos desculpa por quaisquer inconvenientes. Por favor, reinicie a aplicação.";
                        break;
                    case "es":
                        title = "Error Fatal";
                        msg = "El Evvotro ha dejado de funcionar debido a un error inesperado. Los detalles del error fueron enviados automáticamente a nuestro equipo de soporte. Pedimos disculpas por cualquier inconveniente. Por favor, reinicie la aplicación.";
                        break;
                }

                // Sharing one try with the language lookup means a failing settings read also
                // skips the delete, while a failing delete keeps the text already chosen.
                Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AldaTro", true);
            }
            catch
            {}

            MessageBox.Show(msg, title);
        }
        #endregion
    }
}
