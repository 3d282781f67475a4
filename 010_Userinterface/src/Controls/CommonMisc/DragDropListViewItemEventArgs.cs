/*
 * Carries a list view item index through the base event args, plus a stage position that keeps its
 * default value when the caller omits it.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Controls.CommonMisc
{
  public class DragDropListViewItemEventArgs : ListViewItemEventArgs
  {
    public Vector2 StagePos { get; set; }

    public DragDropListViewItemEventArgs(int itemIndex, Vector2 stagePos = default ) : base(itemIndex)
    {
      this.StagePos = stagePos;
    }
  }
}
