/*
 * Builds the view models for the drop-down menus of épreuves, teams, morphological groups and
 * repechage pools. Each builder returns a MenuViewModel holding one TopLevel item whose
 * TopLevelSection columns contain Title and Link items. The two data-driven builders read
 * competitions and épreuves or teams from the entity context. The two fixed menus need no data. In
 * every menu, a "create" or "generate" link carries Tag 0, while data links carry the entity
 * itself as their Tag.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools.Menu;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using log4net;
using System.Collections.Generic;
using System.Linq;

namespace AppGestion.noyau.Tools
{
    public static class OutilsMenu
    {



        /// <summary>
        /// Création du menu des épreuves
        /// </summary>
        /// <param name="DC">Le contexte de données à utiliser.</param>
        /// <returns>Menu des épreuves</returns>
        public static MenuViewModel CreerMenuEpreuves(JudoEntities DC)
        {
            // The épreuve view is read once from DialogControleur.DC and held in memory, so each
            // competition's loop below filters a list instead of querying again. The competitions
            // themselves come from the DC parameter.
            ICollection<vue_epreuve> lstVepreuve = DialogControleur.DC.vepreuves.ToList();

            MenuViewModel menus = new MenuViewModel();            
            MenuItemViewModel maintitle = new MenuItemViewModel()
            { 
                Content = "Épreuve",                                
                Type = MenuItemViewModel.MenuItemTypes.TopLevel
            };
            menus.Add(maintitle);
            // The TopLevel item holds three sections in this order: the first column, a separator
            // section and the second column.
            MenuItemViewModel col1 = new MenuItemViewModel(){
                Content = "FirstColumn", Type = MenuItemViewModel.MenuItemTypes.TopLevelSection,
            };
            maintitle.Add(col1);

            MenuItemViewModel separator = new MenuItemViewModel()
            { 
                Content = "SEP", IsSeparator = true,                
                Type = MenuItemViewModel.MenuItemTypes.TopLevelSection
            };
            maintitle.Add(separator);

            MenuItemViewModel col2 = new MenuItemViewModel()
            {
                Content = "SecondColumn",
                Type = MenuItemViewModel.MenuItemTypes.TopLevelSection
            };
            maintitle.Add(col2);


            MenuItemViewModel title;
            MenuItemViewModel createEpreuve;
            MenuItemViewModel link;
            // The first column gets, for each competition, a title, a create link and that
            // competition's épreuves with sexe 0. If there are no competitions, both columns stay
            // empty.
            foreach (Competition compet in DC.Competition)
            {
                title = new MenuItemViewModel() { Content = compet.nom, Type = MenuItemViewModel.MenuItemTypes.Title };
                col1.Add(title);
                // Tag 0 marks this entry as the create action, as opposed to épreuve links whose
                // Tag is the vue_epreuve row.
                createEpreuve = new MenuItemViewModel() { Content = "Créer une épreuve", Type = MenuItemViewModel.MenuItemTypes.Link, Tag = 0 };
                col1.Add(createEpreuve);
                // Épreuves are sorted by minimum weight, then maximum weight. For example, 50–55
                // comes before 50–60, which comes before 55–60.
                foreach (vue_epreuve ep in lstVepreuve.Where(o => o.competition == compet.id && o.sexe == 0).OrderBy(o => o.poidsMin).ThenBy(o => o.poidsMax))
                {
                    link = new MenuItemViewModel()
                    {
                        Content = ep.nom_cateage + " " + ep.lib_sexe + " " + ep.nom_catepoids,
                        Type = MenuItemViewModel.MenuItemTypes.Link,
                        Tag = ep
                    };
                    col1.Add(link);
                }
            }
            // This is the same layout as the first column, but it keeps only épreuves whose sexe
            // is 1.
            foreach (Competition compet in DC.Competition)
            {
                title = new MenuItemViewModel() { Content = compet.nom, Type = MenuItemViewModel.MenuItemTypes.Title };
                col2.Add(title);
                createEpreuve = new MenuItemViewModel() { Content = "Créer une épreuve", Type = MenuItemViewModel.MenuItemTypes.Link, Tag = 0 };
                col2.Add(createEpreuve);
                foreach (vue_epreuve ep in lstVepreuve.Where(o => o.competition == compet.id && o.sexe == 1).OrderBy(o => o.poidsMin).ThenBy(o => o.poidsMax)              
                    )
                {
                    link = new MenuItemViewModel()
                    {
                        Content = ep.nom_cateage + " " + ep.lib_sexe + " " + ep.nom_catepoids,
                        Type = MenuItemViewModel.MenuItemTypes.Link,
                        Tag = ep
                    };
                    col2.Add(link);
                }
            }
            
            return menus;
        }


        /// <summary>
        /// Création du menu des équipes
        /// </summary>
        /// <param name="DC">Le contexte de données à utiliser.</param>
        /// <returns>Menu des équipes</returns>
        public static MenuViewModel CreerMenuEquipes(JudoEntities DC)
        {
            // Teams are loaded once here and reused for every competition in the loop below.
            ICollection<Equipe> lstEquipes = DC.Equipe.ToList();

            MenuViewModel menus = new MenuViewModel();

            MenuItemViewModel maintitle = new MenuItemViewModel()
            {
                Content = "Equipes",
                Type = MenuItemViewModel.MenuItemTypes.TopLevel
            };
            menus.Add(maintitle);
            MenuItemViewModel col1 = new MenuItemViewModel()
            {
                Content = "FirstColumn",
                Type = MenuItemViewModel.MenuItemTypes.TopLevelSection,
            };
            maintitle.Add(col1);

           


            MenuItemViewModel title;
            MenuItemViewModel createEpreuve;
            MenuItemViewModel link;
            // Teams are not filtered by competition, so the full list repeats under each
            // competition title. With two competitions, every team appears twice.
            foreach (Competition compet in DC.Competition)
            {
                title = new MenuItemViewModel() { Content = compet.nom, Type = MenuItemViewModel.MenuItemTypes.Title };
                col1.Add(title);
                createEpreuve = new MenuItemViewModel() { Content = "Créer une équipe", Type = MenuItemViewModel.MenuItemTypes.Link, Tag = 0 };
                col1.Add(createEpreuve);
                // Links are sorted alphabetically by libelle, and each one carries the Equipe
                // entity as its Tag.
                foreach (Equipe ep in lstEquipes.OrderBy(o=>o.libelle))
                {
                    link = new MenuItemViewModel()
                    {
                        Content = ep.libelle,
                        Type = MenuItemViewModel.MenuItemTypes.Link,
                        Tag = ep
                    };
                    col1.Add(link);
                }
            }


            return menus;
        }


        /// <summary>
        /// Builds a fixed, single-column menu without reading any data: one title and one
        /// "generate" link tagged 0.
        /// </summary>
        public static MenuViewModel CreerMenuGroupeMorpho()
        {
            MenuViewModel menus = new MenuViewModel();

            MenuItemViewModel maintitle = new MenuItemViewModel()
            {
                Content = "Groupes Morphologiques",
                Type = MenuItemViewModel.MenuItemTypes.TopLevel
            };
            menus.Add(maintitle);
            MenuItemViewModel col1 = new MenuItemViewModel()
            {
                Content = "FirstColumn",
                Type = MenuItemViewModel.MenuItemTypes.TopLevelSection,
            };
            maintitle.Add(col1);

            MenuItemViewModel title;
            MenuItemViewModel createEpreuve;
            title = new MenuItemViewModel() { Content = "Groupes Morphologiques", Type = MenuItemViewModel.MenuItemTypes.Title };
            col1.Add(title);
            // Tag 0 identifies the generate action, as it does for the create links in the other
            // menus.
            createEpreuve = new MenuItemViewModel() { Content = "Générer les groupes morphologique", Type = MenuItemViewModel.MenuItemTypes.Link, Tag = 0 };
            col1.Add(createEpreuve);                       


            return menus;
        }


        /// <summary>
        /// Builds a fixed menu with the same shape as the morphological-groups menu: one title and
        /// one pool-generation link tagged 0.
        /// </summary>
        public static MenuViewModel CreerMenuPouleRatrapage()
        {
            MenuViewModel menus = new MenuViewModel();

            MenuItemViewModel maintitle = new MenuItemViewModel()
            {
                Content = "Poules de rattrapage",
                Type = MenuItemViewModel.MenuItemTypes.TopLevel
            };
            menus.Add(maintitle);
            MenuItemViewModel col1 = new MenuItemViewModel()
            {
                Content = "FirstColumn",
                Type = MenuItemViewModel.MenuItemTypes.TopLevelSection,
            };
            maintitle.Add(col1);

            MenuItemViewModel title;
            MenuItemViewModel createEpreuve;
            title = new MenuItemViewModel() { Content = "Poules de rattrapage", Type = MenuItemViewModel.MenuItemTypes.Title };
            col1.Add(title);
            createEpreuve = new MenuItemViewModel() { Content = "Générer une poule", Type = MenuItemViewModel.MenuItemTypes.Link, Tag = 0 };
            col1.Add(createEpreuve);


            return menus;
        }


    }

}
