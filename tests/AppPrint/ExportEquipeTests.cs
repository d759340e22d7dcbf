using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppPrint.Export;
using KernelImpl;
using Tools.Enum;
using Tools.Outils;
using OfficeOpenXml;
using Xunit;

namespace Tests.AppPrint
{
    /// <summary>
    /// Exports de 001 sur une compétition par équipes : une épreuve par équipes (1) et ses deux épreuves
    /// de poids, les équipes Paris A (3 : MARTIN, DURAND) et Lyon B (4 : PETIT, LEROY), dont les ids sont
    /// aussi ceux de judokas ; une poule finie où Paris A bat Lyon B
    /// </summary>
    [Collection("Exportation")]
    public class ExportEquipeTests
    {
        private static JudoData Competition()
        {
            XElement v = XElement.Parse(@"<valeur>
  <clubs><club ID='C1'><nomCourt>JCP</nomCourt><nom>Judo Club Paris</nom></club><club ID='C2'><nomCourt>JCL</nomCourt><nom>Judo Club Lyon</nom></club></clubs>
  <competitions><competition ID='1' type='1' tapis='1' date='01032024'><titre>Coupe par équipes</titre><lieu>Paris</lieu></competition></competitions>
  <epreuve_equipes><epreuve_equipe id='1' libelle='Equipes Seniors' competition='1'/></epreuve_equipes>
  <equipes><equipe id='3' nom='Paris A' club='C1'/><equipe id='4' nom='Lyon B' club='C2'/></equipes>
  <epreuves><epreuve ID='10' nom='Seniors -73' sexe='M' competition='1' equipeEP='1'/><epreuve ID='11' nom='Seniors -81' sexe='M' competition='1' equipeEP='1'/></epreuves>
  <judokas><judoka ID='3' nom='MARTIN' prenom='Paul' club='C1' idEquipe='3' present='true'/><judoka ID='4' nom='DURAND' prenom='Jean' club='C1' idEquipe='3' present='true'/>
    <judoka ID='5' nom='PETIT' prenom='Luc' club='C2' idEquipe='4' present='true'/><judoka ID='6' nom='LEROY' prenom='Marc' club='C2' idEquipe='4' present='true'/></judokas>
  <epreuvejudokas><epreuvejudoka id='1' judoka='3' epreuve='10' etat='4'/><epreuvejudoka id='2' judoka='4' epreuve='11' etat='4'/>
    <epreuvejudoka id='3' judoka='5' epreuve='10' etat='4'/><epreuvejudoka id='4' judoka='6' epreuve='11' etat='4'/></epreuvejudokas>
  <phases><phase id='20' epreuve='1' libelle='Poule unique' typePhase='1' etat='5' suivant='0'/></phases>
  <participants><participant ID='1' judoka='3' phase='20' poule='1' position='1' classementFinal='1' nbVictoires='1' cumulPoints='20'/>
    <participant ID='2' judoka='4' phase='20' poule='1' position='2' classementFinal='2'/></participants>
  <combats><combat id='30' numero='1' reference='P1' phase='20' epreuve='1' tapis='1' vainqueur='3'>
    <score judoka='3' score='20' penalite='0' kinza='0' etat='1' nbvictoire='2'/><score judoka='4' score='0' penalite='0' kinza='0' etat='1' nbvictoire='0'/></combat></combats>
</valeur>");
            // Lue comme 004 la lit pour ses exports
            return global::AppGestion.noyau.Export.ExportWorker.LectureJudoData(v);
        }

        /// <summary>
        /// Documents de l'épreuve par équipes (classement, diplômes, attestations, listes) et de ses combats
        /// (dispatch, classement de poule), rapport sportif : ils se font, les équipes y portent leur nom, les listes leurs judokas
        /// </summary>
        [Theory]
        [InlineData(ExportEnum.ClassementFinalEpreuve, "Paris A", "Lyon B", "MARTIN")]
        [InlineData(ExportEnum.DiplomeEpreuve, "Paris A", "Lyon B", "MARTIN")]
        [InlineData(ExportEnum.ParticipationEpreuve, "MARTIN", "LEROY", null)]
        [InlineData(ExportEnum.ParticipantEpreuve, "DURAND", "Lyon B", null)]
        [InlineData(ExportEnum.PeseeEpreuve, "PETIT", "Paris A", null)]
        [InlineData(ExportEnum.Dispatch, "Paris A", "Lyon B", "MARTIN")]
        [InlineData(ExportEnum.ClassementPouleEpreuve, "Paris A", "Lyon B", "MARTIN")]
        [InlineData(ExportEnum.RapportSportif, "Paris A", "Lyon B", "Seniors -73")]
        public void Exporter_EpreuveParEquipes(ExportEnum type, string present1, string present2, string absent)
        {
            JudoData DC = Competition();
            Exportation export = new Exportation { Type = type, Competition = DC.competition, ForceRegeneration = true, Background = true };
            export.Epreuves.Add(DC.Organisation.vepreuves_equipe.Single());
            string pdf = export.Exporter(DC);
            string html = File.ReadAllText(pdf.Substring(0, pdf.Length - 4) + ".html");
            Assert.Contains(present1, html);
            Assert.Contains(present2, html);
            if (absent != null)
            {
                Assert.DoesNotContain(absent, html);
            }
        }

        /// <summary>
        /// Le classeur d'une compétition par équipes : chaque judoka a la place de son équipe, et non celle de l'équipe de même id
        /// </summary>
        [Fact]
        public void ExportXLS_JudokaALaPlaceDeSonEquipe()
        {
            using (ExcelPackage classeur = ExportTests.Classeur(Competition()))
            {
                ExcelWorksheet feuille = classeur.Workbook.Worksheets["Judokas"];
                int nom = Enumerable.Range(1, feuille.Dimension.End.Column).First(c => feuille.Cells[1, c].Value?.ToString() == "Nom");
                int classement = Enumerable.Range(1, feuille.Dimension.End.Column).First(c => feuille.Cells[1, c].Value?.ToString() == "Classement");
                Assert.Equal(new[] { "MARTIN 1", "DURAND 1", "PETIT 2", "LEROY 2" },
                    Enumerable.Range(2, feuille.Dimension.End.Row - 1).Select(l => feuille.Cells[l, nom].Value + " " + feuille.Cells[l, classement].Value));
            }
        }

        /// <summary>
        /// Les combats par équipes portent leurs équipes, chacune avec ses judokas
        /// </summary>
        [Fact]
        public void FeuilleCombat_EquipesAvecLeursJudokas()
        {
            XElement judokas = ExportXML.CreateDocumentFeuilleCombat(Competition(), null, null).ToXDocument().Root.Element("judokas");
            Assert.Equal(new[] { "3 Paris A : MARTIN DURAND", "4 Lyon B : PETIT LEROY" },
                judokas.Elements("judoka").Select(o => o.Attribute("ID").Value + " " + o.Attribute("nom").Value + " : " + string.Join(" ", o.Elements("judoka").Select(j => j.Attribute("nom").Value))));
        }
    }
}
