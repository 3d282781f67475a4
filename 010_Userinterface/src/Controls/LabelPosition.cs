/*
 * Which side a label sits on, left or right.
 */
namespace UserInterface.Controls
{
    public enum LabelPosition
    {
        Left,
        Right,
    }
}
