/*
 * Builds a display label for a Combat: the name of its Epreuve, followed by a round name for
 * elimination bouts or by the pool reference for pool bouts, depending on the phase type.
 * Epreuves, Phases and Feuilles are read from the server data on DialogControleur.DC. Feuilles are
 * read only while their collection's SyncRoot is held through TimedLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Environment = System.Environment;
using Binding = System.Windows.Data.Binding;
using log4net;
using AppCommissaire.Controles;
using AppCommissaire.noyau;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Deroulement;
using Tools.Outils;

namespace AppCommissaire.Tools.Converter
{
    public class EpreuveConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try
            {
                // A value that is not a Combat leaves combat null; any exception raised during the
                // lookups is swallowed by the catch below and yields an empty string.
                Combat combat = value as Combat;
                Epreuve catePoids = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == combat.epreuve);
                Phase phase = DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == combat.phase);
                if (catePoids != null)
                {
                    string retour = "";
                    retour += catePoids.nom;
                    if(phase != null && phase.typePhase == TypePhase.ELIMINATOIRE){
                        Feuille f = null;
                        using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Feuilles as ICollection).SyncRoot))
                        {
                            f = DialogControleur.DC.ServerData.Deroulement.Feuilles.FirstOrDefault(o => o.combat == combat?.id);
                        }
                        // The round suffix is added only when a Feuille refers to this combat.
                        if (f != null) {
                            // This is the number of bouts at this level: niveau 1 gives 1 (final),
                            // 2 gives 2, 3 gives 4, and 4 gives 8 with the label " - 8 ème". A
                            // niveau of 0 or below gives a fraction that is cast to 0, so the
                            // reference decides the label.
                            int cnt = (int)Math.Pow(2, combat.niveau - 1);
                            if (cnt == 1){
                                retour += " - finale";
                            }
                            else if (cnt == 2){
                                retour += " - demi-finale";
                            }
                            else if (cnt == 4){
                                retour += " - quart de finale";
                            }
                            else if (cnt > 0){
                                retour += " - " + cnt.ToString() + " ème";
                            }
                            else if (combat.reference == "2.1.1" || combat.reference == "2.1.2"){
                                retour += " - place de 3";
                            }
                            else if (combat.reference.StartsWith("3") || combat.reference.StartsWith("5") || combat.reference.StartsWith("7")){
                                // Appends what OutilsTools.SubString returns for the reference
                                // with arguments 0 and 1.
                                retour += " - barrage " +OutilsTools.SubString(combat.reference,0,1);
                            }
                            else {
                                retour += " - repéchage";
                            }
                        }
                    }
                    else if (phase != null && phase.typePhase == TypePhase.POULE)
                    {
                        retour += " - poule " + combat.reference;
                    }
                    return retour;
                }
                return "Nouveau combat";
            }catch{}
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
