namespace Ixtarex.Engine
{
    /// <summary>
    /// A rectangle of whole pixels: its top-left corner and its size.
    /// </summary>
    public struct RectInt
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public RectInt(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
