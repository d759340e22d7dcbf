/*
 * Records a judoka's weigh-in. SetEpreuveJudoka takes the form values, falls back to the scale or
 * stored weight, and checks payment, sex, birth year, grade and weight against the event. It
 * writes the resulting state to both the judoka and its EpreuveJudoka registration, creating the
 * registration when none exists. UpdateJudoka then rebuilds the judoka's grid row. CreateJudoka
 * turns a row view into a local Judoka, matched by licence and then by remote id, and gives new
 * ones negative ids. Everything reads and changes the shared DialogControleur data.
 */
using AppPesee.Controles;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tools;
using Tools.Enum;
using Tools.Outils;
using Telerik.Windows.Controls.GridView;
using KernelImpl.Noyau.Organisation;


namespace AppPesee.noyau
{
    public class OutilsInscription
    {

        /// <summary>
        /// Editable copy of a row's registration fields. The constructor leaves poids null, which
        /// tells SetEpreuveJudoka that no weight was typed so it may use the scale or the stored
        /// weight. The constructor does not set epreuve.
        /// </summary>
        public class SetInscriptionStruct
        {
            public SetInscriptionStruct(vue_judoka vj)
            {
                present = vj.present;
                poids = null;
                serie = vj.serie;
                serie2 = vj.serie2;
                observation = vj.observation;
                points = vj.points;
            }
            public bool present { get; set; }
            public float? poids { get; set; }
            public int serie { get; set; }
            public int serie2 { get; set; }
            public int observation { get; set; }
            public int points { get; set; }
            public KernelImpl.Noyau.Organisation.Epreuve epreuve { get; set; }
        }

        /// <summary>
        /// Returns the final state: 6 when sex, birth year or grade does not fit the event,
        /// otherwise 4 (weight accepted or not checkable), 5 (outside the weight limits) or 3
        /// (absent). A non-null vue_epreuve replaces the event of the existing registration.
        /// Changes the judoka, the registration and the inscription argument.
        /// </summary>
        public static int SetEpreuveJudoka(SetInscriptionStruct inscription, KernelImpl.Noyau.Participants.Judoka judoka, KernelImpl.Noyau.Organisation.Epreuve vue_epreuve = null)
        {

            //Recuperation de l'EJ
            if (judoka.poidsMesure == 0 && inscription.poids > 0)
            {
                inscription.present = true;
            }

            // Only the first registration found for this judoka is used.
            KernelImpl.Noyau.Participants.EpreuveJudoka EJ = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == judoka.id);

            KernelImpl.Noyau.Organisation.Epreuve ve = vue_epreuve;

            if (ve == null && EJ != null)
            {
                ve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == EJ.epreuve);
            }


            // On a paying competition, a judoka whose payment is pending or refunded and who is
            // not cleared to fight gets an alert and is set absent. That leads to state 3 unless a
            // later check sets 6.
            if (ve != null)
            {
                var competition = DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault(o => o.id == ve.competition);

                if (competition != null)
                {
                    if (competition.estPayante)
                    {
                        if (judoka.statutPaiement == global::Tools.Enum.StatutPaiementEnum_Extension.ToValue(global::Tools.Enum.StatutPaiementEnum.ATTENTE) || judoka.statutPaiement == global::Tools.Enum.StatutPaiementEnum_Extension.ToValue(global::Tools.Enum.StatutPaiementEnum.REMBOURSE))
                        {
                            if (!judoka.autoriseCombattre)
                            {
                                StatutPaiementEnum statut = StatutPaiementEnum_Extension.ByValue(judoka.statutPaiement);
                                string message = "Le judoka n'est pas autorisé à combattre !\nPaiement: " + StatutPaiementEnum_Extension.ToString(statut);
                                string titre = "Opération Impossible";
                                LogTools.Alert(message, titre, "OK");
                                inscription.present = false;
                            }
                        }
                    }
                }
            }

            // With no typed weight, a present judoka takes the live scale reading in kg, but only
            // when it is non-zero and differs from the stored weight in grams. For example, a
            // reading of 66.4 against a stored 66400 leaves poids null, so the stored kg value is
            // reused below.
            if (inscription.present && inscription.poids == null)
            {
                double poids_balance = DialogControleur.DC.Gestion_Pesee.Pesee.Poids;
                if (poids_balance != 0)
                {
                    if ((decimal)judoka.poidsMesure != (decimal)poids_balance * 1000)
                    {
                        inscription.poids = (float)poids_balance;
                    }
                }

            }

            //Traitement du poids
            if (inscription.poids == null)
            {
                inscription.poids = judoka.poidsKg;
            }
            judoka.present = inscription.present;
            judoka.poidsMesure = (int)((float)(inscription.poids) * 1000);
            judoka.poidsKg = (float)inscription.poids;

            //Verification du judoka par rapport a epreuve
            if (judoka.etat == 6)
            {
                judoka.etat = 0;
            }

            //Verification du sexe
            if (ve != null)
            {
                // An event sexe of 1 requires judoka.sexe true and 0 requires false; any other
                // value skips the check.
                if (ve.sexe == 1 && !judoka.sexe || ve.sexe == 0 && judoka.sexe)
                {
                    string message = "Le sexe de " + judoka.nom + " " + judoka.prenom + " ne correspond pas à cette épreuve !";
                    string titre = "Opération Impossible";
                    LogTools.Alert(message, titre, "OK");
                    judoka.etat = 6;
                }


                //Verification de l'age
                if (ve.anneeMax < judoka.naissance.Year || ve.anneeMin > judoka.naissance.Year)
                {
                    string message = "La catégorie d'âge de " + judoka.nom + " " + judoka.prenom + " ne correspond pas à cette épreuve !";
                    string titre = "Opération Impossible";
                    LogTools.Alert(message, titre, "OK");
                    judoka.etat = 6;
                }

                //Verification du grade
                bool grademax = false;
                grademax |= (ve.ceintureMax == 0);
                grademax |= ((ve.ceintureMax >= OutilsTools.Grade1D_ID) && ((judoka.ceinture == OutilsTools.GradeNO_ID)));
                grademax |= (ve.ceintureMax >= judoka.ceinture);

                bool grademin = false;
                grademin |= (ve.ceintureMin == 0);
                grademin |= (ve.ceintureMin <= judoka.ceinture);

                if (!grademin || !grademax)
                {
                    string message = "Le grade de " + judoka.nom + " " + judoka.prenom + " ne correspond pas à cette épreuve !";
                    string titre = "Opération Impossible";
                    LogTools.Alert(message, titre, "OK");
                    judoka.etat = 6;
                }

            }

            if (ve == null && EJ == null)
            {
                judoka.etat = 0;
            }


            // A null event with an existing registration repeats the event lookup. Otherwise a
            // missing registration is created with state 2, zeroed fields and epreuve 0 when there
            // is no event, and added to the shared list. An existing one is moved to ve, which is
            // non-null in that branch because a null ve with a registration takes the first
            // branch.
            if (ve == null && EJ != null)
            {
                ve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == EJ.epreuve);
            }
            else
            {
                if (EJ == null)
                {
                    EJ = DialogControleur.Manager.ManagerParticipants.CreateEpreuveJudoka();
                    EJ.judoka = judoka.id;
                    EJ.epreuve = ve == null ? 0 : ve.id;
                    EJ.etat = 2;
                    EJ.serie = 0;
                    EJ.serie2 = 0;
                    EJ.classement = 0;
                    EJ.observation = 0;
                    //mise à jour du serveur
                    DialogControleur.DC.ServerData.Participants.EJS.Add(EJ);

                }
                else
                {
                    EJ.epreuve = ve.id;
                }
            }


            // From here EJ is non-null. Each form field is written to the registration only when
            // it differs.
            if (inscription.serie != EJ.serie)
            {
                EJ.serie = inscription.serie;
            }

            if (inscription.serie2 != EJ.serie2)
            {
                EJ.serie2 = inscription.serie2;
            }

            if (inscription.observation != EJ.observation)
            {
                EJ.observation = inscription.observation;
            }

            if (inscription.points != EJ.points)
            {
                EJ.points = inscription.points;
            }


            // Every present judoka gets the current time as weigh-in date. A weight of zero or
            // less in grams gives state 4.
            if (judoka.present)
            {
                judoka.datePesee = DateTime.Now;

                if (judoka.poidsMesure <= 0)
                {
                    EJ.etat = 4;
                }
                else
                {
                    // Without an event no weight limit applies. A max of 0 means open upward:
                    // only the lower bound applies, and it is exclusive.
                    if (ve == null || ve.poidsMax == 0 && ve.poidsMin * 1000 < judoka.poidsMesure)
                    {
                        EJ.etat = 4;
                    }
                    else if (DateTime.Today >= judoka.naissance.AddYears(18) && ((ve.poidsMin * 1000 < judoka.poidsMesure) && judoka.poidsMesure <= (ve.poidsMax * 1000)))
                    {
                        EJ.etat = 4;
                    }
                    else if (DateTime.Today < judoka.naissance.AddYears(18) && ((ve.poidsMin * 1000 < judoka.poidsMesure) && judoka.poidsMesure <= (ve.poidsMax * 1000) + 100))
                    {
                        EJ.etat = 4;
                    }
                    else
                    {
                        EJ.etat = 5;
                    }
                }
            }
            else
            {
                // Absent judokas get state 3.
                EJ.etat = 3;

            }

            // A mismatch (6) from the checks overrides the weight result, and the registration is
            // given the same state as the judoka.
            judoka.etat = judoka.etat == 6 ? judoka.etat : EJ.etat;
            EJ.etat = judoka.etat;
            return judoka.etat;

        }

        /// <summary>
        /// Refreshes each judoka's grid row in list order.
        /// </summary>
        public static void UpdateJudokas(List<Judoka> judokas)
        {
            foreach (var judoka in judokas)
            {
                UpdateJudoka(judoka);
            }
        }


        /// <summary>
        /// Builds a fresh row view from the current data. An existing row is replaced at the same
        /// index and the grid aggregates are recalculated. A judoka not yet in the grid is
        /// appended, and ItemsSource is then reassigned to itself.
        /// </summary>
        public static void UpdateJudoka(Judoka judoka)
        {
            var vj = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(judoka, DialogControleur.DC.ServerData);
            var judo = DialogControleur.CS.ItemsSource.FirstOrDefault(o => o.id == judoka.id);

            if (judo == null)
            {
                DialogControleur.CS.ItemsSource.Add(vj);
                DialogControleur.CS.ItemsSource = DialogControleur.CS.ItemsSource;
            }
            else
            {
                int index = DialogControleur.CS.ItemsSource.IndexOf(judo);
                DialogControleur.CS.ItemsSource[index] = vj;
                DialogControleur.CS.GridView1.CalculateAggregates();
            }
        }
        public static void HorsPoids(vue_judoka vj)
        {

        }

        /// <summary>
        /// Looks for the local judoka by licence, then by remoteId, skipping empty keys. When one
        /// is found, the row view simply takes its id. Otherwise the row's fields are copied into a
        /// new judoka, with the name upper-cased and the first name formatted, and the judoka is
        /// added along with its club.
        /// </summary>
        public static void CreateJudoka(vue_judoka vj)
        {
            Judoka judoka = null;
            // On cherche dans la base local si le judoka existe
            if (!string.IsNullOrEmpty(vj.licence))
            {
                judoka = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.licence == vj.licence);
            }

            if (judoka == null && !string.IsNullOrEmpty(vj.remoteId))
            {
                judoka = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.remoteID == vj.remoteId);
            }
            if (judoka == null)
            {
                judoka = DialogControleur.Manager.ManagerParticipants.CreateJudoka();

                judoka.id = vj.id;
                judoka.licence = vj.licence;
                judoka.nom = vj.nom.ToUpper();
                judoka.prenom = OutilsTools.FormatPrenom(vj.prenom);
                judoka.ceinture = vj.ceinture;
                judoka.naissance = vj.naissance;
                judoka.sexe = vj.sexe;
                judoka.modification = vj.modification;
                judoka.present = vj.present;
                judoka.passeport = vj.passeport;
                judoka.poids = (int)vj.poids;
                judoka.poidsMesure = (int)vj.poidsMesure;
                judoka.poidsKg = vj.poidsKg;
                judoka.categorie = vj.categorie;
                judoka.pays = vj.pays;
                judoka.etat = vj.etat;
                judoka.modeControle = vj.modeControle;
                judoka.modePesee = vj.modePesee;
                judoka.club = vj.club;
                judoka.remoteID = vj.remoteId;
                judoka.datePesee = vj.datePesee;

                DialogControleur.DC.ServerData.Participants.Judokas.Add(judoka);

                // Gestion du club - On cherche d'abord localement
                var club = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == vj.club);
                // A club that is not held locally is loaded from the club element whose ID
                // attribute matches in the judoka XML, then added to the shared clubs. The same
                // element is parsed again, and comite, ligue, nom and nomCourt are copied where
                // they differ. When no element matches, club stays null.
                if (club == null)
                {
                    // Si le club n'existe pas localement, on le cherche dans l'XML
                    var xmldocclub = DialogControleur.DC.XmlJudokas.DocumentElement;
                    var xclub = xmldocclub.SelectSingleNode(String.Format("descendant::club[@ID='{0}']", vj.club));
                    if (xclub != null)
                    {
                        club = DialogControleur.Manager.ManagerStructures.CreateClub();
                        club.LoadXml(System.Xml.Linq.XElement.Parse(xclub.OuterXml));
                        DialogControleur.DC.ServerData.Structures.Clubs.Add(club);
                    }
                    if (xclub != null)
                    {
                        var newclub = DialogControleur.Manager.ManagerStructures.CreateClub();
                        newclub.LoadXml(System.Xml.Linq.XElement.Parse(xclub.OuterXml));
                        // Comparaison des champs du club
                        if (club.comite != newclub.comite) { club.comite = newclub.comite; }
                        if (club.ligue != newclub.ligue) { club.ligue = newclub.ligue; }
                        if (club.nom != newclub.nom) { club.nom = newclub.nom; }
                        if (club.nomCourt != newclub.nomCourt) { club.nomCourt = newclub.nomCourt; }
                    }
                }
                // The minimum is taken after the new judoka was added with the row's id. With ids
                // 12 and 40 and a new 7, the minimum is 7 and the new id becomes -1. With an
                // existing -3 it becomes -4. The row view gets the same id.
                var newid = DialogControleur.DC.ServerData.Participants.Judokas.Min(o => o.id);

                judoka.id = newid > 0 ? -1 : newid - 1;
                vj.id = newid > 0 ? -1 : newid - 1;
            }
            else
            {
                vj.id = judoka.id;
            }
        }
    }
}
