/*
 * Creates in code the named elements of the team judging window, registers each one under its name
 * in the window's name scope and subscribes each one to its handler. InitializeLayout drives
 * everything; it calls the generic Nommer for every element and goes through CreerBouton or
 * CreerCase for buttons and check boxes. Each element is assigned to a same-named member of the
 * partial class, so code elsewhere in the class can reach it through that member or by looking the
 * name up. One handler is often shared by many controls: the fighters' score buttons, the state
 * boxes and the score popup buttons. The code here creates, names and wires the elements but sets
 * no layout, parent or content.
 */
using AppCommissaire.Controles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using RadButton = Telerik.Windows.Controls.RadButton;
using RadBusyIndicator = Telerik.Windows.Controls.RadBusyIndicator;

namespace AppCommissaire.IHM.Commissaire
{
    public partial class EquipeWindow : Window, ICommissaireWindow
    {
        // Les éléments nommés de la fenêtre sont déclarés par EquipeWindow.xaml

        #region Creation des elements et des evenements
        /// <summary>
        /// Crée les éléments nommés de la fenêtre et branche leurs évènements
        /// </summary>
        private void InitializeLayout()
        {
            // RegisterName in Nommer needs a name scope to register into, so one must exist before
            // the first element is named.
            if (NameScope.GetNameScope(this) == null)
            {
                // A scope is created only when none is attached; replacing an existing one would
                // drop every name already registered in it.
                NameScope.SetNameScope(this, new NameScope());
            }

            // The window names itself, so MainWin is the same object as this and the two handlers
            // below listen to the window's own close events.
            MainWin = Nommer(this, "MainWin");
            MainWin.Closed += MainWin_Closed_1;
            MainWin.Closing += MainWindow1_Closing;

            #region Menu
            Equipe_MediaGong = Nommer(new MediaElement(), "Equipe_MediaGong");
            MenuPanel = Nommer(new Grid(), "MenuPanel");
            // CreerBouton names, registers and subscribes in one step; every button below is
            // created the same way, only its name and handler differ.
            ButSaveCombat = CreerBouton("ButSaveCombat", ButSaveCombat_Click_1);
            ButCancelCombat = CreerBouton("ButCancelCombat", ButCancelCombat_Click_1);
            ButChoixJudoka = CreerBouton("ButChoixJudoka", ButChoixJudoka_Click);
            Equipe_TextBlockTapis = Nommer(new TextBlock(), "Equipe_TextBlockTapis");
            // The two network indicator buttons get a null handler, so CreerBouton skips the Click
            // subscription and they react to no click here.
            NetworkConnecte = CreerBouton("NetworkConnecte", null);
            NetworkNonConnecte = CreerBouton("NetworkNonConnecte", null);
            BoutonFindServer = CreerBouton("BoutonFindServer", BoutonFindServer_Click_1);
            ButLoadOld = CreerBouton("ButLoadOld", ButLoadOld_Click_1);
            ButImport = CreerBouton("ButImport", ButImport_Click_1);
            ButExport = CreerBouton("ButExport", ButExport_Click_1);
            ButtonAfficherCompo = CreerBouton("ButtonAfficherCompo", ButtonAfficherCompo_Click_1);
            ButSynchro = CreerBouton("ButSynchro", ButSynchro_Click);
            ButAddCombat = CreerBouton("ButAddCombat", ButAddCombat_Click);
            ButSite = CreerBouton("ButSite", ButSite_Click_1);
            ButJudoTv = CreerBouton("ButJudoTv", ButJudoTv_Click);
            #endregion

            #region Listes
            // Both lists are driven through SelectionChanged rather than clicks, so their handlers
            // also run when the selection is changed from code.
            Equipe_ListBoxCombats = Nommer(new ListBox(), "Equipe_ListBoxCombats");
            Equipe_ListBoxCombats.SelectionChanged += Combats_SelectionChanged_1;
            Equipe_ListBoxRencontre = Nommer(new ListBox(), "Equipe_ListBoxRencontre");
            Equipe_ListBoxRencontre.SelectionChanged += Rencontre_SelectionChanged_1;
            // Busy indicators are only named and registered here; nothing is subscribed on them.
            Equipe_RadBusyIndicator1 = Nommer(new RadBusyIndicator(), "Equipe_RadBusyIndicator1");
            #endregion

            #region Combat en cours
            Equipe_GridCombat = Nommer(new Grid(), "Equipe_GridCombat");
            Flags1 = Nommer(new Image(), "Flags1");
            Nom1 = Nommer(new TextBlock(), "Nom1");
            Flags2 = Nommer(new Image(), "Flags2");
            Nom2 = Nommer(new TextBlock(), "Nom2");

            // All twelve score buttons of the first fighter, both adding and removing, share
            // AddPoints; inside the handler the clicked button is only known as the event sender,
            // registered under the name given here. Renaming a button can therefore change which
            // score it acts on.
            IpponAdd1 = CreerBouton("IpponAdd1", AddPoints);
            IpponText1 = Nommer(new TextBlock(), "IpponText1");
            IpponRemove1 = CreerBouton("IpponRemove1", AddPoints);
            WazaAriAdd1 = CreerBouton("WazaAriAdd1", AddPoints);
            WazaAriText1 = Nommer(new TextBlock(), "WazaAriText1");
            WazaAriRemove1 = CreerBouton("WazaAriRemove1", AddPoints);
            YukoAdd1 = CreerBouton("YukoAdd1", AddPoints);
            YukoText1 = Nommer(new TextBlock(), "YukoText1");
            YukoRemove1 = CreerBouton("YukoRemove1", AddPoints);
            ShidoAdd1 = CreerBouton("ShidoAdd1", AddPoints);
            ShidoText1 = Nommer(new TextBlock(), "ShidoText1");
            ShidoRemove1 = CreerBouton("ShidoRemove1", AddPoints);
            // The six state boxes of a fighter share Etat_Click, as do the six boxes of the second
            // fighter further down.
            Vainqueur1 = CreerCase("Vainqueur1", Etat_Click);
            A1 = CreerCase("A1", Etat_Click);
            M1 = CreerCase("M1", Etat_Click);
            F1 = CreerCase("F1", Etat_Click);
            H1 = CreerCase("H1", Etat_Click);
            X1 = CreerCase("X1", Etat_Click);
            // The rectangle, brush and transform form one named group per fighter, repeated for
            // the second fighter with suffix 2.
            R1 = Nommer(new Rectangle(), "R1");
            // A SolidColorBrush is neither a FrameworkElement nor a FrameworkContentElement, so
            // Nommer sets no Name on it; it can still be found by name because RegisterName stores
            // it in the window's name scope anyway.
            MyAnimatedBrush1 = Nommer(new SolidColorBrush(), "MyAnimatedBrush1");
            myTransform1 = Nommer(new ScaleTransform(), "myTransform1");
            TextBlockTime1 = Nommer(new TextBlock(), "TextBlockTime1");
            ButOsaekomi1 = CreerBouton("ButOsaekomi1", ButOsaekomi1_Click);
            LabelOsaekomi1 = Nommer(new Label(), "LabelOsaekomi1");
            Equipe_ButValidOsaekomi1 = CreerBouton("Equipe_ButValidOsaekomi1", ButValidOsaekomi1_Click);
            LabelValidOsaekomi1 = Nommer(new Label(), "LabelValidOsaekomi1");
            Equipe_ButRemoveOsaekomi1 = CreerBouton("Equipe_ButRemoveOsaekomi1", ButRemoveOsaekomi1_Click);
            LabelRemoveOsaekomi1 = Nommer(new Label(), "LabelRemoveOsaekomi1");

            // The second fighter's block mirrors the first exactly, with suffix 2 and the same
            // shared AddPoints handler, so any change to one side has to be repeated on the other.
            IpponAdd2 = CreerBouton("IpponAdd2", AddPoints);
            IpponText2 = Nommer(new TextBlock(), "IpponText2");
            IpponRemove2 = CreerBouton("IpponRemove2", AddPoints);
            WazaAriAdd2 = CreerBouton("WazaAriAdd2", AddPoints);
            WazaAriText2 = Nommer(new TextBlock(), "WazaAriText2");
            WazaAriRemove2 = CreerBouton("WazaAriRemove2", AddPoints);
            YukoAdd2 = CreerBouton("YukoAdd2", AddPoints);
            YukoText2 = Nommer(new TextBlock(), "YukoText2");
            YukoRemove2 = CreerBouton("YukoRemove2", AddPoints);
            ShidoAdd2 = CreerBouton("ShidoAdd2", AddPoints);
            ShidoText2 = Nommer(new TextBlock(), "ShidoText2");
            ShidoRemove2 = CreerBouton("ShidoRemove2", AddPoints);
            Vainqueur2 = CreerCase("Vainqueur2", Etat_Click);
            A2 = CreerCase("A2", Etat_Click);
            M2 = CreerCase("M2", Etat_Click);
            F2 = CreerCase("F2", Etat_Click);
            H2 = CreerCase("H2", Etat_Click);
            X2 = CreerCase("X2", Etat_Click);
            R2 = Nommer(new Rectangle(), "R2");
            MyAnimatedBrush2 = Nommer(new SolidColorBrush(), "MyAnimatedBrush2");
            myTransform2 = Nommer(new ScaleTransform(), "myTransform2");
            TextBlockTime2 = Nommer(new TextBlock(), "TextBlockTime2");
            ButOsaekomi2 = CreerBouton("ButOsaekomi2", ButOsaekomi2_Click);
            LabelOsaekomi2 = Nommer(new Label(), "LabelOsaekomi2");
            Equipe_ButValidOsaekomi2 = CreerBouton("Equipe_ButValidOsaekomi2", ButValidOsaekomi2_Click);
            LabelValidOsaekomi2 = Nommer(new Label(), "LabelValidOsaekomi2");
            Equipe_ButRemoveOsaekomi2 = CreerBouton("Equipe_ButRemoveOsaekomi2", ButRemoveOsaekomi2_Click);
            LabelRemoveOsaekomi2 = Nommer(new Label(), "LabelRemoveOsaekomi2");
            #endregion

            #region Temps et commandes du combat
            RectSepatator = Nommer(new Rectangle(), "RectSepatator");
            TextBlockCategorie = Nommer(new TextBlock(), "TextBlockCategorie");
            TextBlockPhase = Nommer(new TextBlock(), "TextBlockPhase");
            TextBlockTime = Nommer(new TextBlock(), "TextBlockTime");
            // The two second buttons frame the SecondText box, which reacts to the mouse entering
            // and leaving rather than to text input.
            AddSecond = CreerBouton("AddSecond", AddSecond_Click);
            SecondText = Nommer(new TextBox(), "SecondText");
            SecondText.MouseLeave += SecondText_MouseLeave;
            SecondText.MouseEnter += SecondText_MouseEnter;
            SubstractSecond = CreerBouton("SubstractSecond", SubstractSecond_Click);
            ButHajime = CreerBouton("ButHajime", ButHajime_Click_1);
            LabelHajime = Nommer(new Label(), "LabelHajime");
            ButSonomama = CreerBouton("ButSonomama", ButSonomama_Click_1);
            LabelSonomama = Nommer(new Label(), "LabelSonomama");
            ButtonAfficherVainqueur = CreerBouton("ButtonAfficherVainqueur", ButtonAfficherVainqueur_Click_1);
            // The two selection messages are busy indicators registered by name like the others;
            // the hide button between them is the only one in this group with its own close
            // handler.
            messageSelectCombat = Nommer(new RadBusyIndicator(), "messageSelectCombat");
            buttonCacherVainqueur = CreerBouton("buttonCacherVainqueur", ButtonCacherVainqueur_Click_1);
            messageSelectRencontre = Nommer(new RadBusyIndicator(), "messageSelectRencontre");
            #endregion

            #region Popup validation de la rencontre
            // The meeting validation popup is a grid whose text blocks and stack panel are named
            // separately so that each can be reached on its own.
            validerRencontre = Nommer(new Grid(), "validerRencontre");
            validerRencontre_nomVainqueur = Nommer(new TextBlock(), "validerRencontre_nomVainqueur");
            btn_validerRencontre = CreerBouton("btn_validerRencontre", btn_validerRencontre_Click);
            validerRencontre_resultat = Nommer(new TextBlock(), "validerRencontre_resultat");
            validerRencontre_columnEq1Points = Nommer(new TextBlock(), "validerRencontre_columnEq1Points");
            validerRencontre_columnEq2Points = Nommer(new TextBlock(), "validerRencontre_columnEq2Points");
            validerRencontre_list = Nommer(new StackPanel(), "validerRencontre_list");
            #endregion

            #region Popup modification du score d'une rencontre
            modifierScore = Nommer(new Grid(), "modifierScore");
            modifierScoreRencontreNames = Nommer(new TextBlock(), "modifierScoreRencontreNames");
            // The score change popup repeats the fighter controls with a ModifierRencontre_
            // prefix; all its score buttons share AddPointsModifierScoreRencontre, and its state
            // boxes share ModifierRencontre_Etat_Click, apart from the handlers of the main combat
            // panel.
            ModifierRencontre_IpponAdd1 = CreerBouton("ModifierRencontre_IpponAdd1", AddPointsModifierScoreRencontre);
            ModifierRencontre_IpponText1 = Nommer(new TextBlock(), "ModifierRencontre_IpponText1");
            ModifierRencontre_IpponRemove1 = CreerBouton("ModifierRencontre_IpponRemove1", AddPointsModifierScoreRencontre);
            ModifierRencontre_WazaAdd1 = CreerBouton("ModifierRencontre_WazaAdd1", AddPointsModifierScoreRencontre);
            ModifierRencontre_WazaText1 = Nommer(new TextBlock(), "ModifierRencontre_WazaText1");
            ModifierRencontre_WazaRemove1 = CreerBouton("ModifierRencontre_WazaRemove1", AddPointsModifierScoreRencontre);
            ModifierRencontre_YukoAdd1 = CreerBouton("ModifierRencontre_YukoAdd1", AddPointsModifierScoreRencontre);
            ModifierRencontre_YukoText1 = Nommer(new TextBlock(), "ModifierRencontre_YukoText1");
            ModifierRencontre_YukoRemove1 = CreerBouton("ModifierRencontre_YukoRemove1", AddPointsModifierScoreRencontre);
            ModifierRencontre_ShidoAdd1 = CreerBouton("ModifierRencontre_ShidoAdd1", AddPointsModifierScoreRencontre);
            ModifierRencontre_ShidoText1 = Nommer(new TextBlock(), "ModifierRencontre_ShidoText1");
            ModifierRencontre_ShidoRemove1 = CreerBouton("ModifierRencontre_ShidoRemove1", AddPointsModifierScoreRencontre);
            ModifierRencontre_Vainqueur1 = CreerCase("ModifierRencontre_Vainqueur1", ModifierRencontre_Etat_Click);
            ModifierRencontre_A1 = CreerCase("ModifierRencontre_A1", ModifierRencontre_Etat_Click);
            ModifierRencontre_M1 = CreerCase("ModifierRencontre_M1", ModifierRencontre_Etat_Click);
            ModifierRencontre_F1 = CreerCase("ModifierRencontre_F1", ModifierRencontre_Etat_Click);
            ModifierRencontre_H1 = CreerCase("ModifierRencontre_H1", ModifierRencontre_Etat_Click);
            ModifierRencontre_X1 = CreerCase("ModifierRencontre_X1", ModifierRencontre_Etat_Click);
            ModifierRencontre_IpponAdd2 = CreerBouton("ModifierRencontre_IpponAdd2", AddPointsModifierScoreRencontre);
            ModifierRencontre_IpponText2 = Nommer(new TextBlock(), "ModifierRencontre_IpponText2");
            ModifierRencontre_IpponRemove2 = CreerBouton("ModifierRencontre_IpponRemove2", AddPointsModifierScoreRencontre);
            ModifierRencontre_WazaAdd2 = CreerBouton("ModifierRencontre_WazaAdd2", AddPointsModifierScoreRencontre);
            ModifierRencontre_WazaText2 = Nommer(new TextBlock(), "ModifierRencontre_WazaText2");
            ModifierRencontre_WazaRemove2 = CreerBouton("ModifierRencontre_WazaRemove2", AddPointsModifierScoreRencontre);
            ModifierRencontre_YukoAdd2 = CreerBouton("ModifierRencontre_YukoAdd2", AddPointsModifierScoreRencontre);
            ModifierRencontre_YukoText2 = Nommer(new TextBlock(), "ModifierRencontre_YukoText2");
            ModifierRencontre_YukoRemove2 = CreerBouton("ModifierRencontre_YukoRemove2", AddPointsModifierScoreRencontre);
            ModifierRencontre_ShidoAdd2 = CreerBouton("ModifierRencontre_ShidoAdd2", AddPointsModifierScoreRencontre);
            ModifierRencontre_ShidoText2 = Nommer(new TextBlock(), "ModifierRencontre_ShidoText2");
            ModifierRencontre_ShidoRemove2 = CreerBouton("ModifierRencontre_ShidoRemove2", AddPointsModifierScoreRencontre);
            ModifierRencontre_Vainqueur2 = CreerCase("ModifierRencontre_Vainqueur2", ModifierRencontre_Etat_Click);
            ModifierRencontre_A2 = CreerCase("ModifierRencontre_A2", ModifierRencontre_Etat_Click);
            ModifierRencontre_M2 = CreerCase("ModifierRencontre_M2", ModifierRencontre_Etat_Click);
            ModifierRencontre_F2 = CreerCase("ModifierRencontre_F2", ModifierRencontre_Etat_Click);
            ModifierRencontre_H2 = CreerCase("ModifierRencontre_H2", ModifierRencontre_Etat_Click);
            ModifierRencontre_X2 = CreerCase("ModifierRencontre_X2", ModifierRencontre_Etat_Click);
            // The save button is the only control of this popup with a handler of its own.
            btn_saveScoreRencontre = CreerBouton("btn_saveScoreRencontre", btn_saveScoreRencontre_Click);
            #endregion

            #region Popup choix du combat décisif
            ChoixCombatDecisif = Nommer(new Grid(), "ChoixCombatDecisif");
            // Run is a FrameworkContentElement, not a FrameworkElement, so Nommer sets its name
            // through the second branch.
            choixDecisifNomEquipe1 = Nommer(new Run(), "choixDecisifNomEquipe1");
            choixDecisifNomEquipe2 = Nommer(new Run(), "choixDecisifNomEquipe2");
            choixDecisif_list = Nommer(new StackPanel(), "choixDecisif_list");
            #endregion

            #region Tirage
            // The draw group has only two handlers, on its two buttons; the border, dots and
            // transforms are just named.
            ButLancerTirage = CreerBouton("ButLancerTirage", ButLancerTirage_Click);
            ButValiderTirage = CreerBouton("ButValiderTirage", ButValiderTirage_Click);
            tirageEnCoursAnimation = Nommer(new Border(), "tirageEnCoursAnimation");
            Dot1 = Nommer(new Ellipse(), "Dot1");
            // Each dot has its own TranslateTransform, registered by name like the dot itself.
            Dot1Transform = Nommer(new TranslateTransform(), "Dot1Transform");
            Dot2 = Nommer(new Ellipse(), "Dot2");
            Dot2Transform = Nommer(new TranslateTransform(), "Dot2Transform");
            Dot3 = Nommer(new Ellipse(), "Dot3");
            Dot3Transform = Nommer(new TranslateTransform(), "Dot3Transform");
            #endregion

            #region Popup égalité, ajout d'un combat de barrage
            // The tie popup labels come in pairs per team: a name label and a label with the count
            // of points.
            popupEgaliteAjoutCombatBarrage = Nommer(new Grid(), "popupEgaliteAjoutCombatBarrage");
            labelAjoutCombatBarrageEquipes1 = Nommer(new Label(), "labelAjoutCombatBarrageEquipes1");
            labelAjoutCombatBarrageEquipes1_nbv_points = Nommer(new Label(), "labelAjoutCombatBarrageEquipes1_nbv_points");
            labelAjoutCombatBarrageEquipes2 = Nommer(new Label(), "labelAjoutCombatBarrageEquipes2");
            labelAjoutCombatBarrageEquipes2_nbv_points = Nommer(new Label(), "labelAjoutCombatBarrageEquipes2_nbv_points");

            // The yes and no buttons are kept in locals and never passed to Nommer, so unlike
            // every other button they get no name, no registration and no member field.
            RadButton combatBarrageOui = new RadButton();
            combatBarrageOui.Click += BtnCombatBarrageOui_Click;
            RadButton combatBarrageNon = new RadButton();
            combatBarrageNon.Click += BtnCombatBarrageNon_Click;
            #endregion
        }

        /// <summary>
        /// Enregistre un élément sous son nom dans la fenêtre
        /// </summary>
        private T Nommer<T>(T element, string nom) where T : class
        {
            // The two casts cover the two WPF base classes that carry a Name property; an element
            // that matches neither, such as a brush or a transform, keeps no name of its own.
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.Name = nom;
            }
            FrameworkContentElement contentElement = element as FrameworkContentElement;
            if (contentElement != null)
            {
                contentElement.Name = nom;
            }
            // RegisterName adds the name to the window's name scope and throws if the name is
            // already registered, so every name passed in must be unique across the whole window.
            RegisterName(nom, element);
            // The element comes back with its own static type, so each call can be assigned
            // directly to a typed member, for example a TextBlock, with no cast.
            return element;
        }

        /// <summary>
        /// Crée un bouton nommé et branche son clic
        /// </summary>
        private RadButton CreerBouton(string nom, RoutedEventHandler clic)
        {
            RadButton bouton = Nommer(new RadButton(), nom);
            // A null handler leaves the button with no Click subscription instead of subscribing
            // null.
            if (clic != null)
            {
                bouton.Click += clic;
            }
            return bouton;
        }

        /// <summary>
        /// Crée une case à cocher nommée et branche son clic
        /// </summary>
        private CheckBox CreerCase(string nom, RoutedEventHandler clic)
        {
            // The case uses the same Nommer path as buttons, so the check box is named and
            // registered before its Click handler is attached.
            CheckBox caseACocher = Nommer(new CheckBox(), nom);
            caseACocher.Click += clic;
            return caseACocher;
        }
        #endregion
    }
}
