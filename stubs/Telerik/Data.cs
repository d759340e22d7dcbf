// Stand-in for Telerik UI for WPF (not served by any registry): group descriptors, groups and aggregate functions
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Data
{
    /// <summary>Groupe de la vue : sa clé et ses éléments.</summary>
    public interface IGroup
    {
        object Key { get; }

        IList Items { get; }
    }

    /// <summary>Regroupe les éléments de type TElement par la clé que donne GroupingExpression.</summary>
    public class GroupDescriptor<TElement, TKey, TSortingKey> : GroupDescription
    {
        private Expression<Func<TElement, TKey>> _expression;
        private Func<TElement, TKey> _cle;

        public Expression<Func<TElement, TKey>> GroupingExpression
        {
            get { return _expression; }
            set
            {
                _expression = value;
                _cle = value.Compile();
            }
        }

        public object DisplayContent { get; set; }

        /// <summary>Ordre des groupes selon leur clé.</summary>
        public ListSortDirection? SortDirection
        {
            get { return SortDescriptions.Count == 0 ? null : SortDescriptions[0].Direction; }
            set
            {
                SortDescriptions.Clear();
                if (value.HasValue)
                {
                    SortDescriptions.Add(new SortDescription("Name", value.Value));
                }
            }
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return _cle((TElement)item);
        }
    }

    /// <summary>Descripteurs de groupe d'une grille ; chaque ajout, retrait ou déplacement peut être refusé.</summary>
    public class GroupDescriptorCollection : ObservableCollection<GroupDescription>
    {
        private readonly Func<GroupingEventAction, bool> _accepte;

        internal GroupDescriptorCollection(Func<GroupingEventAction, bool> accepte)
        {
            _accepte = accepte;
        }

        protected override void InsertItem(int index, GroupDescription item)
        {
            if (_accepte(GroupingEventAction.Place))
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (_accepte(GroupingEventAction.Remove))
            {
                base.RemoveItem(index);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (_accepte(GroupingEventAction.Move))
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }
    }

    /// <summary>Fonction d'agrégat : AggregationExpression calcule le résultat sur les éléments d'un groupe.</summary>
    public class AggregateFunction<TItem, TResult>
    {
        public Expression<Func<IEnumerable<TItem>, TResult>> AggregationExpression { get; set; }
    }
}
