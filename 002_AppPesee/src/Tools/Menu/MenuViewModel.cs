/*
 * Observable collection of itself, so instances nest as a tree; adds nothing.
 */
using System.Collections.ObjectModel;

namespace AppPesee.Tools.Menu
{
		public class MenuViewModel : ObservableCollection<MenuViewModel>
		{
			public MenuViewModel()
			{        
			}
		}
}
