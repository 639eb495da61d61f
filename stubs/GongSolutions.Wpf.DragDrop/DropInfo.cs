// Stands in for GongSolutions.Wpf.DragDrop.DropInfo: the IDropInfo that DragDrop hands to a drop target and its adorner.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropInfo : IDropInfo
    {
        public DropInfo(object data)
        {
            Data = data;
        }

        public object Data { get; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
