/*
 * Produces printable competition documents. Exporter picks a private export routine from the
 * current export type. Each routine asks ExportJudo, or ExportXML for diplomas and participation
 * sheets, to write one document per selected event, phase or mat, and collects their base file
 * names. Exporter then copies its options onto the shared PDF exporter and merges those names into
 * one PDF. Excel, error-list and extranet exports leave that path early. The routines rewrite the
 * type, margin, orientation and regeneration fields, which Exporter and GetFileName read
 * afterwards, so the order of these steps matters.
 */
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using Tools.Struct;
using KernelImpl;
using System.Xml;

namespace AppPrint.Export
{
    /// <summary>
    /// One instance keeps its option fields and its PDF exporter between calls, so values changed
    /// by one export carry into the next call on the same object.
    /// </summary>
    public class Exportation
    {
        #region Properties

        /// <summary>
        /// Selects the routine in Exporter. The routines overwrite it with the precise document
        /// type they produce, so after a call it can hold that last type rather than the value set
        /// through Type.
        /// </summary>
        private ExportEnum _type = ExportEnum.ResultatAll;
        /// <summary>
        /// Has no property. Only the diploma and participation routines change it, to false, and
        /// Exporter copies it onto the PDF exporter.
        /// </summary>
        private bool _margin = true;
        private bool _withLogo = false;
        private bool _landscape = false;

        private Competition _competition = null;
        /// <summary>
        /// Events to export, looped over by most routines. An empty list yields no per-event
        /// documents; for fight sheets it switches to one sheet per mat instead.
        /// </summary>
        private List<i_vue_epreuve_interface> _epreuves = new List<i_vue_epreuve_interface>();
        /// <summary>
        /// When empty, each event's phases are taken from DC.Deroulement.Phases. Otherwise only the
        /// entries of this list whose epreuve equals the event id are used.
        /// </summary>
        private List<Phase> _phases = new List<Phase>();
        /// <summary>
        /// Null keeps every mat in the per-mat fight-sheet loop. A value keeps only that mat number
        /// there, and it is also passed on to the fight-sheet and dispatch exports.
        /// </summary>
        private int? _tapis = null;

        /// <summary>
        /// An empty list applies no filter. Otherwise a per-mat fight sheet is produced only for
        /// mats whose numero appears in the list.
        /// </summary>
        private List<TapisStruct> _listTapis = new List<TapisStruct>();
        /// <summary>
        /// Passed unchanged to the participant and weigh-in exports.
        /// </summary>
        private int _type_pesee = 2;

        /// <summary>
        /// _login, _mdp and _structure must all be non-blank for ExporterToExtranet to call the
        /// upload.
        /// </summary>
        private string _login = "";
        private string _mdp = "";
        private string _structure = "";
		/// <summary>
		/// A non-empty value routes PeseeClub exports to MyExporterPesee, which receives it as its
		/// equipeLib argument.
		/// </summary>
		private string _exportPeseeClub = "";
		/// <summary>
		/// Background path given to the PDF exporter only for diploma and participation documents.
		/// </summary>
		private string _fond = ConstantFile.ExportStyleDiplome_dir + "Diplome_1";

        /// <summary>
        /// Progress callback taking a step, a total and a message. Each routine checks it for null
        /// and skips it in background mode.
        /// </summary>
        public OutilsTools.MontreInformation1 MI1 = null;
        /// <summary>
        /// Called with true before the Excel save dialog and before the extranet upload. Called
        /// with false once the PDF is built, unless running in background.
        /// </summary>
        public OutilsTools.MontreInformation2 MI2 = null;

        /// <summary>
        /// When true, documents are rebuilt even if their .html file already exists. Several
        /// routines set it to true themselves, while the diploma and participation routines reset
        /// it to false.
        /// </summary>
        private bool _forceRegeneration = false;
        /// <summary>
        /// Suppresses the MI1 progress calls and the closing MI2 call, and is copied onto the PDF
        /// exporter.
        /// </summary>
        private bool _background = false;

        #endregion


        /// <summary>
        /// Single PDF builder reused for every call. Its settings are overwritten in Exporter, and
        /// earlier in the diploma and participation routines, before each use.
        /// </summary>
        private ExportPDF export = new ExportPDF_EVO();


        #region Getters/Setters

        /// <summary>
        /// ExportType value.
        /// </summary>
        public ExportEnum Type
        {
            // Read after Exporter returns, this gives the type the last routine set, which may
            // differ from the one assigned. For instance, FeuilleCombat becomes FeuilleCombatPoule
            // or FeuilleCombatTableau when events are selected.
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }


        /// <summary>
        /// WithLogo value
        /// </summary>
        public bool WithLogo
        {
            get
            {
                return _withLogo;
            }
            set
            {
                _withLogo = value;
            }
        }


        /// <summary>
        /// Landscape value.
        /// </summary>
        public bool Landscape
        {
            // Also chooses the _L or _P suffix in GetFileName, so changing it between calls
            // changes which cached .html files are found.
            get
            {
                return _landscape;
            }
            set
            {
                _landscape = value;
            }
        }


        /// <summary>
        /// Epreuves value.
        /// </summary>
        public List<i_vue_epreuve_interface> Epreuves
        {
            get
            {
                return _epreuves;
            }
            set
            {
                _epreuves = value;
            }
        }


        /// <summary>
        /// Competition value.
        /// </summary>
        public Competition Competition
        {
            get
            {
                return _competition;
            }
            set
            {
                _competition = value;
            }
        }

        /// <summary>
        /// Type de pesee.
        /// </summary>
        public int TypePesee
        {
            get
            {
                return _type_pesee;
            }
            set
            {
                _type_pesee = value;
            }
        }



        /// <summary>
        /// Login value.
        /// </summary>
        public string Login
        {
            get
            {
                return _login;
            }
            set
            {
                _login = value;
            }
        }


        /// <summary>
        /// Mdp value.
        /// </summary>
        public string Mdp
        {
            get
            {
                return _mdp;
            }
            set
            {
                _mdp = value;
            }
        }


        /// <summary>
        /// Structure value.
        /// </summary>
        public string Structure
        {
            get
            {
                return _structure;
            }
            set
            {
                _structure = value;
            }
        }


        /// <summary>
        /// Fond value.
        /// </summary>
        public string Fond
        {
            get
            {
                return _fond;
            }
            set
            {
                _fond = value;
            }
        }


        /// <summary>
        /// Phases value.
        /// </summary>
        public List<Phase> Phases
        {
            get
            {
                return _phases;
            }
            set
            {
                _phases = value;
            }
        }


        /// <summary>
        /// Tapis value.
        /// </summary>
        public int? Tapis
        {
            get
            {
                return _tapis;
            }
            set
            {
                _tapis = value;
            }
        }


        /// <summary>
        /// ListTapis value.
        /// </summary>
        public List<TapisStruct> ListTapis
        {
            get
            {
                return _listTapis;
            }
            set
            {
                _listTapis = value;
            }
        }


        /// <summary>
        /// ForceRegeneration value.
        /// </summary>
        public bool ForceRegeneration
        {
            get
            {
                return _forceRegeneration;
            }
            set
            {
                _forceRegeneration = value;
            }
        }


        /// <summary>
        /// Background value.
        /// </summary>
        public bool Background
        {
            get
            {
                return _background;
            }
            set
            {
                _background = value;
            }
        }

		/// <summary>
		/// ExportPeseeClub value.
		/// </summary>
		public string ExportPeseeClub
		{
			get
			{
				return _exportPeseeClub;
			}
			set
			{
				_exportPeseeClub = value;
			}
		}

        #endregion


        #region Methods

        /// <summary>
        /// Returns the path from export.ToPDF for document types. For the Excel and error exports
        /// it returns the chosen workbook path, which is empty if the save dialog was cancelled.
        /// For the extranet upload it returns an empty string.
        /// </summary>
        public string Exporter(JudoData DC)
        {
            List<string> files = new List<string>();

            // Each case only fills files with base names without the .html extension. The PDF
            // settings are applied after the switch so that they see the fields the routine
            // changed; a type with no case leaves files empty.
            switch (_type)
            {
                case ExportEnum.ParticipantGroupes:
                    files = ExporterParticipants(DC);
                    break;
                case ExportEnum.PeseeClub:
                    // A non-empty club label selects the club-specific weigh-in export over the
                    // general one.
                    if (_exportPeseeClub != "")
                    {
                        files = this.MyExporterPesee(_exportPeseeClub, DC);
                    }
                    else
                    {
                        files = this.ExporterPesee(DC);
                    }
                    break;
                case ExportEnum.ParticipantEpreuve:
                    files = this.ExporterParticipants(DC); break;
                case ExportEnum.PeseeEpreuve:
                    files = this.ExporterPesee(DC); break;
                case ExportEnum.RepartitionPouleEpreuve:
                    files = this.ExporterPoule(DC);
                    break;
                case ExportEnum.RepartitionPouleCompetition:
                    files = this.ExporterPoule(DC);
                    break;
                case ExportEnum.RepartitionRepartition:
                    files = this.ExporterPouleRepartition(DC);
                    break;
                case ExportEnum.FeuilleCombat:
                    files = this.ExporterFeuilleCombat(DC);
                    break;
                case ExportEnum.ResultatShiaijo:
                    files = this.ExporterResultat(DC);
                    break;
                case ExportEnum.ResultatPouleEpreuve:
                    files = this.ExporterResultat(DC);
                    break;
                case ExportEnum.ResultatPouleShiaijoEpreuve:
                    files = this.ExporterResultat(DC);
                    break;
                case ExportEnum.ResultatTableauEpreuve:
                    files = this.ExporterResultat(DC);
                    break;
                case ExportEnum.ResultatAll:
                    files = this.ExporterResultat(DC);
                    break;
                case ExportEnum.ClassementFinalEpreuve:
                    files = this.ExporterClassementFinal(DC); break;
                case ExportEnum.ClassementFinalCompetition:
                    files = this.ExporterClassementFinal(DC); break;
                case ExportEnum.ClassementPouleEpreuve:
                    files = ExporterClassementPoule(DC); break;
                case ExportEnum.DiplomeEpreuve:
                    files = ExporterDiplome(DC); break;
                case ExportEnum.ParticipationEpreuve:
                    files = ExporterParticipation(DC); break;
                case ExportEnum.Dispatch:
                    files = ExporterDispatch(DC); break;
                case ExportEnum.RapportAdmin:
                    files = ExporterRapportAdmin(DC); break;
                case ExportEnum.RapportSportif:
                    files = ExporterRapportSportif(DC); break;
                case ExportEnum.RapportSelection:
                    files = ExporterRapportSelection(DC); break;
                case ExportEnum.GradeChampion:
                    files = ExporterRelationGrCh(DC); break;
                case ExportEnum.Excel:
                    // The Excel, error and extranet cases return here, skipping the PDF settings,
                    // ToPDF and the closing MI2 call.
                    return ExporterExcel(DC);
                case ExportEnum.ExportErreurFile:
                    return ExporterErreur(DC);
                case ExportEnum.ToExtranet:
                    ExporterToExtranet(DC); return "";

            }

            // Copied after the routine ran. After a diploma or participation export, _margin has
            // become false, _landscape true and _forceRegeneration false, and these values reach
            // the PDF exporter.
            export.Margin = this._margin;
            // Competition-wide pool distribution and shiaijo pool results are always landscape,
            // whatever Landscape says. Their file names still carry the suffix chosen from
            // _landscape.
            export.Landscape = this._landscape || _type == ExportEnum.RepartitionPouleCompetition || _type == ExportEnum.ResultatPouleShiaijoEpreuve;
            export.Regenere = this._forceRegeneration;
            export.Background = this._background;
            export.Withlogo = this._withLogo;
            // The background is sent only for the diploma and participation types; every other
            // type gets an empty one.
            export.Fond = _type == ExportEnum.DiplomeEpreuve || _type == ExportEnum.ParticipationEpreuve ? _fond : "";
            export.Type = this._type;

            export.MI1 = this.MI1;
            // Blank names are dropped here, such as the one ExporterResultat adds for a phase that
            // is neither a pool nor a table.
            string res = export.ToPDF(files.Where(o => !string.IsNullOrWhiteSpace(o)).ToList());

            if (!_background && MI2 != null)
            {
                MI2(false, "Export ...");
            }

            return res;
        }
        #endregion

        #region Exports
        /// <summary>
        /// Writes one participant list covering all selected events and always rebuilds it, with no
        /// .html cache check.
        /// </summary>
        private List<string> ExporterParticipants(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();

            // Keeps ParticipantGroupes when that was requested and maps every other type,
            // ParticipantEpreuve from the switch, to ParticipantEpreuve.
            bool old = (_type == ExportEnum.ParticipantGroupes);
            _type = old ? ExportEnum.ParticipantGroupes : ExportEnum.ParticipantEpreuve;

            // With exactly one event, that event's id and name go into the directory. With none or
            // several, GetFileName builds the path without an event part.
            string fileName = this.GetFileName(_epreuves.Count == 1 ? _epreuves.FirstOrDefault() : null,null,null, _type);
            ExportJudo.ExportParticipant(_epreuves.Cast<i_vue_epreuve_interface>().ToList(),null, DC, _type_pesee, _type, fileName);
            files.Add(fileName);

            if (!_background && MI1 != null)
            {
                // Reports step 1 on a scale of 2; the single-file routines all use this scale.
                MI1(++i, 2, "Préparation export ...");
            }

            // Ensures Exporter passes Regenere as true to the PDF exporter for the list just
            // rewritten.
            _forceRegeneration = true;

            return files;
        }
		/// <summary>
		/// Writes one weigh-in list for all selected events and always rebuilds it. Unlike the
		/// participant routine, it leaves _type unchanged.
		/// </summary>
		private List<string> ExporterPesee(JudoData DC)
		{
			this._forceRegeneration = true;
			int i = 0;

			List<string> files = new List<string>();

			// True only for PeseeClub, since the PeseeEpreuve case also reaches this routine.
			bool old = (_type == ExportEnum.PeseeClub);

			string fileName = this.GetFileName(_epreuves.Count == 1 ? _epreuves.FirstOrDefault() : null, null,null, _type);
			ExportJudo.ExportPesee(_epreuves.Cast<i_vue_epreuve_interface>().ToList(), DC, _type_pesee, old, _type, fileName);
			files.Add(fileName);

			if (!_background && MI1 != null)
			{
				MI1(++i, 2, "Préparation export ...");
			}

			_forceRegeneration = true;

			return files;
		}
		/// <summary>
		/// Follows the same flow as ExporterPesee, except that ExportJudo.MyExportPesee also
		/// receives equipeLib, the non-empty _exportPeseeClub value from Exporter.
		/// </summary>
		private List<string> MyExporterPesee(string equipeLib, JudoData DC)
		{
			this._forceRegeneration = true;
			int i = 0;

			List<string> files = new List<string>();

			bool old = (_type == ExportEnum.PeseeClub);

			string fileName = this.GetFileName(_epreuves.Count == 1 ? _epreuves.FirstOrDefault() : null, null,null, _type);
			ExportJudo.MyExportPesee(_epreuves.Cast<i_vue_epreuve_interface>().ToList(), DC, _type_pesee, old, _type, fileName, equipeLib);
			files.Add(fileName);

			if (!_background && MI1 != null)
			{
				MI1(++i, 2, "Préparation export ...");
			}

			_forceRegeneration = true;

			return files;
		}

		/// <summary>
		/// Writes one distribution document per pool phase of each event, reusing an existing .html
		/// file unless regeneration is forced.
		/// </summary>
		private List<string> ExporterPouleRepartition(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();
            List<Phase> phaseRepartition = DC.Deroulement.Phases.ToList();
            // This initial list is replaced for each event inside the loop.
            List<Phase> phases = DC.Deroulement.Phases.ToList();
            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                // Example: with _phases empty and event id 4, every phase of event 4 in the
                // competition is taken. With _phases holding phases of events 4 and 9, only the
                // event-4 entries of _phases are taken.
                if (_phases.Count == 0)
                {
                    phases = phaseRepartition.Where(o => o.epreuve == epreuve.id).ToList();
                }
                else
                {
                    phases = _phases.Where(o => o.epreuve == epreuve.id).ToList();
                }
                foreach (Phase phase in phases)
                {
                    // Phases of any other type produce nothing in this routine.
                    if (phase.typePhase == 1) // Poule
                    {
                        _type = ExportEnum.RepartitionRepartition;
                        string fileName = this.GetFileName(epreuve, phase,null, _type);

                        // Cache check: a file named with the base name plus .html is reused unless
                        // _forceRegeneration is set. The name is still added to files either way.
                        if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                        {
                            ExportJudo.ExportPouleRepartition(epreuve, phase, DC, _type, fileName);
                        }

                        files.Add(fileName);
                    }
                }

                if (!_background && MI1 != null)
                {
                    // Progress counts events up to half of a scale twice their number, so 3 events
                    // report 1/6, 2/6 and 3/6.
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }

            return files;
        }
        /// <summary>
        /// With no events selected, builds one fight sheet per mat. Otherwise it builds one sheet
        /// per phase of each selected event.
        /// </summary>
        private List<string> ExporterFeuilleCombat(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();

            if (_epreuves.Count == 0)
            {
                // Mats are numbered from 1 to nbTapis inclusive.
                for (int tapis = 1; tapis <= DC.competition.nbTapis; tapis++)
                {
                    // Example: nbTapis 4, _tapis null and _listTapis holding numbers 2 and 4 give
                    // sheets for mats 2 and 4 only. _tapis 3 with an empty list gives mat 3 only.
                    if (_tapis != null && _tapis != tapis)
                    {
                        continue;
                    }
                    if (!_listTapis.Count.Equals(0) && _listTapis.Where(o => o.numero.Equals(tapis)).Count().Equals(0))
                    {
                        continue;
                    }
                    //Export concerne les tapis

                    _type = ExportEnum.FeuilleCombat;

                    string fileName = this.GetFileName(null, null, tapis, _type);

                    if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                    {
                        ExportJudo.ExportFeuilleCombat(DC, null, null, tapis, _type, fileName);
                    }

                    files.Add(fileName);
                }
            }

            // Runs whether or not the per-mat loop above ran; with no events, the loop below does
            // nothing.
            List<Phase> phasefeuilleCombat = DC.Deroulement.Phases.ToList();
            List<Phase> feuilleCombat;
            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                feuilleCombat = null;
                if (_phases.Count == 0)
                {
                    feuilleCombat = phasefeuilleCombat.Where(o => o.epreuve == epreuve.id).ToList();
                }
                else
                {
                    feuilleCombat = _phases.Where(o => o.epreuve == epreuve.id).ToList();
                }

                foreach (Phase phase in feuilleCombat)
                {
                    // Every phase that is not a table (typePhase 2) gets the pool sheet type.
                    // Unlike the pool and result routines, the phases are not reordered here.
                    _type = ExportEnum.FeuilleCombatPoule;
                    if (phase.typePhase == 2)
                    {
                        _type = ExportEnum.FeuilleCombatTableau;
                    }

                    string fileName = this.GetFileName(epreuve, phase,null, _type);

                    if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                    {
                        // Passes _tapis, which may be null, alongside the event and phase.
                        ExportJudo.ExportFeuilleCombat(DC, epreuve, phase, this._tapis, _type, fileName);
                    }

                    files.Add(fileName);
                }

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }

            return files;
        }
        /// <summary>
        /// Writes one pool document per pool phase of each event, in ascending precedent order.
        /// </summary>
        private List<string> ExporterPoule(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();
            List<Phase> phasesPoules = DC.Deroulement.Phases.ToList();
            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                List<Phase> phases = null;
                if (_phases.Count == 0)
                {
                    phases = phasesPoules.Where(o => o.epreuve == epreuve.id).ToList();
                }
                else
                {
                    phases = _phases.Where(o => o.epreuve == epreuve.id).ToList();
                }
                // Ordering by precedent decides the order of the names in files, and so the order
                // handed to ToPDF.
                foreach (Phase phase in phases.OrderBy(o => o.precedent))
                {
                    if (phase.typePhase == 1) // Poule
                    {
                        // RepartitionPouleEpreuve is kept, and anything else,
                        // RepartitionPouleCompetition from the switch, stays competition-wide. The
                        // flag old tells ExportJudo which of the two applies, and Exporter later
                        // forces the competition variant to landscape.
                        bool old = _type == ExportEnum.RepartitionPouleEpreuve;
                        _type = old ? ExportEnum.RepartitionPouleEpreuve : ExportEnum.RepartitionPouleCompetition;

                        string fileName = this.GetFileName(epreuve, phase,null, _type);
                        if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                        {
                            ExportJudo.ExportPouleCompetition(epreuve, phase, DC, old, _type, fileName);
                        }

                        files.Add(fileName);
                    }
                }

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }

            return files;
        }
        /// <summary>
        /// Writes results per phase of each event: pool results for typePhase 1, table results for
        /// typePhase 2, and an empty name for any other phase type.
        /// </summary>
        private List<string> ExporterResultat(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();
            List<Phase> phasesresult = DC.Deroulement.Phases.ToList();
            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                List<Phase> phases = null;
                if (_phases.Count == 0)
                {
                    phases = phasesresult.Where(o => o.epreuve == epreuve.id).ToList();
                }
                else
                {
                    phases = _phases.Where(o => o.epreuve == epreuve.id).ToList();
                }
                foreach (Phase phase in phases.OrderBy(o => o.precedent))
                {
                    string fileName = "";
                    if (phase.typePhase == 1) // Poule
                    {
                        _type = ExportEnum.ResultatPouleEpreuve;
                        // Shiai competitions use the shiaijo pool layout, which Exporter then
                        // prints in landscape.
                        if (DC.competition.IsShiai())
                        {
                            _type = ExportEnum.ResultatPouleShiaijoEpreuve;
                        }
                        fileName = this.GetFileName(epreuve, phase,null, _type);

                        if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                        {
                            ExportJudo.ExportPouleResultat(epreuve, phase, DC, _type, fileName);
                        }
                    }
                    else if (phase.typePhase == 2) // Tableau
                    {
                        _type = ExportEnum.ResultatTableauEpreuve;
                        fileName = this.GetFileName(epreuve, phase,null, _type);

                        if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                        {
                            // The table export also receives _landscape, unlike the pool result
                            // export above.
                            ExportJudo.ExportTableauCompetition(epreuve, phase, DC, _type, fileName, this._landscape);
                        }
                    }
                    // Added even when empty; Exporter filters blank names out before building the
                    // PDF.
                    files.Add(fileName);
                }

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }

            return files;
        }

        /// <summary>
        /// Writes one final ranking per event, with no phase part in the file name. It is cached on
        /// the .html file like the other per-event routines.
        /// </summary>
        private List<string> ExporterClassementFinal(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();

            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                _type = ExportEnum.ClassementFinalEpreuve;
                string fileName = this.GetFileName(epreuve, null, null, _type);

                if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                {
                    ExportJudo.ExportClassementFinal(epreuve, DC, _type, fileName);
                }

                files.Add(fileName);

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }

            return files;
        }

        /// <summary>
        /// Writes one ranking document per pool phase of each event, in ascending precedent order;
        /// non-pool phases are skipped.
        /// </summary>
        private List<string> ExporterClassementPoule(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();
            List<Phase> phasesclassp = DC.Deroulement.Phases.ToList();
            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                List<Phase> phases = null;
                if (_phases.Count == 0)
                {
                    phases = phasesclassp.Where(o => o.epreuve == epreuve.id).ToList();
                }
                else
                {
                    phases = _phases.Where(o => o.epreuve == epreuve.id).ToList();
                }
                foreach (Phase phase in phases.OrderBy(o => o.precedent))
                {
                    if (phase.typePhase == 1) // Poule
                    {
                        _type = ExportEnum.ClassementPouleEpreuve;
                        string fileName = this.GetFileName(epreuve, phase,null, _type);

                        if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
                        {
                            ExportJudo.ExportClassementPoule(epreuve, phase, DC, _type, fileName);
                        }

                        files.Add(fileName);
                    }
                }

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }

            return files;
        }

        /// <summary>
        /// Builds diplomas through ExportXML and calls the PDF exporter directly for each event.
        /// That is why the exporter is configured before the loop and not only in Exporter.
        /// </summary>
        private List<string> ExporterDiplome(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();

            this.export.Margin = _margin;
            this.export.Landscape = _landscape;
            this.export.Regenere = _forceRegeneration;
            this.export.Background = _background;
            this.export.Withlogo = _withLogo;
            this.export.Fond = this._fond;
            this.export.Type = this._type;

            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                _type = ExportEnum.DiplomeEpreuve;
                string fileName = this.GetFileName(epreuve, null, null, _type);
                // Each event gets its own XML document, extended with club data before rendering.
                XmlDocument xdoc = ExportXML.CreateDocumentEpreuve(DC, epreuve);
                ExportXML.AddClubs(ref xdoc, DC);
                this.export.ToPDFClassement(xdoc, fileName);
                files.Add(fileName);

                if (!_background && MI1 != null)
                {
                    // Progress uses a scale of the event count plus one, so 2 events report 1/3
                    // and 2/3.
                    MI1(++i, _epreuves.Count + 1, "Préparation export ...");
                }
            }

            // These resets persist on the instance. Exporter then passes margin false, landscape
            // true and regeneration false, and later calls keep _L file names until Landscape is
            // set again.
            _margin = false;
            _landscape = true;
            _forceRegeneration = false;

            return files;
        }

        /// <summary>
        /// Follows the same flow as ExporterDiplome, except that ToPDFParticipation is used and the
        /// name it returns, not fileName, goes into the list.
        /// </summary>
        private List<string> ExporterParticipation(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();
            this.export.Margin = _margin;
            this.export.Landscape = _landscape;
            this.export.Regenere = _forceRegeneration;
            this.export.Background = _background;
            this.export.Withlogo = _withLogo;
            this.export.Fond = this._fond;
            this.export.Type = this._type;

            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                _type = ExportEnum.ParticipationEpreuve;
                string fileName = this.GetFileName(epreuve, null, null, _type);
                XmlDocument xdoc = ExportXML.CreateDocumentEpreuve(DC, epreuve);
                ExportXML.AddClubs(ref xdoc, DC);
                string result = export.ToPDFParticipation(xdoc, fileName);
                files.Add(result);

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count + 1, "Préparation export ...");
                }
            }

            _margin = false;
            _landscape = true;
            _forceRegeneration = false;

            return files;
        }

        /// <summary>
        /// Writes one dispatch document for the whole competition, passing _tapis. It is reused
        /// from its .html file unless regeneration is forced.
        /// </summary>
        private List<string> ExporterDispatch(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();

            _type = ExportEnum.Dispatch;
            string fileName = this.GetFileName(null, null, null, _type);

            if (_forceRegeneration || !System.IO.File.Exists(fileName + ".html"))
            {
                ExportJudo.ExportDispatch(DC, _tapis, _type, fileName);
            }

            files.Add(fileName);

            if (!_background && MI1 != null)
            {
                MI1(++i, 2, "Préparation export ...");
            }

            return files;
        }

        /// <summary>
        /// Always rebuilds the administrative report, with no cache check. It hands ExportJudo the
        /// Competition property rather than DC.competition, and _forceRegeneration stays true for
        /// Exporter.
        /// </summary>
        private List<string> ExporterRapportAdmin(JudoData DC)
        {
            _forceRegeneration = true;
            int i = 0;

            List<string> files = new List<string>();

            _type = ExportEnum.RapportAdmin;
            string fileName = this.GetFileName(null, null, null, _type);

            ExportJudo.ExportRapportAdministratif(DC, _competition, _type, fileName);
            files.Add(fileName);

            if (!_background && MI1 != null)
            {
                MI1(++i, 2, "Préparation export ...");
            }

            _forceRegeneration = true;

            return files;
        }

        /// <summary>
        /// Follows the same flow as the administrative report, using ExportRapportSportif.
        /// </summary>
        private List<string> ExporterRapportSportif(JudoData DC)
        {
            _forceRegeneration = true;
            int i = 0;

            List<string> files = new List<string>();

            _type = ExportEnum.RapportSportif;

            string fileName = this.GetFileName(null, null, null, _type);
            ExportJudo.ExportRapportSportif(DC, _competition, _type, fileName);
            files.Add(fileName);

            if (!_background && MI1 != null)
            {
                MI1(++i, 2, "Préparation export ...");
            }

            _forceRegeneration = true;

            return files;
        }

        /// <summary>
        /// Writes one selection report per event, always rebuilt; _forceRegeneration is left true
        /// for Exporter.
        /// </summary>
        private List<string> ExporterRapportSelection(JudoData DC)
        {
            _forceRegeneration = true;
            int i = 0;

            List<string> files = new List<string>();

            foreach (i_vue_epreuve_interface epreuve in _epreuves)
            {
                _type = ExportEnum.RapportSelection;
                string fileName = this.GetFileName(epreuve, null,null, _type);

                ExportJudo.ExportSelection(epreuve, DC, _type, fileName);
                files.Add(fileName);

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }
            _forceRegeneration = true;

            return files;
        }

        /// <summary>
        /// Writes one ExportGradeChamp document per event, always rebuilt, with no cache check.
        /// </summary>
        private List<string> ExporterRelationGrCh(JudoData DC)
        {
            int i = 0;

            List<string> files = new List<string>();

            // The foreach casts each element to vue_epreuve, so an event of another
            // i_vue_epreuve_interface type throws InvalidCastException.
            foreach (vue_epreuve epreuve in _epreuves)
            {
                _type = ExportEnum.GradeChampion;
                string fileName = this.GetFileName(epreuve, null,null, _type);

                ExportJudo.ExportGradeChamp(epreuve, DC, _type, fileName);
                files.Add(fileName);

                if (!_background && MI1 != null)
                {
                    MI1(++i, _epreuves.Count * 2, "Préparation export ...");
                }
            }
            _forceRegeneration = true;

            return files;
        }

        /// <summary>
        /// Asks for a destination through the save dialog and writes the competition XML as a
        /// workbook only if a path was chosen. The returned path is empty after a cancel.
        /// </summary>
        private string ExporterExcel(JudoData DC)
        {
            string fileDest = this.GetFileExcel();
            if (!string.IsNullOrEmpty(fileDest))
            {
                ExportXLS.exportation(ExportXML.ExportCompetition(DC, this._competition), fileDest);
            }
            return fileDest;
        }
        /// <summary>
        /// Follows the same flow as ExporterExcel but writes the error workbook through
        /// exportationErreurs.
        /// </summary>
        private string ExporterErreur(JudoData DC)
        {
            string fileDest = this.GetFileExcel();
            if (!string.IsNullOrEmpty(fileDest))
            {
                ExportXLS.exportationErreurs(ExportXML.ExportCompetition(DC, this._competition), fileDest);
            }
            return fileDest;
        }

        /// <summary>
        /// Builds the competition XML first, then uploads it only if _login, _mdp and _structure
        /// are all non-blank. Otherwise an alert asks the user to fill them in and nothing is sent.
        /// </summary>
        private void ExporterToExtranet(JudoData DC)
        {
            MI2(true, "Préparation export ...");
            XmlDocument statistiques = null;

            statistiques = ExportXML.ExportCompetition(DC, _competition);

            if (string.IsNullOrWhiteSpace(_login) || string.IsNullOrWhiteSpace(_mdp) || string.IsNullOrWhiteSpace(_structure))
            {
                string message = "Pour envoyer les résultats sur l'extranet, il faut que les champs login, mdp et structure soient renseignés.\nVeuillez les renseigner.";
                LogTools.Alert(message, "Attention", "OK");
            }
            else
            {
                ApiTools.ExportToExtranet(_login, _mdp, _structure, statistiques);
            }
        }
        #endregion


        #region Functions

        /// <summary>
        /// Shows a save dialog filtered to .xlsx and returns the chosen path, or an empty string
        /// when no file was chosen.
        /// </summary>
        private string GetFileExcel()
        {
            string file = "";

            MI2(true, "Préparation export ...");

            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.DefaultExt = ".xlsx";
            sfd.Filter = "Fichier Excel |*.xlsx";

            // ShowDialog returns a nullable bool, and only an explicit true counts as a choice;
            // false and null both leave file empty.
            bool? result = sfd.ShowDialog();
            if (result == true)
            {
                file = sfd.FileName;
            }

            return file;
        }
        /// <summary>
        /// Builds the extension-less path used both for the .html cache checks and for the list
        /// handed to ToPDF.
        /// </summary>
        private string GetFileName(i_vue_epreuve_interface epreuve, Phase phase,int? tapis, ExportEnum type)
        {
            string epreuveRep = epreuve != null ? epreuve.id + "_" + epreuve.nom : null;
            string competitionRep = this._competition != null ? this._competition.nom : null;

            string directory = ExportTools.getDirectory(false, epreuveRep, competitionRep);
            // The phase id is appended directly to the type prefix with no separator.
            string fileName = ExportTools.getFileName(type) + (phase != null ? phase.id.ToString() : "");
            
            // Example: prefix X, phase 7 in state 5, no mat and portrait give X7_P_V. No phase,
            // mat 3 and landscape give X_3_L.
            fileName += (tapis != null ? "_"+tapis.ToString() : "");
            fileName += (this._landscape ? "_L" : "_P");
            // Phase state 5 adds _V and any other state adds _C. A phase that changes state
            // therefore gets a new file name and is regenerated on the next cached call.
            fileName += (phase != null ? (phase.etat == 5 ? "_V" : "_C") : "");
            // Slashes are replaced only in the file part; the directory from ExportTools is used
            // as returned.
            string fullFileName = directory + "/" + fileName.Replace("/", "_");
            return fullFileName;
        }

        #endregion

    }
}
