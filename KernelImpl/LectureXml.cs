using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tools.Outils;

namespace KernelImpl
{
    /// <summary>
    /// Entité lue depuis l'élément XML que le serveur écrit pour elle
    /// </summary>
    public interface IElementXml
    {
        void LoadXml(XElement x);
    }

    internal static class LectureXml
    {
        /// <summary>
        /// Lit tous les éléments nommés "nom" sous element, sans toucher aux données
        /// </summary>
        internal static List<T> Lire<T>(XElement element, string nom, OutilsTools.MontreInformation1 MI) where T : IElementXml, new()
        {
            List<XElement> elements = element.Descendants(nom).ToList();
            List<T> liste = new List<T>();
            foreach (XElement x in elements)
            {
                T t = new T();
                t.LoadXml(x);
                liste.Add(t);
                MI?.Invoke(liste.Count, elements.Count, "Lecture des éléments " + nom);
            }
            return liste;
        }

        /// <summary>
        /// Ajoute les éléments lus à la liste ; une entité déjà présente (même clé) est rechargée
        /// sur place pour que les écrans qui la tiennent voient les nouvelles valeurs. Les entités
        /// gardées (le combat en cours et ses rencontres) ne sont pas rechargées.
        /// </summary>
        internal static void Fusionne<T, TCle>(Liste<T> liste, XElement element, string nom, Func<T, TCle> cle, Func<T, bool> garde = null) where T : class, IElementXml, new()
        {
            using (TimedLock.Lock(liste.SyncRoot))
            {
                foreach (XElement x in element.Descendants(nom))
                {
                    T lu = new T();
                    lu.LoadXml(x);
                    T existant = liste.FirstOrDefault(o => EqualityComparer<TCle>.Default.Equals(cle(o), cle(lu)));
                    if (existant == null)
                    {
                        liste.Add(lu);
                    }
                    else if (garde == null || !garde(existant))
                    {
                        existant.LoadXml(x);
                    }
                }
            }
        }

        /// <summary>
        /// Identifiant écrit "ID" ou "id" selon les listes du serveur
        /// </summary>
        internal static string Id(XElement x)
        {
            return (x.Attribute("ID") ?? x.Attribute("id"))?.Value ?? "";
        }

        /// <summary>
        /// Texte d'un élément enfant (forme des structures) ou, à défaut, de l'attribut de même nom
        /// </summary>
        internal static string Texte(XElement x, string nom)
        {
            return x.Element(nom)?.Value ?? x.Attribute(nom)?.Value ?? "";
        }

        internal static int Entier(string valeur)
        {
            int n;
            return int.TryParse(valeur, out n) ? n : 0;
        }

        /// <summary>
        /// Date écrite sur deux attributs date_X (ddMMyyyy) et time_X (HHmmss)
        /// </summary>
        internal static DateTime DateHeure(XElement x, string nom, DateTime defaut)
        {
            return XMLTools.LectureDate(x.Attribute("date_" + nom), "ddMMyyyy", defaut) + XMLTools.LectureTime(x.Attribute("time_" + nom), "HHmmss");
        }

        internal static void EcritDateHeure(XElement x, string nom, DateTime date)
        {
            x.SetAttributeValue("date_" + nom, date.ToString("ddMMyyyy"));
            x.SetAttributeValue("time_" + nom, date.ToString("HHmmss"));
        }
    }
}
