/*
 * Chooses one of four styles for a menu entry from its MenuItemViewModel type; the styles are set
 * on the selector, and items that are not MenuItemViewModel get no style.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Tools.Menu
{
    public class MenuItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Each style property stays null until assigned, and SelectStyle then returns null for
        /// that type.
        /// </summary>
        public Style TopLevel
        {
            get;
            set;
        }

        public Style TopLevelSection
        {
            get;
            set;
        }

        public Style Title
        {
            get;
            set;
        }

        public Style Link
        {
            get;
            set;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // A failed cast leaves menuItem null, which leads to the null return at the end.
            var menuItem = item as MenuItemViewModel;
            if (menuItem != null)
            {
                switch (menuItem.Type)
                {
                    case MenuItemViewModel.MenuItemTypes.TopLevel:
                        {
                            return TopLevel;
                        }
                    case MenuItemViewModel.MenuItemTypes.TopLevelSection:
                        {
                            return TopLevelSection;
                        }
                    case MenuItemViewModel.MenuItemTypes.Title:
                        {
                            return Title;
                        }
                    case MenuItemViewModel.MenuItemTypes.Link:
                        {
                            return Link;
                        }
                    // A type value outside the enum's named members falls back to the Link style.
                    default:
                        {
                            return Link;
                        }
                }
            }

            return null;
        }
    }
}
