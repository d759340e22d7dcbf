using AppCommissaire.noyau.Enum;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using Telerik.Windows.Controls;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppCommissaire.Controles
{
    /// <summary>
    /// Contract between the scoring logic and the referee window, so the logic can drive the
    /// controls, timers and lists without knowing the concrete window type.
    /// </summary>
    public interface ICommissaireWindow
    {
        /// <summary>
        /// Refreshes the bout list so it matches Combats after the logic adds, removes or changes a
        /// bout.
        /// </summary>
        void UpdateAffichageCombats();

        /// <summary>
        /// Refreshes the competitor display after the logic changes who is on the mat.
        /// </summary>
        void UpdateAffichageJudokas();

        /// <summary>
        /// Exposes the WPF window itself, for callers that need it as an owner or to reach its
        /// dispatcher.
        /// </summary>
        Window MainWindow { get; }
        /// <summary>
        /// Bouts shown in ListBoxCombats; RechercheProchainCombat returns an index into this list.
        /// </summary>
        ObservableCollection<Combat> Combats { get; }
        /// <summary>
        /// Team meetings shown in ListBoxRencontres, kept apart from the individual bouts.
        /// </summary>
        ObservableCollection<Rencontre> Rencontres { get; }

        /// <summary>
        /// Busy indicator shown while long work runs, so the referee cannot act on a half-loaded
        /// window.
        /// </summary>
        RadBusyIndicator RadBusyIndicator1 { get; }

        /// <summary>
        /// Panel holding the live bout display.
        /// </summary>
        Grid GridCombat { get; }

        /// <summary>
        /// Shows which mat this window scores for, which matters when bouts on other mats are ruled
        /// out.
        /// </summary>
        TextBlock TextBlockTapis { get; }

        /// <summary>
        /// Validate and remove buttons come as one pair per competitor: 1 is I (yellow) and 2 is W
        /// (white), matching the Osaekomi1 and Osaekomi2 commands.
        /// </summary>
        RadButton ButValidOsaekomi1 { get; }

        RadButton ButRemoveOsaekomi1 { get; }

        RadButton ButValidOsaekomi2 { get; }

        RadButton ButRemoveOsaekomi2 { get; }

        /// <summary>
        /// Boutons d'osaekomi utilisés par le score de ju-jitsu : ceux de la fenêtre
        /// </summary>
        RadButton ButValidOsaekomi1_jujitsu => ButValidOsaekomi1;
        RadButton ButRemoveOsaekomi1_jujitsu => ButRemoveOsaekomi1;
        RadButton ButValidOsaekomi2_jujitsu => ButValidOsaekomi2;
        RadButton ButRemoveOsaekomi2_jujitsu => ButRemoveOsaekomi2;

        /// <summary>
        /// Temps médical (s) de chaque combattant enregistré avec les scores de ju-jitsu ; les fenêtres
        /// de judo n'en chronomètrent pas
        /// </summary>
        int TempsMedicalCombattant1 => 0;
        int TempsMedicalCombattant2 => 0;

        /// <summary>
        /// Plays the gong sound that the timer logic triggers.
        /// </summary>
        MediaElement MediaGong { get; }

        /// <summary>
        /// List bound to Combats; its selection follows the bout chosen by RechercheProchainCombat.
        /// </summary>
        ListBox ListBoxCombats { get; }

        ListBox ListBoxRencontres { get; }

        /// <summary>
        /// Shows the team line-up of the current meeting.
        /// </summary>
        RadButton BtnAfficherCompo { get; }

        /// <summary>
        /// Shows and hides the winner display; the two buttons are used as a pair.
        /// </summary>
        RadButton BtnAfficherVainqueur { get; }

        RadButton BtnCacherVainqueur { get; }

        /// <summary>
        /// recherche le prochain combat disponible, c à d pas en cours sur les autres tapis
        /// </summary>
        /// <param name="combatEnCours">Combat en cours</param>
        /// <param name="onlyPlayable">on cherche forcément des combats disponibles avec leur coachs et judokas dispos</param>
        /// <returns>indice du prochain combat</returns>
        int RechercheProchainCombat(Combat combatEnCours, bool onlyPlayable = true);

        /// <summary>
        /// Initialiser les kinsas
        /// </summary>
        void InitKinzas();

        /// <summary>
        /// définir l'épreuve du tirage au sort qui s'effectue en direct
        /// </summary>
        /// <param name="epreuve">epreuve du tirage au sort</param>
        void SetEpreuveTirage(Epreuve epreuve);

        /// <summary>
        /// Mettre à jour l'affichage des drapeaux
        /// </summary>
        void SetCouleurs();

        /// <summary>
        /// Mettre à jour l'affichage du score
        /// </summary>
        void SetScore();

        /// <summary>
        /// Mettre à jour l'affichage de l'état (hors de combat, koka, yuko, etc)
        /// </summary>
        void SetEtat();

        /// <summary>
        /// Initialiser la fenêtre principale
        /// </summary>
        void InitMainWindow();

        /// <summary>
        /// Définir la durée du timer
        /// </summary>
        /// <param name="timer">numéro du timer</param>
        /// <param name="time">temps du timer</param>
        void SetTimer(int timer, TimeSpan time);

        /// <summary>
        /// Démarrer le timer
        /// </summary>
        /// <param name="timer">timer à démarrer</param>
        /// <param name="time">temps du timer</param>
        /// <param name="timemax">temps maximum du timer</param>
        /// <param name="tI">temps de I osaekomi restant si I osaekomi en cours</param>
        /// <param name="tW">temps de W osaekomi restant si W osaekomi en cours</param>
        /// <param name="tY">temps de Y osaekomi restant si Y osaekomi en cours</param>
        void StartTimer(int timer, double time, TimeSpan timemax, TimeSpan tI, TimeSpan tW, TimeSpan tY);

        /// <summary>
        /// Arrêter le timer
        /// </summary>
        /// <param name="timer">numéro du timer</param>
        /// <param name="IsSonomama">Indique si le timer n'est pas arrêté en raison du sonomama</param>
        void StopTimer(int timer, bool IsSonomama);

        /// <summary>
        /// Mettre à jour l'affichage du osaekomi
        /// </summary>
        /// <param name="judoka">judoka (W ou Y osaekomi)</param>
        void CollapseOsaekomi(int judoka);

        #region Commands

        /// <summary>
        /// Démarre ou arrête un combat
        /// </summary>
        void CommandBinding_StartStopCombat(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Gérer le sonomama ou le yoshi
        /// </summary>
        void CommandBinding_SonomamaYoshi(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Gérer l'appui sur une touche dans la fenêtre principale
        /// </summary>
        void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e);

        /// <summary>
        /// Démarrer ou arrêter le chronomètre de temps de maintien d'immobilisation pour I (jaune)
        /// </summary>
        void CommandBinding_StartStopOsaekomi1(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Démarrer ou arrêter le chronomètre de temps de maintien d'immobilisation pour W (blanc)
        /// </summary>
        void CommandBinding_StartStopOsaekomi2(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Valider l'immobilisation pour I (Jaune)
        /// </summary>
        void CommandBinding_ValidOsaekomi1(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Valider l'immobilisation pour W (Blanc)
        /// </summary>
        void CommandBinding_ValidOsaekomi2(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer l'immobilisation pour I (Jaune)
        /// </summary>
        void CommandBinding_RemoveOsaekomi1(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer l'immobilisation pour W (Blanc)
        /// </summary>
        void CommandBinding_RemoveOsaekomi2(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un ippon pour I (Jaune)
        /// </summary>
        void CommandBinding_Ippon1_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un ippon pour W (Blanc)
        /// </summary>
        void CommandBinding_Ippon2_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un ippon pour I (Jaune)
        /// </summary>
        void CommandBinding_Ippon1_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un ippon pour W (Blanc)
        /// </summary>
        void CommandBinding_Ippon2_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un wazari pour I (Jaune)
        /// </summary>
        void CommandBinding_Wazari1_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un wazari pour W (Blanc)
        /// </summary>
        void CommandBinding_Wazari2_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un wazari pour I (Jaune)
        /// </summary>
        void CommandBinding_Wazari1_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un wazari pour W (Blanc)
        /// </summary>
        void CommandBinding_Wazari2_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un yuko pour I (Jaune)
        /// </summary>
        void CommandBinding_Yuko1_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un yuko pour W (Blanc)
        /// </summary>
        void CommandBinding_Yuko2_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un yuko pour I (Jaune)
        /// </summary>
        void CommandBinding_Yuko1_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un yuko pour W (Blanc)
        /// </summary>
        void CommandBinding_Yuko2_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un shido pour I (Jaune)
        /// </summary>
        void CommandBinding_Shido1_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Ajouter un shido pour W (Blanc)
        /// </summary>
        void CommandBinding_Shido2_Add(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un shido pour I (Jaune)
        /// </summary>
        void CommandBinding_Shido1_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Supprimer un shido pour W (Blanc)
        /// </summary>
        void CommandBinding_Shido2_Remove(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Afficher le log des évènements en cours de combat
        /// </summary>
        void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e);

        /// <summary>
        /// Afficher la fenêtre de configuration du texte apparaissant en direct en cours de combat
        /// </summary>
        void CommandBinding_Font(object sender, ExecutedRoutedEventArgs e);

        #endregion Commands
    }
}
