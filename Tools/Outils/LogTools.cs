using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Windows;

namespace Tools.Outils
{
    /// <summary>
    /// Journal du programme (log4net, un fichier par programme sous le dossier des données) et messages à l'utilisateur
    /// </summary>
    public static class LogTools
    {
        /// <summary>
        /// Niveaux de journalisation (les orthographes d'un même niveau ont la même valeur)
        /// </summary>
        public enum Level
        {
            ALL,
            DEBUG,
            DEBUG1 = DEBUG,
            INFO,
            INFORM = INFO,
            RELEASE,
            WARN,
            WARNING = WARN,
            Warn = WARN,
            Warning = WARN,
            CATCH,
            ERROR,
            Error = ERROR,
            EXCEPTION,
            FATAL,
        }

        /// <summary>
        /// Type de poste en tête des lignes (ex : "PC PESEE")
        /// </summary>
        public static string HeaderType { get; set; } = "";

        /// <summary>
        /// Nom de la compétition en tête des lignes
        /// </summary>
        public static string HeaderCompetition { get; set; } = "";

        /// <summary>
        /// Fichier du journal
        /// </summary>
        public static readonly string LogFile = Path.Combine(ConstantFile.Data_dir, "logs", Process.GetCurrentProcess().ProcessName + ".log");

        private static readonly ILog _log;

        static LogTools()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            PatternLayout layout = new PatternLayout("%date %-5level %message%newline");
            layout.ActivateOptions();
            FileAppender fichier = new FileAppender
            {
                File = LogFile,
                AppendToFile = true,
                Layout = layout,
                LockingModel = new FileAppender.MinimalLock()
            };
            fichier.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogTools).Assembly), fichier);
            _log = LogManager.GetLogger(typeof(LogTools));
        }

        /// <summary>
        /// Journalise l'exception complète (message et pile)
        /// </summary>
        public static void Log(this Exception e, Level niveau = Level.ERROR)
        {
            Ecrit(niveau, "[" + niveau + "] " + e.Message, e);
        }

        /// <summary>
        /// Trace une exception sur une ligne (type et message)
        /// </summary>
        public static void Trace(Exception e, Level niveau = Level.DEBUG)
        {
            Ecrit(niveau, "[" + niveau + "] " + e.GetType().Name + " : " + e.Message, null);
        }

        /// <summary>
        /// Trace un message
        /// </summary>
        public static void Trace(string message, Level niveau = Level.DEBUG)
        {
            Ecrit(niveau, "[" + niveau + "] " + message, null);
        }

        /// <summary>
        /// Journalise le message et l'affiche dans une fenêtre (sur le thread de l'application, s'il y en a une)
        /// </summary>
        public static void Alert(string message, string titre = "", string bouton = "OK")
        {
            Ecrit(Level.INFO, "[ALERT] " + titre + " : " + message, null);
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                if (Application.Current != null)
                {
                    DialogParameters dp = new DialogParameters { Header = titre, Content = message, OkButtonContent = bouton };
                    new ConfirmWindow(dp).ShowDialog();
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Enregistre une copie du journal dans le fichier choisi par l'utilisateur
        /// </summary>
        public static void EnregistreLog()
        {
            Microsoft.Win32.SaveFileDialog dialogue = new Microsoft.Win32.SaveFileDialog
            {
                FileName = Path.GetFileName(LogFile),
                Filter = "Journal|*.log"
            };
            if (dialogue.ShowDialog() == true && File.Exists(LogFile))
            {
                File.Copy(LogFile, dialogue.FileName, true);
            }
        }

        private static void Ecrit(Level niveau, string message, Exception e)
        {
            string ligne = HeaderType + " " + HeaderCompetition + " " + message;
            switch (niveau)
            {
                case Level.ALL:
                case Level.DEBUG:
                    _log.Debug(ligne, e);
                    break;
                case Level.INFO:
                case Level.RELEASE:
                    _log.Info(ligne, e);
                    break;
                case Level.WARN:
                case Level.CATCH:
                    _log.Warn(ligne, e);
                    break;
                case Level.FATAL:
                    _log.Fatal(ligne, e);
                    break;
                default:
                    _log.Error(ligne, e);
                    break;
            }
        }
    }
}
