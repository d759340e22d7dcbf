/*
 * Menu entry model: text, a free Tag object, a type that drives MenuItemStyleSelector and a
 * separator flag, on top of the child collection inherited from MenuViewModel.
 */
namespace AppGestion.IHM.Tools.Menu
{
    public class MenuItemViewModel : MenuViewModel
    {
        public string Content
        {
            get;
            set;
        }

        public object Tag
        {
            get;
            set;
        }

        public MenuItemViewModel.MenuItemTypes Type
        {
            get;
            set;
        }

        private bool isSeparator = false;
        public bool IsSeparator
        {
            get { return isSeparator; }
            set { isSeparator = value; }
        }

        /// <summary>
        /// Link is 0, so an entry whose Type is never set counts as a link.
        /// </summary>
        public enum MenuItemTypes : uint
        {
            Link = 0,
            TopLevel = 1,
            TopLevelSection = 2,
            Title = 3
        }
    }
}
