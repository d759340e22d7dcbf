/*
 * Plain holder for a comité's id, nom and ligue, all stored as strings.
 */
using AppGestion.noyau.model;
using System;
using System.Windows;
using AppGestion.Controles;

namespace AppGestion.noyau.Struct
{
    public class ComiteStruct
    {
        public String id { get; set; }
        public String nom { get; set; }
        public String ligue { get; set; }
    }
}
