/*
 * Holds the payload type for dragged combats and three list box drag-and-drop behaviors that block
 * a drag depending on the first dragged item. Each behavior's CanStartDrag reads only that first
 * item: a locked group or a combat that already has a winner cannot be dragged, and an empty
 * selection is allowed. Drop and DragDropCompleted defer to the Telerik base behavior.
 */
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using System.Collections.Generic;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Tools.Deroulement
{
    public class CombatDraggedItem
    {
        /// <summary>
        /// Both lists are created once and exposed without setters, so callers fill and clear them
        /// in place.
        /// </summary>
        private List<vue_combat> _combats = new List<vue_combat>();
        public List<vue_combat> combats
        {
            get { return _combats; }
        }
        public bool dropCompleted { get; set; } 
        private List<int> _index = new List<int>();
        public List<int> index
        {
            get { return _index; }
        }
    }

    /// <summary>
    /// Used for lists of vue_groupe; the cast assumes each dragged item is one.
    /// </summary>
    public class SuperGroupeDragDropBehavior : Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior
    {
        public override bool CanStartDrag(DragDropState state)
        {
            var enumerator = state.DraggedItems.GetEnumerator();
            if(enumerator.MoveNext())
            {
                return !(enumerator.Current as vue_groupe).groupe_verrouille;
            }
            return true;
        }
        public override void Drop(DragDropState state)
        {
            base.Drop(state);
        }

        public override void DragDropCompleted(DragDropState state)
        {
            base.DragDropCompleted(state);
        }
    }

    public class TapisCombatDragDropBehavior : Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior
    {
        public override bool CanStartDrag(DragDropState state)
        {
            var enumerator = state.DraggedItems.GetEnumerator();
            if (enumerator.MoveNext())
            {
                // A combat whose combat_vaiqueur has a value is already decided and stays where it
                // is.
                return !(enumerator.Current as vue_combat).combat_vaiqueur.HasValue;
            }
            return true;
        }

        public override void Drop(DragDropState state)
        {
            base.Drop(state);
        }

        public override void DragDropCompleted(DragDropState state)
        {
            base.DragDropCompleted(state);
        }
    }

    /// <summary>
    /// Applies the same locked-group rule as SuperGroupeDragDropBehavior.
    /// </summary>
    public class TapisGroupeDragDropBehavior : Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior
    {
        public override bool CanStartDrag(DragDropState state)
        {
            var enumerator = state.DraggedItems.GetEnumerator();
            if (enumerator.MoveNext())
            {
                return !(enumerator.Current as vue_groupe).groupe_verrouille;
            }
            return true; 
        }
        public override void Drop(DragDropState state)
        {
            base.Drop(state);
        }

        public override void DragDropCompleted(DragDropState state)
        {
            base.DragDropCompleted(state);
        }
    }
}
