-- Schéma de la base d'une compétition (SQL Server / LocalDB).
-- Exécuté par OutilsDataBase.MiseAJourShemaBD, lot par lot : chaque lot peut être rejoué sur une base existante.
IF OBJECT_ID(N'dbo.Arbitre', N'U') IS NULL
CREATE TABLE [dbo].[Arbitre] (
    [licence] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    [prenom] nvarchar(max) NULL,
    [naissance] datetime2 NOT NULL,
    [sexe] bit NOT NULL,
    [modification] bit NOT NULL,
    [clubId] int NOT NULL,
    [club] nvarchar(max) NULL,
    [comite] nvarchar(max) NULL,
    [ligue] nvarchar(max) NULL,
    [pays] int NOT NULL,
    [niveau] int NOT NULL,
    [present] bit NOT NULL,
    [remoteID] nvarchar(max) NULL,
    [id] int IDENTITY(1,1) NOT NULL,
    [estResponsable] bit NOT NULL,
    CONSTRAINT [PK_Arbitre] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Ceintures', N'U') IS NULL
CREATE TABLE [dbo].[Ceintures] (
    [id] int NOT NULL,
    [nom] nvarchar(max) NULL,
    [ordre] nvarchar(max) NULL,
    [remoteId] nvarchar(max) NULL,
    [couleur1] nvarchar(max) NULL,
    [couleur2] nvarchar(max) NULL,
    CONSTRAINT [PK_Ceintures] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Club', N'U') IS NULL
CREATE TABLE [dbo].[Club] (
    [id] nvarchar(50) NOT NULL,
    [nomCourt] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    [comite] nvarchar(max) NULL,
    [ligue] nvarchar(max) NULL,
    CONSTRAINT [PK_Club] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Comite', N'U') IS NULL
CREATE TABLE [dbo].[Comite] (
    [id] nvarchar(50) NOT NULL,
    [code] nvarchar(max) NULL,
    [ligue] nvarchar(50) NOT NULL,
    [secteur] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    CONSTRAINT [PK_Comite] PRIMARY KEY ([id], [ligue])
);
--GO
IF OBJECT_ID(N'dbo.Commissaire', N'U') IS NULL
CREATE TABLE [dbo].[Commissaire] (
    [licence] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    [prenom] nvarchar(max) NULL,
    [naissance] datetime2 NOT NULL,
    [sexe] bit NOT NULL,
    [categorie] int NOT NULL,
    [modification] bit NOT NULL,
    [club] nvarchar(max) NULL,
    [comite] nvarchar(max) NULL,
    [ligue] nvarchar(max) NULL,
    [pays] int NOT NULL,
    [clubID] nvarchar(max) NULL,
    [present] bit NOT NULL,
    [remoteID] nvarchar(max) NULL,
    [id] int IDENTITY(1,1) NOT NULL,
    [estResponsable] bit NOT NULL,
    CONSTRAINT [PK_Commissaire] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Competition', N'U') IS NULL
CREATE TABLE [dbo].[Competition] (
    [id] int IDENTITY(1,1) NOT NULL,
    [nom] nvarchar(max) NULL,
    [date] datetime2 NOT NULL,
    [lieu] nvarchar(max) NULL,
    [siteInternet] nvarchar(max) NULL,
    [remoteId] nvarchar(max) NULL,
    [codeAcces] nvarchar(max) NULL,
    [type] int NOT NULL,
    [type2] int NOT NULL,
    [discipline] nvarchar(max) NULL,
    [nbTapis] int NOT NULL,
    [tempsCombat] int NOT NULL,
    [niveau] int NOT NULL,
    [couleur1] nvarchar(max) NULL,
    [couleur2] nvarchar(max) NULL,
    [version] nvarchar(max) NULL,
    [formule] int NOT NULL,
    [isRandomCombat] bit NOT NULL,
    [afficheCSA] int NOT NULL,
    [afficheKinzas] bit NOT NULL,
    [afficheAnimationVainqueur] bit NOT NULL,
    [dureeAnimationVainqueur] int NOT NULL,
    [updatePointsRGC] bit NOT NULL,
    [reglementEquipe] int NOT NULL,
    [estPayante] bit NOT NULL,
    [EstPara] bit NOT NULL,
    CONSTRAINT [PK_Competition] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Delegue', N'U') IS NULL
CREATE TABLE [dbo].[Delegue] (
    [id] int IDENTITY(1,1) NOT NULL,
    [nom] nvarchar(max) NULL,
    [prenom] nvarchar(max) NULL,
    [telephone] nvarchar(max) NULL,
    [mail] nvarchar(max) NULL,
    [fonction] nvarchar(max) NULL,
    [commentaires] nvarchar(max) NULL,
    CONSTRAINT [PK_Delegue] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Epreuve', N'U') IS NULL
CREATE TABLE [dbo].[Epreuve] (
    [id] int IDENTITY(1,1) NOT NULL,
    [nom] nvarchar(max) NULL,
    [debut] datetime2 NOT NULL,
    [fin] datetime2 NOT NULL,
    [remoteID] nvarchar(max) NULL,
    [competition] int NOT NULL,
    [categoriePoids] int NOT NULL,
    [poidsMin] int NOT NULL,
    [poidsMax] int NOT NULL,
    [ceintureMin] int NOT NULL,
    [ceintureMax] int NOT NULL,
    [anneeMin] int NOT NULL,
    [anneeMax] int NOT NULL,
    [sexe] int NOT NULL,
    [categorieAge] int NOT NULL,
    [epreuve_equipe] int NOT NULL,
    CONSTRAINT [PK_Epreuve] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Epreuve_Equipe', N'U') IS NULL
CREATE TABLE [dbo].[Epreuve_Equipe] (
    [id] int IDENTITY(1,1) NOT NULL,
    [libelle] nvarchar(max) NULL,
    [type] int NOT NULL,
    [debut] datetime2 NOT NULL,
    [fin] datetime2 NOT NULL,
    [remoteID] nvarchar(max) NULL,
    [competition] int NOT NULL,
    [ceintureMin] int NOT NULL,
    [ceintureMax] int NOT NULL,
    [anneeMin] int NOT NULL,
    [anneeMax] int NOT NULL,
    [categorieAge] int NOT NULL,
    [epreuveRef] int NOT NULL,
    CONSTRAINT [PK_Epreuve_Equipe] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.EpreuveJudoka', N'U') IS NULL
CREATE TABLE [dbo].[EpreuveJudoka] (
    [epreuve] int NOT NULL,
    [judoka] int NOT NULL,
    [etat] int NOT NULL,
    [classement] int NOT NULL,
    [id] int IDENTITY(1,1) NOT NULL,
    [serie] int NOT NULL,
    [serie2] int NOT NULL,
    [observation] int NOT NULL,
    [points] int NOT NULL,
    CONSTRAINT [PK_EpreuveJudoka] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Feuille', N'U') IS NULL
CREATE TABLE [dbo].[Feuille] (
    [id] int IDENTITY(1,1) NOT NULL,
    [repechage] bit NOT NULL,
    [source1] int NOT NULL,
    [source2] int NOT NULL,
    [reference] nvarchar(max) NULL,
    [ref1] nvarchar(max) NULL,
    [ref2] nvarchar(max) NULL,
    [typeSource] bit NOT NULL,
    [numero] int NOT NULL,
    [ordre] int NOT NULL,
    [pere] int NOT NULL,
    [classement1] int NOT NULL,
    [classement2] int NOT NULL,
    [niveau] int NOT NULL,
    [combat] int NULL,
    [phase] int NOT NULL,
    CONSTRAINT [PK_Feuille] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.GestionTemps', N'U') IS NULL
CREATE TABLE [dbo].[GestionTemps] (
    [CateAge] int NOT NULL,
    [sexe] bit NOT NULL,
    [tempsCombat] int NOT NULL,
    [tempsRecuperation] int NOT NULL,
    [tempsHippon] int NOT NULL,
    [tempsWazaAri] int NOT NULL,
    [tempsYuko] int NOT NULL,
    [goldenScore] int NOT NULL,
    [discipline] nvarchar(max) NULL,
    [tempsRecupFinal] int NOT NULL,
    CONSTRAINT [PK_GestionTemps] PRIMARY KEY ([CateAge], [sexe])
);
--GO
IF OBJECT_ID(N'dbo.Groupe_Combats', N'U') IS NULL
CREATE TABLE [dbo].[Groupe_Combats] (
    [id] int IDENTITY(1,1) NOT NULL,
    [numero] int NOT NULL,
    [decoupage] int NOT NULL,
    [tapis] int NOT NULL,
    [libelle] nvarchar(max) NULL,
    [horaire_debut] datetime2 NULL,
    [horaire_fin] datetime2 NULL,
    CONSTRAINT [PK_Groupe_Combats] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Judoka', N'U') IS NULL
CREATE TABLE [dbo].[Judoka] (
    [id] int IDENTITY(1,1) NOT NULL,
    [licence] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    [prenom] nvarchar(max) NULL,
    [ceinture] int NOT NULL,
    [naissance] datetime2 NOT NULL,
    [sexe] bit NOT NULL,
    [categorie] int NOT NULL,
    [poids] int NOT NULL,
    [modification] bit NOT NULL,
    [club] nvarchar(max) NULL,
    [pays] int NOT NULL,
    [poidsMesure] int NOT NULL,
    [datePesee] datetime2 NOT NULL,
    [present] bit NOT NULL,
    [etat] int NOT NULL,
    [passeport] bit NOT NULL,
    [modeControle] int NOT NULL,
    [modePesee] int NOT NULL,
    [remoteID] nvarchar(max) NULL,
    [ajoute] bit NOT NULL,
    [equipe] int NOT NULL,
    [qualifieE0] int NOT NULL,
    [qualifieE1] int NOT NULL,
    [statutPaiement] nvarchar(max) NULL,
    [autoriseCombattre] bit NOT NULL,
    CONSTRAINT [PK_Judoka] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Ligue', N'U') IS NULL
CREATE TABLE [dbo].[Ligue] (
    [id] nvarchar(50) NOT NULL,
    [code] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    [nomCourt] nvarchar(max) NULL,
    CONSTRAINT [PK_Ligue] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.MetaFormule', N'U') IS NULL
CREATE TABLE [dbo].[MetaFormule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [libelle] nvarchar(max) NULL,
    [minJudoka] int NOT NULL,
    [maxJudoka] int NOT NULL,
    [ordre] int NOT NULL,
    CONSTRAINT [PK_MetaFormule] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.MetaPhase', N'U') IS NULL
CREATE TABLE [dbo].[MetaPhase] (
    [id] int IDENTITY(1,1) NOT NULL,
    [metaFormule] int NOT NULL,
    [typePhase] int NOT NULL,
    [ordre] int NOT NULL,
    [nbJudokaParPoule] int NOT NULL,
    [nbQualifies] int NOT NULL,
    [niveauRechage] int NOT NULL,
    [bresilien] int NOT NULL,
    [niveauRepeches] int NOT NULL,
    [pouleClassement] bit NOT NULL,
    CONSTRAINT [PK_MetaPhase] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Pays', N'U') IS NULL
CREATE TABLE [dbo].[Pays] (
    [id] int IDENTITY(1,1) NOT NULL,
    [code] int NOT NULL,
    [abr2] nvarchar(max) NULL,
    [abr3] nvarchar(max) NULL,
    [AbrF] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    CONSTRAINT [PK_Pays] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Phase', N'U') IS NULL
CREATE TABLE [dbo].[Phase] (
    [id] int IDENTITY(1,1) NOT NULL,
    [libelle] nvarchar(max) NULL,
    [typePhase] int NOT NULL,
    [nbPoules] int NOT NULL,
    [niveauRepechage] int NOT NULL,
    [bresilien] bit NOT NULL,
    [precedent] int NOT NULL,
    [suivant] int NOT NULL,
    [niveauRepeches] int NOT NULL,
    [etat] int NOT NULL,
    [nbJudoka] int NOT NULL,
    [nbQualifieMin] int NOT NULL,
    [nbQualifieMax] int NOT NULL,
    [nbJudokaPoule] int NOT NULL,
    [barrage3] bit NOT NULL,
    [barrage5] bit NOT NULL,
    [barrage7] bit NOT NULL,
    [epreuve] int NULL,
    [nbCombatsFinalistes] int NOT NULL,
    [nbCombatsTotal] int NOT NULL,
    [ecartement] int NOT NULL,
    [date] datetime2 NULL,
    [niveauRepechage2] int NOT NULL,
    [niveauRepeches2] int NOT NULL,
    [linkTab] bit NOT NULL,
    [isEquipe] bit NOT NULL,
    CONSTRAINT [PK_Phase] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Phase_Decoupage', N'U') IS NULL
CREATE TABLE [dbo].[Phase_Decoupage] (
    [id] int IDENTITY(1,1) NOT NULL,
    [phase] int NOT NULL,
    [decoupage_finales] int NOT NULL,
    [decoupage_tableau] int NOT NULL,
    [decoupage_poule] int NOT NULL,
    CONSTRAINT [PK_Phase_Decoupage] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Rencontre', N'U') IS NULL
CREATE TABLE [dbo].[Rencontre] (
    [id] int IDENTITY(1,1) NOT NULL,
    [judoka1] int NULL,
    [judoka2] int NULL,
    [score1] int NOT NULL,
    [score2] int NOT NULL,
    [penalite1] int NOT NULL,
    [penalite2] int NOT NULL,
    [etatJ1] int NOT NULL,
    [etatJ2] int NOT NULL,
    [details] nvarchar(max) NULL,
    [programmation] datetime2 NOT NULL,
    [debut] datetime2 NOT NULL,
    [fin] datetime2 NOT NULL,
    [temps] float NOT NULL,
    [etat] int NOT NULL,
    [arbitre1] int NOT NULL,
    [arbitre2] int NOT NULL,
    [arbitre3] int NOT NULL,
    [vainqueur] int NULL,
    [combat] int NULL,
    [CatePoids] int NOT NULL,
    [ippon1] int NOT NULL,
    [ippon2] int NOT NULL,
    [estDecisif] bit NOT NULL,
    CONSTRAINT [PK_Rencontre] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Combat', N'U') IS NULL
CREATE TABLE [dbo].[Combat] (
    [id] int IDENTITY(1,1) NOT NULL,
    [numero] int NOT NULL,
    [phase] int NOT NULL,
    [niveau] int NOT NULL,
    [etat] int NOT NULL,
    [tapis] int NOT NULL,
    [groupe] int NOT NULL,
    [positionJ1] int NOT NULL,
    [positionJ2] int NOT NULL,
    [arbitre1] int NOT NULL,
    [arbitre2] int NOT NULL,
    [arbitre3] int NOT NULL,
    [score1] int NOT NULL,
    [score2] int NOT NULL,
    [kinza1] int NOT NULL,
    [kinza2] int NOT NULL,
    [penalite1] int NOT NULL,
    [penalite2] int NOT NULL,
    [etatJ1] int NOT NULL,
    [etatJ2] int NOT NULL,
    [nbVictoire1] int NOT NULL,
    [nbVictoire2] int NOT NULL,
    [participant1] int NULL,
    [participant2] int NULL,
    [vainqueur] int NULL,
    [first_rencontre] int NULL,
    [reference] nvarchar(max) NULL,
    [details] nvarchar(max) NULL,
    [programmation] datetime2 NOT NULL,
    [debut] datetime2 NOT NULL,
    [fin] datetime2 NOT NULL,
    [temps] float NOT NULL,
    [virtuel] bit NOT NULL,
    CONSTRAINT [PK_Combat] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Poule', N'U') IS NULL
CREATE TABLE [dbo].[Poule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [numero] int NOT NULL,
    [phase] int NOT NULL,
    [etat] int NOT NULL,
    [nbparticipant] int NOT NULL,
    CONSTRAINT [PK_Poule] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.CategorieAge', N'U') IS NULL
CREATE TABLE [dbo].[CategorieAge] (
    [id] int NOT NULL,
    [anneeMin] int NOT NULL,
    [anneeMax] int NOT NULL,
    [ordre] int NOT NULL,
    [nom] nvarchar(max) NULL,
    [remoteId] nvarchar(max) NULL,
    CONSTRAINT [PK_CategorieAge] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Participant', N'U') IS NULL
CREATE TABLE [dbo].[Participant] (
    [id] int IDENTITY(1,1) NOT NULL,
    [judoka] int NOT NULL,
    [phase] int NOT NULL,
    [ranking] int NOT NULL,
    [classementAvant] int NOT NULL,
    [classementFinal] int NOT NULL,
    [qualifie] bit NOT NULL,
    [position] int NOT NULL,
    [ordreTirage] int NOT NULL,
    [poule] int NOT NULL,
    [positionOriginal] int NOT NULL,
    [nbVictoires] int NOT NULL,
    [nbVictoiresInd] int NOT NULL,
    [cumulPoints] int NOT NULL,
    [dernierCombat] datetime2 NULL,
    [cumulPointsGRCH] int NOT NULL,
    CONSTRAINT [PK_Participant] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Secteur', N'U') IS NULL
CREATE TABLE [dbo].[Secteur] (
    [id] nvarchar(50) NOT NULL,
    [nom] nvarchar(max) NULL,
    [nomCourt] nvarchar(max) NULL,
    CONSTRAINT [PK_Secteur] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.CategoriePoids', N'U') IS NULL
CREATE TABLE [dbo].[CategoriePoids] (
    [id] int NOT NULL,
    [categorieAge] int NOT NULL,
    [sexe] int NOT NULL,
    [poidsMin] int NOT NULL,
    [poidsMax] int NOT NULL,
    [ordre] nvarchar(max) NULL,
    [nom] nvarchar(max) NULL,
    [remoteId] nvarchar(max) NULL,
    [discipline] nvarchar(max) NULL,
    [equipe] bit NOT NULL,
    [shiai] bit NOT NULL,
    [EstPara] bit NOT NULL,
    [EstUtilise] bit NOT NULL,
    CONSTRAINT [PK_CategoriePoids] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.Equipe', N'U') IS NULL
CREATE TABLE [dbo].[Equipe] (
    [id] int IDENTITY(1,1) NOT NULL,
    [libelle] nvarchar(max) NULL,
    [club] nvarchar(max) NULL,
    [comite] nvarchar(max) NULL,
    [ligue] nvarchar(max) NULL,
    [pays] int NOT NULL,
    [remoteId] nvarchar(max) NULL,
    CONSTRAINT [PK_Equipe] PRIMARY KEY ([id])
);
--GO
IF OBJECT_ID(N'dbo.CombatOrdre', N'U') IS NULL
CREATE TABLE [dbo].[CombatOrdre] (
    [id] int IDENTITY(1,1) NOT NULL,
    [nbjudoka] int NOT NULL,
    [positionJ1] int NOT NULL,
    [positionJ2] int NOT NULL,
    [ordre] int NOT NULL,
    [niveau] int NOT NULL,
    [typeCompetition] int NOT NULL,
    CONSTRAINT [PK_CombatOrdre] PRIMARY KEY ([id])
);
--GO
-- Pays (ISO 3166-1) : l'id est le code numérique, abr2/abr3 les codes alpha-2/alpha-3
SET IDENTITY_INSERT [dbo].[Pays] ON;
INSERT INTO [dbo].[Pays] ([id], [code], [abr2], [abr3], [AbrF], [nom])
SELECT v.id, v.id, v.abr2, v.abr3, v.abr3, v.nom FROM (VALUES
    (4, N'AF', N'AFG', N'Afghanistan'),
    (8, N'AL', N'ALB', N'Albanie'),
    (10, N'AQ', N'ATA', N'Antarctique'),
    (12, N'DZ', N'DZA', N'Algérie'),
    (16, N'AS', N'ASM', N'Samoa américaines'),
    (20, N'AD', N'AND', N'Andorre'),
    (24, N'AO', N'AGO', N'Angola'),
    (28, N'AG', N'ATG', N'Antigua-et-Barbuda'),
    (31, N'AZ', N'AZE', N'Azerbaïdjan'),
    (32, N'AR', N'ARG', N'Argentine'),
    (36, N'AU', N'AUS', N'Australie'),
    (40, N'AT', N'AUT', N'Autriche'),
    (44, N'BS', N'BHS', N'Bahamas'),
    (48, N'BH', N'BHR', N'Bahreïn'),
    (50, N'BD', N'BGD', N'Bangladesh'),
    (51, N'AM', N'ARM', N'Arménie'),
    (52, N'BB', N'BRB', N'Barbade'),
    (56, N'BE', N'BEL', N'Belgique'),
    (60, N'BM', N'BMU', N'Bermudes'),
    (64, N'BT', N'BTN', N'Bhoutan'),
    (68, N'BO', N'BOL', N'Bolivie, état plurinational de'),
    (70, N'BA', N'BIH', N'Bosnie-Herzégovine'),
    (72, N'BW', N'BWA', N'Botswana'),
    (74, N'BV', N'BVT', N'île Bouvet'),
    (76, N'BR', N'BRA', N'Brésil'),
    (84, N'BZ', N'BLZ', N'Belize'),
    (86, N'IO', N'IOT', N'Territoire britannique de l''océan Indien'),
    (90, N'SB', N'SLB', N'Salomon, Îles'),
    (92, N'VG', N'VGB', N'Îles Vierges britanniques'),
    (96, N'BN', N'BRN', N'Brunéi Darussalam'),
    (100, N'BG', N'BGR', N'Bulgarie'),
    (104, N'MM', N'MMR', N'Birmanie'),
    (108, N'BI', N'BDI', N'Burundi'),
    (112, N'BY', N'BLR', N'Bélarus'),
    (116, N'KH', N'KHM', N'Cambodge'),
    (120, N'CM', N'CMR', N'Cameroun'),
    (124, N'CA', N'CAN', N'Canada'),
    (132, N'CV', N'CPV', N'Cap-Vert'),
    (136, N'KY', N'CYM', N'îles Caïmans'),
    (140, N'CF', N'CAF', N'République centrafricaine'),
    (144, N'LK', N'LKA', N'Sri Lanka'),
    (148, N'TD', N'TCD', N'Tchad'),
    (152, N'CL', N'CHL', N'Chili'),
    (156, N'CN', N'CHN', N'Chine'),
    (158, N'TW', N'TWN', N'Taïwan, province de Chine'),
    (162, N'CX', N'CXR', N'Christmas, Île'),
    (166, N'CC', N'CCK', N'Cocos (Keeling), Îles'),
    (170, N'CO', N'COL', N'Colombie'),
    (174, N'KM', N'COM', N'Comores'),
    (175, N'YT', N'MYT', N'Mayotte'),
    (178, N'CG', N'COG', N'République du Congo'),
    (180, N'CD', N'COD', N'République démocratique du Congo'),
    (184, N'CK', N'COK', N'îles Cook'),
    (188, N'CR', N'CRI', N'Costa Rica'),
    (191, N'HR', N'HRV', N'Croatie'),
    (192, N'CU', N'CUB', N'Cuba'),
    (196, N'CY', N'CYP', N'Chypre'),
    (203, N'CZ', N'CZE', N'Tchéquie'),
    (204, N'BJ', N'BEN', N'Bénin'),
    (208, N'DK', N'DNK', N'Danemark'),
    (212, N'DM', N'DMA', N'Dominique'),
    (214, N'DO', N'DOM', N'République dominicaine'),
    (218, N'EC', N'ECU', N'Équateur'),
    (222, N'SV', N'SLV', N'Salvador'),
    (226, N'GQ', N'GNQ', N'Guinée Équatoriale'),
    (231, N'ET', N'ETH', N'Éthiopie'),
    (232, N'ER', N'ERI', N'Érythrée'),
    (233, N'EE', N'EST', N'Estonie'),
    (234, N'FO', N'FRO', N'îles Féroé'),
    (238, N'FK', N'FLK', N'Malouines, Îles (Falkland)'),
    (239, N'GS', N'SGS', N'Géorgie du Sud et les îles Sandwich du Sud'),
    (242, N'FJ', N'FJI', N'Fidji'),
    (246, N'FI', N'FIN', N'Finlande'),
    (248, N'AX', N'ALA', N'Åland, Îles'),
    (250, N'FR', N'FRA', N'France'),
    (254, N'GF', N'GUF', N'Guyane française'),
    (258, N'PF', N'PYF', N'Polynésie française'),
    (260, N'TF', N'ATF', N'Terres australes françaises'),
    (262, N'DJ', N'DJI', N'Djibouti'),
    (266, N'GA', N'GAB', N'Gabon'),
    (268, N'GE', N'GEO', N'Géorgie'),
    (270, N'GM', N'GMB', N'Gambie'),
    (275, N'PS', N'PSE', N'Palestine, État de'),
    (276, N'DE', N'DEU', N'Allemagne'),
    (288, N'GH', N'GHA', N'Ghana'),
    (292, N'GI', N'GIB', N'Gibraltar'),
    (296, N'KI', N'KIR', N'Kiribati'),
    (300, N'GR', N'GRC', N'Grèce'),
    (304, N'GL', N'GRL', N'Groënland'),
    (308, N'GD', N'GRD', N'Grenade'),
    (312, N'GP', N'GLP', N'Guadeloupe'),
    (316, N'GU', N'GUM', N'Guam'),
    (320, N'GT', N'GTM', N'Guatemala'),
    (324, N'GN', N'GIN', N'Guinée'),
    (328, N'GY', N'GUY', N'Guyana'),
    (332, N'HT', N'HTI', N'Haïti'),
    (334, N'HM', N'HMD', N'îles Heard-et-MacDonald'),
    (336, N'VA', N'VAT', N'Saint-Siège (état de la cité du Vatican)'),
    (340, N'HN', N'HND', N'Honduras'),
    (344, N'HK', N'HKG', N'Hong Kong'),
    (348, N'HU', N'HUN', N'Hongrie'),
    (352, N'IS', N'ISL', N'Islande'),
    (356, N'IN', N'IND', N'Inde'),
    (360, N'ID', N'IDN', N'Indonésie'),
    (364, N'IR', N'IRN', N'Iran, République islamique d'''),
    (368, N'IQ', N'IRQ', N'Irak'),
    (372, N'IE', N'IRL', N'Irlande'),
    (376, N'IL', N'ISR', N'Israël'),
    (380, N'IT', N'ITA', N'Italie'),
    (384, N'CI', N'CIV', N'Côte d''Ivoire'),
    (388, N'JM', N'JAM', N'Jamaïque'),
    (392, N'JP', N'JPN', N'Japon'),
    (398, N'KZ', N'KAZ', N'Kazakhstan'),
    (400, N'JO', N'JOR', N'Jordanie'),
    (404, N'KE', N'KEN', N'Kenya'),
    (408, N'KP', N'PRK', N'Corée, République populaire démocratique de'),
    (410, N'KR', N'KOR', N'Corée, République de'),
    (414, N'KW', N'KWT', N'Koweït'),
    (417, N'KG', N'KGZ', N'Kirghizistan'),
    (418, N'LA', N'LAO', N'Lao, République démocratique populaire'),
    (422, N'LB', N'LBN', N'Liban'),
    (426, N'LS', N'LSO', N'Lesotho'),
    (428, N'LV', N'LVA', N'Lettonie'),
    (430, N'LR', N'LBR', N'Libéria'),
    (434, N'LY', N'LBY', N'Libye'),
    (438, N'LI', N'LIE', N'Liechtenstein'),
    (440, N'LT', N'LTU', N'Lituanie'),
    (442, N'LU', N'LUX', N'Luxembourg'),
    (446, N'MO', N'MAC', N'Macau'),
    (450, N'MG', N'MDG', N'Madagascar'),
    (454, N'MW', N'MWI', N'Malawi'),
    (458, N'MY', N'MYS', N'Malaisie'),
    (462, N'MV', N'MDV', N'Maldives'),
    (466, N'ML', N'MLI', N'Mali'),
    (470, N'MT', N'MLT', N'Malte'),
    (474, N'MQ', N'MTQ', N'Martinique'),
    (478, N'MR', N'MRT', N'Mauritanie'),
    (480, N'MU', N'MUS', N'Maurice'),
    (484, N'MX', N'MEX', N'Mexique'),
    (492, N'MC', N'MCO', N'Monaco'),
    (496, N'MN', N'MNG', N'Mongolie'),
    (498, N'MD', N'MDA', N'Moldova, République de'),
    (499, N'ME', N'MNE', N'Monténégro'),
    (500, N'MS', N'MSR', N'Montserrat'),
    (504, N'MA', N'MAR', N'Maroc'),
    (508, N'MZ', N'MOZ', N'Mozambique'),
    (512, N'OM', N'OMN', N'Oman'),
    (516, N'NA', N'NAM', N'Namibie'),
    (520, N'NR', N'NRU', N'Nauru'),
    (524, N'NP', N'NPL', N'Népal'),
    (528, N'NL', N'NLD', N'Pays-Bas'),
    (531, N'CW', N'CUW', N'Curaçao'),
    (533, N'AW', N'ABW', N'Aruba'),
    (534, N'SX', N'SXM', N'Saint-Martin (partie néerlandaise)'),
    (535, N'BQ', N'BES', N'Bonaire, Saint-Eustache et Saba'),
    (540, N'NC', N'NCL', N'Nouvelle-Calédonie'),
    (548, N'VU', N'VUT', N'Vanuatu'),
    (554, N'NZ', N'NZL', N'Nouvelle-Zélande'),
    (558, N'NI', N'NIC', N'Nicaragua'),
    (562, N'NE', N'NER', N'Niger'),
    (566, N'NG', N'NGA', N'Nigeria'),
    (570, N'NU', N'NIU', N'Nioue'),
    (574, N'NF', N'NFK', N'île Norfolk'),
    (578, N'NO', N'NOR', N'Norvège'),
    (580, N'MP', N'MNP', N'Îles Mariannes du Nord'),
    (581, N'UM', N'UMI', N'Îles mineures éloignées des États-Unis'),
    (583, N'FM', N'FSM', N'Micronésie, États fédérés de'),
    (584, N'MH', N'MHL', N'Îles Marshall'),
    (585, N'PW', N'PLW', N'Palaos'),
    (586, N'PK', N'PAK', N'Pakistan'),
    (591, N'PA', N'PAN', N'Panama'),
    (598, N'PG', N'PNG', N'Papouasie-Nouvelle-Guinée'),
    (600, N'PY', N'PRY', N'Paraguay'),
    (604, N'PE', N'PER', N'Pérou'),
    (608, N'PH', N'PHL', N'Philippines'),
    (612, N'PN', N'PCN', N'Îles Pitcairn'),
    (616, N'PL', N'POL', N'Pologne'),
    (620, N'PT', N'PRT', N'Portugal'),
    (624, N'GW', N'GNB', N'Guinée-Bissau'),
    (626, N'TL', N'TLS', N'Timor oriental'),
    (630, N'PR', N'PRI', N'Porto Rico'),
    (634, N'QA', N'QAT', N'Qatar'),
    (638, N'RE', N'REU', N'Réunion, Île de la'),
    (642, N'RO', N'ROU', N'Roumanie'),
    (643, N'RU', N'RUS', N'Russie, Fédération de'),
    (646, N'RW', N'RWA', N'Rwanda'),
    (652, N'BL', N'BLM', N'Saint-Barthélemy'),
    (654, N'SH', N'SHN', N'Sainte-Hélène, Ascension et Tristan da Cunha'),
    (659, N'KN', N'KNA', N'Saint-Christophe-et-Niévès'),
    (660, N'AI', N'AIA', N'Anguilla'),
    (662, N'LC', N'LCA', N'Sainte-Lucie'),
    (663, N'MF', N'MAF', N'Saint-Martin (partie française)'),
    (666, N'PM', N'SPM', N'Saint-Pierre-et-Miquelon'),
    (670, N'VC', N'VCT', N'Saint-Vincent-et-les-Grenadines'),
    (674, N'SM', N'SMR', N'Saint-Marin'),
    (678, N'ST', N'STP', N'Sao Tomé-et-Principe'),
    (682, N'SA', N'SAU', N'Arabie saoudite'),
    (686, N'SN', N'SEN', N'Sénégal'),
    (688, N'RS', N'SRB', N'Serbie'),
    (690, N'SC', N'SYC', N'Seychelles'),
    (694, N'SL', N'SLE', N'Sierra Leone'),
    (702, N'SG', N'SGP', N'Singapour'),
    (703, N'SK', N'SVK', N'Slovaquie'),
    (704, N'VN', N'VNM', N'Viêt Nam'),
    (705, N'SI', N'SVN', N'Slovénie'),
    (706, N'SO', N'SOM', N'Somalie'),
    (710, N'ZA', N'ZAF', N'Afrique du Sud'),
    (716, N'ZW', N'ZWE', N'Zimbabwe'),
    (724, N'ES', N'ESP', N'Espagne'),
    (728, N'SS', N'SSD', N'Soudan du Sud'),
    (729, N'SD', N'SDN', N'Soudan'),
    (732, N'EH', N'ESH', N'Sahara occidental'),
    (740, N'SR', N'SUR', N'Surinam'),
    (744, N'SJ', N'SJM', N'Svalbard et île Jan Mayen'),
    (748, N'SZ', N'SWZ', N'Eswatini'),
    (752, N'SE', N'SWE', N'Suède'),
    (756, N'CH', N'CHE', N'Suisse'),
    (760, N'SY', N'SYR', N'Syrienne, République arabe'),
    (762, N'TJ', N'TJK', N'Tadjikistan'),
    (764, N'TH', N'THA', N'Thaïlande'),
    (768, N'TG', N'TGO', N'Togo'),
    (772, N'TK', N'TKL', N'Tokelau'),
    (776, N'TO', N'TON', N'Tonga'),
    (780, N'TT', N'TTO', N'Trinité-et-Tobago'),
    (784, N'AE', N'ARE', N'Émirats arabes unis'),
    (788, N'TN', N'TUN', N'Tunisie'),
    (792, N'TR', N'TUR', N'Türkiye'),
    (795, N'TM', N'TKM', N'Turkménistan'),
    (796, N'TC', N'TCA', N'îles Turques-et-Caïques'),
    (798, N'TV', N'TUV', N'Tuvalu'),
    (800, N'UG', N'UGA', N'Ouganda'),
    (804, N'UA', N'UKR', N'Ukraine'),
    (807, N'MK', N'MKD', N'Macédoine du Nord'),
    (818, N'EG', N'EGY', N'Égypte'),
    (826, N'GB', N'GBR', N'Royaume-Uni'),
    (831, N'GG', N'GGY', N'Guernesey'),
    (832, N'JE', N'JEY', N'Jersey'),
    (833, N'IM', N'IMN', N'Île de Man'),
    (834, N'TZ', N'TZA', N'Tanzanie, République unie de'),
    (840, N'US', N'USA', N'États-Unis'),
    (850, N'VI', N'VIR', N'Îles Vierges, États-Unis'),
    (854, N'BF', N'BFA', N'Burkina Faso'),
    (858, N'UY', N'URY', N'Uruguay'),
    (860, N'UZ', N'UZB', N'Ouzbékistan'),
    (862, N'VE', N'VEN', N'Vénézuela, république bolivarienne du'),
    (876, N'WF', N'WLF', N'Wallis et Futuna'),
    (882, N'WS', N'WSM', N'Samoa'),
    (887, N'YE', N'YEM', N'Yémen'),
    (894, N'ZM', N'ZMB', N'Zambie')
) AS v (id, abr2, abr3, nom)
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Pays] p WHERE p.id = v.id);
SET IDENTITY_INSERT [dbo].[Pays] OFF;
--GO
IF NOT EXISTS (SELECT 1 FROM [dbo].[Secteur] WHERE id = N'FFJ')
INSERT INTO [dbo].[Secteur] ([id], [nom], [nomCourt]) VALUES (N'FFJ', N'Fédération Française de Judo', N'FFJ');
--GO
-- Formules proposées au choix de la formule d'une épreuve ; maxJudoka 0 : sans limite.
-- 5 est la formule choisie par défaut et la seule pour un judoka seul : une poule
SET IDENTITY_INSERT [dbo].[MetaFormule] ON;
INSERT INTO [dbo].[MetaFormule] ([id], [libelle], [minJudoka], [maxJudoka], [ordre])
SELECT v.id, v.libelle, v.minJudoka, v.maxJudoka, v.ordre FROM (VALUES
    (3, N'Poules de 4 puis tableau', 7, 0, 3),
    (4, N'Tableau avec repêchage', 6, 0, 2),
    (5, N'Poule unique', 1, 5, 1)
) AS v (id, libelle, minJudoka, maxJudoka, ordre)
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[MetaFormule] m WHERE m.id = v.id);
SET IDENTITY_INSERT [dbo].[MetaFormule] OFF;
--GO
-- Phases des formules, dans l'ordre : typePhase 1 poules de nbJudokaParPoule (1000 : une seule poule)
-- dont nbQualifies par poule passent à la phase suivante, 2 tableau ; niveauRechage et niveauRepeches
-- 1000 : repêchage sur tout le tableau, 0 : sans repêchage
SET IDENTITY_INSERT [dbo].[MetaPhase] ON;
INSERT INTO [dbo].[MetaPhase] ([id], [metaFormule], [typePhase], [ordre], [nbJudokaParPoule], [nbQualifies], [niveauRechage], [bresilien], [niveauRepeches], [pouleClassement])
SELECT v.id, v.metaFormule, v.typePhase, v.ordre, v.nbJudokaParPoule, v.nbQualifies, v.niveauRechage, v.bresilien, v.niveauRepeches, v.pouleClassement FROM (VALUES
    (1, 3, 1, 1, 4, 2, 0, 0, 0, 0),
    (2, 3, 2, 2, 0, 0, 0, 0, 0, 0),
    (3, 4, 2, 1, 0, 0, 1000, 0, 1000, 0),
    (4, 5, 1, 1, 1000, 0, 0, 0, 0, 0)
) AS v (id, metaFormule, typePhase, ordre, nbJudokaParPoule, nbQualifies, niveauRechage, bresilien, niveauRepeches, pouleClassement)
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[MetaPhase] m WHERE m.id = v.id);
SET IDENTITY_INSERT [dbo].[MetaPhase] OFF;
--GO
IF OBJECT_ID(N'dbo.vue_judoka', N'V') IS NOT NULL DROP VIEW [dbo].[vue_judoka];
--GO
CREATE VIEW [dbo].[vue_judoka] AS
SELECT
    CAST(ISNULL(j.id, 0) AS int) AS [id],
    CAST(ISNULL(j.categorie, 0) AS int) AS [categorie],
    CAST(ISNULL(j.ceinture, 0) AS int) AS [ceinture],
    CAST(ISNULL(ej.classement, 0) AS int) AS [classement],
    CAST(ISNULL(j.equipe, 0) AS int) AS [equipe],
    CAST(ISNULL(j.etat, 0) AS int) AS [etat],
    CAST(ISNULL(co.id, 0) AS int) AS [idcompet],
    CAST(ISNULL(ej.epreuve, 0) AS int) AS [idepreuve],
    CAST(ISNULL(e.epreuve_equipe, 0) AS int) AS [idepreuve_equipe],
    CAST(ISNULL(ej.observation, 0) AS int) AS [observation],
    CAST(ISNULL(ej.points, 0) AS int) AS [points],
    CAST(ISNULL(ej.serie, 0) AS int) AS [serie],
    CAST(ISNULL(ej.serie2, 0) AS int) AS [serie2],
    CAST(ISNULL(j.qualifieE1, 0) AS int) AS [qualifie1],
    CAST(ISNULL((SELECT COUNT(*) FROM [dbo].[Combat] x INNER JOIN [dbo].[Phase] xp ON xp.id = x.phase AND xp.isEquipe = 0 WHERE x.vainqueur IS NOT NULL AND (x.participant1 = j.id OR x.participant2 = j.id)), 0) AS int) AS [nbcombat],
    CAST(ISNULL((SELECT SUM(CASE WHEN x.participant1 = j.id THEN x.score1 ELSE x.score2 END) FROM [dbo].[Combat] x INNER JOIN [dbo].[Phase] xp ON xp.id = x.phase AND xp.isEquipe = 0 WHERE x.vainqueur IS NOT NULL AND (x.participant1 = j.id OR x.participant2 = j.id)), 0) AS int) AS [nbpoints_marques],
    CAST(ISNULL(ej.points, 0) AS int) AS [nbpoints_restant],
    CAST(ISNULL(j.pays, 0) AS int) AS [pays],
    CAST(ISNULL(e.poidsMin, 0) AS int) AS [poidsMin],
    CAST(j.nom AS nvarchar(max)) AS [nom],
    CAST(j.prenom AS nvarchar(max)) AS [prenom],
    CAST(j.licence AS nvarchar(max)) AS [licence],
    CAST(j.club AS nvarchar(max)) AS [club],
    CAST(c.nomCourt AS nvarchar(max)) AS [clubNomCourt],
    CAST(eq.libelle AS nvarchar(max)) AS [lib_equipe],
    CAST(CASE CAST(j.sexe AS int) WHEN 1 THEN N'F' WHEN 2 THEN N'X' ELSE N'M' END AS nvarchar(max)) AS [lib_sexe],
    CAST(e.nom AS nvarchar(max)) AS [libepreuve],
    CAST(ca.nom AS nvarchar(max)) AS [nomCategorieAge],
    CAST(g.nom AS nvarchar(max)) AS [nomCeinture],
    CAST(co.nom AS nvarchar(max)) AS [nom_compet],
    CAST(j.remoteID AS nvarchar(max)) AS [remoteId],
    CAST(j.statutPaiement AS nvarchar(max)) AS [statutPaiement],
    CAST(ISNULL(j.sexe, 0) AS bit) AS [sexe],
    CAST(ISNULL(j.present, 0) AS bit) AS [present],
    CAST(ISNULL(co.estPayante, 0) AS bit) AS [estPayante],
    CAST(ISNULL(j.autoriseCombattre, 0) AS bit) AS [autoriseCombattre],
    CAST(ISNULL(j.modification, 0) AS bit) AS [modification],
    CAST(j.naissance AS datetime2) AS [naissance],
    CAST(ISNULL(j.poidsMesure, 0) AS decimal(18,3)) AS [poidsMesure]
FROM [dbo].[Judoka] j
    OUTER APPLY (SELECT TOP 1 x.* FROM [dbo].[EpreuveJudoka] x WHERE x.judoka = j.id ORDER BY x.id) ej
    LEFT JOIN [dbo].[Epreuve] e ON e.id = ej.epreuve
    OUTER APPLY (SELECT TOP 1 x.* FROM [dbo].[Competition] x ORDER BY x.id) co
    LEFT JOIN [dbo].[Club] c ON c.id = j.club
    LEFT JOIN [dbo].[Equipe] eq ON eq.id = j.equipe
    LEFT JOIN [dbo].[CategorieAge] ca ON ca.id = j.categorie
    LEFT JOIN [dbo].[Ceintures] g ON g.id = j.ceinture;
--GO
IF OBJECT_ID(N'dbo.vue_epreuve', N'V') IS NOT NULL DROP VIEW [dbo].[vue_epreuve];
--GO
CREATE VIEW [dbo].[vue_epreuve] AS
SELECT
    CAST(ISNULL(e.id, 0) AS int) AS [id],
    CAST(ISNULL(e.sexe, 0) AS int) AS [sexe],
    CAST(ISNULL(e.anneeMin, 0) AS int) AS [anneeMin],
    CAST(ISNULL(e.anneeMax, 0) AS int) AS [anneeMax],
    CAST(ISNULL(e.poidsMin, 0) AS int) AS [poidsMin],
    CAST(ISNULL(e.poidsMax, 0) AS int) AS [poidsMax],
    CAST(ISNULL(e.ceintureMin, 0) AS int) AS [ceintureMin],
    CAST(ISNULL(e.ceintureMax, 0) AS int) AS [ceintureMax],
    CAST(ISNULL(e.categorieAge, 0) AS int) AS [categorieAge],
    CAST(ISNULL(e.categoriePoids, 0) AS int) AS [categoriePoids],
    CAST(ISNULL(e.competition, 0) AS int) AS [competition],
    CAST(NULLIF(e.epreuve_equipe, 0) AS int) AS [id_epreuve_equipe],
    CAST(ISNULL((SELECT COUNT(*) FROM [dbo].[EpreuveJudoka] x WHERE x.epreuve = e.id), 0) AS int) AS [nbjudoka],
    CAST(ISNULL((SELECT COUNT(*) FROM [dbo].[EpreuveJudoka] x INNER JOIN [dbo].[Judoka] y ON y.id = x.judoka WHERE x.epreuve = e.id AND y.etat = 4 AND x.observation = 0), 0) AS int) AS [nbparticipant],
    CAST((SELECT MIN(x.id) FROM [dbo].[Phase] x WHERE x.isEquipe = 0 AND x.epreuve = e.id) AS int) AS [phase1],
    CAST((SELECT MIN(x.id) FROM [dbo].[Phase] x WHERE x.isEquipe = 0 AND x.epreuve = e.id AND x.id > (SELECT MIN(y.id) FROM [dbo].[Phase] y WHERE y.isEquipe = 0 AND y.epreuve = e.id)) AS int) AS [phase2],
    CAST(e.nom AS nvarchar(max)) AS [nom],
    CAST(CASE e.sexe WHEN 1 THEN N'F' WHEN 2 THEN N'X' ELSE N'M' END AS nvarchar(max)) AS [lib_sexe],
    CAST(ca.nom AS nvarchar(max)) AS [nom_cateage],
    CAST(cp.nom AS nvarchar(max)) AS [nom_catepoids],
    CAST(co.nom AS nvarchar(max)) AS [nom_compet],
    CAST(cp.remoteId AS nvarchar(max)) AS [remoteId_catepoids],
    CAST(ee.libelle AS nvarchar(max)) AS [lib_epreuve_equipe],
    CAST(e.debut AS datetime2) AS [debut],
    CAST(e.fin AS datetime2) AS [fin]
FROM [dbo].[Epreuve] e
    LEFT JOIN [dbo].[CategorieAge] ca ON ca.id = e.categorieAge
    LEFT JOIN [dbo].[CategoriePoids] cp ON cp.id = e.categoriePoids
    LEFT JOIN [dbo].[Competition] co ON co.id = e.competition
    LEFT JOIN [dbo].[Epreuve_Equipe] ee ON ee.id = e.epreuve_equipe;
--GO
IF OBJECT_ID(N'dbo.vue_epreuve_equipe', N'V') IS NOT NULL DROP VIEW [dbo].[vue_epreuve_equipe];
--GO
CREATE VIEW [dbo].[vue_epreuve_equipe] AS
SELECT
    CAST(ISNULL(ee.id, 0) AS int) AS [id],
    CAST(ISNULL(ee.type, 0) AS int) AS [type],
    CAST(ISNULL(ee.categorieAge, 0) AS int) AS [categorieAge],
    CAST(ISNULL(ee.competition, 0) AS int) AS [competition],
    CAST(ISNULL(ee.anneeMin, 0) AS int) AS [anneeMin],
    CAST(ee.libelle AS nvarchar(max)) AS [nom],
    CAST((SELECT CASE WHEN MAX(x.sexe) = 0 THEN N'M' WHEN MIN(x.sexe) = 1 AND MAX(x.sexe) = 1 THEN N'F' ELSE N'X' END FROM [dbo].[Epreuve] x WHERE x.epreuve_equipe = ee.id) AS nvarchar(max)) AS [lib_sexe],
    CAST(ca.nom AS nvarchar(max)) AS [nom_cateage],
    CAST(co.nom AS nvarchar(max)) AS [nom_compet],
    CAST(ee.remoteID AS nvarchar(max)) AS [remoteID]
FROM [dbo].[Epreuve_Equipe] ee
    LEFT JOIN [dbo].[CategorieAge] ca ON ca.id = ee.categorieAge
    LEFT JOIN [dbo].[Competition] co ON co.id = ee.competition;
--GO
IF OBJECT_ID(N'dbo.vue_combat', N'V') IS NOT NULL DROP VIEW [dbo].[vue_combat];
--GO
CREATE VIEW [dbo].[vue_combat] AS
SELECT
    CAST(ISNULL(c.id, 0) AS int) AS [combat_id],
    CAST(ISNULL(c.groupe, 0) AS int) AS [combat_groupe],
    CAST(ISNULL(c.niveau, 0) AS int) AS [combat_niveau],
    CAST(ISNULL(c.numero, 0) AS int) AS [combat_numero],
    CAST(ISNULL(c.tapis, 0) AS int) AS [combat_tapis],
    CAST(ISNULL(p.epreuve, 0) AS int) AS [epreuve_id],
    CAST(ISNULL(p.id, 0) AS int) AS [phase_id],
    CAST(ISNULL(p.etat, 0) AS int) AS [phase_etat],
    CAST(ISNULL(p.typePhase, 0) AS int) AS [phase_type],
    CAST(c.programmation AS datetime2) AS [combat_programmation],
    CAST(c.debut AS datetime2) AS [combat_debut],
    CAST(ISNULL(c.temps, 0) AS float) AS [combat_temps],
    CAST(c.vainqueur AS int) AS [combat_vaiqueur],
    CAST(ISNULL(c.participant1, 0) AS int) AS [judoka1_id],
    CAST(ISNULL(c.participant2, 0) AS int) AS [judoka2_id],
    CAST(c.reference AS nvarchar(max)) AS [combat_reference],
    CAST(co.discipline AS nvarchar(max)) AS [combat_discipline],
    CAST(ISNULL(e.nom, ee.libelle) AS nvarchar(max)) AS [epreuve_nom],
    CAST(p.libelle AS nvarchar(max)) AS [phase_name],
    CAST(j1.licence AS nvarchar(max)) AS [judoka1_licence],
    CAST(j2.licence AS nvarchar(max)) AS [judoka2_licence]
FROM [dbo].[Combat] c
    INNER JOIN [dbo].[Phase] p ON p.id = c.phase
    LEFT JOIN [dbo].[Epreuve] e ON p.isEquipe = 0 AND e.id = p.epreuve
    LEFT JOIN [dbo].[Epreuve_Equipe] ee ON p.isEquipe = 1 AND ee.id = p.epreuve
    LEFT JOIN [dbo].[Competition] co ON co.id = ISNULL(e.competition, ee.competition)
    LEFT JOIN [dbo].[Judoka] j1 ON p.isEquipe = 0 AND j1.id = c.participant1
    LEFT JOIN [dbo].[Judoka] j2 ON p.isEquipe = 0 AND j2.id = c.participant2;
--GO
IF OBJECT_ID(N'dbo.vue_combat_ind', N'V') IS NOT NULL DROP VIEW [dbo].[vue_combat_ind];
--GO
CREATE VIEW [dbo].[vue_combat_ind] AS
SELECT
    CAST(ISNULL(c.id, 0) AS int) AS [combat_id],
    CAST(ISNULL(c.groupe, 0) AS int) AS [combat_groupe],
    CAST(ISNULL(c.niveau, 0) AS int) AS [combat_niveau],
    CAST(ISNULL(c.numero, 0) AS int) AS [combat_numero],
    CAST(ISNULL(c.tapis, 0) AS int) AS [combat_tapis],
    CAST(ISNULL(p.epreuve, 0) AS int) AS [epreuve_id],
    CAST(ISNULL(p.id, 0) AS int) AS [phase_id],
    CAST(ISNULL(p.etat, 0) AS int) AS [phase_etat],
    CAST(ISNULL(p.typePhase, 0) AS int) AS [phase_type],
    CAST(c.programmation AS datetime2) AS [combat_programmation],
    CAST(c.debut AS datetime2) AS [combat_debut],
    CAST(ISNULL(c.temps, 0) AS float) AS [combat_temps],
    CAST(c.vainqueur AS int) AS [combat_vaiqueur],
    CAST(ISNULL(c.participant1, 0) AS int) AS [judoka1_id],
    CAST(ISNULL(c.participant2, 0) AS int) AS [judoka2_id],
    CAST(c.reference AS nvarchar(max)) AS [combat_reference],
    CAST(co.discipline AS nvarchar(max)) AS [combat_discipline],
    CAST(ISNULL(e.nom, ee.libelle) AS nvarchar(max)) AS [epreuve_nom],
    CAST(p.libelle AS nvarchar(max)) AS [phase_name],
    CAST(j1.licence AS nvarchar(max)) AS [judoka1_licence],
    CAST(j2.licence AS nvarchar(max)) AS [judoka2_licence]
FROM [dbo].[Combat] c
    INNER JOIN [dbo].[Phase] p ON p.id = c.phase
    LEFT JOIN [dbo].[Epreuve] e ON p.isEquipe = 0 AND e.id = p.epreuve
    LEFT JOIN [dbo].[Epreuve_Equipe] ee ON p.isEquipe = 1 AND ee.id = p.epreuve
    LEFT JOIN [dbo].[Competition] co ON co.id = ISNULL(e.competition, ee.competition)
    LEFT JOIN [dbo].[Judoka] j1 ON p.isEquipe = 0 AND j1.id = c.participant1
    LEFT JOIN [dbo].[Judoka] j2 ON p.isEquipe = 0 AND j2.id = c.participant2
WHERE p.isEquipe = 0;
--GO
IF OBJECT_ID(N'dbo.vue_combat_equ', N'V') IS NOT NULL DROP VIEW [dbo].[vue_combat_equ];
--GO
CREATE VIEW [dbo].[vue_combat_equ] AS
SELECT
    CAST(ISNULL(c.id, 0) AS int) AS [combat_id],
    CAST(ISNULL(c.groupe, 0) AS int) AS [combat_groupe],
    CAST(ISNULL(c.niveau, 0) AS int) AS [combat_niveau],
    CAST(ISNULL(c.numero, 0) AS int) AS [combat_numero],
    CAST(ISNULL(c.tapis, 0) AS int) AS [combat_tapis],
    CAST(ISNULL(p.epreuve, 0) AS int) AS [epreuve_id],
    CAST(ISNULL(p.id, 0) AS int) AS [phase_id],
    CAST(ISNULL(p.etat, 0) AS int) AS [phase_etat],
    CAST(ISNULL(p.typePhase, 0) AS int) AS [phase_type],
    CAST(c.programmation AS datetime2) AS [combat_programmation],
    CAST(c.debut AS datetime2) AS [combat_debut],
    CAST(ISNULL(c.temps, 0) AS float) AS [combat_temps],
    CAST(c.vainqueur AS int) AS [combat_vaiqueur],
    CAST(ISNULL(c.participant1, 0) AS int) AS [judoka1_id],
    CAST(ISNULL(c.participant2, 0) AS int) AS [judoka2_id],
    CAST(c.reference AS nvarchar(max)) AS [combat_reference],
    CAST(co.discipline AS nvarchar(max)) AS [combat_discipline],
    CAST(ISNULL(e.nom, ee.libelle) AS nvarchar(max)) AS [epreuve_nom],
    CAST(p.libelle AS nvarchar(max)) AS [phase_name],
    CAST(j1.licence AS nvarchar(max)) AS [judoka1_licence],
    CAST(j2.licence AS nvarchar(max)) AS [judoka2_licence]
FROM [dbo].[Combat] c
    INNER JOIN [dbo].[Phase] p ON p.id = c.phase
    LEFT JOIN [dbo].[Epreuve] e ON p.isEquipe = 0 AND e.id = p.epreuve
    LEFT JOIN [dbo].[Epreuve_Equipe] ee ON p.isEquipe = 1 AND ee.id = p.epreuve
    LEFT JOIN [dbo].[Competition] co ON co.id = ISNULL(e.competition, ee.competition)
    LEFT JOIN [dbo].[Judoka] j1 ON p.isEquipe = 0 AND j1.id = c.participant1
    LEFT JOIN [dbo].[Judoka] j2 ON p.isEquipe = 0 AND j2.id = c.participant2
WHERE p.isEquipe = 1;
--GO
IF OBJECT_ID(N'dbo.vue_groupe', N'V') IS NOT NULL DROP VIEW [dbo].[vue_groupe];
--GO
CREATE VIEW [dbo].[vue_groupe] AS
SELECT
    CAST(ISNULL(g.id, 0) AS int) AS [groupe_id],
    CAST(ISNULL(g.tapis, 0) AS int) AS [groupe_tapis],
    CAST(ISNULL(p.id, 0) AS int) AS [phase_id],
    CAST(ISNULL(p.typePhase, 0) AS int) AS [phase_type],
    CAST(ISNULL(p.etat, 0) AS int) AS [phase_etat],
    CAST(ISNULL((SELECT COUNT(*) FROM [dbo].[Combat] x WHERE x.groupe = g.id AND x.vainqueur IS NULL), 0) AS int) AS [nb_combats_restant],
    CAST(g.horaire_debut AS datetime2) AS [groupe_debut],
    CAST(g.horaire_fin AS datetime2) AS [groupe_fin],
    CAST(p.epreuve AS int) AS [epreuve_id],
    CAST(g.libelle AS nvarchar(max)) AS [groupe_libelle],
    CAST(ISNULL(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[Combat] x WHERE x.groupe = g.id AND x.vainqueur IS NOT NULL) THEN 1 ELSE 0 END, 0) AS bit) AS [groupe_verrouille]
FROM [dbo].[Groupe_Combats] g
    INNER JOIN [dbo].[Phase_Decoupage] d ON d.id = g.decoupage
    INNER JOIN [dbo].[Phase] p ON p.id = d.phase;
--GO
IF OBJECT_ID(N'dbo.RemoveCombats', N'P') IS NOT NULL DROP PROCEDURE [dbo].[RemoveCombats];
--GO
-- Supprime les combats d'une phase, avec leurs rencontres et les feuilles de son tableau
CREATE PROCEDURE [dbo].[RemoveCombats] @id int AS
BEGIN
    DELETE FROM [dbo].[Rencontre] WHERE combat IN (SELECT id FROM [dbo].[Combat] WHERE phase = @id);
    DELETE FROM [dbo].[Feuille] WHERE phase = @id;
    DELETE FROM [dbo].[Combat] WHERE phase = @id;
END
--GO
IF OBJECT_ID(N'dbo.RemoveParticipants', N'P') IS NOT NULL DROP PROCEDURE [dbo].[RemoveParticipants];
--GO
CREATE PROCEDURE [dbo].[RemoveParticipants] @id int AS
BEGIN
    DELETE FROM [dbo].[Participant] WHERE phase = @id;
END
--GO
IF OBJECT_ID(N'dbo.RemovePoule', N'P') IS NOT NULL DROP PROCEDURE [dbo].[RemovePoule];
--GO
CREATE PROCEDURE [dbo].[RemovePoule] @id int AS
BEGIN
    DELETE FROM [dbo].[Poule] WHERE phase = @id;
END
--GO
IF OBJECT_ID(N'dbo.RemovePhaseIndividuelle', N'P') IS NOT NULL DROP PROCEDURE [dbo].[RemovePhaseIndividuelle];
--GO
-- Supprime une phase et tout ce qui en dépend (combats, feuilles, poules, participants, découpages et groupes)
CREATE PROCEDURE [dbo].[RemovePhaseIndividuelle] @id int AS
BEGIN
    EXEC [dbo].[RemoveCombats] @id;
    EXEC [dbo].[RemovePoule] @id;
    EXEC [dbo].[RemoveParticipants] @id;
    DELETE FROM [dbo].[Groupe_Combats] WHERE decoupage IN (SELECT id FROM [dbo].[Phase_Decoupage] WHERE phase = @id);
    DELETE FROM [dbo].[Phase_Decoupage] WHERE phase = @id;
    DELETE FROM [dbo].[Phase] WHERE id = @id AND isEquipe = 0;
END
--GO
IF OBJECT_ID(N'dbo.RemovePhaseEquipe', N'P') IS NOT NULL DROP PROCEDURE [dbo].[RemovePhaseEquipe];
--GO
CREATE PROCEDURE [dbo].[RemovePhaseEquipe] @id int AS
BEGIN
    EXEC [dbo].[RemoveCombats] @id;
    EXEC [dbo].[RemovePoule] @id;
    EXEC [dbo].[RemoveParticipants] @id;
    DELETE FROM [dbo].[Groupe_Combats] WHERE decoupage IN (SELECT id FROM [dbo].[Phase_Decoupage] WHERE phase = @id);
    DELETE FROM [dbo].[Phase_Decoupage] WHERE phase = @id;
    DELETE FROM [dbo].[Phase] WHERE id = @id AND isEquipe = 1;
END
--GO
IF OBJECT_ID(N'dbo.ListeTapisPhase', N'P') IS NOT NULL DROP PROCEDURE [dbo].[ListeTapisPhase];
--GO
-- Tapis utilisés par les combats d'une phase
CREATE PROCEDURE [dbo].[ListeTapisPhase] @id int AS
BEGIN
    SELECT DISTINCT tapis FROM [dbo].[Combat] WHERE phase = @id;
END
--GO
IF OBJECT_ID(N'dbo.GetJudokaEpreuve', N'P') IS NOT NULL DROP PROCEDURE [dbo].[GetJudokaEpreuve];
--GO
-- Judokas inscrits à une épreuve (en équipes : aux épreuves de poids de l'épreuve par équipes)
CREATE PROCEDURE [dbo].[GetJudokaEpreuve] @epreuve int AS
BEGIN
    DECLARE @equipe bit = CASE WHEN (SELECT TOP 1 [type] FROM [dbo].[Competition] ORDER BY id) = 1 THEN 1 ELSE 0 END;
    SELECT j.* FROM [dbo].[Judoka] j
    WHERE EXISTS (SELECT 1 FROM [dbo].[EpreuveJudoka] ej INNER JOIN [dbo].[Epreuve] e ON e.id = ej.epreuve
                  WHERE ej.judoka = j.id AND ((@equipe = 0 AND e.id = @epreuve) OR (@equipe = 1 AND e.epreuve_equipe = @epreuve)));
END
--GO
IF OBJECT_ID(N'dbo.ListeCombat', N'P') IS NOT NULL DROP PROCEDURE [dbo].[ListeCombat];
--GO
-- Combats de la compétition (type 1 : par équipes), dans l'ordre des tapis et des horaires
CREATE PROCEDURE [dbo].[ListeCombat] @competitiontype int AS
BEGIN
    IF @competitiontype = 1
        SELECT * FROM [dbo].[vue_combat_equ] ORDER BY combat_tapis, combat_programmation, combat_numero;
    ELSE
        SELECT * FROM [dbo].[vue_combat_ind] ORDER BY combat_tapis, combat_programmation, combat_numero;
END
--GO
