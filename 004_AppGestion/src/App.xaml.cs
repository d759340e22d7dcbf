using AppGestion.Controles;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using log4net.Config;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion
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
            // DialogControleur est abstrait : un contrôleur concret sert l'accueil et NewCompetition ;
            // LoadWork le remplace par celui du type de la compétition chargée.
            DialogControleur.DC = new ControleurIndividuel();
            // NewCompetition part de cette compétition : valeurs d'une nouvelle compétition, en judo.
            DialogControleur.DC.competition.Init();
            DialogControleur.DC.competition.discipline = CompetitionDisciplineEnum.JUDO.ToString2();
        }

        private static DispatcherOperationCallback exitFrameCallback = ExitFrame;

        // Synchrone
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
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
