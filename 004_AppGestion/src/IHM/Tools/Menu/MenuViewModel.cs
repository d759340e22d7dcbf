using System.Collections.ObjectModel;

namespace AppGestion.IHM.Tools.Menu
{
    /// <summary>
    /// Represents an item in the menu
    /// </summary>
    public class MenuViewModel : ObservableCollection<MenuViewModel>
    {
    }
}
