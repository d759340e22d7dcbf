/*
 * Payment status of a registration, stored as a short text code. Several statuses have more than
 * one enum name. The extension class converts between a status, its stored code and its display
 * label through a single table.
 */
using System;
using System.Linq;

namespace Tools.Enum
{
    /// <summary>
    /// Statut du paiement d'une inscription (stocké sous forme de code texte : statutPaiement)
    /// </summary>
    public enum StatutPaiementEnum
    {
        A_DETERMINER,
        ATTENTE,
        /// <summary>
        /// Aliases share their target's value, so EN_ATTENTE == ATTENTE and ToValue(EN_ATTENTE)
        /// returns "ATTENTE".
        /// </summary>
        EN_ATTENTE = ATTENTE,
        STATUT_ATTENTE_PAIEMENT = ATTENTE,
        IMPAYE,
        STATUT_IMPAYE = IMPAYE,
        LIMITE,
        EnRetard,
        Litige,
        VALIDATION_EN_COURS,
        Payé,
        Inscrit_paye = Payé,
        Present_prepaye,
        Gratuit,
        REMBOURSE,
        RembourseTotal = REMBOURSE,
        RembourseProrata,
    }

    public static class StatutPaiementEnum_Extension
    {
        /// <summary>
        /// Code stocké, libellé affiché
        /// </summary>
        private static readonly (StatutPaiementEnum statut, string code, string libelle)[] Statuts =
        {
            (StatutPaiementEnum.A_DETERMINER, "A_DETERMINER", "A déterminer"),
            (StatutPaiementEnum.ATTENTE, "ATTENTE", "En attente de paiement"),
            (StatutPaiementEnum.IMPAYE, "IMPAYE", "Impayé"),
            (StatutPaiementEnum.LIMITE, "LIMITE", "Date limite dépassée"),
            (StatutPaiementEnum.EnRetard, "EN_RETARD", "En retard"),
            (StatutPaiementEnum.Litige, "LITIGE", "Litige"),
            (StatutPaiementEnum.VALIDATION_EN_COURS, "VALIDATION_EN_COURS", "Validation en cours"),
            (StatutPaiementEnum.Payé, "PAYE", "Payé"),
            (StatutPaiementEnum.Present_prepaye, "PREPAYE", "Prépayé"),
            (StatutPaiementEnum.Gratuit, "GRATUIT", "Gratuit"),
            (StatutPaiementEnum.REMBOURSE, "REMBOURSE", "Remboursé"),
            (StatutPaiementEnum.RembourseProrata, "REMBOURSE_PRORATA", "Remboursé au prorata"),
        };

        /// <summary>
        /// Statut correspondant au code (A_DETERMINER si le code est inconnu)
        /// </summary>
        public static StatutPaiementEnum ByValue(this string value)
        {
            // When nothing matches, including for a null or empty value, the default tuple is
            // returned, and its statut is A_DETERMINER (value 0).
            return Statuts.FirstOrDefault(o => String.Equals(o.code, value?.Trim(), StringComparison.OrdinalIgnoreCase)).statut;
        }

        /// <summary>
        /// Code stocké du statut
        /// </summary>
        public static string ToValue(this StatutPaiementEnum statut)
        {
            return Statuts.First(o => o.statut == statut).code;
        }

        /// <summary>
        /// Libellé du statut
        /// </summary>
        public static string ToString(StatutPaiementEnum statut)
        {
            return Statuts.First(o => o.statut == statut).libelle;
        }
    }
}
