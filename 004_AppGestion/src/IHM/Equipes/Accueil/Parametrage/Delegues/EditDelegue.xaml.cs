/*
 * Edits a single délégué in a dialog window, either an existing one or a new one when null is
 * passed. The constructor copies the record into the text boxes. ButValider_Click requires a nom,
 * prénom and fonction, then writes every field to the database through its own JudoEntities
 * context. It refreshes the clients' arbitration data and closes with a true result.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Linq;
using Tools.Outils;


namespace AppGestion.IHM.Equipes.Accueil.Parametrage.Delegues
{
    public partial class EditDelegue
    {
        /// <summary>
        /// After Valider this exposes the entity from the save context, including a newly created
        /// one.
        /// </summary>
        public Delegue Delegue { get => _delegue; }
        private Delegue _delegue = null;

        public EditDelegue(Delegue pers)
        {
            InitializeComponent();
            this.ShowInTaskbar();

            _delegue = pers;

            if (pers != null)
            {
                TBFonction.Text = _delegue.fonction;
                // The nom is shown in upper case here, but it is saved exactly as typed.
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

        private void ButValider_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var chaine = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text)) { chaine += "Le nom est obligatoire !\n"; }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text)) { chaine += "Le prénom est obligatoire !\n"; }
            if (string.IsNullOrWhiteSpace(TBFonction.Text)) { chaine += "La fonction est obligatoire !\n"; }

            if (!string.IsNullOrWhiteSpace(chaine))
            {
                LogTools.Alert(chaine, "Champs obligatoire", "OK");
                return;
            }

            using (JudoEntities bdd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // A new délégué is saved once with empty strings so it exists in the database,
                // then filled below and saved again.
                if (_delegue == null)
                {
                    _delegue = new Delegue();
                    _delegue.fonction = "";
                    _delegue.nom = "";
                    _delegue.prenom = "";
                    _delegue.mail = "";
                    _delegue.telephone = "";
                    _delegue.commentaires = "";
                    bdd.Delegue.Add(_delegue);
                    bdd.SaveChanges();
                }
                else
                {
                    // The entity is reloaded from this context so that SaveChanges picks up the
                    // changes made below.
                    _delegue = bdd.Delegue.FirstOrDefault(o => o.id == _delegue.id);
                }

                // Every field is overwritten from the form without comparing old and new values.
                // Mail, telephone and comments may be blank.
                _delegue.fonction = TBFonction.Text;
                _delegue.prenom = TBPrenom.Text;
                _delegue.nom = TBNom.Text;
                _delegue.mail = TBMail.Text;
                _delegue.telephone = TBTelephone.Text;
                _delegue.commentaires = TBCommentaire.Text;

                bdd.SaveChanges();
            }

            DialogControleur.DC.GestionClients.UpdateArbitrage();

            DialogResult = true;
            Close();
        }
    }
}
