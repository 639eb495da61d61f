// Stands in for GongSolutions.Wpf.DragDrop.DragDrop: attached properties that make an element a drag
// source or a drop target and hand the drag to an IDragSource / IDropTarget.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>
        /// In-process format the dragged object travels under, so any object can be dragged.
        /// </summary>
        private const string DATA_FORMAT = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        // One drag runs at a time, on the UI thread.
        private static DragInfo _pendingDrag;
        private static Point _pendingDragStart;
        private static IDragSource _activeDragHandler;
        private static Adorner _dropTargetAdorner;

        /// <summary>
        /// The drag source of an element that has no DragHandler.
        /// </summary>
        public static IDragSource DefaultDragHandler { get; set; } = new DefaultDragHandler();

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDragSource GetDragHandler(UIElement element) => (IDragSource)element.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement element, IDragSource value) => element.SetValue(DragHandlerProperty, value);

        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnDragSourceMouseLeftButtonDown;
            element.PreviewMouseMove -= OnDragSourceMouseMove;

            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnDragSourceMouseLeftButtonDown;
                element.PreviewMouseMove += OnDragSourceMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewDragEnter -= OnDropTargetDragOver;
            element.PreviewDragOver -= OnDropTargetDragOver;
            element.PreviewDragLeave -= OnDropTargetDragLeave;
            element.PreviewDrop -= OnDropTargetDrop;

            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += OnDropTargetDragOver;
                element.PreviewDragOver += OnDropTargetDragOver;
                element.PreviewDragLeave += OnDropTargetDragLeave;
                element.PreviewDrop += OnDropTargetDrop;
            }
        }

        /// <summary>
        /// Remembers the item under the mouse; in an items control that is the item of the row
        /// pressed, elsewhere the data context of the element pressed.
        /// </summary>
        private static void OnDragSourceMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            object sourceItem = null;

            if (element is ItemsControl itemsControl)
            {
                if (e.OriginalSource is Visual source)
                {
                    var container = ItemsControl.ContainerFromElement(itemsControl, source);
                    if (container != null)
                    {
                        sourceItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    }
                }
            }
            else
            {
                sourceItem = (e.OriginalSource as FrameworkElement)?.DataContext;
            }

            _pendingDrag = sourceItem == null ? null : new DragInfo(sourceItem);
            _pendingDragStart = e.GetPosition(element);
        }

        /// <summary>
        /// Once the pressed mouse has moved the system drag distance, asks the DragHandler and
        /// runs the drag until it is dropped or cancelled.
        /// </summary>
        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            if (_pendingDrag == null || e.LeftButton != MouseButtonState.Pressed)
            {
                _pendingDrag = null;
                return;
            }

            var moved = e.GetPosition(element) - _pendingDragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var dragInfo = _pendingDrag;
            _pendingDrag = null;

            var handler = GetDragHandler(element) ?? DefaultDragHandler;
            try
            {
                if (!handler.CanStartDrag(dragInfo))
                {
                    return;
                }

                handler.StartDrag(dragInfo);
                if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
                {
                    return;
                }

                _activeDragHandler = handler;
                var result = System.Windows.DragDrop.DoDragDrop(element, new DataObject(DATA_FORMAT, dragInfo.Data), dragInfo.Effects);

                if (result == DragDropEffects.None)
                {
                    handler.DragCancelled();
                }
                else
                {
                    handler.DragDropOperationFinished(result, dragInfo);
                }
            }
            catch (Exception exception) when (handler.TryCatchOccurredException(exception))
            {
            }
            finally
            {
                _activeDragHandler = null;
            }
        }

        private static void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            var handler = GetDropHandler(element);
            // An element marked IsDropTarget without a DropHandler gets no drag-over handling in
            // this stub, so the event is left unhandled and no adorner is shown, unlike the
            // library, which falls back to its DefaultDropHandler.
            if (handler == null)
            {
                return;
            }

            var dropInfo = new DropInfo(GetData(e.Data));
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;

            ShowAdorner(element, dropInfo);
        }

        private static void OnDropTargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        /// <summary>
        /// The target decides the effects once more, as over DragOver, and gets the data unless it
        /// refuses it; the drag source then hears that it was dropped.
        /// </summary>
        private static void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();

            var handler = GetDropHandler((UIElement)sender);
            // Likewise, a drop on an element without a DropHandler is ignored in this stub, unlike
            // the library, which passes it to its DefaultDropHandler.
            if (handler == null)
            {
                return;
            }

            var dropInfo = new DropInfo(GetData(e.Data));
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
                _activeDragHandler?.Dropped(dropInfo);
            }

            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static object GetData(IDataObject data)
        {
            return data.GetDataPresent(DATA_FORMAT) ? data.GetData(DATA_FORMAT) : data;
        }

        /// <summary>
        /// Keeps the shown adorner while the same type is asked for over the same element.
        /// </summary>
        private static void ShowAdorner(UIElement element, DropInfo dropInfo)
        {
            if (_dropTargetAdorner != null
                && _dropTargetAdorner.AdornedElement == element
                && _dropTargetAdorner.GetType() == dropInfo.DropTargetAdorner)
            {
                return;
            }

            RemoveAdorner();

            var layer = dropInfo.DropTargetAdorner == null ? null : AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
            {
                return;
            }

            _dropTargetAdorner = (Adorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, element, dropInfo);
            _dropTargetAdorner.IsHitTestVisible = false;
            layer.Add(_dropTargetAdorner);
        }

        private static void RemoveAdorner()
        {
            if (_dropTargetAdorner == null)
            {
                return;
            }

            AdornerLayer.GetAdornerLayer(_dropTargetAdorner.AdornedElement)?.Remove(_dropTargetAdorner);
            _dropTargetAdorner = null;
        }
    }
}
