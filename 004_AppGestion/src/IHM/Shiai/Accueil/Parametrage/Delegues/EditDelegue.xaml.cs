/*
 * Shows a modal window for creating or editing one delegate (function, name, first name, mail,
 * phone, comments). The constructor fills the text boxes from the given `Delegue`, or blanks them
 * when it is null. On validation the three required fields are checked first. Only then does the
 * code open a database context, insert the row or reload the existing one, copy the text boxes
 * into it and save. Finally it notifies `GestionClients` and closes with a true dialog result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using AppGestion.noyau.model;
using Tools.Outils;
using Tools;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage.Delegues
{
    /// <summary>
    /// Interaction logic for EditDelegue.xaml
    /// </summary>
    public partial class EditDelegue : RadWindow
    {
        /// <summary>
        /// Null until a save creates a new row; afterwards it holds the entity written by the last
        /// save.
        /// </summary>
        private Delegue _delegue = null;
        public Delegue Delegue => _delegue;

        public EditDelegue(Delegue pers)
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            _delegue = pers;
            if (pers != null)
            {
                TBFonction.Text = _delegue.fonction;
                // The name is shown upper-cased, and the save copies the box back as is, so any
                // edit saves the name in upper case.
                TBNom.Text = _delegue.nom.ToUpper();
                TBPrenom.Text = _delegue.prenom;
                TBMail.Text = _delegue.mail;
                TBTelephone.Text = _delegue.telephone;
                TBCommentaire.Text = _delegue.commentaires;
            }
            else
            {
                TBFonction.Text = "";
                TBNom.Text = "";
                TBPrenom.Text = "";
                TBMail.Text = "";
                TBTelephone.Text = "";
                TBCommentaire.Text = "";
            }
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            String verif = "";
            // All missing-field messages are collected before alerting, so one alert lists every
            // empty required field; mail, phone and comments may stay empty.
            if (String.IsNullOrWhiteSpace(TBNom.Text))
                verif += "Le nom est obligatoire !\n";
            if (String.IsNullOrWhiteSpace(TBPrenom.Text))
                verif += "Le prénom est obligatoire !\n";
            if (String.IsNullOrWhiteSpace(TBFonction.Text))
                verif += "La fonction est obligatoire !\n";
            if (!String.IsNullOrWhiteSpace(verif))
            {
                LogTools.Alert(verif, "Champs obligatoires", "OK");
            }
            else
            {
                using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {

                    if (_delegue == null)
                    {
                        // A new row is inserted and saved with empty strings first; the common
                        // code below then fills it and the second `SaveChanges` writes the typed
                        // values.
                        _delegue = new Delegue();
                        _delegue.fonction = "";
                        _delegue.nom = "";
                        _delegue.prenom = "";
                        _delegue.mail = "";
                        _delegue.telephone = "";
                        _delegue.commentaires = "";
                        db.Delegue.Add(_delegue);
                        db.SaveChanges();
                    }
                    else
                    {
                        // The passed entity came from another, already disposed context, so it is
                        // fetched again by id to be tracked by `db`; otherwise the changes below
                        // would not be saved.
                        _delegue = db.Delegue.FirstOrDefault(o => o.id == _delegue.id);
                    }
                    _delegue.fonction = TBFonction.Text;
                    _delegue.prenom = TBPrenom.Text;
                    _delegue.nom = TBNom.Text;
                    _delegue.mail = TBMail.Text;
                    _delegue.telephone = TBTelephone.Text;
                    _delegue.commentaires = TBCommentaire.Text;
                    db.SaveChanges();
                    
                }
                Controles.DialogControleur.DC.GestionClients.UpdateArbitrage();
                // Setting `DialogResult` lets `ShowDialog` return true; reached only when
                // validation passed and both saves ran.
                this.DialogResult = true;
                this.Close();
            }


        }
    }
}
