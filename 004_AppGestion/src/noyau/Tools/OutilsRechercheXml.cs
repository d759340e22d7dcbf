using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.Tools
{
    /// <summary>
    /// Recherches des écrans (judokas, arbitres, commissaires) dans la base et dans la liste XML des licenciés,
    /// et création en base des licenciés choisis dans cette liste
    /// </summary>
    public static class OutilsRechercheXml
    {
        /// <summary>
        /// Argument : texte, grille, collection affichée, épreuve (ou null). Garde les judokas de l'épreuve (ou tous)
        /// dont le nom, le prénom ou la licence contient chaque mot, puis ajoute les licenciés de la liste XML dont
        /// la licence n'est pas en base (id 0). Résultat : le nombre de lignes affichées.
        /// </summary>
        public static void RechercheJudokaWork(object s, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            string expression = arguments[0] as string;
            RadGridView grille = arguments[1] as RadGridView;
            ObservableCollection<vue_judoka> source = arguments[2] as ObservableCollection<vue_judoka>;
            vue_epreuve_interface epreuve = arguments[3] as vue_epreuve_interface;

            List<vue_judoka> judokas;
            IList<string> licences;
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
            {
                judokas = (epreuve != null ? DialogControleur.DC.vjudokas_epreuve[epreuve.id] : DialogControleur.DC.vjudokas).Where(o => Correspond(expression, o.nom, o.prenom, o.licence)).ToList();
                licences = DialogControleur.DC.vjudokas.Select(o => o.licence).ToList();
            }
            foreach (XmlNode node in RechercheListe(expression, licences))
            {
                if ((s as BackgroundWorker).CancellationPending)
                {
                    args.Cancel = true;
                    return;
                }
                Judoka j = LectureJudoka(node);
                judokas.Add(new vue_judoka { id = 0, remoteId = j.remoteID, licence = j.licence, nom = j.nom, prenom = j.prenom, sexe = j.sexe, naissance = j.naissance, categorie = j.categorie, ceinture = j.ceinture, club = j.club });
            }

            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                source.Clear();
                foreach (vue_judoka vj in judokas)
                {
                    source.Add(vj);
                }
                grille.Rebind();
            }, DispatcherPriority.Background);
            args.Result = judokas.Count;
        }

        /// <summary>
        /// Argument : base, texte, grille. La grille reçoit les arbitres trouvés puis ceux de la liste XML (id 0).
        /// </summary>
        public static void RechercheArbitreWork(object s, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            string expression = arguments[1] as string;
            List<Arbitre> arbitres = (arguments[0] as JudoEntities).Arbitre.OrderBy(o => o.nom).ToList().Where(o => Correspond(expression, o.nom, o.prenom, o.licence)).ToList();
            arbitres.AddRange(RechercheListe(expression, arbitres.Select(o => o.licence).ToList()).Select(o => LectureArbitre(o)));
            OutilsTools.ExecOnUiThread(Application.Current, () => (arguments[2] as RadGridView).ItemsSource = new ObservableCollection<Arbitre>(arbitres), DispatcherPriority.Background);
        }

        /// <summary>
        /// Argument : base, texte, grille. Comme RechercheArbitreWork, pour les commissaires.
        /// </summary>
        public static void RechercheCommissaireWork(object s, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            string expression = arguments[1] as string;
            List<Commissaire> commissaires = (arguments[0] as JudoEntities).Commissaire.OrderBy(o => o.nom).ToList().Where(o => Correspond(expression, o.nom, o.prenom, o.licence)).ToList();
            commissaires.AddRange(RechercheListe(expression, commissaires.Select(o => o.licence).ToList()).Select(o => LectureCommissaire(o)));
            OutilsTools.ExecOnUiThread(Application.Current, () => (arguments[2] as RadGridView).ItemsSource = new ObservableCollection<Commissaire>(commissaires), DispatcherPriority.Background);
        }

        /// <summary>
        /// Le licencié est lu comme un judoka de l'extranet (club du pays créé au besoin).
        /// </summary>
        public static void CreateJudokaByXml(XmlNode node, JudoEntities DC)
        {
            Judoka judoka = new Judoka();
            judoka.LoadXmlExtranet(XElement.Parse(node.OuterXml), DC);
            DC.Judoka.Add(judoka);
            DC.SaveChanges();
        }

        public static void CreateArbitreByXml(XmlNode node, JudoEntities DC)
        {
            DC.Arbitre.Add(LectureArbitre(node));
            DC.SaveChanges();
        }

        public static void CreateCommissaireByXml(XmlNode node, JudoEntities DC)
        {
            DC.Commissaire.Add(LectureCommissaire(node));
            DC.SaveChanges();
        }

        /// <summary>
        /// Argument : le fichier choisi. Ses judokas et ses clubs sont ajoutés à la liste enregistrée (copiée s'il n'y en a
        /// pas), puis la liste est relue.
        /// </summary>
        public static void ImportWork(object s, DoWorkEventArgs args)
        {
            string fichier = (args.Argument as object[]).FirstOrDefault() as string;
            if (File.Exists(ConstantFile.Extra_JudokasFile))
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(fichier);
                foreach (string noeud in new[] { "descendant::judokas", "descendant::clubs" })
                {
                    DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(noeud).InnerXml += xdoc.DocumentElement.SelectSingleNode(noeud).InnerXml;
                }
                DialogControleur.DC.ListJudoka.Save(ConstantFile.Extra_JudokasFile);
            }
            else
            {
                File.Copy(fichier, ConstantFile.Extra_JudokasFile, true);
            }
            DialogControleur.DC.InitListeJudoka();
        }

        /// <summary>
        /// Supprime la liste des licenciés : les recherches ne portent plus que sur la base.
        /// </summary>
        public static void RemoveListJudoka()
        {
            FileAndDirectTools.DeleteFile(ConstantFile.Extra_JudokasFile);
            DialogControleur.DC.ListJudoka = null;
        }

        /// <summary>
        /// Chaque mot du texte (sans tenir compte de la casse) est contenu dans l'un des champs ; un texte vide garde tout.
        /// </summary>
        private static bool Correspond(string expression, params string[] champs)
        {
            return RechercheXmlTools.traiteChaine(expression).ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(mot => champs.Any(c => (c ?? "").ToLower().Contains(mot)));
        }

        /// <summary>
        /// Licenciés de la liste XML trouvés par le texte (aucun pour un texte vide ou sans liste), hors licences données.
        /// </summary>
        private static IEnumerable<XmlNode> RechercheListe(string expression, IList<string> licences)
        {
            if (string.IsNullOrWhiteSpace(expression) || DialogControleur.DC.ListJudoka == null)
            {
                return new List<XmlNode>();
            }
            return RechercheXmlTools.RechercheXml(DialogControleur.DC.ListJudoka, RechercheXmlTools.getRequeteXpath(expression)).Cast<XmlNode>()
                .Where(o => !licences.Contains(o.Attributes["licence"].Value)).ToList();
        }

        private static Judoka LectureJudoka(XmlNode node)
        {
            Judoka judoka = new Judoka();
            DateTime naissance = XMLTools.LectureDate(node.Attributes["naissance"], "dd/MM/yyyy");
            judoka.licence = node.Attributes["licence"].Value;
            judoka.nom = node.Attributes["nom"].Value.ToUpper();
            judoka.prenom = OutilsTools.FormatPrenom(node.Attributes["prenom"].Value);
            judoka.sexe = node.Attributes["sexe"].Value == "F";
            judoka.remoteID = node.Attributes["ID"].Value;
            judoka.naissance = naissance;
            judoka.categorie = LectureXML.GetCategorie(naissance.Year);
            judoka.ceinture = LectureXML.LectureGrade(node.Attributes["grade"]?.Value);
            judoka.club = node.Attributes["club"]?.Value;
            judoka.pays = LectureXML.LecturePays(node.Attributes["pays"]);
            return judoka;
        }

        private static Arbitre LectureArbitre(XmlNode node)
        {
            Judoka j = LectureJudoka(node);
            Club club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == j.club);
            return new Arbitre { licence = j.licence, nom = j.nom, prenom = j.prenom, naissance = j.naissance, sexe = j.sexe, club = j.club, comite = club?.comite ?? "", ligue = club?.ligue ?? "", pays = j.pays, remoteID = j.remoteID };
        }

        private static Commissaire LectureCommissaire(XmlNode node)
        {
            Judoka j = LectureJudoka(node);
            Club club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == j.club);
            return new Commissaire { licence = j.licence, nom = j.nom, prenom = j.prenom, naissance = j.naissance, sexe = j.sexe, categorie = j.categorie, club = j.club, clubID = "", comite = club?.comite ?? "", ligue = club?.ligue ?? "", pays = j.pays, remoteID = j.remoteID };
        }
    }
}
