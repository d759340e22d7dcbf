// Stand-in for Telerik UI for WPF (not served by any registry): RadGridView on DataGrid, its columns, rows, grouping and events
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>Grille liée à des données.</summary>
    public class DataControl : DataGrid
    {
        /// <summary>Relit la source et redessine les lignes.</summary>
        public void Rebind()
        {
            Items.Refresh();
        }

        private ObservableCollection<object> _selection = null;
        private bool _synchro = false;

        /// <summary>
        /// Lignes choisies : comme chez Telerik une ObservableCollection&lt;object&gt;, tenue à jour dans les deux
        /// sens avec la sélection du DataGrid.
        /// </summary>
        public new ObservableCollection<object> SelectedItems
        {
            get
            {
                if (_selection == null)
                {
                    _selection = new ObservableCollection<object>();
                    foreach (object o in base.SelectedItems) _selection.Add(o);
                    SelectionChanged += (s, e) => Synchro(() =>
                    {
                        foreach (object o in e.RemovedItems) _selection.Remove(o);
                        foreach (object o in e.AddedItems) if (!_selection.Contains(o)) _selection.Add(o);
                    });
                    _selection.CollectionChanged += (s, e) => Synchro(() =>
                    {
                        base.SelectedItems.Clear();
                        foreach (object o in _selection) base.SelectedItems.Add(o);
                    });
                }
                return _selection;
            }
        }

        private void Synchro(Action action)
        {
            if (_synchro) return;
            _synchro = true;
            try { action(); } finally { _synchro = false; }
        }
    }

    /// <summary>
    /// Grille : colonnes GridViewColumn, regroupement par GroupDescriptors avec un en-tête de groupe
    /// qui reçoit un GroupViewModel, événements de sélection, de regroupement et de chargement.
    /// </summary>
    public class RadGridView : DataControl
    {
        public static readonly DependencyProperty GroupHeaderTemplateProperty = DependencyProperty.Register("GroupHeaderTemplate", typeof(DataTemplate), typeof(RadGridView));

        // Columns et SelectionMode ont leur propriété de dépendance ici, pour que le XAML trouve
        // celles de RadGridView avant celles, d'un autre type, de DataGrid.
        private static readonly DependencyPropertyKey ColumnsKey = DependencyProperty.RegisterReadOnly("Columns", typeof(GridViewColumnCollection), typeof(RadGridView), null);

        public static readonly DependencyProperty ColumnsProperty = ColumnsKey.DependencyProperty;

        public static readonly new DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(RadGridView),
            new PropertyMetadata(SelectionMode.Extended, (d, e) =>
                ((DataGrid)d).SelectionMode = (SelectionMode)e.NewValue == SelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended));

        public RadGridView()
        {
            // Pas de ligne vide d'ajout sans CanUserInsertRows.
            CanUserAddRows = false;
            SetValue(ColumnsKey, new GridViewColumnCollection());
            Columns.CollectionChanged += (s, e) =>
            {
                base.Columns.Clear();
                foreach (GridViewColumn colonne in Columns)
                {
                    base.Columns.Add(colonne);
                }
            };
            GroupDescriptors = new GroupDescriptorCollection(action =>
            {
                GridViewGroupingEventArgs args = new GridViewGroupingEventArgs(action);
                Grouping?.Invoke(this, args);
                return !args.Cancel;
            });
            GroupDescriptors.CollectionChanged += (s, e) =>
            {
                Items.GroupDescriptions.Clear();
                foreach (GroupDescription groupe in GroupDescriptors)
                {
                    Items.GroupDescriptions.Add(groupe);
                }
            };
            // L'en-tête de groupe présente un GroupViewModel au GroupHeaderTemplate.
            FrameworkElementFactory entete = new FrameworkElementFactory(typeof(ContentPresenter));
            entete.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new VersGroupViewModel() });
            entete.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("GroupHeaderTemplate")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RadGridView), 1)
            });
            GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = entete } });
        }

        public new GridViewColumnCollection Columns => (GridViewColumnCollection)GetValue(ColumnsProperty);

        public GroupDescriptorCollection GroupDescriptors { get; }

        public DataTemplate GroupHeaderTemplate
        {
            get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); }
            set { SetValue(GroupHeaderTemplateProperty, value); }
        }

        /// <summary>Multiple et Extended donnent la sélection étendue de la grille.</summary>
        public new SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public new GridViewRowDetailsVisibilityMode RowDetailsVisibilityMode
        {
            get { return (GridViewRowDetailsVisibilityMode)base.RowDetailsVisibilityMode; }
            set { base.RowDetailsVisibilityMode = (DataGridRowDetailsVisibilityMode)value; }
        }

        public Visibility RowIndicatorVisibility
        {
            get { return HeadersVisibility.HasFlag(DataGridHeadersVisibility.Row) ? Visibility.Visible : Visibility.Collapsed; }
            set { HeadersVisibility = value == Visibility.Visible ? HeadersVisibility | DataGridHeadersVisibility.Row : HeadersVisibility & ~DataGridHeadersVisibility.Row; }
        }

        public bool ShowColumnHeaders
        {
            get { return HeadersVisibility.HasFlag(DataGridHeadersVisibility.Column); }
            set { HeadersVisibility = value ? HeadersVisibility | DataGridHeadersVisibility.Column : HeadersVisibility & ~DataGridHeadersVisibility.Column; }
        }

        public bool CanUserInsertRows
        {
            get { return CanUserAddRows; }
            set { CanUserAddRows = value; }
        }

        public bool IsSortingAllowed
        {
            get { return CanUserSortColumns; }
            set { CanUserSortColumns = value; }
        }

        // Cette grille n'a ni panneau de regroupement, ni filtre, ni pied de colonne ou de groupe,
        // ni gel de colonnes par l'utilisateur, et ses groupes sont toujours dépliés : ces réglages
        // sont gardés tels qu'ils sont donnés.
        public bool ShowGroupPanel { get; set; }

        public bool IsFilteringAllowed { get; set; }

        public bool ShowColumnFooters { get; set; }

        public bool ShowGroupFooters { get; set; }

        public bool CanUserFreezeColumns { get; set; }

        public bool AutoExpandGroups { get; set; } = true;

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<GridViewGroupingEventArgs> Grouping;

        public event EventHandler<GridViewDataLoadingEventArgs> DataLoading;

        public event EventHandler<EventArgs> DataLoaded;

        /// <summary>Recalcule les en-têtes de groupe, seuls agrégats que montre cette grille.</summary>
        public void CalculateAggregates()
        {
            if (Items.GroupDescriptions.Count > 0)
            {
                Items.Refresh();
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.AddedItems, e.RemovedItems));
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            DataLoading?.Invoke(this, new GridViewDataLoadingEventArgs());
            base.OnItemsSourceChanged(oldValue, newValue);
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        private class VersGroupViewModel : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is CollectionViewGroup groupe ? new GroupViewModel(groupe) : value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// A plain ObservableCollection with only integer indexing; Telerik's column collection can
    /// also be looked up by a column's UniqueName, which this stub cannot do.
    /// </summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
    }

    /// <summary>Colonne de grille à modèle de cellule, repérée par UniqueName.</summary>
    public class GridViewColumn : DataGridTemplateColumn
    {
        public string UniqueName { get; set; }

        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>Flèche de tri affichée dans l'en-tête.</summary>
        public SortingState SortingState
        {
            get { return SortDirection == null ? SortingState.None : SortDirection == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending; }
            set { SortDirection = value == SortingState.None ? null : value == SortingState.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending; }
        }
    }

    /// <summary>Colonne qui montre (et, hors lecture seule, édite) la valeur de DataMemberBinding.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        private Binding _binding;

        public Binding DataMemberBinding
        {
            get { return _binding; }
            set
            {
                _binding = value;
                SortMemberPath = value?.Path?.Path;
            }
        }

        public string DataFormatString { get; set; }

        public TextAlignment TextAlignment { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || _binding == null)
            {
                return base.GenerateElement(cell, dataItem);
            }
            TextBlock texte = new TextBlock { TextAlignment = TextAlignment, VerticalAlignment = VerticalAlignment.Center };
            texte.SetBinding(TextBlock.TextProperty, new Binding
            {
                Path = _binding.Path,
                Converter = _binding.Converter,
                ConverterParameter = _binding.ConverterParameter,
                StringFormat = DataFormatString ?? _binding.StringFormat,
                Mode = BindingMode.OneWay
            });
            return texte;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || _binding == null)
            {
                return base.GenerateEditingElement(cell, dataItem);
            }
            TextBox saisie = new TextBox { TextAlignment = TextAlignment };
            saisie.SetBinding(TextBox.TextProperty, _binding);
            return saisie;
        }
    }

    /// <summary>Colonne de cases à cocher qui suivent la sélection des lignes.</summary>
    public class GridViewSelectColumn : GridViewColumn
    {
        /// <summary>
        /// Only the cells get a check box bound to their row's IsSelected; the column header stays
        /// plain here, whereas Telerik's select column also puts a select-all check box in the
        /// header.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            CheckBox coche = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
            coche.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                Mode = BindingMode.TwoWay
            });
            return coche;
        }
    }

    public enum SortingState
    {
        Ascending,
        Descending,
        None
    }

    /// <summary>Mêmes valeurs que DataGridRowDetailsVisibilityMode.</summary>
    public enum GridViewRowDetailsVisibilityMode
    {
        Collapsed,
        Visible
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList AddedItems { get; }

        public IList RemovedItems { get; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class RadRowItem : DataGridRow
    {
    }

    /// <summary>Ligne de RadGridView ; Item est l'élément de données.</summary>
    public class GridViewRow : RadRowItem
    {
    }

    public enum GroupingEventAction
    {
        Place,
        Remove,
        Move
    }

    public class GridViewGroupingEventArgs : CancelEventArgs
    {
        public GridViewGroupingEventArgs(GroupingEventAction action)
        {
            Action = action;
        }

        public GroupingEventAction Action { get; }
    }

    public class GridViewDataLoadingEventArgs : EventArgs
    {
    }

    /// <summary>Ce que reçoit le GroupHeaderTemplate : le groupe, sa clé et ses éléments.</summary>
    public class GroupViewModel
    {
        internal GroupViewModel(CollectionViewGroup groupe)
        {
            Group = new Groupe(groupe);
        }

        public IGroup Group { get; }

        public override string ToString()
        {
            return Group.Key?.ToString();
        }

        private class Groupe : IGroup
        {
            private readonly CollectionViewGroup _groupe;

            public Groupe(CollectionViewGroup groupe)
            {
                _groupe = groupe;
            }

            public object Key => _groupe.Name;

            public IList Items => _groupe.Items;
        }
    }
}
