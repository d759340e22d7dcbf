/*
 * Flat holder for the columns of a Combat. It can be built empty or filled from an existing Combat
 * by copying each property one to one. Despite its name it is a class, so instances are passed by
 * reference.
 */
namespace AppGestion.noyau.Struct
{
    using AppGestion.noyau.model;
    using System;
    using System.Windows;
    using AppGestion.Controles;

    public class CombatStruct
    {
        public int id { get; set; }
        public int numero { get; set; }
        public String reference { get; set; }
        public int? participant1 { get; set; }
        public int? participant2 { get; set; }
        public int score1 { get; set; }
        public int score2 { get; set; }
        public int kinza1 { get; set; }
        public int kinza2 { get; set; }
        public Int32 penalite1 { get; set; }
        public Int32 penalite2 { get; set; }
        public String details { get; set; }
        public Int32 phase { get; set; }
        public DateTime programmation { get; set; }
        public DateTime debut { get; set; }
        public DateTime fin { get; set; }
        public Double temps { get; set; }
        public Int32 etat { get; set; }
        public Int32 arbitre1 { get; set; }
        public Int32 arbitre2 { get; set; }
        public Int32 arbitre3 { get; set; }
        public Int32 niveau { get; set; }
        public int? vainqueur { get; set; }
        public bool virtuel { get; set; }
        public Int32 positionJ1 { get; set; }
        public Int32 positionJ2 { get; set; }
        public Int32 tapis { get; set; }
        public Int32 groupe { get; set; }


        /// <summary>
        /// Leaves every property at its default: null for the nullable ids and strings, zero for
        /// the numbers, DateTime.MinValue for the dates and false for virtuel.
        /// </summary>
        public CombatStruct()
        {
        }

        /// <summary>
        /// Copies all 28 properties from c into this object. Setting a property here afterwards
        /// does not change c.
        /// </summary>
        public CombatStruct(Combat c)
        {
            id = c.id;
            numero = c.numero;
            reference = c.reference;
            participant1 = c.participant1;
            participant2 = c.participant2;
            score1 = c.score1;
            score2 = c.score2;
            kinza1 = c.kinza1;
            kinza2 = c.kinza2;
            penalite1 = c.penalite1;
            penalite2 = c.penalite2;
            details = c.details;
            phase = c.phase;
            programmation = c.programmation;
            debut = c.debut;
            fin = c.fin;
            temps = c.temps;
            etat = c.etat;
            arbitre1 = c.arbitre1;
            arbitre2 = c.arbitre2;
            arbitre3 = c.arbitre3;
            niveau = c.niveau;
            vainqueur = c.vainqueur;
            virtuel = c.virtuel;
            positionJ1 = c.positionJ1;
            positionJ2 = c.positionJ2;
            tapis = c.tapis;
            groupe = c.groupe;
        }
    }
}
