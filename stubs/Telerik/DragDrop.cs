// Stand-in for Telerik UI for WPF (not served by any registry): DragDropManager and list drag-and-drop behaviors on WPF drag and drop
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    /// <summary>Entrée, sortie ou dépôt sur une cible : Data est l'objet de données du glisser.</summary>
    public class DragEventArgs : EventArgs
    {
        private readonly System.Windows.DragEventArgs _args;

        internal DragEventArgs(System.Windows.DragEventArgs args)
        {
            _args = args;
        }

        public IDataObject Data => _args.Data;

        public Point GetPosition(IInputElement relativeTo)
        {
            return _args.GetPosition(relativeTo);
        }
    }

    /// <summary>Début d'un glisser : Data est la charge (IDragPayload) que les gestionnaires remplissent.</summary>
    public class DragInitializeEventArgs : RoutedEventArgs
    {
        internal DragInitializeEventArgs(RoutedEvent routedEvent, object originalSource) : base(routedEvent, originalSource)
        {
        }

        public object Data { get; set; }
    }

    /// <summary>Fin d'un glisser, signalée à sa source avec la charge.</summary>
    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        internal DragDropCompletedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public object Data { get; internal set; }
    }

    /// <summary>
    /// Glisser-déposer WPF : un élément qui a un comportement, un gestionnaire DragInitialize ou
    /// AllowCapturedDrag lance le glisser quand la souris bouge bouton gauche enfoncé ; les
    /// gestionnaires Drop, DragEnter et DragLeave reçoivent les événements WPF des cibles.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent("DragInitialize", RoutingStrategy.Bubble, typeof(DragInitializeEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DragDropCompletedEvent = EventManager.RegisterRoutedEvent("DragDropCompleted", RoutingStrategy.Bubble, typeof(EventHandler<DragDropCompletedEventArgs>), typeof(DragDropManager));

        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(DragDropManager),
            new PropertyMetadata(false, (d, e) => ((UIElement)d).AllowDrop = (bool)e.NewValue));

        public static readonly DependencyProperty AllowCapturedDragProperty = DependencyProperty.RegisterAttached("AllowCapturedDrag", typeof(bool), typeof(DragDropManager),
            new PropertyMetadata(false, (d, e) =>
            {
                if ((bool)e.NewValue)
                {
                    ActiverSource((UIElement)d);
                }
            }));

        private static readonly DependencyProperty BehaviorProperty = DependencyProperty.RegisterAttached("Behavior", typeof(ListBoxDragDropBehavior), typeof(DragDropManager));

        private static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(bool), typeof(DragDropManager));

        private static Point? _depart;
        private static DragDropState _etat;

        public static bool GetAllowDrop(DependencyObject element)
        {
            return (bool)element.GetValue(AllowDropProperty);
        }

        public static void SetAllowDrop(DependencyObject element, bool value)
        {
            element.SetValue(AllowDropProperty, value);
        }

        public static bool GetAllowCapturedDrag(DependencyObject element)
        {
            return (bool)element.GetValue(AllowCapturedDragProperty);
        }

        public static void SetAllowCapturedDrag(DependencyObject element, bool value)
        {
            element.SetValue(AllowCapturedDragProperty, value);
        }

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler, bool handledEventsToo = false)
        {
            ((UIElement)element).AddHandler(DragInitializeEvent, handler, handledEventsToo);
            ActiverSource((UIElement)element);
        }

        public static void AddDragDropCompletedHandler(DependencyObject element, EventHandler<DragDropCompletedEventArgs> handler, bool handledEventsToo = false)
        {
            ((UIElement)element).AddHandler(DragDropCompletedEvent, handler, handledEventsToo);
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false)
        {
            Relayer(element, UIElement.DropEvent, handler, handledEventsToo);
        }

        public static void AddDragEnterHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false)
        {
            Relayer(element, UIElement.DragEnterEvent, handler, handledEventsToo);
        }

        public static void AddDragLeaveHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false)
        {
            Relayer(element, UIElement.DragLeaveEvent, handler, handledEventsToo);
        }

        /// <summary>La liste devient source et cible : le comportement choisit, dépose et range les éléments glissés.</summary>
        public static void SetBehavior(DependencyObject element, ListBoxDragDropBehavior behavior)
        {
            ItemsControl liste = (ItemsControl)element;
            if (GetBehavior(liste) == null)
            {
                liste.AllowDrop = true;
                liste.PreviewDrop += (s, e) => Deposer(liste, e);
            }
            liste.SetValue(BehaviorProperty, behavior);
            ActiverSource(liste);
        }

        internal static ListBoxDragDropBehavior GetBehavior(DependencyObject element)
        {
            return (ListBoxDragDropBehavior)element.GetValue(BehaviorProperty);
        }

        private static void Relayer(DependencyObject element, RoutedEvent evenement, DragEventHandler handler, bool handledEventsToo)
        {
            ((UIElement)element).AddHandler(evenement, new System.Windows.DragEventHandler((s, e) => handler(s, new DragEventArgs(e))), handledEventsToo);
        }

        private static void ActiverSource(UIElement source)
        {
            if ((bool)source.GetValue(SourceProperty))
            {
                return;
            }
            source.SetValue(SourceProperty, true);
            source.PreviewMouseLeftButtonDown += (s, e) => _depart = e.GetPosition(null);
            source.PreviewMouseMove += (s, e) =>
            {
                if (_depart.HasValue && e.LeftButton == MouseButtonState.Pressed)
                {
                    Vector ecart = e.GetPosition(null) - _depart.Value;
                    if (Math.Abs(ecart.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(ecart.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        _depart = null;
                        Glisser(source, e.OriginalSource as DependencyObject);
                    }
                }
            };
        }

        /// <summary>
        /// Lance le glisser depuis la source : le comportement de la liste décide s'il peut partir,
        /// DragInitialize remplit la charge, puis DragDropCompleted signale la fin à la source.
        /// </summary>
        private static void Glisser(UIElement source, DependencyObject origine)
        {
            ItemsControl liste = source as ItemsControl ?? ItemsControl.ItemsControlFromItemContainer(source);
            ListBoxDragDropBehavior comportement = liste == null ? null : GetBehavior(liste);
            DragDropState etat = null;
            if (comportement != null)
            {
                etat = new DragDropState(liste, ListBoxDragDropHelper.ElementsGlisses(liste, origine));
                if (etat.DraggedItems.Count == 0 || !comportement.CanStartDrag(etat))
                {
                    return;
                }
            }
            // The payload starts as an empty DragPayload and DoDragDrop below always offers only
            // Move, whatever the handlers do; Telerik's DragInitializeEventArgs also lets a
            // handler choose AllowedEffects, set a DragVisual or Cancel, none of which exist on
            // this stub's arguments.
            DragInitializeEventArgs debut = new DragInitializeEventArgs(DragInitializeEvent, origine) { Data = new DragPayload() };
            source.RaiseEvent(debut);
            // Only a RadListBox with a DragVisualProvider gets an image under the pointer here;
            // any other source drags with just the system cursor, and a DragVisual set in
            // DragInitialize is never shown by this stub, unlike Telerik.
            Popup image = (liste as RadListBox)?.DragVisualProvider?.Montrer(liste, origine);
            GiveFeedbackEventHandler suivre = (s, e) => ScreenshotDragVisualProvider.Suivre(image, liste);
            source.GiveFeedback += suivre;
            _etat = etat;
            try
            {
                object donnees = debut.Data is DragPayload charge ? charge.Donnees : debut.Data;
                DragDropEffects effet = System.Windows.DragDrop.DoDragDrop(source, donnees, DragDropEffects.Move);
                if (etat != null)
                {
                    etat.Effects = effet;
                    comportement.DragDropCompleted(etat);
                }
            }
            finally
            {
                _etat = null;
                source.GiveFeedback -= suivre;
                if (image != null)
                {
                    image.IsOpen = false;
                }
            }
            source.RaiseEvent(new DragDropCompletedEventArgs(DragDropCompletedEvent, source) { Data = debut.Data });
        }

        /// <summary>Dépôt sur une liste qui a un comportement : il reçoit l'état avec la liste et l'index visés.</summary>
        private static void Deposer(ItemsControl liste, System.Windows.DragEventArgs e)
        {
            IList cible = (IList)liste.ItemsSource ?? liste.Items;
            // Une liste typée ne reçoit que des éléments de son type.
            Type type = cible.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0];
            if (_etat == null || (type != null && !_etat.DraggedItems.Cast<object>().All(type.IsInstanceOfType)))
            {
                return;
            }
            _etat.TargetList = cible;
            _etat.InsertIndex = ListBoxDragDropHelper.IndexInsertion(liste, e);
            GetBehavior(liste).Drop(_etat);
            e.Effects = DragDropEffects.Move;
        }

        /// <summary>Charge du glisser, rangée dans l'objet de données WPF.</summary>
        private class DragPayload : IDragPayload
        {
            public DataObject Donnees { get; } = new DataObject();

            public void SetData(string format, object data)
            {
                Donnees.SetData(format, data);
            }

            public object GetData(string format)
            {
                return Donnees.GetData(format);
            }
        }
    }
}

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>Charge d'un glisser, par format.</summary>
    public interface IDragPayload
    {
        void SetData(string format, object data);

        object GetData(string format);
    }

    /// <summary>Glisser en cours : éléments glissés, listes source et cible, index de dépôt et effet.</summary>
    public class DragDropState
    {
        internal DragDropState(ItemsControl source, IList draggedItems)
        {
            SourceList = (IList)source.ItemsSource ?? source.Items;
            DraggedItems = draggedItems;
        }

        public IList DraggedItems { get; }

        internal IList SourceList { get; }

        internal IList TargetList { get; set; }

        internal int InsertIndex { get; set; }

        internal DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// Comportement d'une liste : Drop insère les éléments glissés dans la liste cible à l'endroit
    /// du dépôt (dans la même liste, les déplace si AllowReorder) ; DragDropCompleted les retire de
    /// la liste source quand ils ont été déposés ailleurs.
    /// </summary>
    public class ListBoxDragDropBehavior
    {
        public bool AllowReorder { get; set; }

        public virtual bool CanStartDrag(DragDropState state)
        {
            return true;
        }

        public virtual void Drop(DragDropState state)
        {
            bool memeListe = state.TargetList == state.SourceList;
            if (memeListe && !AllowReorder)
            {
                return;
            }
            int index = state.InsertIndex;
            foreach (object element in state.DraggedItems)
            {
                if (memeListe)
                {
                    if (state.TargetList.IndexOf(element) < index)
                    {
                        index--;
                    }
                    state.TargetList.Remove(element);
                }
                state.TargetList.Insert(Math.Min(index, state.TargetList.Count), element);
                index++;
            }
        }

        public virtual void DragDropCompleted(DragDropState state)
        {
            if (state.Effects == DragDropEffects.Move && state.TargetList != null && state.TargetList != state.SourceList)
            {
                foreach (object element in state.DraggedItems)
                {
                    state.SourceList.Remove(element);
                }
            }
        }
    }

    /// <summary>Ce que le glisser-déposer lit d'une liste : éléments glissés et index de dépôt.</summary>
    public class ListBoxDragDropHelper
    {
        /// <summary>Les éléments sélectionnés de la liste, ou à défaut celui sous le pointeur ; aucun hors des éléments.</summary>
        internal static IList ElementsGlisses(ItemsControl liste, DependencyObject origine)
        {
            DependencyObject conteneur = ItemsControl.ContainerFromElement(liste, origine);
            if (conteneur == null)
            {
                return new List<object>();
            }
            if (liste is ListBox boite && boite.SelectedItems.Count > 0)
            {
                return boite.SelectedItems.Cast<object>().ToList();
            }
            return new List<object> { liste.ItemContainerGenerator.ItemFromContainer(conteneur) };
        }

        /// <summary>Index de l'élément sous le pointeur, plus un dans sa moitié basse ; la fin de la liste ailleurs.</summary>
        internal static int IndexInsertion(ItemsControl liste, System.Windows.DragEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(liste, e.OriginalSource as DependencyObject) is FrameworkElement conteneur)
            {
                int index = liste.ItemContainerGenerator.IndexFromContainer(conteneur);
                return e.GetPosition(conteneur).Y > conteneur.ActualHeight / 2 ? index + 1 : index;
            }
            return liste.Items.Count;
        }
    }

    public class DragDrop<THelper, TBehavior, TState> where TBehavior : ListBoxDragDropBehavior
    {
        public static void SetBehavior(DependencyObject element, TBehavior behavior)
        {
            DragDropManager.SetBehavior(element, behavior);
        }
    }

    public class ListBoxDragDrop : DragDrop<ListBoxDragDropHelper, ListBoxDragDropBehavior, DragDropState>
    {
    }

    /// <summary>Image de l'élément glissé, qui suit le pointeur pendant le glisser.</summary>
    public class ScreenshotDragVisualProvider
    {
        internal Popup Montrer(ItemsControl liste, DependencyObject origine)
        {
            if (!(ItemsControl.ContainerFromElement(liste, origine) is FrameworkElement conteneur))
            {
                return null;
            }
            Rectangle image = new Rectangle
            {
                Width = conteneur.ActualWidth,
                Height = conteneur.ActualHeight,
                Fill = new VisualBrush(conteneur),
                Opacity = 0.7
            };
            return new Popup { Child = image, PlacementTarget = liste, Placement = PlacementMode.Relative, AllowsTransparency = true, IsHitTestVisible = false, IsOpen = true };
        }

        internal static void Suivre(Popup image, UIElement liste)
        {
            if (image != null && GetCursorPos(out Pointeur p))
            {
                Point position = liste.PointFromScreen(new Point(p.X, p.Y));
                image.HorizontalOffset = position.X + 8;
                image.VerticalOffset = position.Y + 8;
            }
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Pointeur point);

        private struct Pointeur
        {
            public int X;
            public int Y;
        }
    }
}
