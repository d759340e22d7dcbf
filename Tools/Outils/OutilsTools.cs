using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Tools.Enum;

namespace Tools.Outils
{
    /// <summary>
    /// Outils communs aux programmes : thread UI, version, licences, noms, images, PDF
    /// </summary>
    public static class OutilsTools
    {
        /// <summary>
        /// Avancement d'un travail : (index, maximum, information)
        /// </summary>
        public delegate void MontreInformation1(int index, int maximum, string info1);

        /// <summary>
        /// Indicateur d'occupation : (occupé, information)
        /// </summary>
        public delegate void MontreInformation2(bool isBusy, string info1);

        /// <summary>
        /// Numéro de licence fédérale : sexe (M/F), date de naissance jjmmaa, 3 à 5 lettres du nom, 2 chiffres
        /// (ex : M010190DUPON01). Non ancrée : trouve la licence dans la trame d'un code scanné.
        /// </summary>
        public static readonly Regex RegexLicence = new Regex(@"\b[MF][0-9]{6}[A-Z]{3,5}[0-9]{2}\b", RegexOptions.Compiled);

        // Identifiants des grades (fixés à la lecture des ceintures)
        public static int Grade1D_ID { get; set; }
        public static int Grade7D_ID { get; set; }
        public static int GradeNO_ID { get; set; }

        /// <summary>
        /// Vrai si un débogueur est attaché
        /// </summary>
        public static bool IsDebug
        {
            get { return Debugger.IsAttached; }
        }

        /// <summary>
        /// Fabrique des tâches de fond du programme
        /// </summary>
        public static readonly TaskFactory Factory = new TaskFactory();

        /// <summary>
        /// Exécute l'action sur le thread de l'application (directement si on y est déjà, ou sans application)
        /// et attend sa fin
        /// </summary>
        public static void ExecOnUiThread(Application app, Action action, DispatcherPriority priorite)
        {
            Dispatcher dispatcher = app?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, priorite);
            }
        }

        /// <summary>
        /// Donne à la fenêtre sa propre entrée dans la barre des tâches
        /// </summary>
        public static void ShowInTaskbar(this Window fenetre)
        {
            fenetre.ShowInTaskbar = true;
        }

        /// <summary>
        /// Version du programme lancé (complète : avec les numéros de build et de révision)
        /// </summary>
        public static string GetVersionApp(bool complete)
        {
            Version v = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            return complete ? v.ToString() : v.ToString(2);
        }

        /// <summary>
        /// Prénom en minuscules avec une majuscule à chaque partie : "jean-PIERRE" => "Jean-Pierre"
        /// </summary>
        public static string FormatPrenom(this string prenom)
        {
            if (string.IsNullOrWhiteSpace(prenom))
            {
                return prenom;
            }
            char[] lettres = prenom.Trim().ToLower().ToCharArray();
            for (int i = 0; i < lettres.Length; i++)
            {
                if (i == 0 || lettres[i - 1] == ' ' || lettres[i - 1] == '-')
                {
                    lettres[i] = char.ToUpper(lettres[i]);
                }
            }
            return new string(lettres);
        }

        /// <summary>
        /// Licence contenue dans un texte saisi ou scanné (le texte nettoyé si aucune licence n'y est trouvée)
        /// </summary>
        public static string ScanneTraiteLicence(string texte)
        {
            string chaine = (texte ?? "").Trim();
            Match m = RegexLicence.Match(chaine.ToUpper());
            return m.Success ? m.Value : chaine;
        }

        /// <summary>
        /// Sous-chaîne sans erreur de bornes (chaîne vide pour null)
        /// </summary>
        public static string SubString(this string chaine, int debut, int longueur)
        {
            if (string.IsNullOrEmpty(chaine) || debut >= chaine.Length)
            {
                return "";
            }
            return chaine.Substring(debut, Math.Min(longueur, chaine.Length - debut));
        }

        /// <summary>
        /// Chaîne utilisable comme nom de fichier ou de dossier : sans accents, caractères interdits et espaces remplacés par "_"
        /// </summary>
        public static string TraiteChaine(string chaine)
        {
            string sansAccents = new string((chaine ?? "").Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
            char[] interdits = Path.GetInvalidFileNameChars().Concat(new[] { ' ', '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(sansAccents.Normalize(NormalizationForm.FormC).Select(c => interdits.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Adresse distante du client (ip:port), clé des listes de clients du serveur
        /// </summary>
        public static string GetAddressClient(TcpClient client)
        {
            return client.Client.RemoteEndPoint.ToString();
        }

        /// <summary>
        /// Image réduite pour tenir dans largeur x hauteur (PNG, ou JPEG pour l'extension .jpg/.jpeg) ; null si le flux n'est pas une image
        /// </summary>
        public static MemoryStream CreerImage(Stream source, int largeur, int hauteur, string extension)
        {
            try
            {
                BitmapFrame image = BitmapDecoder.Create(source, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                double echelle = Math.Min(1d, Math.Min(largeur / (double)image.PixelWidth, hauteur / (double)image.PixelHeight));
                BitmapEncoder encodeur = extension == ".jpg" || extension == ".jpeg" ? new JpegBitmapEncoder() : new PngBitmapEncoder();
                encodeur.Frames.Add(BitmapFrame.Create(new TransformedBitmap(image, new ScaleTransform(echelle, echelle))));
                MemoryStream ms = new MemoryStream();
                encodeur.Save(ms);
                ms.Position = 0;
                return ms;
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.WARN);
                return null;
            }
        }

        /// <summary>
        /// Contenu du fichier image en base 64 (pour l'envoyer dans un message XML)
        /// </summary>
        public static string ImageToString(string fichier)
        {
            return Convert.ToBase64String(File.ReadAllBytes(fichier));
        }

        /// <summary>
        /// Scores d'un combat de Pro League : { score du combattant 1, score du combattant 2 }, chacun valant
        /// ippon x 100 + waza-ari x 10 + yuko, et au moins 100 quand l'adversaire n'est ni normal ni disqualifié
        /// (absent, abandon...) ou a reçu 3 shidos
        /// </summary>
        public static IList<int> getScoresProLeague(int waza1, int ippon1, int yuko1, int shido1, EtatCombattantEnum etat1,
                                                    int waza2, int ippon2, int yuko2, int shido2, EtatCombattantEnum etat2)
        {
            int score1 = ippon1 * 100 + waza1 * 10 + yuko1;
            int score2 = ippon2 * 100 + waza2 * 10 + yuko2;
            if ((etat2 != EtatCombattantEnum.E1Normal && etat2 != EtatCombattantEnum.E7Disqualifiee) || shido2 >= 3)
            {
                score1 = Math.Max(score1, 100);
            }
            if ((etat1 != EtatCombattantEnum.E1Normal && etat1 != EtatCombattantEnum.E7Disqualifiee) || shido1 >= 3)
            {
                score2 = Math.Max(score2, 100);
            }
            return new List<int> { score1, score2 };
        }

        /// <summary>
        /// Scores (objet ScoresJujitsu) en JSON, champs publics compris
        /// </summary>
        public static string ScoreJsonToString(object scores)
        {
            return JsonSerializer.Serialize(scores, scores.GetType(), new JsonSerializerOptions { IncludeFields = true });
        }

        /// <summary>
        /// Ouvre le PDF avec le lecteur du système
        /// </summary>
        public static void OpenPDF(string fichier)
        {
            Process.Start(new ProcessStartInfo(fichier) { UseShellExecute = true });
        }

        /// <summary>
        /// Envoie le PDF à l'imprimante par défaut (verbe "print" du système)
        /// </summary>
        public static void PrintPDF(string fichier)
        {
            Process.Start(new ProcessStartInfo(fichier) { UseShellExecute = true, Verb = "print" });
        }
    }
}
