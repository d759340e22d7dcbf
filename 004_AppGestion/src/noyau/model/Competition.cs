/*
 * Holds the settings of one competition and fills them from an exported XML document, an Excel
 * workbook or a CSV file. Init sets defaults for a new competition; LoadXml overwrites only the
 * fields it finds and leaves the rest as they were, while LoadExcel and LoadCSV take only the name
 * and place and reset the other imported fields to fixed values. ToXmlInformations writes the
 * settings back out as a competition element. The Is... helpers read the numeric type and type2
 * codes that the loaders set.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Tools.Outils;
using OfficeOpenXml;
using Tools.Enum;
using System.IO;

namespace AppGestion.noyau.model
{
    public class Competition
    {
        public int id { get; set; }
        public string nom { get; set; }
        public DateTime date { get; set; }
        public string lieu { get; set; }
        public string siteInternet { get; set; }
        public string remoteId { get; set; }
        public string codeAcces { get; set; }
        public int type { get; set; }
        /// <summary>
        /// IsOfficielle tests 2 and IsProLeague tests 3; the Excel and CSV loaders set 1, which
        /// matches neither.
        /// </summary>
        public int type2 { get; set; }
        public string discipline { get; set; }
        public int nbTapis { get; set; }
        public int tempsCombat { get; set; }
        public int niveau { get; set; }
        public string couleur1 { get; set; }
        public string couleur2 { get; set; }
        public string version { get; set; }
        public int formule { get; set; }
        public bool isRandomCombat { get; set; }
        public int afficheCSA { get; set; }
        public bool afficheKinzas { get; set; }
        public bool afficheAnimationVainqueur { get; set; }
        public int dureeAnimationVainqueur { get; set; }
        public bool updatePointsRGC { get; set; }
        public int reglementEquipe { get; set; }
        public bool estPayante { get; set; }


        public bool EstPara { get; set; }

        public bool IsOfficielle()
        {
            return type2 == 2;
        }

        public bool IsProLeague()
        {
            return type2 == 3;
        }

        public bool IsIndividuelle()
        {
            return type == 2;
        }

        public bool IsEquipe()
        {
            return type == 1;
        }

        public bool IsShiai()
        {
            return type == 3;
        }

        /// <summary>
        /// Defaults for a new competition; type, niveau and id are not touched, so on a new
        /// instance type stays 0 and none of IsIndividuelle, IsEquipe or IsShiai is true until it
        /// is set.
        /// </summary>
        public void Init()
        {
            nom = "";
            date = DateTime.Now;
            siteInternet = "";
            lieu = "";
            // A new GUID gives the competition a unique remote identifier.
            remoteId = Guid.NewGuid().ToString();
            codeAcces = "";
            tempsCombat = 3;
            discipline = CompetitionDisciplineEnum.DISCIPLINE_KATA.ToString();

            type2 = 2;
            isRandomCombat = true;
            formule = 4;
            nbTapis = 6;
            couleur1 = ConstantCouleur.BLANC.ToString();
            couleur2 = ConstantCouleur.BLEU.ToString();
            // Version comes from the running application here and in every loader, so a loaded
            // file's own version is not kept.
            version = OutilsTools.GetVersionApp(true).ToString();
            afficheCSA = 0;
            afficheKinzas = false;
            afficheAnimationVainqueur = false;
            dureeAnimationVainqueur = 8;
            reglementEquipe = 0;
            estPayante = false;
            EstPara = false;
        }

        /// <summary>
        /// Reads the root type letter first; any other letter, or no attribute, leaves type
        /// unchanged.
        /// </summary>
        public void LoadXml(XDocument xdoc)
        {
            if (xdoc.Root.Attribute("type") != null)
            {
                switch (xdoc.Root.Attribute("type").Value)
                {
                    case "E":
                        type = 1;
                        break;
                    case "I":
                        type = 2;
                        break;
                    case "S":
                        type = 3;
                        break;
                }
            }

            System.Xml.Linq.XElement elInformation = xdoc.Descendants("information").FirstOrDefault();

            // Without an information element only type has been read; every other field keeps its
            // previous value.
            if (elInformation == null)
                return;

            nom = XMLTools.LectureString(elInformation.Element("titre")).Trim();
            lieu = XMLTools.LectureString(elInformation.Element("lieu")).Trim();
            string sDiscipline = XMLTools.LectureString(elInformation.Attribute("discipline"));
            // The discipline text is normalised through the enum: parsed with ByString2 and
            // written back with ToString2.
            CompetitionDisciplineEnum eDiscipline = CompetitionDisciplineEnum_Extension.ByString2(sDiscipline);
            discipline = eDiscipline.ToString2();

            // A trailing midnight time is removed so text shaped like "dd/MM/yyyy 00:00:00" parses
            // with the dd/MM/yyyy format; any other time part is not removed.
            string sDate = XMLTools.LectureString(elInformation.Attribute("date")).Replace("00:00:00", "").Trim();
            date = XMLTools.LectureDate(sDate, "dd/MM/yyyy");

            // Upper-case ID wins over lower-case id; with neither, remoteId keeps its previous
            // value.
            if(elInformation.Attribute("ID") != null)
            {
                remoteId = XMLTools.LectureString(elInformation.Attribute("ID"));
            }
            else if(elInformation.Attribute("id") != null)
            {
                remoteId = XMLTools.LectureString(elInformation.Attribute("id"));
            }

            // type2 is read from the root first and from the information element otherwise,
            // defaulting to 0.
            if (xdoc.Root.Attribute("type2") != null)
            {
                type2 = XMLTools.LectureInt(xdoc.Root.Attribute("type2"), 0);
            }
            else
            {
                type2 = XMLTools.LectureInt(elInformation.Attribute("type2"), 0);            
            }

            version = OutilsTools.GetVersionApp(true).ToString();
            afficheCSA = XMLTools.LectureInt(elInformation.Attribute("afficheCSA"), 0);
            // Only the exact text "Oui" means true; "oui", "true" or a missing attribute give
            // false.
            afficheKinzas = XMLTools.LectureString(elInformation.Attribute("kinzas")) == "Oui" ? true : false;
            afficheAnimationVainqueur = XMLTools.LectureString(elInformation.Attribute("animationVainqueur")) == "Oui" ? true : false;
            // A missing duration falls back to 8, the same value Init uses.
            dureeAnimationVainqueur = XMLTools.LectureInt(elInformation.Attribute("dureeAnimationVainqueur"), 8); ;
            isRandomCombat = XMLTools.LectureString(elInformation.Attribute("randomCombat")) == "Oui" ? true : false; ;
            reglementEquipe = XMLTools.LectureInt(elInformation.Attribute("reglementEquipe"), 0);
            estPayante = XMLTools.LectureBool(elInformation.Attribute("estPayante")); ;
            // EstPara is read only from the root; without it the flag is reset to false.
            if (xdoc.Root.Attribute("EstPara") != null)
            {
                EstPara = XMLTools.LectureBool(xdoc.Root.Attribute("EstPara"));
            }
            else
            {
                EstPara = false;
            }
        }

        /// <summary>
        /// Reads only the name from cell A1 and the place from A2 of the first worksheet;
        /// everything else gets fixed import values, including today's date and an empty remoteId.
        /// </summary>
        public void LoadExcel(string file)
        {
            FileInfo existingFile = new FileInfo(file);
            using (ExcelPackage excelPackage = new ExcelPackage(existingFile))
            {
                // Makes Worksheets[1] mean the first sheet whatever the library's default
                // indexing.
                excelPackage.Compatibility.IsWorksheets1Based = true;
                ExcelWorksheet worksheet = excelPackage.Workbook.Worksheets[1];
                nom = worksheet.Cells[1, 1].Text.Trim();
                lieu = worksheet.Cells[2, 1].Text.Trim();

                type = 2;
                //2 => INDIVIDUEL
                type2 = 1;
                discipline = CompetitionDisciplineEnum.DISCIPLINE_KATA.ToString();
                //KATA (Placé par défaut)
                date = DateTime.Today;
                //Date Auj. (Placé par défaut)
                remoteId = "";
                version = OutilsTools.GetVersionApp(true).ToString();
                afficheCSA = 0;
                afficheKinzas = false;
                afficheAnimationVainqueur = false;
                dureeAnimationVainqueur = 8;
                reglementEquipe = 0;
                estPayante = false;
                EstPara = false;
            }
        }

        /// <summary>
        /// Same import as LoadExcel but from text: the first field of line one is the name and the
        /// first field of line two the place, so a first line "Open;x;y" gives the name "Open".
        /// </summary>
        public void LoadCSV(string file)
        {
            // The detected encoding is passed in, and the reader may still switch to one named by
            // a byte order mark.
            Encoding encoding = FileAndDirectTools.GetFileEncoding(file);
            using (StreamReader stream = new StreamReader(file, encoding, true))
            {
                // A missing line is read as an empty string, which gives an empty value.
                string line = stream.ReadLine() ?? "";
                string[] split = line.Split(new string[] { ";" }, StringSplitOptions.None);
                // Split always returns at least one element, so FirstOrDefault is never null here;
                // an empty line gives an empty name.
                nom = split.FirstOrDefault().Trim();

                line = stream.ReadLine() ?? "";
                split = line.Split(new string[] { ";" }, StringSplitOptions.None);
                lieu = split.FirstOrDefault().Trim();


                type = 2;
                //2 => INDIVIDUEL
                type2 = 1;
                discipline = CompetitionDisciplineEnum.DISCIPLINE_KATA.ToString();
                //KATA (Placé par défaut)
                date = DateTime.Today;
                //Date Auj. (Placé par défaut)
                remoteId = "";
                version = OutilsTools.GetVersionApp(true).ToString();
                afficheCSA = 0;
                afficheKinzas = false;
                afficheAnimationVainqueur = false;
                dureeAnimationVainqueur = 8;
                reglementEquipe = 0;
                estPayante = false;
                EstPara = false;
            }
        }


        /// <summary>
        /// Writes the settings as attributes plus titre and lieu child elements. remoteId, version,
        /// couleur1 and couleur2 have ToString called on them and must not be null; the date is
        /// written as ddMMyyyy and type as its number.
        /// </summary>
        public XElement ToXmlInformations()
        {
            XElement elInformations = new XElement("competition");
            elInformations.SetAttributeValue("ID", id.ToString());
            elInformations.SetAttributeValue("RemoteID", remoteId.ToString());
            elInformations.SetAttributeValue("date", date.ToString("ddMMyyyy"));
            elInformations.SetAttributeValue("type", type.ToString());
            elInformations.SetAttributeValue("type2", type2.ToString());
            elInformations.SetAttributeValue("discipline", discipline);
            elInformations.SetAttributeValue("tapis", nbTapis.ToString());
            elInformations.SetAttributeValue("niveau", niveau.ToString());

            elInformations.SetAttributeValue("version", version.ToString());
            elInformations.SetAttributeValue("couleur1", couleur1.ToString());
            elInformations.SetAttributeValue("couleur2", couleur2.ToString());
            elInformations.SetAttributeValue("afficheCSA", afficheCSA.ToString());
            // These three flags use "Oui"/"Non", the text LoadXml tests for; estPayante and
            // EstPara below are written as true/false instead.
            elInformations.SetAttributeValue("kinzas", afficheKinzas ? "Oui" : "Non");
            elInformations.SetAttributeValue("animationVainqueur", afficheAnimationVainqueur ? "Oui" : "Non");
            elInformations.SetAttributeValue("dureeAnimationVainqueur", dureeAnimationVainqueur.ToString());
            elInformations.SetAttributeValue("randomCombat", isRandomCombat ? "Oui" : "Non");

            elInformations.Add(new XElement("titre", nom));
            elInformations.Add(new XElement("lieu", lieu));
            elInformations.SetAttributeValue("reglementEquipe", reglementEquipe.ToString());
            elInformations.SetAttributeValue("estPayante", estPayante);
            elInformations.SetAttributeValue("EstPara", EstPara);

            return elInformations;
        }
    }
}
