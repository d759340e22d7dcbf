/*
 * Sets up the WPF application at startup. It checks the SQL instance, turns on basic log4net
 * logging, and forces the French culture on the starting thread. It then applies the Telerik
 * Windows8 theme and creates the shared DialogControleur.DC instance, which the converters and
 * FileTools read through its static field. DoEvents processes pending dispatcher work by pushing a
 * nested frame that a Background-priority callback closes. Two handlers log unhandled dispatcher
 * exceptions and mark them handled.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using AppPesee.Controles;
using Telerik.Windows.Controls;
using log4net;
using log4net.Config;
using Tools.Outils;
using System.Security.Policy;

namespace AppPesee
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App()
        {
            global::Tools.Outils.SQLCheckInstance.CheckInstanceSQL();

            // Active l'utilisation de log4net
            BasicConfigurator.Configure();

            // Only the thread running this constructor gets the French culture; threads created
            // later keep their own default culture.
            CultureInfo culture = new CultureInfo("fr");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Ajout du thème
            StyleManager.ApplicationTheme = new Windows8Theme();
            // DC must exist before any binding calls a converter, because they all dereference
            // DialogControleur.DC without a null check.
            DialogControleur.DC = new DialogControleur();
        }

        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        public static void DoEvents()
        {
            DispatcherFrame nestedFrame = new DispatcherFrame();
            // At Background priority the callback runs only after higher-priority work already
            // queued (input, layout, render) has been dispatched, so the nested frame drains that
            // work first.
            DispatcherOperation exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, nestedFrame);
            Dispatcher.PushFrame(nestedFrame);
            // If the frame ended some other way, the queued callback is aborted so it cannot run
            // later against a frame that is already finished.
            if (exitOperation.Status != DispatcherOperationStatus.Completed)
            {
                exitOperation.Abort();
            }
        }

        private static Object ExitFrame(Object state)
        {
            DispatcherFrame f = state as DispatcherFrame;
            f.Continue = false;
            return null;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogTools.Log(e.Exception);
            e.Handled = true;
        }

        private void Application_DispatcherUnhandledException_1(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogTools.Log(e.Exception);
            e.Handled = true;
        }
    }
}
