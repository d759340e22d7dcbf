/*
 * Sets up process-wide state at WPF startup: SQL instance check, log4net basic configuration,
 * French culture on the startup thread, the Telerik Windows8 theme and the shared
 * DialogControleur.DC. DoEvents pumps pending dispatcher work, and the exception handler logs
 * unhandled dispatcher exceptions and marks them handled.
 */
using AppCommissaire.Controles;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using log4net.Config;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppCommissaire
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            SQLCheckInstance.CheckInstanceSQL();
            BasicConfigurator.Configure();

            var monCulture = new CultureInfo("fr");
            Thread.CurrentThread.CurrentCulture = monCulture;
            Thread.CurrentThread.CurrentUICulture = monCulture;
            StyleManager.ApplicationTheme = new Windows8Theme();
            DialogControleur.DC = new DialogControleur();
        }

        private static DispatcherOperationCallback exitFrameCallback = ExitFrame;

        // Synchrone
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, so the nested frame pushed below first
            // runs every pending higher-priority item, such as rendering and input. Only then does
            // ExitFrame set Continue to false and return.
            DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
            // If the frame ended before the callback ran, the queued operation is aborted so it
            // does not fire later.
            if (dispatcherOperation.Status != DispatcherOperationStatus.Completed)
            {
                dispatcherOperation.Abort();
            }
        }

        private static object ExitFrame(object state)
        {
            var frame = state as DispatcherFrame;

            frame.Continue = false;
            return null;
        }


        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogTools.Log(e.Exception);
            e.Handled = true;
        }
    }

}
