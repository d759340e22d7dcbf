/*
 * Finds a judoka by the licence number contained in a scanned QR code, creating and saving one
 * first if none exists. The licence is extracted with OutilsTools.RegexLicence. If it is absent,
 * nothing is looked up and null is returned. A new judoka is filled from the code's ';'-separated
 * fields, and all other fields get default values.
 */
using log4net;
using System;
using AppGestion.Controles;
using AppGestion.noyau.model;
using System.Linq;
using Tools.Outils;

namespace AppGestion.noyau.Tools
{
    public static class OutilsQrCode
    {
        /// <summary>
        /// Cretion d'un judo en fonction du QrCode
        /// </summary>
        /// <param name="qrcode">le code</param>
        /// <param name="DC">le contexte</param>
        /// <returns>return le judoka</returns>
        public static Judoka CreateJudokaByQrCode(string qrcode,JudoEntities DC)
        {
            string licjudoka = "";
            // If the code contains no licence matching the regex, the method returns null before
            // touching the database.
            if (OutilsTools.RegexLicence.IsMatch(qrcode))
            {
                // Only the first regex match is used as the licence.
                var mt = OutilsTools.RegexLicence.Match(qrcode);
                licjudoka = mt.Value;
            }
            else
            {
                return null;
            }
            var jdk = DC.Judoka.FirstOrDefault(o => o.licence == licjudoka);
            if (jdk == null) {
                // Expected fields are sex at index 1, last name at 2, first name at 3, birth date
                // at 4 in dd/MM/yyyy format, and club at 5. A code with fewer than six fields
                // throws an IndexOutOfRangeException here or on later indexes.
                string[] qrcodeSplit = qrcode.Split(';');
                DateTime dtcreation = XMLTools.LectureDate(qrcodeSplit[4], "dd/MM/yyyy");
                jdk = new Judoka();
                // The category is derived from the birth year alone.
                jdk.categorie = LectureFile.LectureXML.GetCategorie(dtcreation.Year);
                jdk.ceinture = 0;
                jdk.club = qrcodeSplit[5];
                jdk.datePesee = DateTime.Now;
                jdk.etat = 0;
                jdk.remoteID = "";
                jdk.licence = licjudoka;
                jdk.modeControle = 0;
                jdk.modePesee = 0;
                jdk.modification = false;
                jdk.naissance = dtcreation;
                jdk.nom = qrcodeSplit[2];
                jdk.prenom = qrcodeSplit[3];
                jdk.passeport = false;
                jdk.pays = 250;
                jdk.poids = 0;
                jdk.poidsMesure = 0;
                jdk.present = false;
                // Sex is stored as a boolean that is true only when the field is exactly "F".
                jdk.sexe = (qrcodeSplit[1] == "F");
                jdk.qualifieE0 = 0;
                jdk.qualifieE1 = 0;
                jdk.ajoute = true;
                jdk.equipe = 0;
                DC.Judoka.Add(jdk);
                var i = jdk.Club;
                // Saving here persists the new judoka before the lookup below.
                DC.SaveChanges();
                
            }
            // The query runs again whether the judoka was found or just created, so the result is
            // always the row as stored under that licence.
            return DC.Judoka.FirstOrDefault(o => o.licence == licjudoka);

        }

    }
}
