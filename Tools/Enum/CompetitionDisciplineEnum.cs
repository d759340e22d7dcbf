using System;

namespace Tools.Enum
{
    /// <summary>
    /// Discipline d'une compétition (stockée sous forme de texte : competition.discipline)
    /// </summary>
    public enum CompetitionDisciplineEnum
    {
        JUDO,
        Officielle = JUDO,
        INITIAL = JUDO,
        JUJITSU,
        JJB,
        DISCIPLINE_KATA,
        KATA_SHOZEI = DISCIPLINE_KATA,
    }

    public static class CompetitionDisciplineEnum_Extension
    {
        /// <summary>
        /// Discipline correspondant au texte stocké (judo si le texte est inconnu)
        /// </summary>
        public static CompetitionDisciplineEnum ByString2(this string discipline)
        {
            return System.Enum.TryParse(discipline?.Trim(), true, out CompetitionDisciplineEnum d) && System.Enum.IsDefined(d) ? d : CompetitionDisciplineEnum.JUDO;
        }

        /// <summary>
        /// Texte stocké de la discipline (le nom principal, un alias donne le même texte)
        /// </summary>
        public static string ToString2(this CompetitionDisciplineEnum discipline)
        {
            switch (discipline)
            {
                case CompetitionDisciplineEnum.JUJITSU:
                    return "JUJITSU";
                case CompetitionDisciplineEnum.JJB:
                    return "JJB";
                case CompetitionDisciplineEnum.DISCIPLINE_KATA:
                    return "DISCIPLINE_KATA";
                default:
                    return "JUDO";
            }
        }
    }
}
