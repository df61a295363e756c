// Stand-in for the GongSolutions.Wpf.DragDrop library (outside code that no package registry here
// serves): the handler a drop target's DragDrop.DropHandler names. Written from the program's callers.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>
        /// Called while a drag moves over the target; the handler takes the drop by setting
        /// dropInfo.Effects to something other than None.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Called when a drop the handler took in DragOver is released over the target.
        /// </summary>
        void Drop(IDropInfo dropInfo);
    }
}
