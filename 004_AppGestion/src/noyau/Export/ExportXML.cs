using System.Xml;
using AppGestion.noyau.model;

namespace AppGestion.noyau.Export
{
    /// <summary>
    /// Documents XML de la compétition de la base : ceux de AppPrint.Export.ExportXML, faits sur la
    /// compétition lue comme la lisent les clients
    /// </summary>
    public static class ExportXML
    {
        /// <summary>
        /// competition.xml de JudoTV
        /// </summary>
        public static XmlDocument ExportCompetitionJudoTV(JudoEntities DC)
        {
            return AppPrint.Export.ExportXML.ExportCompetitionJudoTV(ExportWorker.LectureJudoData(DC));
        }
    }
}
