/*
 * Modal window that creates or edits a delegate: function, name, first name, mail, telephone and
 * comments. The constructor fills the fields from the given delegate, or blanks them when given
 * null, which means creation. Validation requires the name, the first name and the function. On
 * success it inserts or reloads the row in a fresh context, copies every field, saves, notifies
 * the client manager and closes with a positive result.
 */
using System;
using System.Linq;
using System.Windows;
using AppGestion.noyau.model;
using AppGestion.Controles;
using AppGestion.IHM.Tools;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Delegues
{
    /// <summary>
    /// Logique d'interaction pour EditDelegue.xaml
    /// </summary>
    public partial class EditDelegue : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Null means creation. After a save it holds the entity created or reloaded in the save
        /// context, which the Delegue property exposes.
        /// </summary>
        private Delegue _delegue = null;
        public Delegue Delegue { get { return _delegue; } }

        public EditDelegue(Delegue pers)
        {
            InitializeComponent();

            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);

            _delegue = pers;
            if (pers != null)
            {
                TBFonction.Text = _delegue.fonction;
                // The name is displayed in upper case. It is saved exactly as it then appears in
                // the box.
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

        /// <summary>
        /// All missing required fields are reported together in one alert, and nothing is saved in
        /// that case.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            string messageInfo = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text))
            {
                messageInfo += "Le nom est obligatoire !\n";
            }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text))
            {
                messageInfo += "Le prénom est obligatoire !\n";
            }
            if(string.IsNullOrWhiteSpace(TBFonction.Text))
            {
                messageInfo += "La fonction est obligatoire !\n";
            }

            if (!string.IsNullOrWhiteSpace(messageInfo))
            {
                global::Tools.Outils.LogTools.Alert(messageInfo, "Champs obligatoires", "OK");
            }
            else
            {
                using (JudoEntities context = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {
                    // A new delegate is inserted with empty values and saved to obtain an id. The
                    // real values are written and saved just below.
                    if (_delegue == null)
                    {
                        _delegue = new Delegue();
                        _delegue.fonction = "";
                        _delegue.nom = "";
                        _delegue.prenom = "";
                        _delegue.mail = "";
                        _delegue.telephone = "";
                        _delegue.commentaires = "";
                        context.Delegue.Add(_delegue);
                        context.SaveChanges();
                    }
                    else
                    {
                        // Reloads by id so that this context tracks the updates.
                        _delegue = context.Delegue.FirstOrDefault(o => o.id == _delegue.id);
                    }

                    // Every field is overwritten on each save, with no change tracking and no
                    // modification flag, unlike referees.
                    _delegue.fonction = TBFonction.Text;
                    _delegue.prenom = TBPrenom.Text;
                    _delegue.nom = TBNom.Text;
                    _delegue.mail = TBMail.Text;
                    _delegue.telephone = TBTelephone.Text;
                    _delegue.commentaires = TBCommentaire.Text;
                    context.SaveChanges();
                }

                // The positive DialogResult lets ListeDelegue reload its grid.
                DialogControleur.DC.GestionClients.UpdateArbitrage();
                this.DialogResult = true;
                this.Close();
            }
        }

   
    }
}
