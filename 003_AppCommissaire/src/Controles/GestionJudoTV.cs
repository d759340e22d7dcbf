using AppCommissaire.noyau;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Structures;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;
using Tools.UDP_Tools;

namespace AppCommissaire.Controles;

public class GestionJudoTV
{
  /// <summary>
  /// One-shot permission for the DEB frame: EnvoieDebutCombat clears it on every call that passes
  /// the EnvoieOther check, and nothing in this class sets it back to true. The setter does not
  /// persist the value.
  /// </summary>
  private bool _CanDEB = true;

  /// <summary>
  /// Placeholder client with an empty host and port 11000. Both constructors replace it before any
  /// frame is sent.
  /// </summary>
  private ClientUDP _clientVideo = new ClientUDP("", 11000);

  /// <summary>
  /// Switch for score-related frames (SCO, MODIF, SUPP_COM). It is saved as the "judotven1"
  /// attribute.
  /// </summary>
  private bool _envoieScore = true;

  /// <summary>
  /// Switch for the DEB and FIN frames. It is saved as the "judotven2" attribute.
  /// </summary>
  private bool _envoieOther = true;

  public bool CanDEB
  {
    get
    {
      return this._CanDEB;
    }
    set
    {
      this._CanDEB = value;
    }
  }

  /// <summary>
  /// Exposes the UDP client so other code can read its IP and port. Replacing the client is only
  /// done inside this class.
  /// </summary>
  public ClientUDP ClientVideo => this._clientVideo;

  /// <summary>
  /// Each assignment rewrites the settings file immediately, including the current client address
  /// and port.
  /// </summary>
  public bool EnvoieScore
  {
    get
    {
      return this._envoieScore;
    }
    set
    {
      this._envoieScore = value;
      this.SaveParam();
    }
  }

  /// <summary>
  /// Like EnvoieScore, every assignment calls SaveParam, so the file always holds both switches
  /// together.
  /// </summary>
  public bool EnvoieOther
  {
    get
    {
      return this._envoieOther;
    }
    set
    {
      this._envoieOther = value;
      this.SaveParam();
    }
  }

  /// <summary>
  /// Serialises the current settings as one "valeur" element whose four attributes are read back by
  /// the parameterless constructor. Switches are stored as "1" or "0", and the reader treats
  /// anything other than "1" as false.
  /// </summary>
  private void SaveParam()
  {
    XDocument document = new XDocument();
    XElement valeur = new XElement("valeur");
    valeur.Add(new XAttribute("address", this._clientVideo.IP));
    valeur.Add(new XAttribute("port", this._clientVideo.Port));
    valeur.Add(new XAttribute("judotven1", (this._envoieScore ? "1" : "0")));
    valeur.Add(new XAttribute("judotven2", (this._envoieOther ? "1" : "0")));
    document.Add(valeur);
    // The file name comes from ConstantFile.FileJudoTV, the same constant the parameterless
    // constructor uses to locate the file it reads.
    AppCommissaire.Tools.FileTools.SaveFile(valeur, ConstantFile.FileJudoTV);
  }

  /// <summary>
  /// Builds a client for the given host and port and saves at once. The switches still hold their
  /// field defaults (true), so both are written as "1".
  /// </summary>
  public GestionJudoTV(string hostNameOrAddress, int port)
  {
    this._clientVideo = new ClientUDP(hostNameOrAddress, port);
    this.SaveParam();
  }

  /// <summary>
  /// Restores the settings saved by SaveParam. If no file exists, it falls back to port 11000 with
  /// both switches off and writes nothing.
  /// </summary>
  public GestionJudoTV()
  {
    // The path is built with a literal "/" between SaveCSDirectory and the file name plus
    // ExtensionXML.
    string path = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileJudoTV + ConstantFile.ExtensionXML;
    if (File.Exists(path))
    {
      using (FileStream fileStream = new FileStream(path, FileMode.Open))
      {
        // Only the first "valeur" element anywhere in the document is used. If there is none,
        // every field below is read as an empty string.
        XElement xelement = XDocument.Load(fileStream).Descendants("valeur").FirstOrDefault();
        string hostNameOrAddress = xelement == null ? "" : XMLTools.LectureString(xelement.Attribute("address"));
        string portTexte = xelement == null ? "" : XMLTools.LectureString(xelement.Attribute("port"));
        string envoieScoreTexte = xelement == null ? "" : XMLTools.LectureString(xelement.Attribute("judotven1"));
        string envoieOtherTexte = xelement == null ? "" : XMLTools.LectureString(xelement.Attribute("judotven2"));
        int port = 0;
        // An empty or non-numeric port leaves port at 0, because int.TryParse's result is ignored.
        int.TryParse(portTexte, out port);
        // A switch is on only for the exact text "1". A missing attribute or any other value turns
        // it off.
        this._envoieScore = envoieScoreTexte == "1";
        this._envoieOther = envoieOtherTexte == "1";
        this._clientVideo = new ClientUDP(hostNameOrAddress, port);
      }
    }
    else
    {
      // This branch differs from the field defaults: with no saved file, both score and other
      // frames start disabled.
      this._clientVideo = new ClientUDP("", 11000);
      this._envoieScore = false;
      this._envoieOther = false;
    }
  }

  /// <summary>
  /// Sends a LIST_REN frame listing every combat in DialogControleur.CS.Combats with team names and
  /// scores. It returns without sending anything when that list is empty.
  /// </summary>
  public void EnvoieListRencontresEquipe()
  {
    if (DialogControleur.CS.Combats.Count == 0)
      return;
    Competition competition = this.GetCompetition();
    // Header fields in list frames are separated by "??" and not by commas: mat number (two
    // digits, so 3 becomes "03"), tag, competition id, remoteId, nom, lieu.
    string entete = "" + DialogControleur.DC.Tapis.ToString("00") + "??" + "LIST_REN" + "??" + competition.id.ToString() + "??" + competition.remoteId.ToString() + "??" + competition.nom + "??" + competition.lieu + "??";
    // The type field is "Equipe", "Equipe (Pro League)" or, for non-team competitions, left empty.
    // In every case it is followed by "??" before the entries.
    string trame = (competition.IsEquipe() ? (competition.IsProLeague() ? entete + CompetitionTypeEnum.Equipe.ToString() + " (Pro League)" : entete + CompetitionTypeEnum.Equipe.ToString()) : entete) + "??";
    int count = 0;
    // Entries are joined by "**". Count only serves to skip the separator before the first entry.
    foreach (Combat combat in DialogControleur.CS.Combats)
    {
      if (count > 0)
        trame += "**";
      trame += this.GetTrameRencontre(combat);
      ++count;
    }
    // The whole list travels as one UDP message, so its size grows with the number of combats.
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Produces "id,team1,score1,0,0,team2,score2,0,0" for one combat. A participant id that matches
  /// no Equipe leaves its name field empty, and the two zero fields per side are constant.
  /// </summary>
  public string GetTrameRencontre(Combat combat)
  {
    string trameRencontre = string.Empty;
    string trameId = trameRencontre + combat.id.ToString() + ",";
    Equipe equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.participant1);
    Equipe equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.participant2);
    string trameScores = (equipe1 == null ? string.Empty : equipe1.libelle) + "," + combat.score1.ToString() + "," + 0.ToString() + "," + 0.ToString() + "," + (equipe2 == null ? string.Empty : equipe2.libelle) + "," + combat.score2.ToString() + "," + 0.ToString() + "," + 0.ToString();
    return trameId + trameScores;
  }

  /// <summary>
  /// Resolves the competition through the chain: argument combat, then current combat, then the
  /// first combat in CS.Combats, then its phase, then the phase's epreuve. If any link is missing,
  /// it falls back to ServerData.competition, so the result does not depend on a combat being
  /// selected.
  /// </summary>
  private Competition GetCompetition(Combat combat = null)
  {
    Competition competition = null;
    if (combat == null)
      combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (combat == null)
      combat = DialogControleur.CS.Combats.FirstOrDefault();
    if (combat != null)
    {
      Phase phase = DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == combat.phase);
      if (phase != null)
      {
        // For individual events, the competition is looked up using the competition id of the
        // phase's epreuve, and only when that epreuve exists.
        Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == phase.epreuve);
        if (epreuve != null)
          competition = DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault(o => o.id == epreuve.competition);
        // The team lookup runs after the individual one with the same phase.epreuve id. If both
        // Epreuves and EpreuveEquipes contain that id, the team competition wins.
        Epreuve_Equipe epreuveEquipe = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == phase.epreuve);
        if (epreuveEquipe != null)
          competition = DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault(o => o.id == epreuveEquipe.competition);
      }
    }
    if (competition == null)
      competition = DialogControleur.DC.ServerData.competition;
    return competition;
  }

  /// <summary>
  /// Sends the INIT frame: "??"-separated header, then one "**"-separated entry per rencontre of
  /// CS.Rencontres for team competitions or per combat of CS.Combats otherwise. It sends nothing
  /// when CS.Combats is empty, even if rencontres exist.
  /// </summary>
  public void EnvoieListCombats()
  {
    if (DialogControleur.CS.Combats.Count == 0)
      return;
    Competition competition = this.GetCompetition();
    string entete = "" + DialogControleur.DC.Tapis.ToString("00") + "??" + "INIT" + "??" + competition.id.ToString() + "??" + competition.remoteId.ToString() + "??" + competition.nom + "??" + competition.lieu + "??";
    // Unlike LIST_REN, the individual case writes "Individuel" explicitly into the type field.
    string trame = (competition.IsEquipe() ? (competition.IsProLeague() ? entete + CompetitionTypeEnum.Equipe.ToString() + " (Pro League)" : entete + CompetitionTypeEnum.Equipe.ToString()) : entete + CompetitionTypeEnum.Individuel.ToString()) + "??";
    if (competition.IsEquipe())
    {
      int count = 0;
      foreach (Rencontre rencontre in DialogControleur.CS.Rencontres)
      {
        if (count > 0)
          trame += "**";
        // Each team entry reuses the current combat for level, teams and category. The bonus,
        // points and detail fields are computed without arguments, so every entry carries the
        // current combat's and rencontre's values, not values of its own.
        trame = trame + this.GetTrameCombatEquipe(rencontre, count) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) rencontre.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, rencontre);
        ++count;
      }
    }
    else
    {
      int count = 0;
      foreach (Combat combat in DialogControleur.CS.Combats)
      {
        if (count > 0)
          trame += "**";
        // Per individual entry, only the index, level, id, judokas, clock and category vary. The
        // score blocks again reflect the current combat.
        trame = trame + this.GetTrameCombat(combat, count) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) combat.tempsCombat)) + this.GetTrameCategorie(combat);
        ++count;
      }
    }
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends OSAEKOMI_DEBUT with the hold time in duration and the holding side passed to GetTime as
  /// the osaekomi field. A null current rencontre in a team event yields empty judoka blocks (id
  /// 0).
  /// </summary>
  public void EnvoieOsaekomiStart(TimeSpan duration, int judokaOsaekomi)
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    Competition competition = this.GetCompetition();
    // Comma frame layout shared by the event frames: mat, tag, timestamp "dd-MM-yyyy HH:mm:ss"
    // (local time), competition block, level and combat id, team1, team2, judoka1, judoka2,
    // bonus/points, details, clock, category, then a separating comma and the team score block.
    // Individual events fill the team slots with GetTrameEquipe(0).
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "OSAEKOMI_DEBUT" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value) + this.GetTrameParticipantInd(rencontre != null ? !rencontre.judoka1.HasValue ? 0 : rencontre.judoka1.Value : 0) + this.GetTrameParticipantInd(rencontre != null ? !rencontre.judoka2.HasValue ? 0 : rencontre.judoka2.Value : 0) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(duration, TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat), judokaOsaekomi.ToString()) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Same layout as OSAEKOMI_DEBUT but tagged OSAEKOMI_FIN. Here the team branch reads the current
  /// rencontre's judokas without checking it for null.
  /// </summary>
  public void EnvoieOsaekomiEnd(TimeSpan duration, int judokaOsaekomi)
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    Competition competition = this.GetCompetition();
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "OSAEKOMI_FIN" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value) + this.GetTrameParticipantInd(!rencontre.judoka1.HasValue ? 0 : rencontre.judoka1.Value) + this.GetTrameParticipantInd(!rencontre.judoka2.HasValue ? 0 : rencontre.judoka2.Value) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(duration, TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat), judokaOsaekomi.ToString()) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends PAUSE with the elapsed time in duration. The team ids and the combat time fall back to 0
  /// when no combat is current, and no osaekomi side is written.
  /// </summary>
  public void EnvoiePause(TimeSpan duration)
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    Competition competition = this.GetCompetition();
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "PAUSE" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat != null ? combat.participant1.Value : 0) + this.GetTrameEquipe(combat != null ? combat.participant2.Value : 0) + this.GetTrameParticipantInd(!rencontre.judoka1.HasValue ? 0 : rencontre.judoka1.Value) + this.GetTrameParticipantInd(!rencontre.judoka2.HasValue ? 0 : rencontre.judoka2.Value) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(duration, TimeSpan.FromSeconds((double) (DialogControleur.DC.GestionCombat.CurrentCombat == null ? 0 : DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat))) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends CONTINUER with the same content as PAUSE. Only the tag differs, so a receiver can pair
  /// the two by mat number.
  /// </summary>
  public void EnvoieContinuer(TimeSpan duration)
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    Competition competition = this.GetCompetition();
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "CONTINUER" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat != null ? combat.participant1.Value : 0) + this.GetTrameEquipe(combat != null ? combat.participant2.Value : 0) + this.GetTrameParticipantInd(!rencontre.judoka1.HasValue ? 0 : rencontre.judoka1.Value) + this.GetTrameParticipantInd(!rencontre.judoka2.HasValue ? 0 : rencontre.judoka2.Value) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(duration, TimeSpan.FromSeconds((double) (DialogControleur.DC.GestionCombat.CurrentCombat == null ? 0 : DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat))) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends SEL_REN only when a combat is current. It always uses the team layout with empty judoka
  /// blocks and passes true to GetTrameCombat, so the id field carries the current rencontre
  /// suffix.
  /// </summary>
  public void EnvoieRencontreSelectionne()
  {
    Combat currentCombat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (currentCombat == null)
      return;
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "SEL_REN" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(true) + this.GetTrameEquipe(currentCombat.participant1.Value) + this.GetTrameEquipe(currentCombat.participant2.Value) + this.GetTrameParticipantInd(0) + this.GetTrameParticipantInd(0) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends SEL when a fight is chosen, with a zero elapsed time and the combat's full time. In team
  /// events, a missing current rencontre gives empty judoka blocks.
  /// </summary>
  public void EnvoieCombatSelectionne()
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    Competition competition = this.GetCompetition();
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "SEL" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value) + this.GetTrameParticipantInd(rencontre != null ? !rencontre.judoka1.HasValue ? 0 : rencontre.judoka1.Value : 0) + this.GetTrameParticipantInd(rencontre != null ? !rencontre.judoka2.HasValue ? 0 : rencontre.judoka2.Value : 0) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends DEB at most once per CanDEB grant, and only while EnvoieOther is on.
  /// </summary>
  public void EnvoieDebutCombat()
  {
    if (!this._envoieOther || !this.CanDEB)
      return;
    // The permission is spent before the null check below, so a call made with no current combat
    // still blocks later DEB frames.
    this.CanDEB = false;
    Competition competition = this.GetCompetition();
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (combat == null)
      return;
    // In team events, the judokas come from GestionCombat.Judoka1 and Judoka2, not from the
    // current rencontre.
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "DEB" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka1.id) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka2.id) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends FIN while EnvoieOther is on. The optional winner id is only written at the end of team
  /// frames through GetTrameScoreEquipe.
  /// </summary>
  public void EnvoieFinCombat(int? vainqueur = null)
  {
    if (!this._envoieOther)
      return;
    Competition competition = this.GetCompetition();
    Combat currentCombat = DialogControleur.DC.GestionCombat.CurrentCombat;
    // The competition is resolved once, but the builders it calls resolve it again from the
    // current combat.
    string entete = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "FIN" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe());
    string trameParticipants = competition.IsEquipe() ? entete + this.GetTrameEquipe(currentCombat.participant1.Value) + this.GetTrameEquipe(currentCombat.participant2.Value) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka1.id) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka2.id) : entete + this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(currentCombat.participant1.Value) + this.GetTrameParticipantInd(currentCombat.participant2.Value);
    // For individual competitions, GetTrameScoreEquipe writes combat.vainqueur as the last field,
    // so the vainqueur argument only affects team frames.
    string trame = trameParticipants + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe(vainqueur);
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Entry point for individual score changes. It sends SCO only when EnvoieScore is on and the
  /// resolved competition is not a team one.
  /// </summary>
  public void EnvoieChangementScoreIndividuel()
  {
    if (!this._envoieScore || this.GetCompetition().IsEquipe())
      return;
    this.EnvoieChangementScore();
  }

  /// <summary>
  /// Team counterpart: it sends SCO only when EnvoieScore is on and the competition is a team one.
  /// Calling the wrong variant sends nothing.
  /// </summary>
  public void EnvoieChangementScoreEquipe()
  {
    if (!this._envoieScore || !this.GetCompetition().IsEquipe())
      return;
    this.EnvoieChangementScore();
  }

  /// <summary>
  /// Sends a bare connectivity message, with no separator between the text and the two-digit mat
  /// number, so mat 4 gives "TEST Tapis04". It is not gated by either switch.
  /// </summary>
  public void EnvoieTest()
  {
    string trame = "TEST Tapis";
    this._clientVideo.Send(trame + DialogControleur.DC.Tapis.ToString("00"));
  }

  /// <summary>
  /// Formats a rencontre side as three score digits, a dash and a penalty marker. For example,
  /// score 45, penalty 1 and a neutral state give "045-1".
  /// </summary>
  private string getScorePublicRencontre(int score, int penalite, int etat)
  {
    // Only the last two digits are reduced modulo 10. A score of 1234 gives centaines 12 and so
    // prints "1234".
    int centaines = score / 100;
    int dizaines = score / 10 % 10;
    int unites = score % 10;
    return centaines.ToString() + dizaines.ToString() + unites.ToString() + "-" + this.GetPenalites(etat, penalite);
  }

  /// <summary>
  /// The state takes precedence over the shido count. Avertissement, Matte, Hansokumake,
  /// Hansokumake_ND and HC map to A, M, X, F and H. Any other state prints the shido number.
  /// </summary>
  private string GetPenalites(int etat, int shido)
  {
    switch ((EtatCombattantEnum) etat)
    {
      case EtatCombattantEnum.Avertissement:
        return "A";
      case EtatCombattantEnum.Matte:
        return "M";
      case EtatCombattantEnum.Hansokumake:
        return "X";
      case EtatCombattantEnum.Hansokumake_ND:
        return "F";
      case EtatCombattantEnum.HC:
        return "H";
      default:
        return shido.ToString();
    }
  }

  /// <summary>
  /// Sends SUPP_COM for a removed combat while EnvoieScore is on. The frame stops after the combat
  /// id field, with no participant or score blocks.
  /// </summary>
  public void EnvoieSuppressionCombat(Combat combat, Rencontre rencontreDecisive)
  {
    if (combat == null)
      return;
    Competition competition = this.GetCompetition(combat);
    // The two empty fields after the timestamp occupy the positions where MODIF carries the two
    // side scores. The competition block and the Equipe flag are still resolved from the current
    // combat, not from the combat argument.
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "SUPP_COM" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + string.Empty + "," + string.Empty + "," + this.GetTrameInformationsCombat(combat) + this.GetTrameCombat(competition.IsEquipe(), combat, rencontreDecisive);
    // The frame is built before this check, so the lookups run even when score sending is off.
    if (!this._envoieScore)
      return;
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends one MODIF frame per rencontre in the list for the given combat. An empty list sends
  /// nothing, and a null combat is ignored.
  /// </summary>
  public void EnvoieRencontresModifiees(
    Combat combat,
    List<Rencontre> rencontres,
    bool scoreWithDecisif)
  {
    if (combat == null)
      return;
    // The competition is re-resolved inside the loop from the combat argument, once per rencontre.
    foreach (Rencontre rencontreModifiee in rencontres)
    {
      Competition competition = this.GetCompetition(combat);
      // The two fields after the timestamp are the edited rencontre's side scores from
      // getScorePublicRencontre, for example "010-0". The combat's team ids are read through
      // .Value, so this path expects both participants to be set.
      string entete = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "MODIF" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + this.getScorePublicRencontre(rencontreModifiee.score1, rencontreModifiee.penalite1, rencontreModifiee.etatJ1) + "," + this.getScorePublicRencontre(rencontreModifiee.score2, rencontreModifiee.penalite2, rencontreModifiee.etatJ2) + "," + this.GetTrameInformationsCombat(combat) + this.GetTrameCombat(competition.IsEquipe(), combat, rencontreModifiee) + this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value);
      // Bonus, details and category use the edited rencontre instead of the current one. Passing
      // the combat to GetTrameScoreEquipe makes the team totals come from the stored rencontres,
      // with decisive ones included only when scoreWithDecisif is true.
      string trame = (!rencontreModifiee.judoka1.HasValue ? entete + this.GetTrameParticipantInd(0) : entete + this.GetTrameParticipantInd(rencontreModifiee.judoka1.Value)) + (!rencontreModifiee.judoka2.HasValue ? this.GetTrameParticipantInd(0) : this.GetTrameParticipantInd(rencontreModifiee.judoka2.Value)) + this.getBonusIpponAndPointsEquipes(combat, rencontreModifiee) + this.getPointsDetailsCombattants(combat, rencontreModifiee) + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) combat.tempsCombat)) + this.GetTrameCategorie(combat, rencontreModifiee) + "," + this.GetTrameScoreEquipe(rencontreModifiee.vainqueur, combat, scoreWithDecisif);
      if (this._envoieScore)
        this._clientVideo.Send(trame);
    }
  }

  /// <summary>
  /// Builds SCO for the current combat. Individual events use the live score text, and team events
  /// use the rencontre-style public score. Either may be followed by the kinza count in
  /// parentheses.
  /// </summary>
  private void EnvoieChangementScore()
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (combat == null)
      return;
    Competition competition = this.GetCompetition();
    // A score frame carries its two side scores between the timestamp and the competition block,
    // each ending in a comma.
    string trame = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "SCO" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + ",";
    // Individual scores come from Score.GetScore(n, false). Team frames use
    // GetScorePublicRencontre(n) so both sides follow the digits-and-penalty style of MODIF
    // frames.
    if (!competition.IsEquipe())
    {
      trame += DialogControleur.DC.GestionCombat.GestionScore.Score.GetScore(1, false);
      if (competition.afficheKinzas)
        trame = trame + " (" + DialogControleur.DC.GestionCombat.GestionScore.Score.Kinza1.ToString() + ")";
      trame += ",";
      trame += DialogControleur.DC.GestionCombat.GestionScore.Score.GetScore(2, false);
      if (competition.afficheKinzas)
        trame = trame + " (" + DialogControleur.DC.GestionCombat.GestionScore.Score.Kinza2.ToString() + ")";
      trame += ",";
    }
    else
    {
      trame += DialogControleur.DC.GestionCombat.GestionScore.Score.GetScorePublicRencontre(1);
      if (competition.afficheKinzas)
        trame = trame + " (" + DialogControleur.DC.GestionCombat.GestionScore.Score.Kinza1.ToString() + ")";
      trame += ",";
      trame += DialogControleur.DC.GestionCombat.GestionScore.Score.GetScorePublicRencontre(2);
      if (competition.afficheKinzas)
        trame = trame + " (" + DialogControleur.DC.GestionCombat.GestionScore.Score.Kinza2.ToString() + ")";
      trame += ",";
    }
    // In team events, a missing GestionCombat judoka gives id 0 and thus an empty judoka block,
    // unlike EnvoieDebutCombat and EnvoieMedical, which dereference the judokas directly.
    trame = trame + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe()) + (competition.IsEquipe() ? this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka1 != null ? DialogControleur.DC.GestionCombat.Judoka1.id : 0) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka2 != null ? DialogControleur.DC.GestionCombat.Judoka2.id : 0) : this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value)) + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    // The switch is checked again here because EnvoieChangementScore is private and both callers
    // have already tested it. The whole frame is still built first.
    if (!this._envoieScore)
      return;
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// Sends MED with the side number given by the caller placed right after the timestamp. It needs
  /// a current combat and is not gated by either switch.
  /// </summary>
  public void EnvoieMedical(int judoka)
  {
    Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (combat == null)
      return;
    Competition competition = this.GetCompetition();
    string entete = "" + DialogControleur.DC.Tapis.ToString("00") + "," + "MED" + "," + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "," + judoka.ToString() + "," + this.GetTrameInformationsCombat() + this.GetTrameCombat(competition.IsEquipe());
    string trameParticipants = competition.IsEquipe() ? entete + this.GetTrameEquipe(combat.participant1.Value) + this.GetTrameEquipe(combat.participant2.Value) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka1.id) + this.GetTrameParticipantInd(DialogControleur.DC.GestionCombat.Judoka2.id) : entete + this.GetTrameEquipe(0) + this.GetTrameEquipe(0) + this.GetTrameParticipantInd(combat.participant1.Value) + this.GetTrameParticipantInd(combat.participant2.Value);
    string trame = trameParticipants + this.getBonusIpponAndPointsEquipes() + this.getPointsDetailsCombattants() + this.GetTime(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds((double) DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat)) + this.GetTrameCategorie(DialogControleur.DC.GestionCombat.CurrentCombat, DialogControleur.DC.GestionCombat.CurrentRencontre) + "," + this.GetTrameScoreEquipe();
    this._clientVideo.Send(trame);
  }

  /// <summary>
  /// INIT entry for an individual combat: 1-based index, level, "id##0", two empty team blocks,
  /// then both judokas. A null participant becomes id 0, which gives an empty block.
  /// </summary>
  private string GetTrameCombat(Combat combat, int indexCombat)
  {
    string trameCombat = string.Empty;
    string trameIndex = trameCombat + (indexCombat + 1).ToString() + ",";
    string niveau = this.getNiveau(combat);
    string trameNiveau = trameIndex + string.Format("{0,0}", niveau) + ",";
    // The "##" suffix carries a rencontre id. Individual combats have none, so it is always 0.
    string trameId = trameNiveau + combat.id.ToString() + "##0" + ",";
    string trameEquipes = trameId + this.GetTrameEquipe(0) + this.GetTrameEquipe(0);
    return trameEquipes + this.GetTrameParticipantInd(!combat.participant1.HasValue ? 0 : combat.participant1.Value) + this.GetTrameParticipantInd(!combat.participant2.HasValue ? 0 : combat.participant2.Value);
  }

  /// <summary>
  /// Turns combat.niveau into "number%%label". Level 1 gives 1 (FINALE), 2 gives 2, 3 gives 4, and
  /// 4 gives 8, which prints "8%%8 ème". Negative levels give "-1%%Poule " plus the reference.
  /// </summary>
  private string getNiveau(Combat combat)
  {
    // Level 0 gives Math.Pow(2, -1) = 0.5, which the cast truncates to 0. Only level 0 reaches the
    // reference-based labels below.
    int niveau = combat.niveau >= 0 ? (int) Math.Pow(2.0, (double) (combat.niveau - 1)) : -1;
    string libelle = string.Empty;
    if (niveau != -1)
    {
      switch (niveau)
      {
        case 1:
          libelle = "FINALE";
          break;
        case 2:
          libelle = "DEMI-FINALE";
          break;
        case 4:
          libelle = "QUART DE FINALE";
          break;
        default:
          // Powers of two above 4 print their rank number. For example, level 5 gives 16 and "16
          // ème".
          if (niveau > 0)
          {
            libelle = niveau.ToString() + " ème";
            break;
          }
          // With level 0, a reference starting with 3, 5 or 7 is labelled as a barrage followed by
          // the text OutilsTools.SubString returns for position 0, length 1.
          if (combat.reference.StartsWith("3") || combat.reference.StartsWith("5") || combat.reference.StartsWith("7"))
          {
            libelle = "Barrage " + OutilsTools.SubString(combat.reference, 0, 1);
            break;
          }
          // Only these two exact references are labelled as the third-place fight. Every other
          // level-0 reference falls through to "Repêchage".
          if (combat.reference == "2.1.1" || combat.reference == "2.1.2")
          {
            libelle = "Place de 3";
            break;
          }
          libelle = "Repêchage";
          break;
      }
    }
    else
      libelle = "Poule " + combat.reference;
    // The numeric rank stays in front so a receiver can sort, and "%%" separates it from the label
    // inside one comma field.
    return niveau.ToString() + "%%" + libelle;
  }

  /// <summary>
  /// INIT entry for one rencontre of a team match. Level and teams come from the current combat,
  /// and the id field is "combat##rencontre", with "-1" for a decisive rencontre.
  /// </summary>
  private string GetTrameCombatEquipe(Rencontre rencontre, int indexRencontre)
  {
    string trameCombatEquipe = string.Empty;
    string trameIndex = trameCombatEquipe + (indexRencontre + 1).ToString() + ",";
    string niveau = this.getNiveau(DialogControleur.DC.GestionCombat.CurrentCombat);
    string trameNiveau = trameIndex + string.Format("{0,0}", niveau) + ",";
    // rencontre.combat is the owning combat id, so every entry of one match shares the part before
    // "##".
    string trameId = trameNiveau + rencontre.combat.ToString() + "##" + this.getIdRencontre(rencontre) + ",";
    string trameEquipes = trameId + this.GetTrameEquipe(!DialogControleur.DC.GestionCombat.CurrentCombat.participant1.HasValue ? 0 : DialogControleur.DC.GestionCombat.CurrentCombat.participant1.Value) + this.GetTrameEquipe(!DialogControleur.DC.GestionCombat.CurrentCombat.participant2.HasValue ? 0 : DialogControleur.DC.GestionCombat.CurrentCombat.participant2.Value);
    return trameEquipes + this.GetTrameParticipantInd(!rencontre.judoka1.HasValue ? 0 : rencontre.judoka1.Value) + this.GetTrameParticipantInd(!rencontre.judoka2.HasValue ? 0 : rencontre.judoka2.Value);
  }

  /// <summary>
  /// Writes five comma-terminated fields: competition id, remoteId, nom, lieu and type. It returns
  /// an empty string, with no commas, when neither the argument nor the current combat exists,
  /// which shifts every later field.
  /// </summary>
  private string GetTrameInformationsCombat(Combat combat = null)
  {
    string trameInformationsCombat = string.Empty;
    if (combat == null)
      combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (combat == null)
      return "";
    // The combat argument only decides whether the block is empty. The competition itself is
    // resolved without it, from the current combat or the first listed one.
    Competition competition = this.GetCompetition();
    return trameInformationsCombat + competition.id.ToString() + "," + competition.remoteId.ToString() + "," + competition.nom + "," + competition.lieu + "," + (!competition.IsEquipe() ? CompetitionTypeEnum.Individuel.ToString() : (competition.IsProLeague() ? CompetitionTypeEnum.Equipe.ToString() + " (Pro League)" : CompetitionTypeEnum.Equipe.ToString())) + ",";
  }

  /// <summary>
  /// Writes a judoka block: id, remoteID, nom, prenom, club id, club nom and league short name. A
  /// missing judoka gives six empty fields, and a missing club or league blanks the rest.
  /// </summary>
  private string GetTrameParticipantInd(int participant)
  {
    string trame = "";
    Judoka judoka = null;
    // The judoka lookup runs while holding TimedLock on the Judokas collection's SyncRoot, the
    // same lock GetScoreEquipe takes for its winner lookups.
    using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Judokas as ICollection).SyncRoot))
      judoka = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == participant);
    if (judoka == null)
      return trame + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + ",";
    // string.Format with "{0,0}" has zero alignment, so it adds no padding and writes the value's
    // text (empty for null).
    trame = trame + string.Format("{0,0}", judoka.id) + "," + string.Format("{0,0}", judoka.remoteID) + "," + string.Format("{0,0}", judoka.nom) + "," + string.Format("{0,0}", judoka.prenom) + ",";
    Club club = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == judoka.club);
    // With no club, three empty fields stand in for club id, club name and league.
    if (club == null)
      return trame + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + ",";
    trame = trame + string.Format("{0,0}", club.id) + "," + string.Format("{0,0}", club.nom) + ",";
    Ligue ligue = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
    return ligue != null ? trame + string.Format("{0,0}", ligue.nomCourt) + "," : trame + string.Format("{0,0}", "") + ",";
  }

  /// <summary>
  /// Writes a team block: id, remoteId, libelle, club id, club nom and league short name. Callers
  /// pass 0 for individual events, which gives five empty fields as long as no Equipe has id 0.
  /// </summary>
  private string GetTrameEquipe(int equipe)
  {
    string trame = "";
    Equipe equipeTrouvee = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == equipe);
    // A missing team yields five empty fields, and a team without a club yields its three own
    // fields plus three empty ones.
    if (equipeTrouvee == null)
      return trame + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + ",";
    trame = trame + string.Format("{0,0}", equipeTrouvee.id) + "," + string.Format("{0,0}", equipeTrouvee.remoteId) + "," + string.Format("{0,0}", equipeTrouvee.libelle) + ",";
    Club club = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == equipeTrouvee.club);
    if (club == null)
      return trame + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + ",";
    trame = trame + string.Format("{0,0}", club.id) + "," + string.Format("{0,0}", club.nom) + ",";
    Ligue ligue = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
    return ligue != null ? trame + string.Format("{0,0}", ligue.nomCourt) + "," : trame + string.Format("{0,0}", "") + ",";
  }

  /// <summary>
  /// Team block variant with six empty fields when the team is missing. The found case has the same
  /// id, remoteId, libelle, club and league columns as GetTrameEquipe.
  /// </summary>
  private string GetTrameParticipantEqu(int participant)
  {
    string trameParticipantEqu = "";
    Equipe equipe = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == participant);
    if (equipe == null)
      return trameParticipantEqu + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + ",";
    trameParticipantEqu = trameParticipantEqu + string.Format("{0,0}", equipe.id) + "," + string.Format("{0,0}", equipe.remoteId) + "," + string.Format("{0,0}", equipe.libelle) + ",";
    Club club = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == equipe.club);
    if (club == null)
      return trameParticipantEqu + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + "," + string.Format("{0,0}", "") + ",";
    trameParticipantEqu = trameParticipantEqu + string.Format("{0,0}", club.id) + "," + string.Format("{0,0}", club.nom) + ",";
    Ligue ligue = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
    if (ligue == null)
      return trameParticipantEqu + string.Format("{0,0}", "") + ",";
    return trameParticipantEqu + string.Format("{0,0}", ligue.nomCourt) + ",";
  }

  /// <summary>
  /// Chooses the judoka or the team block for one participant id by the resolved competition's
  /// type.
  /// </summary>
  private string GetTrameParticipant(int participant)
  {
    return !this.GetCompetition().IsEquipe() ? this.GetTrameParticipantInd(participant) : this.GetTrameParticipantEqu(participant);
  }

  /// <summary>
  /// Writes the level field and the "combatId##suffix" field. The combat defaults to the current
  /// one, and the rencontre to the current rencontre unless an edited one is given.
  /// </summary>
  private string GetTrameCombat(bool for_sel_ren = false, Combat combat = null, Rencontre rencontreModifiee = null)
  {
    string trame = "";
    if (combat == null)
      combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    if (rencontreModifiee != null)
      rencontre = rencontreModifiee;
    // Individual combats always end in "##0". A null combat writes "0" in both fields.
    if (!this.GetCompetition().IsEquipe())
    {
      string trameNiveau = trame + (combat != null ? string.Format("{0,0}", this.getNiveau(combat)) : string.Format("{0,0}", 0)) + ",";
      trame = trameNiveau + (combat != null ? string.Format("{0,0}", (combat.id.ToString() + "##0")) : string.Format("{0,0}", 0)) + ",";
    }
    else
    {
      string trameNiveau = trame + (combat != null ? string.Format("{0,0}", this.getNiveau(combat)) : string.Format("{0,0}", 0)) + ",";
      // The suffix comes from the chosen rencontre only when for_sel_ren is true, and is "0"
      // otherwise. The event senders pass competition.IsEquipe(), so team frames carry the
      // rencontre id.
      trame = trameNiveau + (combat == null ? string.Format("{0,0}", 0) : (!for_sel_ren ? string.Format("{0,0}", (combat.id.ToString() + "##" + this.getIdRencontre(null))) : string.Format("{0,0}", (combat.id.ToString() + "##" + this.getIdRencontre(rencontre))))) + ",";
    }
    return trame;
  }

  /// <summary>
  /// Encodes the rencontre part of an id: "0" when there is none, "-1" for a decisive rencontre,
  /// and otherwise the rencontre's own id.
  /// </summary>
  private string getIdRencontre(Rencontre rencontre)
  {
    return rencontre == null ? "0" : (rencontre.estDecisif ? "-1" : rencontre.id.ToString());
  }

  /// <summary>
  /// Writes four fields: bonus1, points1, bonus2, points2. They are empty for individual events or
  /// when no rencontre applies, and the bonus stays 0 outside Pro League.
  /// </summary>
  private string getBonusIpponAndPointsEquipes(
    Combat combat = null,
    Rencontre rencontreModifiee = null)
  {
    string trame = "";
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    if (combat == null)
      combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    if (rencontreModifiee != null)
      rencontre = rencontreModifiee;
    Competition competition = this.GetCompetition();
    // The rencontre only decides whether the fields are filled. Points and bonus are computed for
    // the whole combat by noyau.Outils from each team id.
    if (competition.IsEquipe())
    {
      if (rencontre == null)
      {
        trame = trame + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + ",";
      }
      else
      {
        int bonus1 = 0;
        int bonus2 = 0;
        // Ippon bonuses are only looked up for Pro League competitions.
        if (competition.IsProLeague())
        {
          bonus1 = noyau.Outils.getBonusIpponCombat(combat, combat != null ? combat.participant1.Value : 0);
          bonus2 = noyau.Outils.getBonusIpponCombat(combat, combat != null ? combat.participant2.Value : 0);
        }
        // getPointsCombat is called with true as its third argument for both teams. A null combat
        // passes team id 0.
        trame = trame + bonus1.ToString() + "," + noyau.Outils.getPointsCombat(combat, combat != null ? combat.participant1.Value : 0, true).ToString() + "," + bonus2.ToString() + "," + noyau.Outils.getPointsCombat(combat, combat != null ? combat.participant2.Value : 0, true).ToString() + ",";
      }
    }
    else
      trame = trame + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + ",";
    return trame;
  }

  /// <summary>
  /// Writes per-fighter detail fields. Individual events give score1, score2, Ippon1, Shido1,
  /// Ippon2, Shido2. Non-Pro-League team events give two three-digit rencontre scores and the four
  /// live counts. Pro League team events give only the four counts.
  /// </summary>
  private string getPointsDetailsCombattants(
    Combat combat = null,
    Rencontre rencontreModifiee = null)
  {
    string trame = "";
    if (combat == null)
      combat = DialogControleur.DC.GestionCombat.CurrentCombat;
    Rencontre rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
    if (rencontreModifiee != null)
      rencontre = rencontreModifiee;
    Competition competition = this.GetCompetition();
    // The individual branch mixes the stored combat scores with live counts from
    // GestionScore.Score. Everything is empty when no combat exists.
    if (!competition.IsEquipe())
      return trame + (combat != null ? combat.score1.ToString() : string.Empty) + "," + (combat != null ? combat.score2.ToString() : string.Empty) + "," + (combat != null ? DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1.ToString() : string.Empty) + "," + (combat != null ? DialogControleur.DC.GestionCombat.GestionScore.Score.Shido1.ToString() : string.Empty) + "," + (combat != null ? DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2.ToString() : string.Empty) + "," + (combat != null ? DialogControleur.DC.GestionCombat.GestionScore.Score.Shido2.ToString() : string.Empty) + ",";
    // A team event without a rencontre gives six empty fields, whatever the Pro League setting.
    if (rencontre == null)
      return trame + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + ",";
    if (!competition.IsProLeague())
    {
      int score1 = 0;
      int score2 = 0;
      // A winner that is neither judoka counts as a draw and uses CalculScoreWithEgalite. If
      // vainqueur and judoka1 are both null, nullable equality treats them as equal and the
      // judoka1 branch runs instead.
      if (rencontre.vainqueur != rencontre.judoka1 && rencontre.vainqueur != rencontre.judoka2)
      {
        score1 = rencontre.CalculScoreWithEgalite(1);
        score2 = rencontre.CalculScoreWithEgalite(2);
      }
      else if (rencontre.vainqueur == rencontre.judoka1)
      {
        score1 = rencontre.CalculeScore();
        score2 = rencontre.CalculeScorePerdant();
      }
      else if (rencontre.vainqueur == rencontre.judoka2)
      {
        score1 = rencontre.CalculeScorePerdant();
        score2 = rencontre.CalculeScore();
      }
      // With reglementEquipe 1, the rencontre scores are forced to "000". The same setting drops
      // points from GetScoreEquipe's output.
      if (DialogControleur.DC.ServerData.competition.reglementEquipe == 1)
      {
        score1 = 0;
        score2 = 0;
      }
      trame = trame + score1.ToString("000") + "," + score2.ToString("000") + ",";
    }
    // Each side's ippon count is shown only when the opposite side's state is Ippon or WazaAri,
    // and otherwise reads "0". Shido counts are always shown.
    trame = trame + (DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant2 == EtatCombattantEnum.Ippon || DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant2 == EtatCombattantEnum.WazaAri ? DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1.ToString() : "0") + "," + DialogControleur.DC.GestionCombat.GestionScore.Score.Shido1.ToString() + "," + (DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant1 == EtatCombattantEnum.Ippon || DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant1 == EtatCombattantEnum.WazaAri ? DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2.ToString() : "0") + "," + DialogControleur.DC.GestionCombat.GestionScore.Score.Shido2.ToString() + ",";
    return trame;
  }

  /// <summary>
  /// Writes three fields: the osaekomi side (empty when not given), the elapsed duration and the
  /// combat time, both in TimeSpan's default text form, so 240 seconds prints "00:04:00".
  /// </summary>
  private string GetTime(TimeSpan duration, TimeSpan tempsCombat, string judokaOsaekomi = null)
  {
    string trame = "";
    string trameOsaekomi = trame + (string.IsNullOrEmpty(judokaOsaekomi) ? string.Empty : judokaOsaekomi) + ",";
    // Pro League forces the combat time to 300000 ms, which prints "00:05:00", whatever
    // tempsCombat says.
    if (this.GetCompetition().IsProLeague())
      tempsCombat = TimeSpan.FromMilliseconds(300000.0);
    string trameDuree = trameOsaekomi + duration.ToString() + ",";
    return trameDuree + tempsCombat.ToString() + ",";
  }

  /// <summary>
  /// Writes weight, event name and phase type, with no trailing comma, since the callers add one
  /// before the team score block. It returns an empty string when the combat, phase or event is not
  /// found.
  /// </summary>
  private string GetTrameCategorie(Combat combat, Rencontre rencontre = null)
  {
    string trameCategorie = "";
    if (combat == null)
      return trameCategorie;
    Competition competition = this.GetCompetition();
    Phase phase = DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == combat.phase);
    if (phase == null)
      return trameCategorie;
    if (!competition.IsEquipe())
    {
      Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == phase.epreuve);
      if (epreuve == null)
        return trameCategorie;
      CategoriePoids categoriePoids = DialogControleur.DC.ServerData.Categories.CPoids.FirstOrDefault(o => o.id == epreuve.categoriePoids);
      string input = string.Empty;
      if (categoriePoids != null)
      {
        input = categoriePoids.nom;
        // The pattern takes the first sign followed by digits and appends "kg", so a name
        // containing "-73" becomes "-73kg". The character class also accepts "|" as the sign.
        if (new Regex("([\\+|\\-]{1}[0-9]+)").IsMatch(input))
          input = new Regex("([\\+|\\-]{1}[0-9]+)").Match(input).Value + "kg";
      }
      else
      {
        input = epreuve.nom;
        if (new Regex("([\\+|\\-]{1}[0-9]+)").IsMatch(input))
          input = new Regex("([\\+|\\-]{1}[0-9]+)").Match(input).Value + "kg";
      }
      // Phase type 2 is reported as Repêchage. Every other value is reported as
      // Elimination_Directe.
      trameCategorie = trameCategorie + input + "," + epreuve.nom + "," + (phase.typePhase == 2 ? TypePhaseEnum.Repêchage.ToString() : TypePhaseEnum.Elimination_Directe.ToString());
    }
    else
    {
      Epreuve_Equipe epreuveEquipe = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == phase.epreuve);
      if (epreuveEquipe == null)
        return trameCategorie;
      string libelle = epreuveEquipe.libelle;
      if (new Regex("([\\+|\\-]{1}[0-9]+)").IsMatch(libelle))
        libelle = new Regex("([\\+|\\-]{1}[0-9]+)").Match(libelle).Value + "kg";
      string poids = string.Empty;
      // The weight comes from the rencontre's CatePoids, matched against individual event ids. The
      // category name or event name is used unchanged here, without the regex.
      if (rencontre != null)
      {
        Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == rencontre.CatePoids);
        if (epreuve != null)
        {
          CategoriePoids categoriePoids = DialogControleur.DC.ServerData.Categories.CPoids.FirstOrDefault(o => o.id == epreuve.categoriePoids);
          if (categoriePoids != null)
            poids = categoriePoids.nom;
          else
            poids = epreuve.nom;
        }
      }
      // "kg" is always appended, so a team frame with no rencontre weight shows just "kg".
      trameCategorie = trameCategorie + poids + "kg" + "," + libelle + "," + (phase.typePhase == 2 ? TypePhaseEnum.Repêchage.ToString() : TypePhaseEnum.Elimination_Directe.ToString());
    }
    return trameCategorie;
  }

  /// <summary>
  /// Totals a team match from its stored rencontres as victories and points for side 1 or 2. For
  /// example, 2 wins and 20 points give "2v.020", or "2v" when reglementEquipe is not 0. Any other
  /// side number gives an empty string.
  /// </summary>
  public string GetScoreEquipe(int judoka, Combat combat, bool scoreWithDecisif)
  {
    if (combat == null)
      return "";
    IList<Rencontre> rencontres;
    using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Rencontres as ICollection).SyncRoot))
    {
      // The rencontres are copied with ToList while the lock is held, so the loop below runs on a
      // snapshot. Decisive rencontres count only when scoreWithDecisif is true.
      if (scoreWithDecisif)
        rencontres = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == combat.id).ToList();
      else
        rencontres = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == combat.id && !o.estDecisif).ToList();
    }
    int victoires1 = 0;
    int victoires2 = 0;
    int points1 = 0;
    int points2 = 0;
    // Each rencontre looks up its winner under the Judokas lock to learn which team the winner
    // belongs to.
    foreach (Rencontre rencontre in rencontres)
    {
      Judoka vainqueur = null;
      using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Judokas as ICollection).SyncRoot))
        vainqueur = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(p => p.id == rencontre.vainqueur);
      // No winning judoka means a draw. Both sides add CalculScoreWithEgalite, and no victory is
      // counted.
      if (vainqueur == null)
      {
        points1 += rencontre.CalculScoreWithEgalite(1);
        points2 += rencontre.CalculScoreWithEgalite(2);
      }
      else
      {
        // The winner's team is compared with each participant. The winner gets a victory and
        // CalculeScore, and the other side gets CalculeScorePerdant. A winner belonging to neither
        // team adds nothing.
        if (vainqueur.equipe == combat.participant1)
        {
          ++victoires1;
          points1 += rencontre.CalculeScore();
          points2 += rencontre.CalculeScorePerdant();
        }
        if (vainqueur.equipe == combat.participant2)
        {
          ++victoires2;
          points2 += rencontre.CalculeScore();
          points1 += rencontre.CalculeScorePerdant();
        }
      }
    }
    // Points are padded to three digits. For example, side 1 with 1 win and 7 points under
    // reglementEquipe 0 gives "1v.007".
    return judoka == 1 ? (DialogControleur.DC.ServerData.competition.reglementEquipe == 0 ? victoires1.ToString() + "v." + points1.ToString("000") : victoires1.ToString() + "v") : (judoka == 2 ? (DialogControleur.DC.ServerData.competition.reglementEquipe == 0 ? victoires2.ToString() + "v." + points2.ToString("000") : victoires2.ToString() + "v") : "");
  }

  /// <summary>
  /// Writes the closing five fields: team1 name, team1 score, team2 name, team2 score and winner.
  /// With no combat, all five are empty. Individual events leave the first four empty and end with
  /// combat.vainqueur.
  /// </summary>
  private string GetTrameScoreEquipe(
    int? vainqueur = null,
    Combat combat = null,
    bool scoreWithDecisif = false)
  {
    string scoreEquipe = "";
    Competition competition = this.GetCompetition();
    bool combatFourni = true;
    // combatFourni records whether the caller passed a combat. That decides between stored totals
    // from GetScoreEquipe and the live GestionScore values.
    if (combat == null)
    {
      combat = DialogControleur.DC.GestionCombat.CurrentCombat;
      combatFourni = false;
    }
    // No trailing comma follows this block, because it is the last part of every frame that uses
    // it.
    if (combat == null)
      return scoreEquipe + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty;
    // The vainqueur argument is ignored here. The winner comes from the combat itself, and a null
    // value prints as an empty string.
    if (!competition.IsEquipe())
      return scoreEquipe + string.Empty + "," + string.Empty + "," + string.Empty + "," + string.Empty + "," + combat.vainqueur.ToString();
    Equipe equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.participant1);
    Equipe equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.participant2);
    scoreEquipe = scoreEquipe + (equipe1 == null ? string.Empty : equipe1.libelle) + ",";
    // An explicit combat, as in MODIF frames, uses totals recomputed from stored rencontres. The
    // current combat uses the live score text, or "0" when no Score object exists.
    if (combatFourni)
      scoreEquipe = scoreEquipe + this.GetScoreEquipe(1, combat, scoreWithDecisif) + ",";
    else
      scoreEquipe = scoreEquipe + (DialogControleur.DC.GestionCombat.GestionScore.Score == null ? "0" : DialogControleur.DC.GestionCombat.GestionScore.Score.GetScore(1, true)) + ",";
    scoreEquipe = scoreEquipe + (equipe2 == null ? string.Empty : equipe2.libelle) + ",";
    if (combatFourni)
      scoreEquipe = scoreEquipe + this.GetScoreEquipe(2, combat, scoreWithDecisif) + ",";
    else
      scoreEquipe = scoreEquipe + (DialogControleur.DC.GestionCombat.GestionScore.Score == null ? "0" : DialogControleur.DC.GestionCombat.GestionScore.Score.GetScore(2, true)) + ",";
    // The winner id is written only when given, as in FIN frames for team events. Otherwise the
    // last field stays empty.
    return vainqueur.HasValue ? scoreEquipe + vainqueur.ToString() : scoreEquipe + string.Empty;
  }
}
